// Stand-in for the CommunityToolkit.Maui.Core colour extensions that the generated MAUI extension code
// in BrateNex/src/Microsoft calls (the package is not served here).
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ColorExtensions
    {
        public static Color WithRed(this Color color, double red) => new((float)red, color.Green, color.Blue, color.Alpha);
        public static Color WithGreen(this Color color, double green) => new(color.Red, (float)green, color.Blue, color.Alpha);
        public static Color WithBlue(this Color color, double blue) => new(color.Red, color.Green, (float)blue, color.Alpha);
    }
}

namespace Microsoft.Maui.Controls
{
    // The generated code sets TextColor through ITextStyle, which MAUI 10 declares read-only.
    public interface ITextStyle : Microsoft.Maui.ITextStyle
    {
        new Color TextColor { get; set; }
    }
}
