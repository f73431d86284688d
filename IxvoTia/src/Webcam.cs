/*
 * Opens a Video4Linux2 capture device, picks a Motion-JPEG or YUYV mode, and streams frames
 * through driver buffers mapped into this process. open runs start, which checks capabilities and
 * asks best for a mode. best walks each format and, through sizes, its frame sizes. start then
 * sets the mode, requests and maps the buffers, queues each and turns streaming on; any failure
 * there disposes the partial state and returns null. next polls, dequeues one filled buffer,
 * copies its bytes into a Frame and hands the buffer back. pixbuf turns a Frame into an image, and
 * Dispose stops streaming, unmaps the buffers and closes the device.
 */
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Acheron;

namespace IxvoTia;

/// <summary>Captures frames from a Video4Linux2 device through memory-mapped
/// driver buffers.</summary>
internal sealed class Webcam : IDisposable
{
    public const uint mjpg = 0x47504a4d;       // V4L2_PIX_FMT_MJPEG, 'MJPG'
    public const uint jpg = 0x4745504a;        // V4L2_PIX_FMT_JPEG, 'JPEG'
    public const uint yuyv = 0x56595559;       // V4L2_PIX_FMT_YUYV, 'YUYV'

    public int width  { get; private set; }
    public int height { get; private set; }
    /// <summary>
    /// The pixel format code the driver confirmed in start, compared against mjpg, jpg and yuyv.
    /// </summary>
    public uint format { get; private set; }

    private const uint captureType = 1;        // V4L2_BUF_TYPE_VIDEO_CAPTURE
    private const uint mmapMemory = 1;
    private const uint discreteSize = 1;
    private const uint captureCapability = 0x00000001;
    private const uint streamingCapability = 0x04000000;
    private const uint deviceCapabilities = 0x80000000;

    private const nuint queryCapabilities = 0x80685600;  // _IOR('V', 0, struct v4l2_capability)
    private const nuint enumerateFormats = 0xc0405602;
    private const nuint setFormat = 0xc0d05605;
    private const nuint requestBuffers = 0xc0145608;
    private const nuint queryBuffer = 0xc0585609;
    private const nuint queueBuffer = 0xc058560f;
    private const nuint dequeueBuffer = 0xc0585611;
    private const nuint streamOn = 0x40045612;
    private const nuint streamOff = 0x40045613;
    private const nuint enumerateSizes = 0xc02c564a;

    // <fcntl.h>
    private const int readWrite = 2;           // O_RDWR
    /// <summary>
    /// With a non-blocking descriptor a dequeue that finds nothing ready fails with EAGAIN
    /// (tryAgain) instead of stalling, and next treats that as no frame.
    /// </summary>
    private const int nonBlocking = 0x0800;    // O_NONBLOCK = O_NDELAY
    /// <summary>
    /// Linux errno values for EINTR and EAGAIN, compared against Marshal.GetLastPInvokeError after
    /// a failed call.
    /// </summary>
    private const int interrupted = 0x4;
    private const int tryAgain = 0xb;

    private readonly int descriptor;
    /// <summary>
    /// One entry per mapped driver buffer, added in driver index order, so the index a dequeue
    /// reports selects its entry directly.
    /// </summary>
    private readonly List<(nint address, nuint length)> buffers = [];
    /// <summary>
    /// Set only after stream-on succeeded, so Dispose sends stream-off only for a stream that was
    /// started.
    /// </summary>
    private bool streaming;
    /// <summary>
    /// Bytes per row as the driver reported it, raised for YUYV when too small; pixbuf uses it to
    /// find the start of each row.
    /// </summary>
    private int stride;

    private Webcam(int descriptor) => this.descriptor = descriptor;

    public static Webcam open(string device)
    {
        int descriptor = native.open(device, readWrite | nonBlocking);
        if (descriptor < 0) {
            Log.print($"Webcam: open {device}: errno {Marshal.GetLastPInvokeError()}");
            return null;
        }
        var camera = new Webcam(descriptor);
        try {
            if (camera.start())
                return camera;
        } catch (Exception e) {
            Log.print("Webcam: " + e.Message);
        }
        // Releases whatever start managed to set up, such as buffers mapped before a later step
        // failed, and closes the descriptor.
        camera.Dispose();
        return null;
    }

    /// <summary>Negotiates the format and maps the driver's buffers.</summary>
    private bool start()
    {
        // Laid out as a v4l2_capability: the capabilities word sits at offset 84 and device_caps
        // at 88.
        var capability = new byte[104];
        if (!control(queryCapabilities, capability))
            return false;
        uint supported = u32(capability, 84); // capabilities; device_caps follows when the driver fills it in
        if ((supported & deviceCapabilities) != 0)
            supported = u32(capability, 88);
        if ((supported & captureCapability) == 0 || (supported & streamingCapability) == 0) {
            Log.print("Webcam: not a streaming capture device");
            return false;
        }

        // Motion-JPEG at the largest size within bounds. Sizes are asked of the
        // driver and the largest one it admits wins over the rest.
        var chosen = best();
        if (chosen is null) {
            Log.print("Webcam: no Motion-JPEG or YUYV mode");
            return false;
        }
        var (pixelFormat, preferredWidth, preferredHeight) = chosen.Value;

        // A v4l2_format whose pixel-format union begins at offset 8: width 8, height 12,
        // pixelformat 16, bytesperline 24.
        var format = new byte[208];
        put(format, 0, captureType);
        put(format, 8, (uint)preferredWidth);
        put(format, 12, (uint)preferredHeight);
        put(format, 16, pixelFormat);
        if (!control(setFormat, format))
            return false;
        // The driver may adjust the requested size, so the values it wrote back are the ones kept;
        // a changed pixel format fails start.
        width  = (int)u32(format, 8);
        height = (int)u32(format, 12);
        this.format = u32(format, 16);
        stride = (int)u32(format, 24);
        if (this.format != pixelFormat || width <= 0 || height <= 0)
            return false;
        // A packed YUYV row takes two bytes per pixel, so a 640-wide frame needs at least 1280
        // bytes per row.
        if (this.format == yuyv && stride < width * 2)
            stride = width * 2;

        var buffer = new byte[20];
        // Asks for four buffers; the driver writes back the count it granted, and fewer than two
        // fails start.
        put(buffer, 0, 4);
        put(buffer, 4, captureType);
        put(buffer, 8, mmapMemory);
        if (!control(requestBuffers, buffer) || u32(buffer, 0) < 2)
            return false;
        uint count = u32(buffer, 0);

        for (uint i = 0; i < count; i++)
        {
            // VIDIOC_QUERYBUF fills in the mapping offset at 64 and the buffer length at 72, which
            // the mmap call below uses.
            byte[] mapping = this.buffer(i);
            if (!control(queryBuffer, mapping))
                return false;
            uint length = u32(mapping, 72);
            nint address = native.mmap(nint.Zero, length, prot,
                mapShared, descriptor, (nint)u32(mapping, 64));
            if (address == -1)
                return false;
            buffers.Add((address, length));
            // Each buffer is queued right after mapping so the driver has somewhere to write once
            // streaming starts.
            if (!control(queueBuffer, mapping))
                return false;
        }

        var typeArgument = new byte[4];
        put(typeArgument, 0, captureType);
        if (!control(streamOn, typeArgument))
            return false;
        streaming = true;
        Log.print($"Webcam: {fourcc(this.format)} {width}x{height}");
        return true;
    }

    /// <summary>Enumerates the formats the driver advertises and the sizes of the
    /// two we can decode. Returns null when neither is on offer.</summary>
    private (uint format, int width, int height)? best()
    {
        (uint, int, int)? found = null;
        // Holds the score of the current winner; since a score must exceed it to win, an earlier
        // mode wins ties.
        long bestArea = 0;
        for (uint index = 0; ; index++)
        {
            var format = new byte[64];
            put(format, 0, index);
            put(format, 4, captureType);
            // Formats are indexed from zero and the driver rejects the first index past the end,
            // which ends the loop without logging.
            if (!control(enumerateFormats, format, quiet: true))
                break;
            uint pixelFormat = u32(format, 44);
            if (pixelFormat is not (mjpg or jpg or yuyv))
                continue;

            // Bigger is better, up to 1920 wide for JPEG and 1280 wide for raw
            // frames, which cost far more to convert.
            bool raw = pixelFormat == yuyv;
            foreach (var (enumWidth, enumHeight) in sizes(pixelFormat))
            {
                // Example: a 2560-wide JPEG size or a 1920-wide YUYV size is skipped.
                if (enumWidth > (raw ? 1280 : 1920))
                    continue;
                // JPEG always beats uncompressed frames; those only count when
                // JPEG is nowhere, and then at the largest size allowed.
                long area = (raw ? 0 : (1L << 40)) + (long)enumWidth * enumHeight;
                if (area <= bestArea)
                    continue;
                bestArea = area;
                found = (pixelFormat, enumWidth, enumHeight);
            }
        }
        return found;
    }

    /// <summary>Every size the driver admits for one format.</summary>
    private IEnumerable<(int width, int height)> sizes(uint pixelFormat)
    {
        for (uint index = 0; ; index++)
        {
            var size = new byte[44];
            put(size, 0, index);
            put(size, 4, pixelFormat);
            if (!control(enumerateSizes, size, quiet: true))
                yield break;
            // A discrete entry gives width at 12 and height at 16; any other type is a range and
            // ends the enumeration.
            if (u32(size, 8) == discreteSize)
                yield return ((int)u32(size, 12), (int)u32(size, 16));
            else
            {
                // Stepwise ranges tell us the ends, not which sizes in between exist.
                int minWidth = (int)u32(size, 16), minHeight = (int)u32(size, 28);
                // Caps the two values read from the range at 1280 by 720 and yields that one size.
                yield return (Math.Min(minWidth, 1280), Math.Min(minHeight, 720));
                yield break;
            }
        }
    }

    /// <summary>Waits for one frame, or null when none arrived in time.</summary>
    public Frame next(int timeoutMilliseconds)
    {
        // poll and ppoll(2) are the same for reading; poll marshals better than
        // having to build a timespec.
        native.PollDescriptor[] poll = [new native.PollDescriptor { descriptor = descriptor, events = 0x0001 }];
        // POLLIN (0x0001) is the only event asked for; a negative return with EINTR yields null,
        // other errors throw.
        int ready = native.poll(poll, 1, timeoutMilliseconds);
        if (ready < 0)
        {
            int error = Marshal.GetLastPInvokeError();
            if (error == interrupted)
                return null;
            throw new IOException($"poll: errno {error}");
        }
        if (ready == 0)
            return null;
        // POLLERR or POLLHUP in the returned events means the device is gone.
        if ((poll[0].returned & (0x0008 | 0x0010)) != 0)
            throw new IOException("camera disconnected");

        // The index passed here is only a placeholder; the driver overwrites the buffer with the
        // index of the filled one.
        var buffer = this.buffer(0); // V4L2_BUF_TYPE_VIDEO_CAPTURE
        if (native.ioctl(descriptor, dequeueBuffer, buffer) < 0)
        {
            int error = Marshal.GetLastPInvokeError();
            if (error is interrupted or tryAgain)
                return null;
            throw new IOException($"dequeue: errno {error}");
        }
        // index at offset 0 and bytesused at offset 8 of the dequeued v4l2_buffer.
        uint index = u32(buffer, 0), used = u32(buffer, 8);

        // Stays null when the dequeued buffer fails the checks below, but the buffer is still
        // requeued so the driver keeps it.
        Frame frame = null;
        if (index < (uint)buffers.Count && used > 0 && used <= buffers[(int)index].length)
        {
            byte[] bytes = new byte[(int)used];
            // Copied out before the requeue below, since after that the driver may overwrite the
            // mapped memory.
            Marshal.Copy(buffers[(int)index].address, bytes, 0, (int)used);
            frame = new Frame(bytes, width, height, format, stride);
        }

        // V4L2_BUF_TYPE_VIDEO_CAPTURE, V4L2_MEMORY_MMAP
        if (native.ioctl(descriptor, queueBuffer, buffer) < 0)
            throw new IOException($"queue: errno {Marshal.GetLastPInvokeError()}");
        return frame;
    }

    public void Dispose()
    {
        if (streaming)
        {
            // V4L2_BUF_TYPE_VIDEO_CAPTURE
            var type = new byte[4];
            put(type, 0, captureType);
            control(streamOff, type);
            streaming = false;
        }
        // Unmaps every recorded mapping, including those from a start that failed partway.
        foreach (var (address, length) in buffers)
            native.munmap(address, length);
        buffers.Clear();
        native.close(descriptor);
    }

    /// <summary>A v4l2_buffer for index, in the layout this ABI uses.</summary>
    private byte[] buffer(uint index)
    {
        // A v4l2_buffer with memory type at 60, the mapping offset at 64 and length at 72.
        var bytes = new byte[88];
        put(bytes, 0, index);
        put(bytes, 4, captureType);
        put(bytes, 60, mmapMemory); // memory = V4L2_MEMORY_MMAP
        return bytes;
    }

    /// <summary>Retries on EINTR; returns false when the driver refuses.</summary>
    private bool control(nuint request, byte[] argument, bool quiet = false)
    {
        // An EINTR retries the same request; any other error returns false, and is logged unless
        // quiet.
        while (native.ioctl(descriptor, request, argument) < 0)
        {
            int error = Marshal.GetLastPInvokeError();
            if (error == interrupted)
                continue;
            if (!quiet)
                Log.print($"Webcam: ioctl {request:X}: errno {error}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// V4L2 structures are read and written as little-endian 32-bit words at fixed offsets.
    /// </summary>
    private static uint u32(byte[] bytes, int offset) => BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(offset));
    private static void put(byte[] bytes, int offset, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(offset), value);
    /// <summary>
    /// Builds the four-character code low byte first, as it appears in the log line start writes.
    /// </summary>
    private static string fourcc(uint code) => new([
        (char)(code & 0xff), (char)((code >> 8) & 0xff), (char)((code >> 16) & 0xff), (char)(code >> 24),
    ]);

    /// <summary>Decodes <paramref name="frame"/> into a Pixbuf of its own size, or
    /// null when it cannot.</summary>
    public static Gdk.Pixbuf pixbuf(Frame frame)
    {
        try
        {
            // Motion-JPEG frames are decoded by gdk-pixbuf.
            if (frame.jpeg)
                return new Gdk.Pixbuf(frame.data);

            var raw = frame.data;
            // Every row but the last must fit at its stride and the last needs width*2 bytes; for
            // 640x480 with stride 1280 that is 1280*479+1280 = 614400 bytes.
            if (raw.Length < frame.stride * (frame.height - 1) + frame.width * 2)
                return null;
            // The output is packed RGB, three bytes per pixel, with no padding between rows.
            int stride = frame.width * 3;
            byte[] rgb = new byte[stride * frame.height];
            for (int y = 0; y < frame.height; y++)
            {
                var row = raw.AsSpan(y * frame.stride, frame.width * 2);
                var target = rgb.AsSpan(y * stride, stride);
                // Each four-byte group Y0 U Y1 V makes two pixels that share U and V; with an odd
                // width the last pixel of each row stays zero.
                for (int x = 0, source = 0, dest = 0; x + 1 < frame.width; x += 2, source += 4, dest += 6)
                {
                    // Integer BT.601 coefficients scaled by 256, with 128 added for rounding
                    // before clamp shifts right by 8.
                    int u = row[source + 1] - 128, v = row[source + 3] - 128;
                    int redOffset = 409 * v + 128,
                        greenOffset = -100 * u - (208 * v) + 128,
                        blueOffset = 516 * u + 128;
                    // Example: Y=235 with U=V=128 gives 298*219+128 = 65390, and 65390>>8 = 255 on
                    // every channel, white; Y=16 gives 0, black.
                    int y0 = 298 * (row[source] - 16), y1 = 298 * (row[source + 2] - 16);
                    target[dest] = clamp(y0 + redOffset);
                    target[dest + 1] = clamp(y0 + greenOffset);
                    target[dest + 2] = clamp(y0 + blueOffset);
                    target[dest + 3] = clamp(y1 + redOffset);
                    target[dest + 4] = clamp(y1 + greenOffset);
                    target[dest + 5] = clamp(y1 + blueOffset);
                }
            }
            // Three channels, no alpha, eight bits each, with the row stride computed above.
            return new Gdk.Pixbuf(rgb, Gdk.Colorspace.Rgb, false, 8, frame.width, frame.height, stride);
        }
        catch (GLib.GException)
        {
            // A GException, such as from JPEG bytes that gdk-pixbuf cannot decode, is reported as
            // null.
            return null;
        }
    }

    /// <summary>
    /// Undoes the 256 scaling; negative sums shift to negative values and clamp to 0, large ones to
    /// 255.
    /// </summary>
    private static byte clamp(int value) => (byte)Math.Clamp(value >> 8, 0, 255);

    public sealed record Frame(byte[] data, int width, int height, uint format, int stride)
    {
        /// <summary>True for the two Motion-JPEG variants a webcam can send.
        /// V4L2_PIX_FMT_MJPEG is 'MJPG' and V4L2_PIX_FMT_JPEG is 'JPEG'.</summary>
        public bool jpeg => format is jpg or mjpg;
    }

    private static class native
    {
        /// <summary>
        /// Matches struct pollfd: an int descriptor and two shorts for requested and returned
        /// events.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PollDescriptor
        {
            public int descriptor;
            public short events;
            public short returned;
        }

        /// <summary>
        /// SetLastError keeps errno for Marshal.GetLastPInvokeError, which every error path in this
        /// class reads.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        public static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)]
        public static extern int close(int descriptor);
        [DllImport("libc", SetLastError = true)]
        public static extern int ioctl(int descriptor, nuint request, byte[] argument);
        [DllImport("libc", SetLastError = true)]
        public static extern nint mmap(nint address, nuint length, int protection, int flags, int descriptor, nint offset);
        [DllImport("libc", SetLastError = true)]
        public static extern int munmap(nint address, nuint length);
        [DllImport("libc", SetLastError = true)]
        public static extern int poll([In, Out] PollDescriptor[] descriptors, nuint count, int timeout);
    }

    // <sys/mman.h>
    // PROT_READ  | PROT_WRITE = 3
    private const int prot = 3;
    /// <summary>
    /// MAP_SHARED lets the mapping see what the driver writes into the buffer.
    /// </summary>
    private const int mapShared = 1;
}
