using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Instruments;

/// <summary>
/// A Panther gas detector: JSON packets over serial, one whole object per write. It answers the
/// discovery probe with its serial and the connect handshake with its identity.
/// </summary>
public class Panther
{
    readonly Action<string> send;
    readonly System.Text.StringBuilder pending = new();

    public string SerialNumber { get; set; } = "PA100234";
    public string Name { get; set; } = "Panther 1";
    public string FirmwareVersion { get; set; } = "1.2";
    public string GastableVersion { get; set; } = "1.0";
    public bool InBootloader { get; set; }

    public Panther(Action<string> send) => this.send = send;

    public void Receive(string text)
    {
        pending.Append(text);
        foreach (var packet in TakeObjects())
            Handle(packet);
    }

    /// <summary>Cuts whole JSON objects from what has arrived; anything else is ignored.</summary>
    IEnumerable<JObject> TakeObjects()
    {
        var text = pending.ToString();
        int depth = 0, start = -1, used = 0;
        var found = new List<JObject>();
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '{' && depth++ == 0) start = i;
            else if (text[i] == '}' && depth > 0 && --depth == 0)
            {
                try { found.Add(JObject.Parse(text[start..(i + 1)])); } catch (JsonException) { }
                used = i + 1;
            }
        }
        pending.Remove(0, depth > 0 ? start : Math.Max(used, text.Length));
        return found;
    }

    void Data(string cmd, string data) => Send(new { Cmd = cmd, Data = data, CRC16 = "AAAA" });

    void Response(string cmd, string response = "OK") => Send(new { Cmd = cmd, ID = SerialNumber, Response = response });

    void Send(object packet)
    {
        send(JsonConvert.SerializeObject(packet));
        Thread.Sleep(60);
    }

    protected virtual void Handle(JObject packet)
    {
        string cmd = (string)packet["Cmd"];
        if (cmd == "GetCircuitBoard" && (string)packet["Data"] == "WHORU?")
            Data("GetCircuitBoard", SerialNumber);
        else if (cmd == "GetClientCommand" && packet["Response"] != null)
        {
            // The connect greeting, or the host's acknowledgement of the identity.
            if (!identitySent)
            {
                identitySent = true;
                Data("GetClientCommand", JsonConvert.SerializeObject(MetaData()));
            }
            else
            {
                identitySent = false;
                Response("GetHostCommand", "ACK");
            }
        }
        else if (cmd == "HasClientConnected")
            Response("HasClientConnected", "ACK");
    }

    bool identitySent;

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
