using Windows.ApplicationModel.DataTransfer;

namespace Acheron;

using System.Runtime.InteropServices;

public class Pasteboard {
    Pasteboard() {}
    public static readonly Pasteboard general = new();
    public string? @string { set {
        var package = new DataPackage();
        package.SetText(value ?? "");
        // Up to 10 attempts in total, 0.15 seconds apart, so about 1.35 seconds of retrying before
        // the copy is given up.
        write(package, attemptsLeft: 10);
    } }

    static void write(DataPackage package, int attemptsLeft) {
        try {
            Clipboard.SetContent(package);
        } catch (COMException) when (attemptsLeft > 1) {
            DispatchQueue.main.asyncAfter(0.15, () => write(package, attemptsLeft - 1));
        } catch (COMException e) { // Another window may own the clipboard indefinitely; the copy is an action, not something to resubmit from memory later.
            Log.print($"Pasteboard: the clipboard stayed busy ({e.HResult:X8})");
        }
    }
}
