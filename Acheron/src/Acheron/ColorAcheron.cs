/*
 * Builds colors from hex literals and named constants, and adds extensions for alpha, blending and
 * tinting toward white. A second class exposes the named colors and rgb as static members on Color
 * itself.
 */
namespace Acheron;

using Windows.UI;

public static class ColorAcheron {
	/// <summary>Opaque color from a 0xRRGGBB literal.</summary>
	public static Color rgb(uint hex) => Color.FromArgb(255, (byte)(hex >> 16), (byte)(hex >> 8), (byte)hex);

	/// <summary>Color from a 0xRRGGBBAA literal.</summary>
	public static Color rgba(uint hex) => Color.FromArgb((byte)hex, (byte)(hex >> 24), (byte)(hex >> 16), (byte)(hex >> 8));

	public static Color white => Microsoft.UI.Colors.White;
	public static Color black => Microsoft.UI.Colors.Black;
	public static Color clear => Microsoft.UI.Colors.Transparent;

	/// <summary>
	/// Alpha is clamped to 0..1 and then scaled, so 0.5 gives 255 × 0.5 = 127.5, which rounds to
	/// 128.
	/// </summary>
	public static Color alpha(this Color color, double alpha) => Color.FromArgb((byte)Math.Round(255 * Math.Clamp(alpha, 0.0, 1.0)), color.R, color.G, color.B);

	public static Color blend(this Color color, Color other, double amount) {
		// Each channel, alpha included, is interpolated linearly. Amount 0 keeps this color, and 1
		// gives the other. Example: 0 toward 200 at 0.25 gives 50.
		static byte mix(byte a, byte b, double amount) => (byte)Math.Round(a + (b - a) * amount);
		return Color.FromArgb(
			mix(color.A, other.A, amount),
			mix(color.R, other.R, amount),
			mix(color.G, other.G, amount),
			mix(color.B, other.B, amount));
	}

	/// <summary>
	/// Percent is a fraction passed to blend, so 0.5 moves halfway to white.
	/// </summary>
	public static Color tint(this Color color, double percent) => color.blend(Microsoft.UI.Colors.White, percent);
}

/// <summary>The toolkit colours named on Color itself, as callers write them.</summary>
public static class ColorAcheronStatics {
	extension(Color) {
		public static Color white => ColorAcheron.white;
		public static Color black => ColorAcheron.black;
		public static Color clear => ColorAcheron.clear;
		public static Color rgb(uint hex) => ColorAcheron.rgb(hex);
	}
}
