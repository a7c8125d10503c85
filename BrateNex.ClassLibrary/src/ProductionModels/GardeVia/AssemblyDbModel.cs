/*
 * Holds the record of one assembled unit: its variant, operator, date, part serial numbers and
 * solder and strike measurements. ClosedXML leaves the ID column out when it writes a list of
 * these to a worksheet.
 */
using ClosedXML.Attributes;
using BrateNex.ClassLibrary.InstrumentModels.GardeVia;
using System;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class AssemblyDbModel
    {
        [XLColumn(Ignore = true)]
        public int ID { get; set; }

        public GardeViaHelper.GardeViaTypes Variant { get; set; }

        public string Operator { get; set; }

        public DateTime AssemblyDate { get; set; }

        /// <summary>
        /// Unlike the electrode stack and lamp serials, the three PCB serials may be null.
        /// </summary>
        public string? BotPCBSerialNo { get; set; }

        public string? MidPCBSerialNo { get; set; }

        public string? TopPCBSerialNo { get; set; }

        public string ElectrodeStackSerialNo { get; set; }

        public string LampSerialNo { get; set; }

        public float SolderTestCurrent { get; set; }

        public float StrikeCurrent { get; set; }

        public float StrikeVoltage { get; set; }

        public string? Comments { get; set; }

        public string? ServiceNo { get; set; }
    }
}
