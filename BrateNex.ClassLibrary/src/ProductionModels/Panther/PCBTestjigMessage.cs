/*
 * Serial number and testjig type have private setters and are assigned only in the constructor,
 * while Message stays settable afterwards.
 */
using static BrateNex.ClassLibrary.TestjigModels.TestjigEnums;

namespace BrateNex.ClassLibrary.ProductionModels.Panther;
public class PCBTestjigMessage
{
    public string Message { get; set; }
    public string SerialNumber { get; private set; }
    public TestjigTypes TestjigType { get; private set; }

    public PCBTestjigMessage(string message, string serialNumber, TestjigTypes _type)
    {
        Message = message;
        SerialNumber = serialNumber;
        this.TestjigType = _type;
    }
}
