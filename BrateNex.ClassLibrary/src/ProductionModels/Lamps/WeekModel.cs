/*
 * Week-bucketed counts with a test date. Three variants also carry a database test record of the
 * matching type: gas fill, output or strike.
 */
using BrateNex.ProductionDatabase.Models.Lamps;

namespace BrateNex.ClassLibrary.ProductionModels.Lamps;
public class WeekModel
{
    public int Week { get; set; }
    public DateTime TestDate { get; set; }
    public int Count { get; set; }

}

public class GasFillWeekModel
{
    public int Week { get; set; }
    public DateTime TestDate { get; set; }
    public int Count { get; set; }
    public LampGasFillTestDataDbModel TestModel { get; set; }
}

public class LampOutputWeekModelV2
{
    public int Week { get; set; }
    public DateTime TestDate { get; set; }
    public int Count { get; set; }
    public LampOutputTestV2DbModel TestModel { get; set; }
}

public class LampStrikeWeekModelV2
{
    public int Week { get; set; }
    public DateTime TestDate { get; set; }
    public int Count { get; set; }
    public LampStrikeTestV2DbModel TestModel { get; set; }
}
