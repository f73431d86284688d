namespace Acheron;

// Logging is best-effort diagnostics; it must never turn an I/O hiccup into application failure.
// One previous log is retained; opening the log moves the last one aside.
public static class Log {
    public static string path => Path.Combine(AcheronApp.directory, "log.txt");

    static readonly object gate = new();
    static StreamWriter? writer;

    public static void print(string text) {
        lock (gate) {
            try {
                // The file is opened lazily on the first message, so rotation happens once per
                // process.
                writer ??= open();
                writer.WriteLine($"[{new Date().toISOFormattedString()}] {text}");
            } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { // Diagnostics must not fault the application.
            }
        }
    }

    static StreamWriter open() {
        // A failed rotation is ignored; logging then appends to the existing file.
        Directory.CreateDirectory(AcheronApp.directory);
        try {
            if (File.Exists(path))
                File.Move(path, Path.Combine(AcheronApp.directory, "log.previous.txt"), overwrite: true);
        } catch (IOException) {
        }
        // The share flags let other processes read, write or delete the log while it is open.
        var stream       = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete);
        // AutoFlush keeps each line on disk even if the process ends abruptly.
        return new StreamWriter(stream) { AutoFlush = true };
    }
}
