/*
 * Wraps nullable lists of operators and of zones, where each Operator and Zone holds only a name.
 * The lists stay null until assigned.
 */
using System.Collections.Generic;
namespace BrateNex.ClassLibrary.InstrumentModels.Panther
{
    public class PantherOperatorsModel
    {
        public List<Operator>? Operators { get; set; }
    }
    public class Operator
    {
        public string? Name { get; set; }
    }
    public class ZonesModel
    {
        public List<Zone>? Zones { get; set; }
    }
    public class Zone
    {
        public string? Name { get; set; }
    }
}
