namespace BrateNex.ClassLibrary.ProductionModels.Panther;
/// <summary>
/// Holds one calibration record for a Panther test jig board. Bracketed values in the field
/// comments are nominal voltages for test points and upper limits for error terms. This class only
/// stores readings and checks none of them against those values.
/// </summary>
public class PantherTJCalibrationModel
{
    /// <summary>
    /// A fresh Guid is made for each instance, so every new object gets its own key. A deserialiser
    /// or binder that sets Id replaces it.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// SerialNo and Operator start as null until they are assigned.
    /// </summary>
    public string SerialNo { get; set; }
    /// <summary>
    /// Keeps whatever DateTimeKind the caller supplies. No conversion to local time or UTC happens
    /// here.
    /// </summary>
    public DateTime CalDate { get; set; }
    public string Operator { get; set; }
    //TP601 5V0  (5.0 V)
    public double TP601_5V0 { get; set; }
    //TP602 3V3  (3.3 V)
    public double TP602_3V3 { get; set; }
    //TP605 2V5  (2.5 V)
    public double TP605_2V5 { get; set; }
    //TP606 VREF (2.5 V)
    public double TP606_VREF { get; set; }
    //TP702 VDAC (0.0 V)
    public double TP702_VDAC { get; set; }
    //TP301 5V0 ISO  (5.0 V)
    public double TP301_5V0_ISO { get; set; }
    //TP402 VDAC  (0.0 V)
    public double TP402_VDAC { get; set; }
    //TP403 ISOVREF  (2.5 V)
    public double TP403_ISOVREF { get; set; }
    //DAC ISO Gain Err   (< 50 Mv)
    public double DACISO_GainErr { get; set; }
    //DAC ISO Offset Err (< 20 uV)
    public double DACISO_OffsetErr { get; set; }
    //DAC Not ISO Gain Err   (< 50 Mv)
    public double DACNONISO_GainErr { get; set; }
    //DAC Not ISO Offset Err (< 20 uV)
    public double DACNONISO_OffsetErr { get; set; }
    //ADC0 CH0 Gain Err   (< 20 Mv)
    public double ADC0_CH0_GainErr { get; set; }
    //ADC0 CH0 Offset Err (< 20 uV)
    public double ADC0_CH0_OffsetErr { get; set; }
    //ADC0 CH2 Gain Err   (< 20 Mv)
    public double ADC0_CH2_GainErr { get; set; }
    //ADC0 CH2 Offset Err (< 20 uV)
    public double ADC0_CH2_OffsetErr { get; set; }
    //ADC1 CH6 Gain Err   (< 100 Mv)
    public double ADC1_CH6_GainErr { get; set; }
    //ADC1 CH6 Offset Err (< 200 uV)
    public double ADC1_CH6_OffsetErr { get; set; }
    //ADC1 CH7 Gain Err   (< 50 Mv)
    public double ADC1_CH7_GainErr { get; set; }
    //ADC1 CH7 Offset Err (< 100 uV)
    public double ADC1_CH7_OffsetErr { get; set; }
    //ADC1 CH8 Gain Err   (< 50 Mv)
    public double ADC1_CH8_GainErr { get; set; }
    //ADC1 CH8 Offset Err (< 100 uV)
    public double ADC1_CH8_OffsetErr { get; set; }
    //ADC2 CH1 Gain Err   (< 20 Mv)
    public double ADC2_CH1_GainErr { get; set; }
    //ADC2 CH1 Offset Err (< 20 uV)
    public double ADC2_CH1_OffsetErr { get; set; }
    //ADC2 CH2 Gain Err   (< 20 Mv)
    public double ADC2_CH2_GainErr { get; set; }
    //ADC2 CH2 Offset Err (< 20 uV)
    public double ADC2_CH2_OffsetErr { get; set; }
    //ADC2 CH3 Gain Err   (< 20 Mv)
    public double ADC2_CH3_GainErr { get; set; }
    //ADC2 CH3 Offset Err (< 20 uV)
    public double ADC2_CH3_OffsetErr { get; set; }
    //ADC2 CH4 Gain Err   (< 20 Mv)
    public double ADC2_CH4_GainErr { get; set; }
    //ADC2 CH4 Offset Err (< 20 uV)
    public double ADC2_CH4_OffsetErr { get; set; }
    //ADC2 CH5 Gain Err   (< 20 Mv)
    public double ADC2_CH5_GainErr { get; set; }
    //ADC2 CH5 Offset Err (< 20 uV)
    public double ADC2_CH5_OffsetErr { get; set; }
    //ADC2 CH6 Gain Err   (< 20 Mv)
    public double ADC2_CH6_GainErr { get; set; }
    //ADC2 CH6 Offset Err (< 20 uV)
    public double ADC2_CH6_OffsetErr { get; set; }
    //ADC2 CH7 Gain Err   (< 20 Mv)
    public double ADC2_CH7_GainErr { get; set; }
    //ADC2 CH7 Offset Err (< 20 uV)
    public double ADC2_CH7_OffsetErr { get; set; }
    //ADC2 CH8 Gain Err   (< 50 Mv)
    public double ADC2_CH8_GainErr { get; set; }
    //ADC2 CH8 Offset Err (< 30 uV)
    public double ADC2_CH8_OffsetErr { get; set; }
    //ADC2 CH9 Gain Err   (< 20 Mv)
    public double ADC2_CH9_GainErr { get; set; }
    //ADC2 CH9 Offset Err (< 20 uV)
    public double ADC2_CH9_OffsetErr { get; set; }
    //ADC2 CH10 Gain Err   (< 20 Mv)
    public double ADC2_CH10_GainErr { get; set; }
    //ADC2 CH10 Offset Err (< 20 uV)
    public double ADC2_CH10_OffsetErr { get; set; }
    //ADC2 CH11 Gain Err   (< 20 Mv)
    public double ADC2_CH11_GainErr { get; set; }
    //ADC2 CH11 Offset Err (< 20 uV)
    public double ADC2_CH11_OffsetErr { get; set; }
    //ADC2 CH12 Gain Err   (< 20 Mv)
    public double ADC2_CH12_GainErr { get; set; }
    //ADC2 CH12 Offset Err (< 20 uV)
    public double ADC2_CH12_OffsetErr { get; set; }
    //ADC2 CH13 Gain Err   (< 50 Mv)
    public double ADC2_CH13_GainErr { get; set; }
    //ADC2 CH13 Offset Err (< 20 uV)
    public double ADC2_CH13_OffsetErr { get; set; }
    //ADC2 CH14 Gain Err   (< 50 Mv)
    public double ADC2_CH14_GainErr { get; set; }
    //ADC2 CH14 Offset Err (< 20 uV)
    public double ADC2_CH14_OffsetErr { get; set; }
    //ADC2 CH15 Gain Err   (< 50 Mv)
    public double ADC2_CH15_GainErr { get; set; }
    //ADC2 CH15 Offset Err (< 20 uV)
    public double ADC2_CH15_OffsetErr { get; set; }
}
