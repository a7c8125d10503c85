/*
 * Header for one PCB test session, with optional references to its bottom, middle and top board
 * results. Only the operator and test date reach ClosedXML exports.
 */
using ClosedXML.Attributes;
using System;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia
{
    public class PCBTestDbModel
    {
        [XLColumn(Ignore = true)]
        public int ID { get; set; }

        public string Operator { get; set; }

        public DateTime TestDate { get; set; }

        [XLColumn(Ignore = true)]
        public BotPCBTestResultDbModel? BotPCBTestResult { get; set; }

        [XLColumn(Ignore = true)]
        public MidPCBTestResultDbModel? MidPCBTestResult { get; set; }

        [XLColumn(Ignore = true)]
        public TopPCBTestResultDbModel? TopPCBTestResult { get; set; }

    }
}
