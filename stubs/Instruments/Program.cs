// Stand-in for the instruments the program talks to, which can't be had here. It plays, each on a
// pseudo-terminal: ttyUSB0, a Modbus RTU bus with two ION Connect boards (addresses 1 and 2);
// ttyUSB1, a Panther gas detector (JSON packets); ttyUSB2, a Jalrevo sensor module (binary frames). Each prints "<name> <pty path>" on start; the
// launcher (with-instruments) shows them to the program as USB serial ports.
using Instruments;

var bus = new IonConnectBus(new IonConnectBoard(1, 12345678, 15062024), new IonConnectBoard(2, 12345679, 5062024));
var ion = Pty.Serve(bus.Receive);
var panther = new Panther("/dev/ttyUSB1");
var sensorModule = new SensorModule();
var module = Pty.Serve(sensorModule.Receive);
sensorModule.Send = module.Write;

Console.WriteLine($"ttyUSB0 {ion.SlavePath}");
Console.WriteLine($"ttyUSB1 {panther.SlavePath}");
Console.WriteLine($"ttyUSB2 {module.SlavePath}");
Console.WriteLine("ready");
Console.Out.Flush();
Thread.Sleep(Timeout.Infinite);
