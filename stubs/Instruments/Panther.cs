/*
 * Plays a gas detector on a pseudo-terminal. Text from the master side is buffered, cut into whole
 * JSON objects and dispatched by their Cmd field, and each answer goes out as one serialized
 * object followed by a 40 ms pause. Multi-packet replies run as a stage: the payloads are split
 * into 200-character chunks, the first goes at once, each next one follows a response named after
 * the stage's acknowledgement command, and the end response follows the last. Uploads land in the
 * public properties and lists, so later sync requests return them. A reboot opens a new
 * pseudo-terminal, re-points an existing link, then closes the old one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Instruments;

/// <summary>
/// A Panther gas detector: JSON packets over serial, one whole object per write. It answers the
/// discovery probe with its serial, the connect handshake with its identity, the sync stages with
/// its datalog list, settings, calibrations, active files, logs, operators and zones, and the
/// commands the pages send. It keeps what the program sends, so the next sync returns it. A reboot
/// drops the line (a new pseudo-terminal behind the same /dev link) and comes back in the bootloader.
/// </summary>
public class Panther
{
    readonly System.Text.StringBuilder pending = new();
    readonly System.Text.StringBuilder upload = new();
    readonly string link;
    Pty pty;
    bool identitySent;
    Queue<string> stage = new();
    string stageAck, stageEnd, uploadVersion;

    public string SerialNumber { get; set; } = "PA100234";
    public string Name { get; set; } = "Panther 1";
    public string FirmwareVersion { get; set; } = "1.2";
    public string GastableVersion { get; set; } = "1.0";
    public bool InBootloader { get; set; }
    public string Settings { get; set; } = JsonConvert.SerializeObject(new
    {
        DisplayBrightness = 3, PeakHold = false, SounderLevel = 2, DisplayTimeout = 30, Units = "ppm", Sensitivity = 1,
        DoubleFormat = false, DetectGas = new { GasName = "Isobutylene", RF = 1.0, MW = 56.11 }, ConfigName = "Default",
        BLEActive = false, VibrationActive = true, DisplayType = 0,
    });
    public Dictionary<string, string> Calibrations { get; } = new()
    {
        ["Factory"] = Calibration("Factory", "Isobutylene", 100, new DateTime(2026, 1, 15)),
    };
    public List<string> Operators { get; } = ["Operator 1"];
    public List<string> Zones { get; } = ["Zone A"];
    public List<(DateTime Start, double[] Readings)> Datalogs { get; } =
    [
        (new DateTime(2026, 12, 1, 9, 0, 0), Readings(120, 0.5)),
        (new DateTime(2026, 12, 2, 14, 30, 0), Readings(90, 2.0)),
        (new DateTime(2026, 12, 3, 8, 15, 0), Readings(60, 7.5)),
    ];
    public string Firmware { get; private set; } = "";

    /// <param name="link">The /dev link that shows this Panther to the program, re-pointed after a reboot.</param>
    public Panther(string link = null)
    {
        this.link = link;
        Open();
    }

    public string SlavePath => pty.SlavePath;

    void Open()
    {
        pty = Pty.Serve(data => { Receive(System.Text.Encoding.ASCII.GetString(data)); return []; });
        if (link != null && File.Exists(link))
        {
            File.Delete(link);
            File.CreateSymbolicLink(link, pty.SlavePath);
        }
    }

    static double[] Readings(int count, double level) =>
        Enumerable.Range(0, count).Select(i => Math.Round(level * (1 + 0.3 * Math.Sin(i / 6.0)), 2)).ToArray();

    static string Calibration(string name, string gas, double span, DateTime date) => JsonConvert.SerializeObject(new
    {
        CalibrationName = name, CalibrationDate = date.ToString("dd/MM/yyyy"), CalibrationRemindDate = date.AddMonths(6).ToString("dd/MM/yyyy"),
        CalGas = new { GasName = gas, RF = 1.0, MW = 56.11 }, CalType = "CONCENTRATION", Span1 = span, Span1Val = span, Span1_Resp = span * 2.4,
        Operator = "Operator 1", PendingCal = false, Temperature = 21.0, Pressure = 1013.0, Units = "ppm",
    });

    public void Receive(string text)
    {
        lock (pending)
        {
            pending.Append(text);
            foreach (var packet in TakeObjects())
                Handle(packet);
        }
    }

    /// <summary>Cuts whole JSON objects from what has arrived; anything else is ignored.</summary>
    List<JObject> TakeObjects()
    {
        var text = pending.ToString();
        int depth = 0, start = -1, used = 0;
        bool inString = false;
        var found = new List<JObject>();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (inString) { if (c == '\\') i++; else if (c == '"') inString = false; continue; }
            if (c == '"' && depth > 0) inString = true;
            else if (c == '{' && depth++ == 0) start = i;
            else if (c == '}' && depth > 0 && --depth == 0)
            {
                try { found.Add(JObject.Parse(text[start..(i + 1)])); } catch (JsonException) { }
                used = i + 1;
            }
        }
        pending.Remove(0, depth > 0 ? start : Math.Max(used, text.Length));
        return found;
    }

    void Send(object packet)
    {
        pty.Write(System.Text.Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(packet)));
        Thread.Sleep(40);
    }

    void Data(string cmd, string data) => Send(new { Cmd = cmd, Data = data, CRC16 = "AAAA" });

    void Response(string cmd, string response = "OK") => Send(new { Cmd = cmd, ID = SerialNumber, Response = response });

    /// <summary>Sends the payloads as data packets of at most 200 characters, each after the host's acknowledgement, then the end response.</summary>
    void Stage(string dataCmd, string ackCmd, IEnumerable<string> payloads, string endCmd)
    {
        stage = new Queue<string>(payloads.SelectMany(p => p.Chunk(200).Select(c => new string(c))));
        stageAck = ackCmd;
        stageEnd = endCmd;
        SendNextOfStage(dataCmd);
    }

    string stageData;

    void SendNextOfStage(string dataCmd = null)
    {
        stageData = dataCmd ?? stageData;
        if (stage.Count > 0)
            Data(stageData, stage.Dequeue());
        else
        {
            stageAck = null;
            Response(stageEnd);
        }
    }

    void Handle(JObject packet)
    {
        string cmd = (string)packet["Cmd"], data = (string)packet["Data"];
        bool isResponse = packet["Response"] != null, isCommand = packet["InstrumentType"] != null;

        if (isResponse && cmd == stageAck)
        {
            SendNextOfStage();
            return;
        }
        switch (cmd)
        {
            case "GetCircuitBoard" when data == "WHORU?":
                identitySent = false;
                Data("GetCircuitBoard", SerialNumber);
                break;
            case "GetClientCommand" when isResponse:
                // The connect greeting, then the host's acknowledgement of the identity.
                if (!identitySent)
                    Data("GetClientCommand", JsonConvert.SerializeObject(MetaData()));
                else
                    Response("GetHostCommand", "ACK");
                identitySent = !identitySent;
                break;
            case "HasClientConnected" when isCommand:
                Response("HasClientConnected", "ACK");
                break;
            case "SENDMASTERDATALOGLIST":
                Stage("SENDMASTERDATALOGPACKET", "MASTERDATALOGLIST", Datalogs.Select(MasterDatalog), "ENDMASTERDATALOGPACKET");
                break;
            case "SENDCONFIG":
                Stage("SENDJSONFILE", "SENDCONFIG", [Settings], "ENDJSONFILE");
                break;
            case "SENDFACTORYCAL":
                Stage("SENDFACTORYCALPACKET", "SENDFACTORYCAL", [Calibrations["Factory"]], "ENDFACTORYCAL");
                break;
            case "SENDCALIBRATIONINFO":
                Stage("SENDCALINFOPACKET", "SENDCALIBRATIONINFO", Calibrations.Values, "ENDCALINFOPACKET");
                break;
            case "SENDACTIVEFILE":
                Stage("SENDACTIVEFILES", "SENDACTIVEFILE", [JsonConvert.SerializeObject(new { SettingsFN = (string)JObject.Parse(Settings)["ConfigName"], CalFN = Calibrations.Keys.Last(), IsLocked = false, Zone = Zones.FirstOrDefault(), Operator = Operators.FirstOrDefault() })], "ENDACTIVEFILES");
                break;
            case "SENDDEVICELOGS":
                Stage("SENDDEVICELOGS", "SENDDEVICELOGS", ["1A," + DateTime.Now.AddDays(-1).ToString("ddMMyyyyHHmmss") + ";2B," + DateTime.Now.ToString("ddMMyyyyHHmmss") + ";"], "ENDDEVICELOGS");
                break;
            case "SENDOPERATORS":
                Stage("SENDJSONOPERATORSFILE", "SENDOPERATORS", [JsonConvert.SerializeObject(new { Operators = Operators.Select(n => new { Name = n }) })], "ENDJSONOPERATORSFILE");
                break;
            case "SENDZONES":
                Stage("SENDJSONZONESFILE", "SENDZONES", [JsonConvert.SerializeObject(new { Zones = Zones.Select(n => new { Name = n }) })], "ENDJSONZONESFILE");
                break;
            case "SETINSTRUMENTTIME":
                Response("SENDDATA");
                break;

            // Uploads from the pages: a first packet, then chunks each pulled by a response of the same name.
            case "SavePantherSettings" or "SEND_CAL_FILE_SIZE" or "Send_Custom_Table" when !isResponse:
                upload.Clear();
                uploadVersion = data;
                Response(cmd, "ACK");
                break;
            case "SendPantherSettings" or "SEND_CAL_FILE_DATA" when !isResponse:
                upload.Append(data);
                Response(cmd, "ACK");
                break;
            case "Send_Gas_Entry" when !isResponse:
                Response(cmd, "ACK");
                break;
            case "CompleteSettingsDownload" when isResponse:
                Settings = upload.ToString();
                Response(cmd, "ACK");
                break;
            case "SEND_CAL_FILE_COMPLETE" when isResponse:
                var calibration = JObject.Parse(upload.ToString());
                calibration["PendingCal"] = true;
                Calibrations[(string)calibration["CalibrationName"]] = calibration.ToString(Formatting.None);
                Response(cmd, "ACK");
                break;
            case "Gastable_Done" when isResponse:
                GastableVersion = uploadVersion;
                break;
            case "SEND_DELETE_AIR_CAL_COMMAND":
                Calibrations.Remove(data);
                Response(cmd, "ACK");
                break;
            case "AddNewOperator": Operators.Add(data); Response(cmd, "ACK"); break;
            case "DeleteOperator": Operators.Remove(data); Response(cmd, "ACK"); break;
            case "AddWorkObject": Zones.Add(data); Response(cmd, "ACK"); break;
            case "DeleteWorkObject": Zones.Remove(data); Response(cmd, "ACK"); break;
            case "SetCustomInstrumentName": Name = data; Response(cmd, "ACK"); break;

            case "DownloadStart" when !isResponse:
                var log = Datalogs.FirstOrDefault(d => d.Start.ToString("ddMMyyyyHHmmss") == data);
                var readings = string.Concat(log.Readings?.Select((r, i) => $"{i * 10},{r.ToString(System.Globalization.CultureInfo.InvariantCulture)};") ?? []);
                Stage("DownloadStart", "DownloadStart", [readings.Length.ToString(), .. readings.Chunk(200).Select(c => new string(c))], "DownloadStop");
                break;
            case "DeleteDatalog":
                Datalogs.RemoveAll(d => d.Start.ToString("ddMMyyyyHHmmss") == data);
                Response(cmd, "ACK");
                break;
            case "EraseAllDatalog":
                Datalogs.Clear();
                Response(cmd, "ACK");
                break;

            case "Reboot":
                Reboot(true);
                break;
            case "FirmwareUpdateStart" when InBootloader:
                Firmware = "";
                uploadVersion = data;
                Response("FirmwareUpdate", "ACK");
                break;
            case "FirmwareUpdate" when InBootloader && !isResponse:
                Firmware += data;
                Response("FirmwareUpdate", "ACK");
                break;
            case "FirmwareUpdateComplete" when InBootloader:
                FirmwareVersion = uploadVersion;
                Reboot(false);
                break;
        }
    }

    /// <summary>The line drops and comes back on a new pseudo-terminal, in or out of the bootloader.</summary>
    void Reboot(bool bootloader)
    {
        InBootloader = bootloader;
        identitySent = false;
        var old = pty;
        Open();
        old.Dispose();
    }

    string MasterDatalog((DateTime Start, double[] Readings) log) => JsonConvert.SerializeObject(new
    {
        StartTime = log.Start.ToString("ddMMyyyyHHmmss"),
        EndTime = log.Start.AddSeconds(10 * log.Readings.Length).ToString("ddMMyyyyHHmmss"),
        TotalReadings = log.Readings.Length, HighAlarmSetting = 50.0, LowAlarmSetting = 10.0, DetectionGas = "Isobutylene",
        CalibrationFile = "Factory", Zone = Zones.FirstOrDefault(), Assignee = Operators.FirstOrDefault(),
        Average = Math.Round(log.Readings.Average(), 2), PeakReading = log.Readings.Max(), Units = "ppm",
    });

    object MetaData() => new
    {
        MetaName = Name,
        InstrumentType = "Panther",
        Model = "PRO",
        SerialNumber,
        FirmwareVersion,
        GastableVersion,
        InBootloaderMode = InBootloader ? "true" : "false",
        GastableName = "Default",
        TargetGas = new { GasName = "Isobutylene", RF = 1.0, MW = 56.11 },
        SpanUnit = "ppm",
        LeakUnit = "ppm",
    };
}
