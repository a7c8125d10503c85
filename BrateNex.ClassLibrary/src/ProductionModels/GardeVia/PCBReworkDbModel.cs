/*
 * Records one PCB rework: serial, board type, replaced and resoldered part lists, date, operator
 * and comments. ClosedXML exports leave out the board type and both lists, and each list starts
 * empty.
 */
using ClosedXML.Attributes;
using BrateNex.ClassLibrary.InstrumentModels.GardeVia;
using System;
using System.Collections.Generic;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class PCBReworkDbModel
    {
        [XLColumn(Ignore = true)]
        public int ID { get; set; }

        public string SerialNo { get; set; }

        [XLColumn(Ignore = true)]
        public GardeViaHelper.GardeViaPCBType PCBType { get; set; }

        [XLColumn(Ignore = true)]
        public List<string> ReplacedComponents { get; set; } = new List<string>();

        [XLColumn(Ignore = true)]
        public List<string> ResolderedComponents { get; set; } = new List<string>();

        public DateTime ReworkDate { get; set; }

        public string Operator { get; set; }

        public string? Comments { get; set; }
    }
}
