/*
 * Plays a 16-bit PCM provider on a background thread. Init only checks and stores the provider.
 * Play opens a PulseAudio stream on a new thread, which reads fixed-size chunks, scales them by
 * Volume when it is below 1, and writes them until the source ends, a read or write fails, or Stop
 * clears the playing flag. The thread itself then sets PlaybackState to Stopped and raises
 * PlaybackStopped with any exception the provider threw. Pause and Dispose both run Stop, so a
 * later Play starts a new thread and a new stream.
 */
using System;
using System.Threading;
using Acheron;

namespace NAudio.Wave
{
    //
    // NAudio's WaveOutEvent API, played through PulseAudio via Acheron.Pulse instead of
    // waveOut: a thread pulls 20 ms chunks from the provider and writes them to the
    // stream, and PlaybackStopped fires when playback ends.
    //
    // DesiredLatency sets the PulseAudio server buffer when the stream opens.
    //
    public sealed class WaveOutEvent : IWavePlayer
    {
        private IWaveProvider provider;
        private Thread thread;
        /// <summary>
        /// Volatile because Stop clears it on the caller's thread while the playback loop checks it
        /// before each read.
        /// </summary>
        private volatile bool playing;

        public int DesiredLatency { get; set; } = 300;             // ms, the original's default
        public int NumberOfBuffers { get; set; } = 2;
        public int DeviceNumber { get; set; } = -1;                // waveOut's device number
        public float Volume { get; set; } = 1.0f;                  // 0.0 is muted, 1.0 is full volume

        public PlaybackState PlaybackState { get; private set; }
        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public WaveFormat OutputWaveFormat => provider?.WaveFormat ?? new WaveFormat();

        public void Init(IWaveProvider waveProvider)
        {
            // Any other encoding or bit depth is refused here, because scale treats the data as
            // little-endian 16-bit samples.
            if (waveProvider.WaveFormat.Encoding != WaveFormatEncoding.Pcm
                || waveProvider.WaveFormat.BitsPerSample != 16)
            {
                throw new ArgumentException("WaveOutEvent (Linux) plays 16-bit PCM", "waveProvider");
            }
            provider = waveProvider;
        }

        public void Play()
        {
            var source = provider;
            if (source is null || playing)
            {
                return;
            }
            playing = true;
            PlaybackState = PlaybackState.Playing;
            var format = source.WaveFormat;
            // Bytes per 20 ms, rounded down to whole frames: 44100 Hz stereo 16-bit gives 176400
            // bytes per second, 176400 / 50 = 3528, / 4 = 882 frames, and * 4 = 3528 bytes.
            var chunk = format.AverageBytesPerSecond / 50 / format.BlockAlign * format.BlockAlign; // 20 ms
            // At 176400 bytes per second and the default 300 ms this is 52920 bytes; the long cast
            // keeps the product from overflowing int.
            var latency = (int)((long)format.AverageBytesPerSecond * DesiredLatency / 1000); // server buffer, bytes

            thread = new Thread(() =>
            {
                Exception error = null;
                using (var pulse = Pulse.play("Playback", format.SampleRate, format.Channels, latency))
                {
                    var buffer = new byte[chunk];
                    // When Pulse.play returns null the loop never runs, and the thread goes
                    // straight to reporting Stopped with no error.
                    while (playing && pulse is not null)
                    {
                        int count;
                        try
                        {
                            count = source.Read(buffer, 0, buffer.Length);
                        }
                        catch (Exception exception)
                        {
                            error = exception;
                            break;
                        }
                        if (count <= 0)
                        {
                            break;
                        }
                        if (Volume < 1.0f)
                        {
                            scale(buffer, count, Volume);
                        }
                        if (!pulse.write(buffer, count))
                        {
                            break;
                        }
                    }
                }
                playing = false;
                PlaybackState = PlaybackState.Stopped;
                PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
            })
            { IsBackground = true, Name = "WaveOutEvent" };
            thread.Start();
        }

        private static void scale(byte[] buffer, int count, float volume)
        {
            // Works on little-endian byte pairs and skips an odd trailing byte. For example,
            // 0x1000 (4096) at volume 0.5 becomes 2048, which is written back as 0x00, 0x08.
            for (var index = 0; index + 1 < count; index += 2)
            {
                var sample = (short)(buffer[index] | (buffer[index + 1] << 8));
                var scaled = (short)(sample * volume);
                buffer[index] = (byte)scaled;
                buffer[index + 1] = (byte)(scaled >> 8);
            }
        }

        public void Pause() => Stop();

        public void Stop()
        {
            playing = false;
            var current = thread;
            // A Stop called from the playback thread, such as from a PlaybackStopped handler,
            // skips the join so the thread does not wait for itself; other callers wait at most
            // one second.
            if (current is not null && current != Thread.CurrentThread)
            {
                current.Join(1000); // the write blocks only while the server's buffer is full
            }
            thread = null;
        }

        public void Dispose() => Stop();
    }
}
