namespace BrateNex.Tests.Connectivity;

/// <summary>
/// Tests that talk to the simulated instruments on /dev/ttyUSB*, shown by
/// stubs/Instruments/with-instruments; they take the ports one at a time.
/// </summary>
[CollectionDefinition("Instruments", DisableParallelization = true)]
public class InstrumentCollection
{
    public const string IonConnectPort = "/dev/ttyUSB0";
    public const string PantherPort = "/dev/ttyUSB1";
}
