/*
 * Checks response test readings against one ResponseTestLimits record, and each method returns
 * true only for a value inside its inclusive range. The recovery check reuses the baseline UHP
 * range, widened by ten percent at each end.
 */
using BrateNex.ClassLibrary.InstrumentModels.GardeVia;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia;

public class GardeViaResponseTestLimitsChecker
{
    private readonly ResponseTestLimits _testLimits;
    public GardeViaHelper.GardeViaTypes GardeViaVariant { get; }

    public GardeViaResponseTestLimitsChecker(ResponseTestLimits testLimits)
    {
        _testLimits = testLimits;
        // The variant is copied once, so later changes to the limits' GardeViaType do not show
        // here.
        GardeViaVariant = _testLimits.GardeViaType;
    }

    public bool MeasureCurrent(float val)
    {
        if (val >= _testLimits.CurrentLow && val <= _testLimits.CurrentHigh)
            return true;
        return false;
    }

    public bool MeasureBaselineVoltage(float val)
    {
        if (val >= _testLimits.UHPResponseLow && val <= _testLimits.UHPResponseHigh)
            return true;
        return false;
    }

    public bool MeasureSpanVoltage(float val)
    {
        if (val >= _testLimits.Gas1ResponseLow && val <= _testLimits.Gas1ResponseHigh)
            return true;
        return false;
    }

    public bool MeasureRecoveryVoltage(float val)
    {
        // Example: baseline limits of 1.0 and 2.0 give an accepted recovery range of 0.9 to 2.2.
        if (val >= _testLimits.UHPResponseLow * 0.9 && val <= _testLimits.UHPResponseHigh * 1.1)
            return true;
        return false;
    }

    public bool MeasureSpan2Voltage(float val)
    {
        if (val >= _testLimits.Gas2ResponseLow && val <= _testLimits.Gas2ResponseHigh)
            return true;
        return false;
    }

    public bool MeasureSpan3Voltage(float val)
    {
        if (val >= _testLimits.Gas3ResponseLow && val <= _testLimits.Gas3ResponseHigh)
            return true;
        return false;
    }
}
