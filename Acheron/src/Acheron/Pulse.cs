/*
 * Holds a native PulseAudio simple-API stream for either capture or playback, depending on which
 * factory opened it. Both factories share one open path. It fills in the sample spec and leaves
 * every buffer attribute at the server's choice except the one that matters for the direction.
 * Reads, writes and drain block on the handle. Dispose swaps the handle to zero, after which reads
 * and writes return false and drain does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Acheron
{
    // libpulse's "simple API": one connection per stream, S16LE frames, blocking reads and writes.
    // Open returns null when libpulse is missing or the server refuses the stream.
    public sealed class Pulse : IDisposable
    {
        /// <summary>
        /// Sequential layout mirrors pa_sample_spec: format, rate, then channel count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SampleSpec { public int format; public uint rate; public byte channels; }
        [StructLayout(LayoutKind.Sequential)]
        private struct BufferAttributes
        {
            /// <summary>
            /// Field order follows pa_buffer_attr; a value of uint.MaxValue lets the server choose.
            /// </summary>
            public uint maxlength, tlength, prebuf, minreq, fragsize;
        }
        private const string library = "libpulse-simple.so.0";
        [DllImport(library)] private static extern IntPtr pa_simple_new(string? server, string name, int direction,
            string? device, string streamName, ref SampleSpec spec, IntPtr channelMap, ref BufferAttributes attributes, out int error);
        [DllImport(library)] private static extern int pa_simple_read(IntPtr stream, byte[] data, nuint bytes, out int error);
        [DllImport(library)] private static extern int pa_simple_write(IntPtr stream, byte[] data, nuint bytes, out int error);
        [DllImport(library)] private static extern int pa_simple_drain(IntPtr stream, out int error);
        [DllImport(library)] private static extern void pa_simple_free(IntPtr stream);
        /// <summary>
        /// These match libpulse's stream direction and sample format constants.
        /// </summary>
        private const int recordDirection = 2, playbackDirection = 1, s16le = 3;

        /// <summary>
        /// Not readonly so that Dispose can clear it.
        /// </summary>
        private IntPtr stream;
        public readonly int sampleRate, channels;

        private Pulse(IntPtr stream, int sampleRate, int channels)
        { this.stream = stream; this.sampleRate = sampleRate; this.channels = channels; }

        // fragmentBytes sets fragsize for the capture end; latencyBytes sets tlength, the target
        // buffer length, for the playback end.
        public static Pulse record(string streamName, int sampleRate, int channels, int fragmentBytes)
            => open(recordDirection, streamName, sampleRate, channels, fragmentBytes);

        public static Pulse play(string streamName, int sampleRate, int channels, int latencyBytes)
            => open(playbackDirection, streamName, sampleRate, channels, latencyBytes);

        private static Pulse open(int direction, string streamName, int sampleRate, int channels, int bufferBytes)
        {
            // S16LE uses two bytes per sample per channel, so 48000 Hz stereo is 192000 bytes per
            // second.
            var spec = new SampleSpec { format = s16le, rate = (uint)sampleRate, channels = (byte)channels };
            var attributes = new BufferAttributes { maxlength = uint.MaxValue, tlength = uint.MaxValue, prebuf = uint.MaxValue, minreq = uint.MaxValue, fragsize = uint.MaxValue };
            if (direction == recordDirection) attributes.fragsize = (uint)bufferBytes;
            else attributes.tlength = (uint)bufferBytes;
            // The native library loads on the first call into it, so a missing libpulse surfaces
            // here as DllNotFoundException.
            try
            {
                // A null server and device select the default server and device.
                IntPtr stream = pa_simple_new(null, "Daltalia", direction, null, streamName, ref spec, IntPtr.Zero, ref attributes, out int error);
                if (stream == IntPtr.Zero)
                {
                    Log.print($"Pulse: {streamName} refused ({error})");
                    return null;
                }
                return new Pulse(stream, sampleRate, channels);
            }
            catch (DllNotFoundException)
            {
                Log.print("Pulse: libpulse-simple is not installed");
                return null;
            }
        }

        // False once the connection fails or is closed.
        public bool read(byte[] buffer)
            => stream != IntPtr.Zero && pa_simple_read(stream, buffer, (nuint)buffer.Length, out _) == 0;

        public bool write(byte[] buffer, int count)
            => stream != IntPtr.Zero && pa_simple_write(stream, buffer, (nuint)Math.Min(count, buffer.Length), out _) == 0;

        /// <summary>
        /// Blocks until queued playback data has been played.
        /// </summary>
        public void drain() { if (stream != IntPtr.Zero) pa_simple_drain(stream, out _); }

        public void Dispose()
        {
            // The exchange lets only one caller get the live handle, so a repeated or concurrent
            // Dispose frees it once.
            IntPtr freed = Interlocked.Exchange(ref stream, IntPtr.Zero);
            if (freed != IntPtr.Zero) pa_simple_free(freed);
        }
    }
}
