/*
 * Maps the Windows imaging API onto SkiaSharp. BitmapDecoder.CreateAsync buffers the whole stream,
 * probes it with an SKCodec, and keeps the bytes, the image info and the EXIF origin. Its pixel
 * methods then decode on a worker thread and convert the result through BitmapPixels.read into the
 * requested byte layout. BitmapEncoder holds one frame from SetPixelData or SetSoftwareBitmap and
 * encodes it as PNG or JPEG only when FlushAsync runs. BitmapPixels.orient redraws a bitmap
 * upright for a given EXIF origin.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    //
    // The decoder behind BitmapDecoder: the stream is read into memory and SkiaSharp's
    // codecs decode it; EXIF orientation turns the picture upright.
    //
    internal sealed partial class BitmapDecoder
    {
        /// <summary>
        /// The complete encoded file; later decoding works from these bytes, so the source stream
        /// is never read again.
        /// </summary>
        private readonly byte[] data;
        private readonly SKImageInfo info;
        private readonly SKEncodedOrigin origin;

        private BitmapDecoder(byte[] data, SKImageInfo info, SKEncodedOrigin origin)
        {
            this.data = data;
            this.info = info;
            this.origin = origin;
        }

        public static async Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            using var buffer = new MemoryStream();
            var input = stream.AsStreamForRead();
            await input.CopyToAsync(buffer);
            var data = buffer.ToArray();
            // The codec only supplies the header info and the origin and is disposed before
            // returning; a null codec means SkiaSharp recognises no format in the bytes.
            using var codec = SKCodec.Create(new SKMemoryStream(data))
                ?? throw new COMException("No decoder for this image.", unchecked((int)0x88982F50));
            return new BitmapDecoder(data, codec.Info, codec.EncodedOrigin);
        }

        /// <summary>
        /// True for the four EXIF origins that swap width and height, the same set that orient
        /// treats as a rotation.
        /// </summary>
        private bool rotated => origin is SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop
            or SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;

        public Task<PixelDataProvider> GetPixelDataAsync(BitmapPixelFormat format, BitmapAlphaMode alpha,
            BitmapTransform transform, ExifOrientationMode exif, ColorManagementMode color) =>
            Task.Run(() =>
            {
                // Only RespectExifOrientation turns the picture upright; every other mode passes
                // false.
                using var bitmap = decode(exif == ExifOrientationMode.RespectExifOrientation, transform);
                return new PixelDataProvider(BitmapPixels.read(bitmap, format, alpha));
            });

        public Task<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat format, BitmapAlphaMode alpha) =>
            Task.Run(() =>
            {
                // Always respects EXIF orientation and passes a transform whose scaled width and
                // height are both zero.
                using var bitmap = decode(true, new BitmapTransform());
                return new SoftwareBitmap(format, bitmap.Width, bitmap.Height, alpha,
                    BitmapPixels.read(bitmap, format, alpha));
            });
    }

    internal sealed class BitmapTransform
    {
        public uint ScaledWidth { get; set; }
        public uint ScaledHeight { get; set; }
    }

    internal sealed class PixelDataProvider
    {
        private byte[] pixels;

        internal PixelDataProvider(byte[] pixels) => this.pixels = pixels;

        /// <summary>
        /// Hands the array to the caller and keeps an empty one, so a second call returns zero
        /// bytes.
        /// </summary>
        public byte[] DetachPixelData()
        {
            var detached = pixels;
            pixels = Array.Empty<byte>();
            return detached;
        }
    }

    internal sealed class SoftwareBitmap
    {
        /// <summary>
        /// Read directly by BitmapEncoder.SetSoftwareBitmap, which stores this same array
        /// reference.
        /// </summary>
        internal readonly byte[] pixels;

        internal SoftwareBitmap(BitmapPixelFormat format, int width, int height,
            BitmapAlphaMode alpha, byte[] pixels)
        {
            BitmapPixelFormat = format;
            PixelWidth = width;
            PixelHeight = height;
            BitmapAlphaMode = alpha;
            this.pixels = pixels;
        }

        public BitmapPixelFormat BitmapPixelFormat { get; }
        public BitmapAlphaMode BitmapAlphaMode { get; }
        public int PixelWidth { get; }
        public int PixelHeight { get; }
    }

    // The option values BitmapEncoder.CreateAsync gets wrapped in:
    // a value and what it is, Windows' property set.
    //
    internal sealed class BitmapTypedValue
    {
        public BitmapTypedValue(object value, Windows.Foundation.PropertyType type)
        {
            Value = value;
            Type = type;
        }

        public object Value { get; }
        public Windows.Foundation.PropertyType Type { get; }
    }

    internal sealed class BitmapPropertySet : global::System.Collections.Generic.Dictionary<string, BitmapTypedValue>
    {
    }

    //
    // The encoders behind BitmapEncoder: SkiaSharp writes PNG and JPEG; any other
    // encoder id has no encoder here.
    //
    internal sealed class BitmapEncoder
    {
        private readonly SKEncodedImageFormat format;
        private readonly int quality;
        private readonly IRandomAccessStream stream;
        /// <summary>
        /// Holds the last frame that was set; a later SetPixelData or SetSoftwareBitmap replaces
        /// it, and FlushAsync throws if none was set.
        /// </summary>
        private (BitmapPixelFormat format, BitmapAlphaMode alpha, int width, int height, byte[] pixels)? frame;

        private BitmapEncoder(SKEncodedImageFormat format, int quality, IRandomAccessStream stream)
        {
            this.format = format;
            this.quality = quality;
            this.stream = stream;
        }

        public static Task<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream) =>
            CreateAsync(encoderId, stream, Array.Empty<global::System.Collections.Generic.KeyValuePair<string, BitmapTypedValue>>());

        public static Task<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream,
            global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, BitmapTypedValue>> options)
        {
            SKEncodedImageFormat format;
            if (encoderId == JpegEncoderId)
            {
                format = SKEncodedImageFormat.Jpeg;
            }
            else if (encoderId == PngEncoderId)
            {
                format = SKEncodedImageFormat.Png;
            }
            else
            {
                throw new COMException("No encoder for this format.", unchecked((int)0x88982F50));
            }
            // Only a float value under the key ImageQuality is used. A missing key, or a value of
            // another type such as double, falls back to 0.9.
            float quality = options.FirstOrDefault(option => option.Key == "ImageQuality").Value?.Value is float value
                ? value
                : 0.9f;
            // The quality is clamped to 0..1 and scaled to Skia's 0..100 range: 0.9 gives 90, 1.5
            // gives 100 and -0.2 gives 0.
            return Task.FromResult(new BitmapEncoder(format, (int)Math.Round(Math.Clamp(quality, 0f, 1f) * 100), stream));
        }

        public void SetPixelData(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, uint width, uint height,
            double dpiX, double dpiY, byte[] pixels) =>
            frame = (pixelFormat, alphaMode, (int)width, (int)height, pixels);

        public void SetSoftwareBitmap(SoftwareBitmap bitmap) =>
            frame = (bitmap.BitmapPixelFormat, bitmap.BitmapAlphaMode, bitmap.PixelWidth, bitmap.PixelHeight, bitmap.pixels);

        public async Task FlushAsync()
        {
            var (pixelFormat, alphaMode, width, height, pixels) = frame
                ?? throw new InvalidOperationException("No pixels to encode.");
            // Any pixel format other than Rgba8 is encoded as BGRA. Both layouts use four bytes
            // per pixel, which the row stride of width * 4 below depends on.
            var colorType = pixelFormat == BitmapPixelFormat.Rgba8 ? SKColorType.Rgba8888 : SKColorType.Bgra8888;
            // Straight maps to unpremultiplied, Ignore to opaque, and every other mode to
            // premultiplied.
            var alpha = alphaMode switch
            {
                BitmapAlphaMode.Straight => SKAlphaType.Unpremul,
                BitmapAlphaMode.Ignore => SKAlphaType.Opaque,
                _ => SKAlphaType.Premul,
            };
            // Pinning keeps the managed array from moving while Skia reads it through its raw
            // address; the finally block frees the handle even if encoding throws.
            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            byte[] encoded;
            try
            {
                using var image = SKImage.FromPixels(new SKImageInfo(width, height, colorType, alpha),
                    handle.AddrOfPinnedObject(), width * 4);
                using var data = image.Encode(format, quality);
                encoded = data.ToArray();
            }
            finally
            {
                handle.Free();
            }
            // The encoded bytes are written only after the pin is released, so no pinned buffer is
            // held across the awaits.
            var output = stream.AsStreamForWrite();
            await output.WriteAsync(encoded);
            await output.FlushAsync();
        }

        public static Guid PngEncoderId { get; } = new("27949969-876a-41d7-9447-568f6a35a4dc");
        public static Guid JpegEncoderId { get; } = new("1a34f5c1-4a5a-46dc-b644-1f4567e7a676");
    }

    internal static class BitmapPixels
    {
        public static byte[] read(SKBitmap bitmap, BitmapPixelFormat format, BitmapAlphaMode alpha)
        {
            // Every alpha mode other than Straight, including Ignore, asks for premultiplied
            // pixels here.
            var colorType = format == BitmapPixelFormat.Rgba8 ? SKColorType.Rgba8888 : SKColorType.Bgra8888;
            var alphaType = alpha == BitmapAlphaMode.Straight ? SKAlphaType.Unpremul : SKAlphaType.Premul;
            // When the decoded bitmap already has the requested color and alpha types, its bytes
            // are returned without a conversion pass.
            if (bitmap.ColorType == colorType && bitmap.AlphaType == alphaType)
            {
                return bitmap.Bytes;
            }
            using var converted = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, colorType, alphaType));
            using var pixels = bitmap.PeekPixels();
            // ReadPixels converts between color and alpha types while copying into the new
            // bitmap's memory; a false return means Skia could not perform that conversion.
            if (!pixels.ReadPixels(converted.Info, converted.GetPixels(), converted.RowBytes))
            {
                throw new COMException("Pixel conversion failed.", unchecked((int)0x88982F80));
            }
            return converted.Bytes;
        }

        public static SKBitmap orient(SKBitmap source, SKEncodedOrigin origin)
        {
            // For TopLeft the same bitmap comes back. For every other origin the source is
            // disposed and a new bitmap is returned, so the caller owns the result and must not
            // use the argument again.
            if (origin == SKEncodedOrigin.TopLeft)
            {
                return source;
            }
            var rotate = origin is SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop
                or SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;
            // Rotated origins swap the dimensions: a 400 x 300 source with origin RightTop
            // produces a 300 x 400 target.
            var width = rotate ? source.Height : source.Width;
            var height = rotate ? source.Width : source.Height;
            var target = new SKBitmap(new SKImageInfo(width, height, source.ColorType, source.AlphaType));
            using (var canvas = new SKCanvas(target))
            {
                // Each matrix maps a source point (x, y) into the target. For RightTop, x' = width
                // - y and y' = x, a quarter turn clockwise; for TopRight, x' = width - x, a
                // horizontal mirror.
                var transform = origin switch
                {
                    SKEncodedOrigin.TopRight => new SKMatrix(-1, 0, width, 0, 1, 0, 0, 0, 1),
                    SKEncodedOrigin.BottomRight => new SKMatrix(-1, 0, width, 0, -1, height, 0, 0, 1),
                    SKEncodedOrigin.BottomLeft => new SKMatrix(1, 0, 0, 0, -1, height, 0, 0, 1),
                    SKEncodedOrigin.LeftTop => new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1),
                    SKEncodedOrigin.RightTop => new SKMatrix(0, -1, width, 1, 0, 0, 0, 0, 1),
                    SKEncodedOrigin.RightBottom => new SKMatrix(0, -1, width, -1, 0, height, 0, 0, 1),
                    SKEncodedOrigin.LeftBottom => new SKMatrix(0, 1, 0, -1, 0, height, 0, 0, 1),
                    _ => SKMatrix.Identity,
                };
                canvas.SetMatrix(transform);
                canvas.DrawBitmap(source, 0, 0);
            }
            source.Dispose();
            return target;
        }
    }
}
