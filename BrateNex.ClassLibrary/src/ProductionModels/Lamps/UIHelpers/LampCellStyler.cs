/*
 * Turns lamp grid rows into inline CSS style strings for table cells, and averages yield values
 * while skipping zeros. Each Get method reads one model or value and returns one of the shared
 * style constants. Several overview methods fall back to the gas-fill jig colour when a value is
 * in range, so only outliers turn red, and tests whose date is DateTime.MinValue are shown grey.
 */
namespace BrateNex.ClassLibrary.ProductionModels.Lamps.UIHelpers;
public static class LampCellStyler
{
    /// <summary>
    /// All styles centre bold text; they differ in background, text colour and size, and var(...)
    /// colours resolve from CSS custom properties in scope on the page.
    /// </summary>
    public const string stdCellStyle = "background-color: whitesmoke; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string wipTableCellStyle = "background-color: whitesmoke; text-align:center; font-size: 0.875rem; font-weight: 700";
    public const string hermesICellStyle = "background-color: #FDD4B6; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string hermesIICellStyle = "background-color: #CDC1D9; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string hermesIIICellStyle = "background-color: #C6EFCE; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string tigerCellStyle = "background-color: #AEE1E0; color: black; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string passCellStyle = "background-color: #006400; color: white; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string failCellStyle = "background-color: #b52404; color: white; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string threeStrikeCellStyle = "background-color: #ADFF2F; color: var(--secondary-color); text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string threeOneStrikeCellStyle = "background-color: #fdee00; color: var(--secondary-color); text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string threeTwoCellStyle = "background-color: #cd7f32; color: white; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string greyCellStyle = "background-color: #808080; color: white; text-align:center; font-size: 0.675rem; font-weight: 700";
    public const string orangeCellStyle = "background-color: whitesmoke; color: var(--primary-color); text-align:center; font-size: 0.675rem; font-weight: 800";

    //Burn-in Monitor
    public static string GetTestjigStyleCell(LampBurnInMonitorModel model)
    {
        // Tiger lamps get their own colour whatever the jig. "Hermes III" is tested before "Hermes
        // II" because Contains("Hermes II") is also true for a Hermes III jig, which would
        // otherwise get the Hermes II colour.
        if (model.LampType == "Tiger")
        {
            return tigerCellStyle;
        }

        if (model.GasFillJig.Contains("Hermes III"))
        {
            return hermesIIICellStyle;
        }
        else if (model.GasFillJig.Contains("Hermes II"))
        {
            return hermesIICellStyle;
        }
        else
        {
            return stdCellStyle;
        }
    }

    /// <summary>
    /// Integer arithmetic truncates the percentage: 17 of 19 gives 1700 / 19 = 89 and fails, 18 of
    /// 20 gives 90 and passes. Total must be non-zero, since integer division by zero throws
    /// DivideByZeroException.
    /// </summary>
    public static string GetBurnInPassesStyle(LampBurnInMonitorModel model)
    {
        if ((100 * (model.Passed) / model.Total) < 90)
        {
            return failCellStyle;
        }
        else
        {
            return passCellStyle;
        }
    }

    /// <summary>
    /// Green once burn-in started more than 4 days ago for Tiger or 6 for other types; a non-Tiger
    /// lamp started Monday 08:00 turns green after Sunday 08:00. Because it compares against
    /// DateTime.Now, the same row changes colour over time.
    /// </summary>
    public static string GetBurnInTimesStyle(LampBurnInMonitorModel model)
    {
        var dwellTime = model.LampType == "Tiger" ? 4 : 6;

        if (model.StartDate.AddDays(dwellTime) < DateTime.Now)
        {
            return passCellStyle;
        }
        else
        {
            return failCellStyle;
        }
    }

    //Lamp Overview
    public static string GetGasFillTestjigStyleCell(LampOverviewGridModel model)
    {
        // Same Hermes III before Hermes II order as the burn-in monitor version, but without the
        // Tiger override.
        if (model.GasFillJig.Contains("Hermes III"))
        {
            return hermesIIICellStyle;
        }
        else if (model.GasFillJig.Contains("Hermes II"))
        {
            return hermesIICellStyle;
        }
        else
        {
            return stdCellStyle;
        }
    }

    public static string GetLampOverviewYieldStyle(LampOverviewGridModel model)
    {
        // Written as !(x >= 90) so a NaN yield, for which every comparison is false, also fails;
        // 89.9 fails and 90 passes.
        if (!(model.LampOutputYield >= 90))
        {
            return failCellStyle;
        }
        else
        {
            return passCellStyle;
        }
    }

    public static string GetLampOverviewAvgOutputStyle(LampOverviewGridModel model)
    {
        // In-range values keep the row's gas-fill jig colour rather than turning green, so only
        // values outside 65 to 140 stand out.
        if (model.AverageOutput < 65 || model.AverageOutput > 140)
        {
            return failCellStyle;
        }
        else
        {
            return GetGasFillTestjigStyleCell(model);
        }
    }

    public static string GetBurnInFailsStyle(LampOverviewGridModel model)
    {
        // Ten or more fails is red; nine or fewer takes the jig colour.
        if (model.BurnInFails >= 10)
        {
            return failCellStyle;
        }
        else
        {
            return GetGasFillTestjigStyleCell(model);
        }
    }

    //Lamp Search
    public static string GetGasFillTestjigStyleCell(LampSearchGridModel model)
    {
        if (model.GasFillJig.Contains("Hermes III"))
        {
            return hermesIIICellStyle;
        }
        else if (model.GasFillJig.Contains("Hermes II"))
        {
            return hermesIICellStyle;
        }
        else if (model.GasFillJig.Contains("Hermes I"))
        {
            return hermesICellStyle;
        }
        else
        {
            return stdCellStyle;
        }
    }

    /// <summary>
    /// No output test date gives grey. Tiger lamps pass from 20 to 32 inclusive, other types from
    /// 65 to 115 inclusive: 115 passes, 115.1 fails.
    /// </summary>
    public static string GetLampSearchOutputResponseStyle(LampSearchGridModel model)
    {
        if (model.OutputTestDate == DateTime.MinValue)
        {
            return greyCellStyle;
        }
        else
        {
            if (model.LampType == "Tiger")
            {
                if (model.FinalResponse > 32 || model.FinalResponse < 20)
                {
                    return failCellStyle;
                }
                else
                {
                    return passCellStyle;
                }
            }
            else
            {
                if (model.FinalResponse > 115 || model.FinalResponse < 65)
                {
                    return failCellStyle;
                }
                else
                {
                    return passCellStyle;
                }
            }
        }
    }

    /// <summary>
    /// Same bands and grey rule as the final response, applied to FirstResponse and also gated on
    /// OutputTestDate.
    /// </summary>
    public static string GetLampSearchFirstTestResponseStyle(LampSearchGridModel model)
    {
        if (model.OutputTestDate == DateTime.MinValue)
        {
            return greyCellStyle;
        }
        else
        {
            if (model.LampType == "Tiger")
            {
                if (model.FirstResponse > 32 || model.FirstResponse < 20)
                {
                    return failCellStyle;
                }
                else
                {
                    return passCellStyle;
                }
            }
            else
            {
                if (model.FirstResponse > 115 || model.FirstResponse < 65)
                {
                    return failCellStyle;
                }
                else
                {
                    return passCellStyle;
                }
            }
        }
    }

    /// <summary>
    /// Grey without a strike test date, red at zero or below. Exact double equality means only
    /// values equal to the literals 2.9, 3.0, 3.1 or 3.2 get those colours; anything else above
    /// zero, such as 3.05 or 1.5, gets the standard style.
    /// </summary>
    public static string GetLampSearchStrikeVoltageStyle(LampSearchGridModel model)
    {
        if (model.StrikeTestDate == DateTime.MinValue)
        {
            return greyCellStyle;
        }
        if (model.StrikeVoltage <= 0)
        {
            return failCellStyle;
        }
        else if (model.StrikeVoltage == 2.9)
        {
            return passCellStyle;
        }
        else if (model.StrikeVoltage == 3.0)
        {
            return threeStrikeCellStyle;
        }
        else if (model.StrikeVoltage == 3.1)
        {
            return threeOneStrikeCellStyle;
        }
        else if (model.StrikeVoltage == 3.2)
        {
            return threeTwoCellStyle;
        }
        else
        {
            return stdCellStyle;
        }
    }


    /// <summary>
    /// Averages values while ignoring zeros, rounded with Math.Round's default to-even rule. For
    /// {0, 80, 101}: count 3, zeroCount 1, total 181, 181 / 2 = 90.5, rounded to 90. Empty or
    /// all-zero input returns 0. Count() and the foreach each enumerate values, so a lazy sequence
    /// runs twice.
    /// </summary>
    public static double AverageTotal(IEnumerable<double> values)
    {
        double result = 0;
        var count = values.Count();
        if (count > 0)
        {
            var zeroCount = 0;
            double? total = 0;

            foreach (var item in values)
            {
                if (item == 0) zeroCount++;
                total += item;
            }

            if (count > zeroCount)
            {
                result = Math.Round(Convert.ToDouble(total / (count - zeroCount)), 0);
            }
        }

        return result;
    }

    /// <summary>
    /// Zero is read as no data and shows the group colour; otherwise below 90 is red and 90 or more
    /// green. GetHermes3Style and GetTigerStyle apply the same rule with their own colours.
    /// </summary>
    public static string GetHermes2AStyle(double value)
    {
        if (value == 0) return hermesIICellStyle;
        if (value < 90) return failCellStyle;
        return passCellStyle;
    }

    public static string GetHermes3Style(double value)
    {
        if (value == 0) return hermesIIICellStyle;
        if (value < 90) return failCellStyle;
        return passCellStyle;
    }

    public static string GetTigerStyle(double value)
    {
        if (value == 0) return tigerCellStyle;
        if (value < 90) return failCellStyle;
        return passCellStyle;
    }
}
