using System.Buffers.Binary;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics.Imaging;

namespace Acheron;

/// An image that draws wherever a view of the active platform draws one. A vector
/// image is the source text, so each draws at the resolution it is shown at and recolors
/// without rasterizing; a raster image keeps its pixels or its file's data and re-decodes
/// only to draw at a resolution the source does not already cover.
[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "NotAccessedField.Local")]
public class Image
{
    /// The text of an SVG image, when this is one.
    internal readonly string svgText;

    /// The encoded file data of a raster image that decodes from its file.
    internal readonly byte[] data;

    /// The decoded pixel bytes of a raster image, four per pixel, row by row.
    internal readonly byte[] rgba;

    public readonly Size size;
    public readonly bool isTemplate;

    private BitmapImage bitmap;
    private Image variant;

    /// The drawings made so far, by tint and drawn pixel size.
    private readonly Dictionary<(Windows.UI.Color?, (int, int)?), ImageSource> drawings = [];

    /// An image drawn from a file: an SVG image's text, or a raster image's encoded data,
    /// measuring <paramref name="scale"/> of its own pixels per point.
    private Image(
        string svgText,
        byte[] data,
        double scale,
        Size size,
        bool isTemplate)
    {
        this.svgText = svgText;
        this.data = data;
        this.scale = scale;
        this.size = size;
        this.isTemplate = isTemplate;
    }

    /// An image drawn from bitmap pixels. <paramref name="scale"/> is how many pixels one
    /// point occupies; the image occupies <paramref name="size"/> in points.
    internal Image(
        byte[] rgba,
        int pixelWidth,
        int pixelHeight,
        double scale,
        Size size,
        bool isTemplate)
    {
        this.rgba = rgba;
        this.pixelWidth = pixelWidth;
        this.pixelHeight = pixelHeight;
        this.scale = scale;
        this.size = size;
        this.isTemplate = isTemplate;
    }
    internal readonly int pixelWidth;
    internal readonly int pixelHeight;

    /// How many of the image's own pixels one point measures.
    internal readonly double scale;

    /// The proportions of the image — its height over its width. Named like UIKit's, so
    /// sizing code reads the same whichever side of an abstraction it stands on.
    public double ratio =>
        size.Height / size.Width;

    /// The image's own pixel size: the pixels themselves when this image keeps them, or
    /// for one decoded from its file data its size at its scale. Null for an SVG image,
    /// whose pixels are the platform's to choose.
    internal Size? naturalPixels =>
        rgba != null ? new Size(pixelWidth, pixelHeight) : data is null ? (Size?)null : new Size(size.Width * scale, size.Height * scale);

    /// The same image drawn in the given mode. A vector image shares its text and a raster
    /// one its pixels; only their template rendering differs. The variant links back, so
    /// switching back to a mode an image has used shares the image that did the drawing.
    public Image withRenderingMode(bool template)
    {
        if (template == isTemplate)
            return this;
        if (variant is null)
        {
            variant = rgba != null
                ? new Image(rgba, pixelWidth, pixelHeight, scale, size, template)
                : new Image(svgText, data, scale, size, template);
            variant.variant = this;
        }
        return variant;
    }

    /// The drawing of this image in a tint. A view draws at the size its content asks, so a
    /// raster image decodes once per drawn resolution - recoloring is a per-pixel pass, which
    /// keeps alpha.
    internal ImageSource source(Windows.UI.Color? tint, (int width, int height)? drawn = null)
    {
        // A tint only changes a template image's drawing, so a plain image keys every tint under
        // null and keeps one drawing per size.
        var key = (isTemplate ? tint : null, drawn);

        if (drawings.TryGetValue(key, out var source))
            return source;

        // An image asks to be drawn only at the size its view draws it, so the drawings are
        // bounded: a button that lays out at differing sizes does not decode one per rectangle.
        if (drawings.Count >= 6)
            drawings.Remove(drawings.Keys.First());

        return drawings[key] = draw(tint, drawn);
    }

    /// The drawing of this image in a tint: a vector image is its text with the tint written
    /// over it; a template raster image re-colors its own pixels, keeping each one's alpha.
    /// Drawn at the size a view asks, or at the image's own resolution when it asks none.
    private ImageSource draw(Windows.UI.Color? tint, (int width, int height)? drawn)
    {
        if (rgba != null)
        {
            // The canvas is the pixel size the image is drawn at, so an image draws at the
            // size its view asks for; resampling scales its pixels to that size.
            var pixels = new WriteableBitmap(
                drawn is var (width, _) ? width : pixelWidth,
                drawn is var (_, height) ? height : pixelHeight);
            // With no drawn size the pixels are cloned, so tinting below never writes into the
            // kept rgba bytes that other drawings and the variant share.
            var data = drawn is var (drawnWidth, drawnHeight)
                ? ImageRenderer.resample(rgba, pixelWidth, pixelHeight, drawnWidth, drawnHeight)
                : (byte[])rgba.Clone();
            if (isTemplate && tint is { } color)
                for (var i = 0; i < data.Length; i += 4)
                {
                    // Premultiplied: scale each color by the pixel's own alpha.
                    var alpha = data[i + 3];
                    // Bytes are laid out blue, green, red, alpha. A worked case: tint red 200 at
                    // alpha 128 gives 200 * 128 / 255 = 100, so a half-transparent pixel carries
                    // half the color.
                    data[i] = (byte)(color.B * alpha / 255);
                    data[i + 1] = (byte)(color.G * alpha / 255);
                    data[i + 2] = (byte)(color.R * alpha / 255);
                }
            using (var stream = pixels.PixelBuffer.AsStream())
                stream.Write(data);
            // Invalidate is what makes the view pick up the bytes just written to the pixel
            // buffer.
            pixels.Invalidate();
            return pixels;
        }
        if (svgText is not null)
        {
            var source = new SvgImageSource();
            // Without a drawn size the platform chooses the rasterizing resolution itself.
            if (drawn is var (width, height))
                (source.RasterizePixelWidth, source.RasterizePixelHeight) = (width, height);
            var text = isTemplate && tint is { } color ? tinted(svgText, color) : svgText;
            // Assigning the source text rasterizes it asynchronously; the image appears
            // once the platform has decoded the text and redraws this view.
            source.SetSourceAsync(new MemoryStream(Encoding.UTF8.GetBytes(text)).AsRandomAccessStream());
            return source;
        }
        if (isTemplate && tint is { } tintColor)
        {
            // A template raster draws with its own pixel dimensions, which are not the
            // point size when the file name's suffix scaled it: the canvas is the image's
            // resolution, not its size in points.
            var target = new WriteableBitmap(
                (int)Math.Round(size.Width * scale),
                (int)Math.Round(size.Height * scale));
            // The canvas is returned at once and fill writes its pixels later, once decoding
            // completes.
            fill(target, data, tintColor);
            return target;
        }
        // An untinted raster at a requested size decodes fresh each time; the drawings cache in
        // source is what keeps it to once per size.
        if (drawn is var (decodeWidth, decodeHeight))
        {
            var bitmap = new BitmapImage { DecodePixelType = DecodePixelType.Physical,
                                           DecodePixelWidth = decodeWidth,
                                           DecodePixelHeight = decodeHeight };
            bitmap.SetSourceAsync(new MemoryStream(data).AsRandomAccessStream());
            return bitmap;
        }
        // The full-resolution bitmap is kept apart from the drawings, so it outlives their
        // eviction and decodes only once per image.
        if (this.bitmap is not null)
            return this.bitmap;

        var original = new BitmapImage();
        // Setting the source is what decodes the data; the view invalidates when it
        // finishes, so the returned image fills in as soon as the pixels arrive.
        original.SetSourceAsync(new MemoryStream(data).AsRandomAccessStream());
        return this.bitmap = original;
    }

    /// The SVG text worded to draw in a color: every fill, every stroke, and every gradient
    /// stop that is not "none" takes it, and the root takes it as its fill when it declares
    /// none of its own.
    private static string tinted(string svg, Windows.UI.Color color)
    {
        // A worked case: red 255, green 128, blue 0 writes "#FF8000". The tint's alpha is left out
        // here; the view applies it as opacity.
        var hex = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        // The inner pass rewrites attribute and style values alike, matching `fill="..."` and
        // `fill: ...`, including rgb() and rgba() forms; the outer pass adds a root fill only
        // where the svg tag has none, so unfilled shapes also take the tint.
        return System.Text.RegularExpressions.Regex.Replace(
            System.Text.RegularExpressions.Regex.Replace(svg,
                @"(\b(?:fill|stroke|stop-color)\s*(?:=\s*""|:\s*))(?!none\b)(?:rgba?\([^)]*\)|[^"";}\s]+)",
                "${1}" + hex),
            @"<svg\b(?![^>]*\sfill=)", "<svg fill=\"" + hex + "\"");
    }

    /// Re-colors a decoded raster image: its pixels form the target's canvas, the tint
    /// replaces each pixel's color, and each pixel keeps its own alpha.
    private static async Task fill(WriteableBitmap target, byte[] data, Windows.UI.Color tint)
    {
        var decoder = await BitmapDecoder.CreateAsync(new MemoryStream(data).AsRandomAccessStream());
        var pixels = (await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8,
                                                      BitmapAlphaMode.Premultiplied,
                                                      new BitmapTransform(),
                                                      ExifOrientationMode.IgnoreExifOrientation,
                                                      ColorManagementMode.DoNotColorManage)).DetachPixelData();
        // Same premultiplied recoloring as in draw: blue, green, red scaled by each pixel's alpha,
        // with alpha left as it is.
        for (var i = 0; i < pixels.Length; i += 4)
        {
            // Premultiplied: scale each color by the pixel's own alpha.
            var alpha = pixels[i + 3];
            pixels[i] = (byte)(tint.B * alpha / 255);
            pixels[i + 1] = (byte)(tint.G * alpha / 255);
            pixels[i + 2] = (byte)(tint.R * alpha / 255);
        }
        using (var stream = target.PixelBuffer.AsStream())
            await stream.WriteAsync(pixels);
        target.Invalidate();
    }

    private static readonly string folder = Path.Combine(AppContext.BaseDirectory, "assets", "images");

    /// Named images, decoded once and kept; a vector image's text is small, and a raster
    /// image's data is what the image draws from, re-decoding only to another size.
    private static readonly Dictionary<string, Image> images = [];

    /// The index of named images: each name's file in the bundle, whether it draws in a
    /// tint, and how many of its own pixels one point occupies. A name for one platform
    /// is listed as that name with "~windows" or "~linux" appended; the active platform's
    /// file is preferred, and names common to both share one listing.
    private static readonly Lazy<Dictionary<string, Entry>> index = new(() =>
    {
        // A missing or unreadable index leaves an empty one, so every named lookup then answers
        // null instead of throwing. Malformed JSON is not caught here.
        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, Entry>>(
                       File.ReadAllText(Path.Combine(folder, "index.json"))) ??
                   [];
        }
        catch (IOException)
        {
            return [];
        }
    });

    private static readonly string platform = OperatingSystem.IsLinux() ? "~linux" : "~windows";

    /// The named image of a given name, or null when the bundle has none.
    public static Image named(string name)
    {
        // Names are cached by the name asked for, not by the platform-suffixed key that matched.
        if (images.TryGetValue(name, out var image))
            return image;
        // The platform-specific entry, such as "name~linux", wins; the plain name is the fallback.
        if (!index.Value.TryGetValue(name + platform, out var entry) &&
            !index.Value.TryGetValue(name, out entry))
            return null;
        var file = Path.Combine(folder, entry.file);
        // An index entry whose file is absent answers null and is not cached, so it is looked up
        // again on the next call.
        if (!File.Exists(file))
            return null;
        // A vector image keeps its text, which every drawing draws from independently; a
        // raster image keeps its data, so a resolution the source does not cover decodes
        // once rather than on every draw.
        image = entry.file.EndsWith(".svg") ? svg(File.ReadAllText(file), entry.template)
                                            : png(File.ReadAllBytes(file), entry.scale, entry.template);
        return images[name] = image;
    }

    public static Image svg(
        string text,
        bool template = true) =>
        new(text, data: null, scale: 1, svgSize(text), template);

    /// A raster image from its file's data; the pixel dimensions the file records are in
    /// pixels, so the point size is those over the file name's scale.
    private static Image png(
        byte[] data,
        int scale,
        bool template)
    {
        // A PNG file keeps its width and height as big-endian 32-bit integers at bytes 16 and 20,
        // inside the IHDR chunk that follows the 8-byte signature. A worked case: 48 by 48 pixels
        // at scale 2 gives a 24 by 24 point size.
        const int pixelsAt = 16;
        double width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pixelsAt));
        double height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pixelsAt + 4));
        return new Image(null, data, scale,
                         new Size(width / scale, height / scale),
                         template);
    }

    /// The size an SVG image proposes for itself: its declared width and height when it
    /// declares both, otherwise its viewBox's width and height, otherwise no size at all.
    private static Size svgSize(string text)
    {
        // Only plain numeric width and height count; a value with a unit, such as "24px", fails
        // the match, and the size then falls back to the viewBox.
        var width = Regex.Match(text, "<svg\\b[^>]*?\\swidth=\"([\\d.]+)\"");
        var height = Regex.Match(text, "<svg\\b[^>]*?\\sheight=\"([\\d.]+)\"");
        if (width.Success && height.Success)
            return new Size(number(width.Groups[1].Value), number(height.Groups[1].Value));

        // The first two viewBox numbers, the origin, are skipped; the third and fourth are the
        // width and height. With neither a size nor a viewBox the size is 0 by 0.
        var viewBox = Regex.Match(text, @"viewBox=""\s*[-\d.]+[\s,]+[-\d.]+[\s,]+([\d.]+)[\s,]+([\d.]+)");
        return !viewBox.Success
            ? new Size(0, 0)
            : new Size(number(viewBox.Groups[1].Value), number(viewBox.Groups[2].Value));
    }

    /// <summary>
    /// The invariant culture keeps "1.5" parsing the same whatever the user's locale.
    /// </summary>
    private static double number(string text) =>
        double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

    private static readonly Dictionary<string, Image> cache = [];
    private static readonly Dictionary<string, List<Action<Image>>> listeners = [];
    private static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(15) };
    private static readonly Lazy<string> cacheDirectory = new(() =>
    {
        // Where downloads are kept: the platform's cache folder, so the operating system
        // owns their lifetime and the app has nothing to clean up.
        var directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                                      Environment.SpecialFolderOption.DoNotVerify),
            AppDomain.CurrentDomain.FriendlyName, "Caches", "acheron-images");
        Directory.CreateDirectory(directory);
        return directory;
    });

    /// <summary>
    /// The file name is the URL's MD5 as 32 lowercase hex characters, so any URL maps to a valid
    /// name and the same URL finds the same file across runs.
    /// </summary>
    private static string cacheFile(string url) =>
        Path.Combine(cacheDirectory.Value, Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(url))));

    /// Loads the image at a URL and delivers it on the main queue. The cached file answers
    /// for URLs seen before - also across runs - and a download is written there for the
    /// rest; the callback's image is the one to display.
    public static void loadImage(
        string url,
        Action<Image> alreadyLoaded,
        Action willLoad,
        Action<Image> finishedLoading)
    {
        // Only successful loads enter the cache, so a failed URL is fetched again on its next
        // request.
        if (cache.TryGetValue(url, out var image))
        {
            alreadyLoaded(image);
            return;
        }
        willLoad();
        // Concurrent requests for one URL share a single fetch; later callers only queue their
        // callback.
        if (listeners.TryGetValue(url, out var callbacks))
        {
            callbacks.Add(finishedLoading);
            return;
        }
        listeners[url] = [finishedLoading];
        _ = Task.Run(async () =>
        {
            var file = cacheFile(url);
            // A cached file that no longer decodes falls through to a fresh download.
            var loaded = File.Exists(file) ? await decode(await File.ReadAllBytesAsync(file)) : null;
            if (loaded is null)
                try
                {
                    var bytes = await client.GetByteArrayAsync(url);
                    loaded = await decode(bytes);
                    // Only data that decodes is written to disk, so the cache never holds a file
                    // that fails to decode.
                    if (loaded is not null)
                        await File.WriteAllBytesAsync(file, bytes);
                }
                catch (Exception) { }
            // The listeners and the cache are changed only on the main queue, the same thread
            // loadImage runs on.
            DispatchQueue.main.async(() =>
            {
                listeners.Remove(url, out var waiting);
                if (loaded is null)
                    return;
                cache[url] = loaded;
                foreach (var callback in waiting ?? [])
                    callback(loaded);
            });
        });
    }

    /// <summary>
    /// Both callbacks are the same action, so the caller hears once whether the image was cached or
    /// downloaded.
    /// </summary>
    public static void loadImage(
        string url,
        Action<Image> complete) =>
        loadImage(url, complete, () => { }, complete);

    /// A downloaded image's file decoded into a raster image of its pixel size, or null
    /// when the data is not an image the platform decodes.
    public static async Task<Image> decode(byte[] data)
    {
        try
        {
            var decoder = await BitmapDecoder.CreateAsync(new MemoryStream(data).AsRandomAccessStream());
            // Decoded images are kept as file data at scale 1, so their size in points equals
            // their oriented pixel size.
            return new Image(null, data, 1,
                             new Size(decoder.OrientedPixelWidth, decoder.OrientedPixelHeight),
                             false);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// A named image's placement in the bundle: its file, whether it draws in a tint, and
    /// how many of its own pixels one point occupies, as the index in the images folder
    /// lists it.
    private record Entry(string file, bool template, int scale);
}
