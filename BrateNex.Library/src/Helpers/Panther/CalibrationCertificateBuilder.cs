/*
 * Holds a font name constant and an OEMType enum with three values.
 */
namespace BrateNex.Library.Helpers.Panther;
public static class CalibrationCertificateBuilder
{
    private const string _fontName = "Calibri";

    public enum OEMType
    {
        ION,
        Tellerix,
        Selronex
    }
}
