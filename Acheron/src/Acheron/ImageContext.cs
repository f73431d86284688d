/*
 * Wraps a Skia canvas and draws filled and stroked rounded rectangles, ellipses, images and
 * wrapped text onto it. The canvas is either handed in directly or read out of a
 * CanvasDrawingSession through reflection. Text measurement, drawing and glyph rectangles all go
 * through one paragraph split and word-wrap pass, which records each word's character range and x
 * offset on its line. Typefaces are resolved once per family, weight and style into a static cache
 * guarded by a lock, while each SKFont built on them belongs to the caller. Two helpers move
 * pixels between a surface and a byte array in premultiplied BGRA.
 */
using System.Linq;
using SkiaSharp.HarfBuzz;
using Windows.Foundation;

namespace Acheron
{
    // CanvasDrawingSession's work is ordinary SkiaSharp work once the SKCanvas is in hand.
    public class ImageContext
    {
        /// <summary>
        /// Looked up once for the whole process; the session constructor casts whatever this field
        /// holds to SKCanvas.
        /// </summary>
        private static readonly System.Reflection.FieldInfo canvasField = typeof(Microsoft.Graphics.Canvas.CanvasDrawingSession).GetField("_canvas", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        /// <summary>
        /// Static and shared by every instance and thread, so skFont touches it only under a lock;
        /// entries are added but never removed.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, SkiaSharp.SKTypeface> typefaces = new System.Collections.Generic.Dictionary<string, SkiaSharp.SKTypeface>();
        public readonly Microsoft.Graphics.Canvas.CanvasDrawingSession session;
        internal readonly SkiaSharp.SKCanvas canvas;

        internal ImageContext(SkiaSharp.SKCanvas canvas, Microsoft.Graphics.Canvas.CanvasDrawingSession session)
        {
            this.canvas = canvas;
            this.session = session;
        }

        /// <summary>
        /// Lets callers that hold only a session draw with Skia directly on the session's own
        /// canvas.
        /// </summary>
        internal ImageContext(Microsoft.Graphics.Canvas.CanvasDrawingSession session)
            : this((SkiaSharp.SKCanvas)canvasField.GetValue(session), session)
        {
        }

        internal static SkiaSharp.SKColor sk(Windows.UI.Color color) => new SkiaSharp.SKColor(color.R, color.G, color.B, color.A);
        /// <summary>
        /// A Windows Rect is origin plus size, while SKRect is left, top, right, bottom; X 10 and
        /// Width 30 give left 10 and right 40.
        /// </summary>
        internal static SkiaSharp.SKRect sk(Windows.Foundation.Rect rect)
            => new SkiaSharp.SKRect((float)rect.X, (float)rect.Y, (float)(rect.X + rect.Width), (float)(rect.Y + rect.Height));
        /// <summary>
        /// The caller owns the returned paint and disposes it, as every call site here does with
        /// using.
        /// </summary>
        internal static SkiaSharp.SKPaint paint(Windows.UI.Color color, bool stroke = false)
            => new SkiaSharp.SKPaint { Color = sk(color), IsAntialias = true, Style = stroke ? SkiaSharp.SKPaintStyle.Stroke : SkiaSharp.SKPaintStyle.Fill };
        internal static byte[] bytes(SkiaSharp.SKSurface surface, int width, int height)
        {
            // Rows are packed at a stride of width*4 bytes, so a 100x50 surface needs 20000 bytes.
            var pixels = new byte[width * height * 4];
            unsafe
            {
                // Pinning keeps the array in place while native code writes into it through the
                // raw pointer.
                fixed (byte* p = pixels)
                    surface.ReadPixels(new SkiaSharp.SKImageInfo(width, height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul), (System.IntPtr)p, width * 4, 0, 0);
            }
            return pixels;
        }

        /// <summary>The same layout read back: premultiplied BGRA rows of the surface's pixels.</summary>
        internal static SkiaSharp.SKImage image(byte[] pixels, int width, int height)
        {
            unsafe
            {
                // FromPixelCopy copies the bytes, so the array can be unpinned and reused once
                // this returns.
                fixed (byte* p = pixels)
                    return SkiaSharp.SKImage.FromPixelCopy(new SkiaSharp.SKImageInfo(width, height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul), (System.IntPtr)p, width * 4);
            }
        }

        public void fill(Windows.Foundation.Rect rect, Windows.UI.Color color, double cornerRadius = 0)
        {
            // The same radius is used on both axes, and a radius of 0 draws a plain rectangle.
            using (var p = paint(color))
                canvas.DrawRoundRect(sk(rect), (float)cornerRadius, (float)cornerRadius, p);
        }

        public void fillEllipse(Windows.Foundation.Rect rect, Windows.UI.Color color)
        {
            using (var p = paint(color))
                canvas.DrawOval(sk(rect), p);
        }

        public void stroke(Windows.Foundation.Rect rect, Windows.UI.Color color, double lineWidth, double cornerRadius = 0, float[] dash = null)
        {
            using (var p = paint(color, stroke: true))
            {
                p.StrokeWidth = (float)lineWidth;
                // The dash array holds alternating on and off lengths, starting at phase 0.
                if (dash != null) p.PathEffect = SkiaSharp.SKPathEffect.CreateDash(dash, 0);
                canvas.DrawRoundRect(sk(rect), (float)cornerRadius, (float)cornerRadius, p);
            }
        }

        public void draw(Image image, Windows.Foundation.Rect rect, double alpha = 1)
        {
            // Opaque white carries only the opacity; alpha 0.5 gives Math.Round(127.5), which
            // rounds to even and yields 128.
            using (var p = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColors.White.WithAlpha((byte)System.Math.Round(alpha * 255)), IsAntialias = true })
            {
                // SVG text wins over raw pixels and encoded data when an image has more than one.
                if (image.svgText != null)
                {
                    using (var svg = new Svg.Skia.SKSvg())
                    {
                        var picture = svg.FromSvg(image.svgText);
                        // An empty or unparsable SVG is logged, with at most its first 160
                        // characters, and nothing is drawn.
                        if (picture == null || picture.CullRect.Width <= 0 || picture.CullRect.Height <= 0)
                        {
                            Log.print("[ImageContext] Skia refused an SVG: " + image.svgText.Substring(0, System.Math.Min(image.svgText.Length, 160)));
                            return;
                        }
                        var cull = picture.CullRect;
                        // Stretches to fill, like the .png path; the viewBox's own aspect is ignored.
                        float sx = (float)rect.Width / cull.Width, sy = (float)rect.Height / cull.Height;
                        // Save and Restore keep this transform from leaking into later draws on
                        // the same canvas.
                        canvas.Save();
                        canvas.Translate((float)rect.X, (float)rect.Y);
                        canvas.Scale(sx, sy);
                        // Moves the cull rect's top-left corner onto the origin before scaling
                        // applies; a 0,0,24,24 picture drawn into a 48x48 rect is scaled by 2 on
                        // each axis.
                        canvas.Translate(-cull.Left, -cull.Top);
                        canvas.DrawPicture(picture, p);
                        canvas.Restore();
                    }
                    return;
                }
                // Raw pixels win over encoded data; with neither, the image is null, which using
                // allows, and the early return skips drawing.
                using (var skImage = image.rgba != null
                    ? ImageContext.image(image.rgba, image.pixelWidth, image.pixelHeight)
                    : image.data != null ? SkiaSharp.SKImage.FromEncodedData(image.data) : null)
                {
                    if (skImage == null) return;
                    canvas.DrawImage(skImage, sk(rect), new SkiaSharp.SKSamplingOptions(SkiaSharp.SKCubicResampler.Mitchell), p);
                }
            }
        }

        public void draw(string text, Windows.Foundation.Rect rect, Pen pen)
        {
            using (var font = skFont(pen.font))
            using (var p = paint(pen.color))
            using (var shaper = new SkiaSharp.HarfBuzz.SKShaper(font.Typeface))
            {
                float top = 0;
                foreach (var (paragraph, _) in paragraphs(text))
                {
                    // A paragraph whose shaped width fits within rect.Width plus 2 pixels of slack
                    // is drawn as one piece. Otherwise each wrapped line becomes the substring
                    // from its first word's start to its last word's end, which keeps inner
                    // spacing and drops leading and trailing whitespace.
                    var widths = shaper.Shape(paragraph, font).Width <= rect.Width + 2
                        ? new[] { paragraph }
                        : lines(paragraph, font, rect.Width).Select(line => line.runs.Count == 0 ? "" : paragraph[line.runs[0].Item1..line.runs[^1].Item2]);
                    foreach (var piece in widths)
                    {
                        // The first line always draws, even in a rect that is too short. Later
                        // lines stop once they would overflow the height by more than 1 pixel, and
                        // every later paragraph then stops at its first piece because top stays
                        // above 0.
                        if (top > 0 && top + font.Spacing > rect.Height + 1) break;
                        float width = shaper.Shape(piece, font).Width;
                        // Offsets come from the shaped width; in a 100-wide rect a 60-wide piece
                        // starts at 20 when centered and at 40 when right-aligned.
                        float x = pen.textAlignment switch
                        {
                            Microsoft.UI.Xaml.TextAlignment.Center => (float)(rect.Width - width) / 2,
                            Microsoft.UI.Xaml.TextAlignment.Right => (float)rect.Width - width,
                            _ => 0f,
                        };
                        // Blank paragraphs draw nothing but still take one line of vertical space.
                        if (piece.Length > 0)
                            canvas.DrawShapedText(shaper, piece, (float)rect.X + x, (float)rect.Y + top - font.Metrics.Ascent, font, p);
                        top += font.Spacing;
                    }
                }
            }
        }

        public void draw(string text, Windows.Foundation.Rect rect, Pen pen, System.Collections.Generic.IEnumerable<(int, int)> hidden)
        {
            // Spans are half-open and clipped to the text, so (5, 8) hides characters 5, 6 and 7.
            System.Collections.Generic.Dictionary<int, bool> hiddenMap = new();
            foreach (var (start, end) in hidden)
                for (int i = System.Math.Max(0, start); i < System.Math.Min(text.Length, end); i++) hiddenMap[i] = true;
            using (var font = skFont(pen.font))
            using (var p = paint(pen.color))
            using (var shaper = new SkiaSharp.HarfBuzz.SKShaper(font.Typeface))
            {
                foreach (var line in lines(text, font, rect.Width))
                    foreach (var (textIndex, end, runX) in line.runs)
                    {
                        int j = textIndex;
                        while (j < end)
                        {
                            if (hiddenMap.ContainsKey(j)) { j++; continue; }
                            int k = j;
                            while (j < end && !hiddenMap.ContainsKey(j)) j++;
                            // The shift is measured from the word's start, hidden characters
                            // included, so hidden text leaves a gap instead of pulling the rest of
                            // the word left.
                            float hiddenShift = font.MeasureText(text[textIndex..k]);
                            canvas.DrawShapedText(shaper, text[k..j], (float)rect.X + runX + hiddenShift, (float)rect.Y + line.top - font.Metrics.Ascent, font, p);
                        }
                    }
            }
        }

        public static Windows.Foundation.Size textSize(string text, Pen pen, double width)
        {
            using (var font = skFont(pen.font))
            {
                // An empty string still yields one empty paragraph and so one line, which gives
                // width 0 and a height of one line spacing.
                var lines = ImageContext.lines(text, font, width);
                return new Windows.Foundation.Size(
                    System.Math.Ceiling(lines.Count == 0 ? 0 : lines.Max(line => line.width)),
                    System.Math.Ceiling(lines.Count * font.Spacing));
            }
        }

        // The rectangles glyphs occupy: `ranges` are half-open (start, end) spans.
        public static System.Collections.Generic.List<Windows.Foundation.Rect> characterRects(
            string text, Pen pen, Windows.Foundation.Size size, System.Collections.Generic.IEnumerable<(int, int)> ranges)
        {
            using var font = skFont(pen.font);
            var lines = ImageContext.lines(text, font, size.Width);
            var rects = new System.Collections.Generic.List<Windows.Foundation.Rect>();
            foreach (var (from, through) in ranges)
            {
                // The span may lie past the end of the text.
                int lo = System.Math.Clamp(from, 0, text.Length), hi = System.Math.Clamp(through, 0, text.Length);
                // Empty or reversed spans add no rectangles.
                if (hi <= lo) continue;
                foreach (var line in lines)
                    foreach (var (textIndex, end, runX) in line.runs)
                    {
                        // A span gives one rectangle per word it overlaps, and the spaces between
                        // words are never covered; in "ab cd" the span (1, 4) gives pieces 1..2
                        // and 3..4.
                        int a = System.Math.Max(lo, textIndex), z = System.Math.Min(hi, end);
                        if (z <= a) continue;
                        // x is the word's offset plus the measured width of the part before the
                        // span, and each rectangle is one line spacing tall.
                        rects.Add(new Windows.Foundation.Rect(
                            runX + font.MeasureText(text[textIndex..a]), line.top,
                            font.MeasureText(text[a..z]), font.Spacing));
                    }
            }
            return rects;
        }

        // One wrapping pass shared by measurement, drawing, and selection rectangles, so all three
        // agree on where lines break. Each run records its character index in text.
        private static System.Collections.Generic.List<Line> lines(string text, SkiaSharp.SKFont font, double width)
        {
            var lines = new System.Collections.Generic.List<Line>();
            // Each gap between words counts as one space width, however many whitespace characters
            // the text actually has there.
            float space = font.MeasureText(" ");
            foreach (var (paragraph, origin) in paragraphs(text))
            {
                var runs = new System.Collections.Generic.List<(int, int, float)>();
                float right = 0;
                // Each pass skips whitespace, then takes the longest run of characters that are
                // not whitespace as one word.
                for (int index = 0; ;)
                {
                    while (index < paragraph.Length && char.IsWhiteSpace(paragraph[index])) index++;
                    if (index >= paragraph.Length) break;
                    int start = index;
                    while (index < paragraph.Length && !char.IsWhiteSpace(paragraph[index])) index++;
                    float run = font.MeasureText(paragraph[start..index]);
                    // A word goes to a new line only when the current line already holds one, so a
                    // word wider than the limit sits alone and overflows rather than breaking.
                    // With width 100, right 70 and space 5, a 30-wide word makes 105 and wraps.
                    if (runs.Count > 0 && right + space + run > width)
                    {
                        // A line's top is its index across all paragraphs times the font spacing.
                        lines.Add(new Line(lines.Count * font.Spacing, right, runs));
                        runs = new System.Collections.Generic.List<(int, int, float)>();
                        right = 0;
                    }
                    if (runs.Count > 0) right += space;
                    // Adding origin turns paragraph indices into indices into the whole text.
                    runs.Add((origin + start, origin + index, right));
                    right += run;
                }
                // Every paragraph closes with a line, even an empty or all-whitespace one, so
                // blank lines take vertical space.
                lines.Add(new Line(lines.Count * font.Spacing, right, runs));
            }
            return lines;
        }

        // Newlines divide paragraphs before wrapping, so each one is always a line break.
        private static System.Collections.Generic.IEnumerable<(string, int)> paragraphs(string text)
        {
            // Each step adds one for the '\n' that Split removes, so "ab\ncd" yields ("ab", 0) and
            // ("cd", 3); a '\r' stays in the paragraph and wraps as whitespace.
            int origin = 0;
            foreach (var paragraph in text.Split('\n'))
            {
                yield return (paragraph, origin);
                origin += paragraph.Length + 1;
            }
        }

        internal static SkiaSharp.SKFont skFont(Font font)
        {
            // The weight number maps straight onto Skia's weight scale; 700 becomes Bold.
            var style = new SkiaSharp.SKFontStyle((SkiaSharp.SKFontStyleWeight)font.weight.Weight, SkiaSharp.SKFontStyleWidth.Normal,
                font.style == Windows.UI.Text.FontStyle.Italic ? SkiaSharp.SKFontStyleSlant.Italic : SkiaSharp.SKFontStyleSlant.Upright);
            // One typeface per family, weight, and style, shared by all SKFonts that request them.
            string key = $"{font.family.Source}|{font.weight.Weight}|{font.style}";
            SkiaSharp.SKTypeface typeface;
            lock (typefaces)
            {
                if (!typefaces.TryGetValue(key, out typeface))
                {
                    // ms-appx:///<path>#<family> names a bundled font file.
                    int fragment = font.family.Source.IndexOf('#');
                    string path = font.family.Source.StartsWith("ms-appx:///") && fragment > 0
                        ? System.IO.Path.Combine(System.AppContext.BaseDirectory, font.family.Source["ms-appx:///".Length..fragment])
                        : font.family.Source == "Segoe Fluent Icons"
                            ? System.IO.Path.Combine(System.AppContext.BaseDirectory, "Uno.Fonts.Fluent", "Fonts", "uno-fluentui-assets.ttf")
                            : null;
                    // A bundled file is used only if it exists; after that comes a system family
                    // match, then the default typeface.
                    typeface = (path != null && System.IO.File.Exists(path)
                            ? SkiaSharp.SKTypeface.FromFile(path)
                            : null)
                            // "Segoe UI" falls back to the generic sans-serif.
                            ?? SkiaSharp.SKFontManager.Default.MatchFamily(font.family.Source.StartsWith("Segoe UI") ? "sans-serif" : font.family.Source, style) ?? SkiaSharp.SKTypeface.Default;
                    typefaces[key] = typeface;
                }
            }
            // Each call returns a new SKFont that the caller must dispose; only the typeface is
            // shared.
            return new SkiaSharp.SKFont(typeface, (float)font.size) { Subpixel = true, Edging = SkiaSharp.SKFontEdging.SubpixelAntialias };
        }

        /// <summary>
        /// top is the line's y offset from the text's top, width is the x where its last word ends,
        /// and each run is (start, end, x).
        /// </summary>
        private record Line(float top, float width, System.Collections.Generic.List<(int, int, float)> runs);
    }
}
