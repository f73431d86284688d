/*
 * Drives the screen where the user links WhatsApp by scanning a QR code. While the screen is
 * visible it shows the host's linking UI and polls once a second for a finished link, then fires
 * onConnect automatically. Tapping the Continue row fires onConnect by hand. setBusy turns off
 * isEnabled, which also stops the automatic path. Leaving the screen by pop or dismissal fires
 * onCancel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

public class DesktopMessagingSetupController : SetupRowViewController
{
    public readonly ConnectorProvider provider;
    public readonly string sessionId;
    public Action? onConnect;
    public Action? onCancel;

    private CancellationTokenSource? linkWatcher;
    private bool didAutoContinue;

    public DesktopMessagingSetupController(ConnectorProvider provider, string sessionId) : base("Continue".localized, "Scan the QR code to link WhatsApp. This uses an unofficial WhatsApp Web integration.".localized)
    {
        this.provider = provider;
        this.sessionId = sessionId;
        title = provider.displayName;
        onTap = () => onConnect?.Invoke();
    }

    public override void viewDidAppear(bool animated)
    {
        base.viewDidAppear(animated);
        if (provider == ConnectorProvider.whatsapp)
        {
            DesktopMessaging.shared.whatsAppHost(sessionId)?.showLinking();
        }
        startLinkWatcher();
    }

    public override void viewDidDisappear(bool animated)
    {
        base.viewDidDisappear(animated);
        linkWatcher?.Cancel();
        // Clearing the field lets a later viewDidAppear start a fresh watcher. The old loop ends
        // when its own token cancels the pending delay.
        linkWatcher = null;
        if (provider == ConnectorProvider.whatsapp)
        {
            DesktopMessaging.shared.existingWhatsAppHost(sessionId)?.hideLinking();
        }
        // Only a real exit counts as cancel: the screen being popped from the navigation stack, or
        // its navigation controller being dismissed.
        if (isMovingFromParent || navigationController?.isBeingDismissed == true)
        {
            onCancel?.Invoke();
        }
    }

    public void setBusy(bool busy)
    {
        isEnabled = !busy;
    }

    async void startLinkWatcher()
    {
        // Prevents two loops from running at once, and prevents a restart after the link has
        // already completed.
        if (linkWatcher != null || didAutoContinue)
        {
            return;
        }
        var cancel = new CancellationTokenSource();
        linkWatcher = cancel;
        while (!cancel.IsCancellationRequested)
        {
            // The cancel and isEnabled checks come after the await because the view may have
            // disappeared or gone busy while isWhatsAppLinked ran. didAutoContinue is never reset,
            // so the automatic path fires onConnect at most once per controller.
            if (await DesktopMessaging.shared.isWhatsAppLinked(sessionId) && !cancel.IsCancellationRequested && !didAutoContinue && isEnabled)
            {
                didAutoContinue = true;
                linkWatcher = null;
                DesktopMessaging.shared.existingWhatsAppHost(sessionId)?.hideLinking();
                onConnect?.Invoke();
                break;
            }
            try
            {
                // Cancelling during the wait throws, which ends the loop at once instead of after
                // another poll.
                await Task.Delay(1000, cancel.Token);
            }
            catch
            {
                break;
            }
        }
    }

    public void showFailure(Exception? error = null)
    {
        // The link-first hint appears only for a whatsAppReconnect failure on the whatsapp
        // provider. A null error or any other failure gets the generic message.
        var message = error is DesktopMessaging.Failure failure && failure.kind == DesktopMessaging.Failure.Kind.whatsAppReconnect && provider == ConnectorProvider.whatsapp
            ? "WhatsApp calls go through the WhatsApp account linked in Mitra on your computer. Link WhatsApp first.".localized
            : "Something went wrong. Please try again.".localized;
        new Alert(provider.displayName, message, Alert.Style.alert).addAction("OK".localized).present(this);
    }
}
