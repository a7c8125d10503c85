/*
 * Checks PCB test readings against one PCBTestLimits record. Each public method takes one measured
 * value and returns true only when it lies between its Low and High pair, with both ends included.
 * The checker keeps no state besides the limits, so checks can run in any order and any number of
 * times. A NaN reading fails every check, because any comparison with NaN is false.
 */
using BrateNex.ClassLibrary.InstrumentModels.GardeVia;

namespace BrateNex.ClassLibrary.ProductionModels.GardeVia;
/// <summary>
///     Instrument type determines the limits when checking test results.
/// </summary>
public class GardeViaPCBTestLimitsChecker
{
    /// <summary>
    /// The limits are fixed at construction, so GardeViaVariant always matches the variant stored
    /// in them.
    /// </summary>
    private readonly PCBTestLimits _testLimits;
    /// <summary>
    /// Read once in the constructor, so a later change to the limits' GardeViaType does not show
    /// here.
    /// </summary>
    public GardeViaHelper.GardeViaTypes GardeViaVariant { get; }

    /// <summary>
    /// testLimits must not be null, because GardeViaType is read from it straight away.
    /// </summary>
    public GardeViaPCBTestLimitsChecker(PCBTestLimits testLimits)
    {
        // Only the reference is kept, so a later edit to this same limits object changes what the
        // range checks accept.
        _testLimits = testLimits;
        GardeViaVariant = _testLimits.GardeViaType;
    }

    public bool RailCheck9V(float value)
    {
        // Both ends count as inside: with limits 8.5 and 9.5, a reading of 9.5 passes and 9.51
        // fails.
        if (value >= _testLimits.Rail_9V_Low && value <= _testLimits.Rail_9V_High)
            return true;

        return false;
    }

    public bool RailCheck5V(float value)
    {
        if (value >= _testLimits.Rail_5V_Low && value <= _testLimits.Rail_5V_High)
            return true;

        return false;
    }

    public bool RailCheck3V3(float value)
    {
        if (value >= _testLimits.Rail_3V3_Low && value <= _testLimits.Rail_3V3_High)
            return true;

        return false;
    }

    public bool RailCheck3V1(float value)
    {
        if (value >= _testLimits.Rail_3V1_Low && value <= _testLimits.Rail_3V1_High)
            return true;

        return false;
    }

    public bool RailCheck3V05(float value)
    {
        if (value >= _testLimits.Rail_3V05_Low && value <= _testLimits.Rail_3V05_High)
            return true;

        return false;
    }

    /// <summary>
    /// No unit conversion happens, so the reading must be in the same unit as Rail_50mV_Low and
    /// Rail_50mV_High.
    /// </summary>
    public bool RailCheck50mV(float value)
    {
        if (value >= _testLimits.Rail_50mV_Low && value <= _testLimits.Rail_50mV_High)
            return true;

        return false;
    }

    /// <summary>
    /// Each Top check reads only its own Top_ pair, and none depends on the result of another.
    /// </summary>
    public bool TopPCBSupply(float value)
    {
        if (value >= _testLimits.Top_PCB_Supply_Low && value <= _testLimits.Top_PCB_Supply_High)
            return true;

        return false;
    }

    public bool TopPCBCurrent(float value)
    {
        if (value >= _testLimits.Top_PCB_Current_Low && value <= _testLimits.Top_PCB_Current_High)
            return true;

        return false;
    }

    public bool TopFenceRail(float value)
    {
        if (value >= _testLimits.Top_Fence_Rail_Low && value <= _testLimits.Top_Fence_Rail_High)
            return true;

        return false;
    }

    /// <summary>
    /// A zero reading passes only when Top_0ppm_Low is zero or below and Top_0ppm_High is zero or
    /// above.
    /// </summary>
    public bool Top0ppm(float value)
    {
        if (value >= _testLimits.Top_0ppm_Low && value <= _testLimits.Top_0ppm_High)
            return true;

        return false;
    }

    public bool Top33FS(float value)
    {
        if (value >= _testLimits.Top_33FS_Low && value <= _testLimits.Top_33FS_High)
            return true;

        return false;
    }

    public bool Top66FS(float value)
    {
        if (value >= _testLimits.Top_66FS_Low && value <= _testLimits.Top_66FS_High)
            return true;

        return false;
    }

    /// <summary>
    /// The Mid results are not combined here, so the caller must work out any overall pass for the
    /// board.
    /// </summary>
    public bool MidSupply(float value)
    {
        if (value >= _testLimits.Mid_Supply_Low && value <= _testLimits.Mid_Supply_High)
            return true;

        return false;
    }

    public bool MidCurrent(float value)
    {
        if (value >= _testLimits.Mid_Current_Low && value <= _testLimits.Mid_Current_High)
            return true;

        return false;
    }

    /// <summary>
    /// The lower bound comes from Mid_Repller_Low and the upper bound from Mid_Repeller_High, both
    /// in the same limits record.
    /// </summary>
    public bool MidRepeller(float value)
    {
        if (value >= _testLimits.Mid_Repller_Low && value <= _testLimits.Mid_Repeller_High)
            return true;

        return false;
    }

    public bool MidErrVoltage(float value)
    {
        if (value >= _testLimits.Mid_Err_Voltage_Low && value <= _testLimits.Mid_Err_Voltage_High)
            return true;

        return false;
    }

    /// <summary>
    /// Bot3V05 and RailCheck3V05 read separate limit pairs, so one reading can pass one check and
    /// fail the other.
    /// </summary>
    public bool Bot3V05(float value)
    {
        if (value >= _testLimits.Bot_3V05_Low && value <= _testLimits.Bot_3V05_High)
            return true;

        return false;
    }

    public bool Bot3V05Current(float value)
    {
        if (value >= _testLimits.Bot_3V05_Current_Low && value <= _testLimits.Bot_3V05_Current_High)
            return true;

        return false;
    }

    public bool Bot3V1(float value)
    {
        if (value >= _testLimits.Bot_3V1_Low && value <= _testLimits.Bot_3V1_High)
            return true;

        return false;
    }

    public bool Bot3V1Current(float value)
    {
        if (value >= _testLimits.Bot_3V1_Current_Low && value <= _testLimits.Bot_3V1_Current_High)
            return true;

        return false;
    }

    /// <summary>
    /// Zener input and output are checked against separate pairs, Bot_Zener_IN and Bot_Zener_OUT.
    /// </summary>
    public bool BotZenerIn(float value)
    {
        if (value >= _testLimits.Bot_Zener_IN_Low && value <= _testLimits.Bot_Zener_IN_High)
            return true;

        return false;
    }

    public bool BotZenerOut(float value)
    {
        if (value >= _testLimits.Bot_Zener_OUT_Low && value <= _testLimits.Bot_Zener_OUT_High)
            return true;

        return false;
    }
}
