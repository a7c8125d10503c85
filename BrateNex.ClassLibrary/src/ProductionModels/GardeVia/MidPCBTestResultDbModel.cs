/*
 * Holds one middle board's readings, optional transformer serial and pass flag. PCBTestID and
 * PCBTest link it to its PCBTestDbModel, and ClosedXML exports leave out the key, the link and the
 * reference.
 */
using ClosedXML.Attributes;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class MidPCBTestResultDbModel
    {
        [XLColumn(Ignore = true)]
        public int ID { get; set; }

        [XLColumn(Ignore = true)]
        public int PCBTestID { get; set; }

        public string SerialNo { get; set; }

        public string? TransformerSerialNo { get; set; }

        public bool Pass { get; set; }

        public float Rail_3V05 { get; set; }

        public float Board_Supply { get; set; }

        public float Board_Current { get; set; }

        public float Repeller_Voltage { get; set; }

        public float Error_Check { get; set; }

        public string? Comments { get; set; }

        [XLColumn(Ignore = true)]
        public PCBTestDbModel? PCBTest { get; set; }
    }
}
