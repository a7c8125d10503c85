/*
 * Holds one bottom board's measured values and pass flag. PCBTestID and the PCBTest reference link
 * it to its PCBTestDbModel, and ClosedXML exports leave out the key, the link and the reference.
 */
using ClosedXML.Attributes;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class BotPCBTestResultDbModel
    {
        [XLColumn(Ignore = true)]
        public int ID { get; set; }

        [XLColumn(Ignore = true)]
        public int PCBTestID { get; set; }

        public string SerialNo { get; set; }

        /// <summary>
        /// Pass is stored next to the readings, and nothing in this class works it out from them.
        /// </summary>
        public bool Pass { get; set; }

        public float Rail_9V { get; set; }

        public float Lamp_Voltage { get; set; }

        public float Lamp_Current { get; set; }

        public float Amplifier_Voltage { get; set; }

        public float Amplifier_Current { get; set; }

        public float Zener_Output { get; set; }

        public float Zener_Input { get; set; }

        public string? Comments { get; set; }

        [XLColumn(Ignore = true)]
        public PCBTestDbModel? PCBTest { get; set; }
    }
}
