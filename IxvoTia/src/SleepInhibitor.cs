using Acheron;
using Microsoft.Win32.SafeHandles;
using Tmds.DBus.Protocol;

namespace IxvoTia;

/// <summary>
/// Keeps the computer from going to sleep while set, through a logind "sleep" inhibitor lock on
/// the system bus. logind hands back a file descriptor; the lock lasts as long as it stays open, so
/// releasing is closing it. The reason is shown by the desktop (systemd-inhibit --list).
/// Without a system bus or logind the inhibitor does nothing.
/// </summary>
public sealed class SleepInhibitor
{
    readonly string reason;
    readonly object gate = new();
    bool wanted;
    SafeFileHandle? held;

    public SleepInhibitor(string reason) => this.reason = reason;

    public void set(bool inhibit)
    {
        lock (gate)
        {
            if (inhibit == wanted) return;
            wanted = inhibit;
            if (!inhibit)
            {
                held?.Dispose();
                held = null;
                return;
            }
        }
        acquire();
    }

    async void acquire()
    {
        var bus = await Bus.system;
        if (bus == null) return;
        SafeFileHandle? handle;
        try
        {
            MessageBuffer message;
            using (var writer = bus.GetMessageWriter())
            {
                writer.WriteMethodCallHeader(
                    destination: "org.freedesktop.login1",
                    path: "/org/freedesktop/login1",
                    @interface: "org.freedesktop.login1.Manager",
                    member: "Inhibit",
                    signature: "ssss");
                writer.WriteString("sleep");
                writer.WriteString("Daltalia");
                writer.WriteString(reason);
                writer.WriteString("block");
                message = writer.CreateMessage();
            }
            handle = await bus.CallMethodAsync<SafeFileHandle?>(message, static (Tmds.DBus.Protocol.Message reply, object? _) => reply.GetBodyReader().ReadHandle<SafeFileHandle>());
        }
        catch (DBusExceptionBase e)
        {
            Log.print($"SleepInhibitor: {e.Message}");
            return;
        }
        // The lock may have been released, or taken by a later call, while this one was in
        // flight; then this descriptor is closed at once.
        lock (gate)
        {
            if (wanted && held == null)
            {
                held = handle;
                return;
            }
        }
        handle?.Dispose();
    }
}
