/*
 * Unit tests for the class library's static helpers: lamp enum and style lookups, GardeVia variant
 * and serial checks, spherical distance maths, number and date formatting, object copying and
 * string sequence extensions. Each test calls the helpers directly with fixed inputs, so no state
 * is shared and no call order matters.
 */
using BrateNex.ClassLibrary.Common.Utility;
using BrateNex.ClassLibrary.InstrumentModels.GardeVia;
using BrateNex.ClassLibrary.InstrumentModels.Jalrevo;
using BrateNex.ClassLibrary.ProductionModels.Lamps;
using BrateNex.ClassLibrary.ProductionModels.Lamps.Converters;
using BrateNex.ClassLibrary.ProductionModels.Lamps.UIHelpers;

namespace BrateNex.Tests.ClassLibrary;

public class HelpersTests
{
    [Fact]
    public void LampEnumConverterMapsNamesAndCodes()
    {
        // Names map to codes and codes map back to names. The round trip through code 7 shows that
        // each code's name leads back to the same code.
        Assert.Equal(2, LampEnumConverter.ConvertStringToLampFailReason("engraving fail"));
        Assert.Equal("Cracked Lamp", LampEnumConverter.ConvertLampFailReasonToString(1));
        Assert.Equal(7, LampEnumConverter.ConvertStringToLampFailReason(LampEnumConverter.ConvertLampFailReasonToString(7)));
        // A code outside the known set, such as 101, comes back as "NONE" instead of throwing.
        Assert.Equal("NONE", LampEnumConverter.ConvertLampFailReasonToString(101));
        // Inverting lower-case "red" and converting it back gives upper-case "RED", so matching
        // ignores case while the output is upper case.
        Assert.Equal("RED", LampEnumConverter.ConvertLampOutputStrikeJigNamesV2(LampEnumConverter.InvertLampOutputStrikeJigNamesV2("red")));
        // Batch size picks the lamp type: 40 gives "Tiger" and 0 gives "LL".
        Assert.Equal("Tiger", LampEnumConverter.ConvertBatchSizeToLampTypeString(40));
        Assert.Equal("LL", LampEnumConverter.ConvertBatchSizeToLampTypeString(0));
    }

    [Fact]
    public void GardeViaHelperRoundTripsVariantsAndChecksLampSerials()
    {
        // Every listed variant must survive string to enum to string unchanged, so the list and
        // both converters have to stay in step.
        foreach (var variant in GardeViaHelper.GetGardeViaVariantsCollection())
            Assert.Equal(variant, GardeViaHelper.ConvertGardeViaTypeEnumToString(GardeViaHelper.ConvertGardeViaTypeStringToEnum(variant)));
        // Five digits pass and four are rejected.
        Assert.True(GardeViaHelper.ValidateIONLampSerialNo("12345"));
        Assert.False(GardeViaHelper.ValidateIONLampSerialNo("1234"));
    }

    [Fact]
    public void LampCellStylerPicksStyleFromJigAndYield()
    {
        // Lamp type outranks the jig. A Tiger lamp on a Hermes III jig gets the Tiger style, while
        // an LL lamp on the same jig gets the jig's style.
        Assert.Equal(LampCellStyler.tigerCellStyle, LampCellStyler.GetTestjigStyleCell(new LampBurnInMonitorModel { LampType = "Tiger", GasFillJig = "Hermes III" }));
        Assert.Equal(LampCellStyler.hermesIIICellStyle, LampCellStyler.GetTestjigStyleCell(new LampBurnInMonitorModel { LampType = "LL", GasFillJig = "Hermes III" }));
        // 17 passes out of 19, about 89.5%, is styled as a fail.
        Assert.Equal(LampCellStyler.failCellStyle, LampCellStyler.GetBurnInPassesStyle(new LampBurnInMonitorModel { Passed = 17, Total = 19 }));
        // Zeros are left out of the average, so 90 and 80 give 85. An all-zero input gives 0
        // instead of dividing by zero.
        Assert.Equal(85, LampCellStyler.AverageTotal(new double[] { 90, 0, 80 }));
        Assert.Equal(0, LampCellStyler.AverageTotal(new double[] { 0, 0 }));
        // A zero reading gets the Hermes II style, while 90 gets the pass style.
        Assert.Equal(LampCellStyler.hermesIICellStyle, LampCellStyler.GetHermes2AStyle(0));
        Assert.Equal(LampCellStyler.passCellStyle, LampCellStyler.GetHermes2AStyle(90));
    }

    [Fact]
    public void GeoHelperOffsetsAndMeasuresOnTheSphere()
    {
        // The bearing is in radians, so pi/2 heads east. Measuring back to the offset point must
        // give the same 10 km to three decimals, which holds only if both methods use the same
        // sphere.
        var (lat, lng) = GeoHelper.OffsetCoordinate(51.5, -0.1, 10, Math.PI / 2);
        Assert.Equal(10, GeoHelper.DistanceKm(51.5, -0.1, lat, lng), 3);
        // One degree of latitude at the equator comes to about 111.19 km, which matches an Earth
        // radius near 6371 km (6371 × π / 180 ≈ 111.195).
        Assert.Equal(111.19, GeoHelper.DistanceKm(0, 0, 1, 0), 1);
    }

    [Fact]
    public void FormattersWriteShortExponentAndBritishDate()
    {
        // The default precision is two decimals. The exponent carries its sign and has no leading
        // zeros.
        Assert.Equal("1.23E+4", NumberFormatter.FormatScientific(12345));
        Assert.Equal("1.2E-3", NumberFormatter.FormatScientific(0.0012, 1));
        // The day comes before the month, and hours run on a 24-hour clock.
        Assert.Equal("05/03/2024 14:07:09", DateTimeFormatter.ConvertDateToBritishCulture(new DateTime(2024, 3, 5, 14, 7, 9)));
    }

    /// <summary>
    /// The type refers to itself, so a shallow copy and a deep clone can be told apart by whether
    /// Next is the same object.
    /// </summary>
    class Node { public string Name { get; set; } public Node Next { get; set; } }

    [Fact]
    public void PropertyCopierCopiesAndClones()
    {
        var source = new Node { Name = "a", Next = new Node { Name = "b" } };
        var copy = new Node();
        // CopyProperties copies references, so the nested Next is shared between source and copy.
        PropertyCopier.CopyProperties(source, copy);
        Assert.Same(source.Next, copy.Next);
        // JSON cloning builds new nested objects and keeps their values.
        var clone = PropertyCopier.DeepCloneJson(source);
        Assert.NotSame(source.Next, clone.Next);
        Assert.Equal("b", clone.Next.Name);
        Assert.Equal("b", PropertyCopier.DeepCopyJsonDotNet(source).Next.Name);
        Assert.Throws<ArgumentNullException>(() => PropertyCopier.CopyProperties(null, copy));
    }

    [Fact]
    public void EnumerableExtensionsFindNullsDuplicatesAndDifferences()
    {
        Assert.False(new string[] { null, null }.AnyNotNull());
        Assert.False(((string[])null).AnyNotNull());
        // By default entries are trimmed and compared without case, so "a" and " A " count as
        // duplicates.
        Assert.True(new[] { "a", " A " }.HasDuplicates());
        Assert.False(new[] { "a", "A" }.HasDuplicates(caseInsensitive: false));
        // Blank and empty entries are not counted as duplicates of each other.
        Assert.False(new[] { "a", " ", "" }.HasDuplicates());
        Assert.True(new[] { "a", "a", "b" }.HasDifferences());
        // Nulls are skipped when looking for differences, so two equal values around a null count
        // as all the same.
        Assert.False(new[] { "a", null, "a" }.HasDifferences());
    }
}
