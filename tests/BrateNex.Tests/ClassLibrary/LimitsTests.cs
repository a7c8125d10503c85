/*
 * Checks the pass/fail rules of the Panther and GardeVia test-limit classes at their bounds and
 * just beyond them. Panther limits are fixed and called statically. GardeVia checkers are built
 * from a limits object and read their bounds from it, so each case depends only on the values
 * passed in.
 */
using System.Globalization;
using BrateNex.ClassLibrary.ProductionModels.GardeVia;
using BrateNex.ClassLibrary.ProductionModels.Panther;

namespace BrateNex.Tests.ClassLibrary;

public class LimitsTests
{
    [Fact]
    public void PantherBoardLimitsJudgeReadingsAndText()
    {
        // Invariant culture makes "0.2" parse with a dot as the decimal separator, whatever the
        // machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.True(PantherBUTTestLimits.EvalOnCurrent(4));
        // 50 passes and 50.01 fails, so the upper bound is inclusive.
        Assert.True(PantherBUTTestLimits.EvalOnCurrent(50));
        Assert.False(PantherBUTTestLimits.EvalOnCurrent(50.01));
        Assert.True(PantherBUTTestLimits.EvalOffCurrent("0.2"));
        Assert.False(PantherBUTTestLimits.EvalOffCurrent("0.3"));
        // Text that won't parse, empty text and null all fail instead of throwing.
        Assert.False(PantherBUTTestLimits.EvalOffCurrent("abc"));
        Assert.False(PantherBUTTestLimits.EvalOffCurrent(""));
        Assert.False(PantherBUTTestLimits.EvalOffCurrent(null));
    }

    [Fact]
    public void PantherFunctionalLimitsAreInclusiveAtBothEnds()
    {
        Assert.True(PantherFuncTestLimits.EvalBatteryVoltage(2.5f));
        Assert.True(PantherFuncTestLimits.EvalBatteryVoltage(4.3f));
        Assert.False(PantherFuncTestLimits.EvalBatteryVoltage(2.4f));
        // The no-charge check rejects 2.5, which the ordinary battery check accepts, so the two
        // checks use different bounds.
        Assert.False(PantherFuncTestLimits.EvalBatteryNoChargeVoltage(2.5f));
        Assert.True(PantherFuncTestLimits.EvalPumpDutyCycle(35));
        Assert.False(PantherFuncTestLimits.EvalPumpDutyCycle(36));
    }

    [Fact]
    public void GardeViaPcbCheckerUsesStoredLimitsInclusively()
    {
        var checker = new GardeViaPCBTestLimitsChecker(new PCBTestLimits { Rail_9V_Low = 8.5f, Rail_9V_High = 9.5f, Mid_Repller_Low = 4, Mid_Repeller_High = 6 });
        Assert.True(checker.MidRepeller(5));
        Assert.False(checker.MidRepeller(7));
        Assert.True(checker.RailCheck9V(8.5f));
        Assert.True(checker.RailCheck9V(9.5f));
        Assert.False(checker.RailCheck9V(9.51f));
        // NaN fails because every comparison with NaN is false.
        Assert.False(checker.RailCheck9V(float.NaN));
        // With the low bound above the high bound, no value can pass, so 5 fails.
        var inverted = new GardeViaPCBTestLimitsChecker(new PCBTestLimits { Rail_5V_Low = 6, Rail_5V_High = 4 });
        Assert.False(inverted.RailCheck5V(5));
    }

    [Fact]
    public void GardeViaResponseCheckerAllowsRecoverySlack()
    {
        var limits = new ResponseTestLimits { UHPResponseLow = 0.20f, UHPResponseHigh = 0.40f, Gas1ResponseLow = 1, Gas1ResponseHigh = 2 };
        var checker = new GardeViaResponseTestLimitsChecker(limits);
        Assert.True(checker.MeasureBaselineVoltage(0.20f));
        Assert.False(checker.MeasureBaselineVoltage(0.19f));
        // Recovery allows slack outside the UHP range: 0.19 and 0.43 pass, while 0.45 fails.
        Assert.True(checker.MeasureRecoveryVoltage(0.19f));
        Assert.True(checker.MeasureRecoveryVoltage(0.43f));
        Assert.False(checker.MeasureRecoveryVoltage(0.45f));
        // Span is checked against the Gas1 bounds, inclusive at 2.
        Assert.True(checker.MeasureSpanVoltage(2));
        Assert.False(checker.MeasureSpanVoltage(2.1f));
    }
}
