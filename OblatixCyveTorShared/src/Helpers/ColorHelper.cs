using System.Drawing;

namespace Oblatix.CyveTor.Shared.Helpers;

public static class ColorHelper
{
    /// <summary>
    /// The colour as six hex digits, "RRGGBB".
    /// </summary>
    public static string ToRgbString(this Color color) => $"{color.R:X2}{color.G:X2}{color.B:X2}";

    public static Color RgbValuesToColor(int red, int green, int blue) => Color.FromArgb(red, green, blue);
}

public static class RandomColorGenerator
{
    /// <summary>
    /// A colour that the text always gets: its hue made from the text, fully saturated and of
    /// middle lightness.
    /// </summary>
    public static Color GetRandomColor(string? text)
    {
        var hue = (text ?? "").Aggregate(17, (hash, c) => unchecked(hash * 31 + c)) & 0x7FFFFFFF;
        var (sector, fraction) = (hue % 360 / 60, hue % 360 % 60 / 60.0);
        var (up, down) = ((int)(200 * fraction) + 40, (int)(200 * (1 - fraction)) + 40);
        return sector switch
        {
            0 => Color.FromArgb(240, up, 40),
            1 => Color.FromArgb(down, 240, 40),
            2 => Color.FromArgb(40, 240, up),
            3 => Color.FromArgb(40, down, 240),
            4 => Color.FromArgb(up, 40, 240),
            _ => Color.FromArgb(240, 40, down)
        };
    }
}
