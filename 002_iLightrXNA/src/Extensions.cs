/*
 * Converts a WPF color to an XNA color by premultiplying alpha: R 200 with A 128 becomes 100.
 */
using Microsoft.Xna.Framework;
using MSGraphicsColor = System.Windows.Media.Color;




public static class Extensions {
    public static Color ToXnaColor(this MSGraphicsColor color) {
        return new Color((int) (color.R * (color.A / 255f)), (int) (color.G * (color.A / 255f)), (int) (color.B * (color.A / 255f)), color.A);
    }
}
