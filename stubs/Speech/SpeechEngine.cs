// Stand-in for the speech-to-text engine behind dictation (SpeechRecognitionObserver), which is
// outside code the project does not have. It turns recorded audio into text offline with the
// CMU PocketSphinx recogniser (Debian packages `pocketsphinx` and `pocketsphinx-en-us`, which ship
// the US English model): each segment is written to a temporary WAV file and handed to
// `pocketsphinx_continuous -infile`, whose standard output is the recognised text. Only English
// is available. Where the tool is not installed the engine says so and gives no transcript.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace IxvoTia;

public static class SpeechEngine
{
    /// <summary>
    /// The sample rate the model is trained on; audio is recorded at this rate, 16-bit mono.
    /// </summary>
    public const int sampleRate = 16_000;

    static readonly Lazy<string?> tool = new(() => find("pocketsphinx_continuous"));

    static string? find(string name)
    {
        foreach (var folder in (Environment.GetEnvironmentVariable("PATH") ?? "/usr/bin").Split(':'))
        {
            var path = Path.Combine(folder, name);
            if (File.Exists(path)) return path;
        }
        return null;
    }

    public static bool isInstalled => tool.Value != null;

    /// <summary>
    /// Whether speech in this language (a tag such as "en-US") can be recognised.
    /// </summary>
    public static bool supports(string language) =>
        isInstalled && language.Trim().Split('-', '_')[0].Equals("en", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Recognises 16 kHz 16-bit mono PCM. Returns the text (empty when nothing was recognised),
    /// or null when the recogniser could not run.
    /// </summary>
    public static string? transcribe(byte[] pcm, int count)
    {
        if (tool.Value is not { } path || count <= 0) return count <= 0 ? "" : null;
        var file = Path.Combine(Path.GetTempPath(), $"dictation-{Guid.NewGuid():N}.wav");
        try
        {
            using (var stream = File.Create(file))
            {
                writeHeader(stream, count);
                stream.Write(pcm, 0, count);
            }
            var start = new ProcessStartInfo(path)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (var argument in new[] { "-infile", file, "-logfn", "/dev/null" }) start.ArgumentList.Add(argument);
            using var process = Process.Start(start);
            if (process == null) return null;
            process.StandardError.ReadToEndAsync();
            var text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) return null;
            // One line per utterance the recogniser found.
            var words = new StringBuilder();
            foreach (var line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (words.Length > 0) words.Append(' ');
                words.Append(line);
            }
            return words.ToString();
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            try { File.Delete(file); } catch (IOException) { }
        }
    }

    static void writeHeader(Stream stream, int dataBytes)
    {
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
}
