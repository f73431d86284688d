/*
 * Records microphone audio into a 16-bit mono 48 kHz WAV file. record opens the output file,
 * writes a header with zero lengths, and starts a background thread that copies each chunk read
 * from the Pulse stream into the file and updates the decibel level. stop clears isRecording,
 * waits up to half a second for that thread, disposes the stream, and then rewrites the header
 * with the final byte count. The rewrite happens under the same lock the capture loop holds while
 * writing.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;

namespace Acheron;

public class AudioRecorder {
	private const int sampleRate = 48_000;
	/// <summary>
	/// 1920 bytes is 960 16-bit samples, which is 20 ms of mono audio at 48 kHz.
	/// </summary>
	private const int chunkBytes = 1920;

	public readonly string path;
	public bool isRecording { get; private set; }
	public bool accessDenied { get; private set; }
	public double currentTime => clock.Elapsed.TotalSeconds;
	public double averagePower => power;

	private Pulse? stream;
	private Thread? reader;
	private FileStream? file;
	private long dataBytes;
	private readonly Stopwatch clock = new();
	/// <summary>
	/// Starts at the same floor measure clamps to, since 20 * log10(1e-8) = -160.
	/// </summary>
	private double power = -160;

	public AudioRecorder(string path) {
		this.path = path;
	}

	public Task<bool> record() {
		if (Microphone.blocked) {
			accessDenied = true;
			return Task.FromResult(false);
		}
		Pulse? pulse = Pulse.record("Recording", sampleRate, 1, chunkBytes);
		if (pulse is null) return Task.FromResult(false);

		file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
		// The header holds zero sizes for now so that audio starts after it; stop seeks back and
		// fills in the real sizes.
		writeHeader(file, 0);
		dataBytes = 0;
		stream = pulse;
		isRecording = true;
		clock.Restart();

		reader = new Thread(capture) { IsBackground = true, Name = "AudioRecorder" };
		reader.Start();
		return Task.FromResult(true);
	}

	private void capture() {
		byte[] buffer = new byte[chunkBytes];
		while (isRecording) {
			if (stream is not {} pulse || !pulse.read(buffer)) break;

			// Shares the lock with stop, so a chunk is never written while the header is being
			// rewritten or the file disposed; a null file means stop has already finished.
			lock (this) {
				if (file is null) break;
				file.Write(buffer);
				dataBytes += buffer.Length;
			}

			measure(buffer);
		}
	}

	public async Task stop() {
		if (!isRecording) return;

		isRecording = false;
		clock.Stop();

		// Joining on the thread pool keeps the caller from blocking; after 500 ms the method
		// continues even if the loop is still inside read.
		if (reader is {} thread) await Task.Run(() => thread.Join(500));
		reader = null;

		stream?.Dispose();
		stream = null;

		lock (this) {
			if (file is not {} output) return;
			file = null;
			output.Seek(0, SeekOrigin.Begin);
			// The header is rewritten in place, so one second of audio (96000 bytes) gives a RIFF
			// size of 96036.
			writeHeader(output, dataBytes);
			output.Dispose();
		}
	}

	/// <summary>Writes a 16-bit mono PCM WAV header.</summary>
	private static void writeHeader(Stream stream, long dataBytes) {
		using var writer = new BinaryWriter(stream, Encoding.ASCII, true);
		writer.Write("RIFF"u8);
		writer.Write((uint)(36 + dataBytes));
		writer.Write("WAVE"u8);
		writer.Write("fmt "u8);
		writer.Write(16u);
		writer.Write((ushort)1);
		writer.Write((ushort)1);
		writer.Write((uint)sampleRate);
		writer.Write((uint)(sampleRate * 2));
		writer.Write((ushort)2);
		writer.Write((ushort)16);
		writer.Write("data"u8);
		writer.Write((uint)dataBytes);
	}

	/// <summary>Stores the RMS level of the chunk in decibels.</summary>
	private void measure(byte[] buffer) {
		double sum = 0;
		int samples = buffer.Length / 2;
		for (int i = 0; i < samples; i++) {
			double sample = BitConverter.ToInt16(buffer, i * 2) / 32768d;
			sum += sample * sample;
		}
		// An RMS of 1.0 gives 0 dB and 0.5 gives about -6 dB; an all-zero chunk is clamped to -160
		// dB instead of taking log10 of zero.
		power = 20 * Math.Log10(Math.Max(Math.Sqrt(sum / Math.Max(1, samples)), 1e-8));
	}
}
