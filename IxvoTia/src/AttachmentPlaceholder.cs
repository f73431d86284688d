/*
 * Renders and caches a placeholder card image for an attachment, keyed by lowercased extension,
 * whole-number size and light or dark theme. The extension is mapped to a kind by
 * AttachmentKindMitra.fromExtension, and that kind picks a palette built from one base colour and
 * an icon glyph. Drawing lays down a vertical gradient card, then a centred glyph, then a rounded
 * extension chip when the card is big enough. The kind-based overload fills in a representative
 * extension when none is known, so both entry points share one cache and one render path.
 */
using System;
using System.Collections.Generic;

using Acheron;

using Microsoft.UI.Xaml.Media;

using Windows.Foundation;
using Windows.UI.Text;

namespace IxvoTia;

public static class AttachmentPlaceholder {
	static readonly Dictionary<string, Image> cache = new();

	public static Image image(string forExtension, Size size) {
		var ext = forExtension.ToLowerInvariant();
		var isDark = Theme.isDark;
		// Sizes are truncated to int, so 120.7x80 and 120.2x80 share the key "pdf|120x80|d"; the
		// theme letter keeps light and dark renders apart.
		var key = $"{ext}|{(int)size.Width}x{(int)size.Height}|{(isDark ? "d" : "l")}";
		if (cache.TryGetValue(key, out var cached)) return cached;
		var rendered = render(ext, size, isDark);
		// When 64 entries are reached the whole cache is dropped before inserting, so it never
		// holds more than 64 images.
		if (cache.Count >= 64) cache.Clear();
		cache[key] = rendered;
		return rendered;
	}

	public static Image image(AttachmentKind kind, string ext, Size size) {
		// A code kind with no extension becomes "txt", which fromExtension maps to text, so it
		// draws with text's glyph and palette; other kinds with no extension keep "" and the chip
		// reads "File".
		return image(ext.Length == 0 ? defaultExtension(kind) : ext, size);
	}

	static Image render(string ext, Size size, bool isDark) {
		var kind = AttachmentKindMitra.fromExtension(ext);
		var palette = paletteFor(kind, isDark);
		// Cards under 64 on their shorter side get no chip and a larger, centred icon instead.
		var showChip = Math.Min(size.Width, size.Height) >= 64d;
		return ImageRenderer.render(size, context => {
			drawCard(context, size, palette);
			drawIcon(context, size, kind, palette, showChip);
			if (showChip) drawExtensionChip(context, size, ext, palette);
		});
	}

	static void drawCard(ImageContext context, Size size, Palette palette) {
		// Corner radius is 8% of the shorter side, capped at 16: a 100x100 card gets 8, a 240x240
		// card gets 16 rather than 19.2.
		var radius = (float)Math.Min(Math.Min(size.Width, size.Height) * 0.08d, 16d);
		context.fillGradient(new Rect(0, 0, size.Width, size.Height), radius,
			new Point(size.Width / 2d, 0), new Point(size.Width / 2d, size.Height),
			(0f, palette.cardTop), (1f, palette.cardBottom));
	}

	static void drawIcon(ImageContext context, Size size, AttachmentKind kind, Palette palette, bool showChip) {
		// With a chip the glyph is 34% of the shorter side and lifted by 6% of the height to clear
		// the chip; for 240x240 that is size 81.6 moved up 14.4.
		var fontSize = Math.Min(size.Width, size.Height) * (showChip ? 0.34d : 0.5d);
		var dy = showChip ? -size.Height * 0.06d : 0d;
		var font = new Acheron.Font(new FontFamily("Segoe Fluent Icons"), fontSize);
		var pen = new Pen(font, palette.iconTint, Alignment.center);
		// The text rect is 1.2 times the font size tall and starts so the font box is vertically
		// centred before the shift.
		context.draw(glyph(kind), new Rect(0, (size.Height - fontSize) / 2d + dy, size.Width, fontSize * 1.2d), pen);
	}

	static void drawExtensionChip(ImageContext context, Size size, string ext, Palette palette) {
		// An empty extension shows the localised word "File", uppercased with the app locale; real
		// extensions are uppercased invariantly.
		var label = ext.Length == 0 ? "File".localized.ToUpper(Localization.locale) : ext.ToUpperInvariant();
		// Chip text is 13% of the shorter side but never below 11, so a 64x64 card uses 11 instead
		// of 8.32.
		var chipFontSize = Math.Max(11d, Math.Min(size.Width, size.Height) * 0.13d);
		var textPen = new Pen(FontDaltalia.medium(chipFontSize), palette.chipText, Alignment.center, 0.5d);
		var textSize = textPen.size(label);
		var padX = Math.Max(6d, chipFontSize * 0.5d);
		// padY is the full chip height, the text height plus 0.6 of the horizontal padding.
		var padY = textSize.Height + padX * 0.6d;
		var chip = new Rect(Math.Min(size.Width, size.Height) * 0.08d,
			size.Height - Math.Min(size.Width, size.Height) * 0.08d - padY,
			textSize.Width + padX * 2d, padY);
		// Using half the chip height as the corner radius gives the chip pill-shaped ends.
		context.fill(chip, palette.chipFill, padY / 2d);
		context.draw(label, new Rect(chip.X, chip.Y + (chip.Height - textSize.Height) / 2d, chip.Width, textSize.Height), textPen);
	}

	record Palette(Windows.UI.Color cardTop, Windows.UI.Color cardBottom, Windows.UI.Color iconTint, Windows.UI.Color chipFill, Windows.UI.Color chipText);

	static Palette paletteFor(AttachmentKind kind, bool isDark) {
		var color = baseColor(kind);
		// Light mode uses pale blends with white for the card, a darkened icon, and the plain base
		// colour behind white chip text.
		if (!isDark) {
			return new Palette(
				Acheron.ColorAcheron.blend(color, Acheron.ColorAcheron.white, 0.78),
				Acheron.ColorAcheron.blend(color, Acheron.ColorAcheron.white, 0.62),
				Acheron.ColorAcheron.blend(color, Acheron.ColorAcheron.black, 0.25),
				color,
				Acheron.ColorAcheron.white
			);
		}
		return new Palette(
			Acheron.ColorAcheron.blend(color, Acheron.ColorAcheron.black, 0.55),
			Acheron.ColorAcheron.blend(color, Acheron.ColorAcheron.black, 0.7),
			Acheron.ColorAcheron.blend(color, Acheron.ColorAcheron.white, 0.45),
			Acheron.ColorAcheron.blend(color, Acheron.ColorAcheron.white, 0.6),
			Acheron.ColorAcheron.blend(color, Acheron.ColorAcheron.black, 0.55)
		);
	}

	static Windows.UI.Color baseColor(AttachmentKind kind) => kind switch {
		AttachmentKind.image => Acheron.ColorAcheron.rgb(0x4FB3D9),
		AttachmentKind.video => Acheron.ColorAcheron.rgb(0x6E5FBF),
		AttachmentKind.audio => Acheron.ColorAcheron.rgb(0xC257AB),
		AttachmentKind.pdf => Acheron.ColorAcheron.rgb(0xD64545),
		AttachmentKind.document => Acheron.ColorAcheron.rgb(0x3B82F6),
		AttachmentKind.spreadsheet => Acheron.ColorAcheron.rgb(0x2BAE66),
		AttachmentKind.presentation => Acheron.ColorAcheron.rgb(0xE08827),
		AttachmentKind.archive => Acheron.ColorAcheron.rgb(0x7A8290),
		AttachmentKind.code => Acheron.ColorAcheron.rgb(0x14A39A),
		_ => Acheron.ColorAcheron.rgb(0x9098A1),
	};

	/// <summary>
	/// Text shares the document glyph; any kind not listed falls to the last glyph.
	/// </summary>
	static string glyph(AttachmentKind kind) => kind switch {
		AttachmentKind.image => "\uE91B",
		AttachmentKind.video => "\uE714",
		AttachmentKind.audio => "\uE8D6",
		AttachmentKind.pdf => "\uEA90",
		AttachmentKind.document => "\uE8A5",
		AttachmentKind.spreadsheet => "\uE80A",
		AttachmentKind.presentation => "\uE8A1",
		AttachmentKind.archive => "\uE7B8",
		AttachmentKind.code => "\uE943",
		AttachmentKind.text => "\uE8A5",
		_ => "\uE7C3",
	};

	static string defaultExtension(AttachmentKind kind) => kind switch {
		AttachmentKind.image => "jpg",
		AttachmentKind.video => "mp4",
		AttachmentKind.audio => "mp3",
		AttachmentKind.pdf => "pdf",
		AttachmentKind.document => "doc",
		AttachmentKind.spreadsheet => "xls",
		AttachmentKind.presentation => "ppt",
		AttachmentKind.archive => "zip",
		AttachmentKind.code => "txt",
		AttachmentKind.text => "txt",
		_ => "",
	};
}
