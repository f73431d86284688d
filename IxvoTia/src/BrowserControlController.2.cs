using Acheron;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace IxvoTia
{
    // Owns the remote browser's handoff: polling frames while the agent owns the computer
    // (auto), taking and returning control, press-and-hold, typing, and stopping the task.
    // The screen viewer only renders; the controller calls back into it purely to touch UI.
    // A controller opened needing the user takes control at once instead of polling.
    public sealed partial class BrowserControlController
    {
        public BrowserControlViewController vc;
        public readonly BrowserControlService service;
        public string frameId, viewPage;
        public bool busy, manual, returnedControl;
        private bool receivedFrame;
        public int pendingInput;  // inputs awaiting the server's answer
        private System.Threading.CancellationTokenSource polling;
        public bool holding;
        private System.Threading.Tasks.Task holdTask, releaseTask;
        private Dictionary<string, object> pendingEdit;
        public System.Threading.Tasks.Task editing;
        public readonly bool needsUser;
        public readonly string viewerId = Acheron.StringAcheron.uuid();
        // False once the screen is gone; answers meant for the screen are then dropped.
        public bool viewing = true;
        private int retryDelay = 100;


        public BrowserControlController(string assistantId, string taskId, bool needsUser = false)
        {
            service = new BrowserControlService(assistantId, taskId);
            this.needsUser = needsUser;
        }

        // An interactive window polls frames until taken; a window needing the user
        // takes control at once.
        public async System.Threading.Tasks.Task load()
        {
            if (needsUser || manual)
            {
                await take();
                return;
            }
            vc?.showMode(false);
            startPolling();
        }

        /// Poll for frames, one request at a time, until the poll is cancelled or the
        /// screen is gone.
        private void startPolling()
        {
            polling?.Cancel();
            var source = new System.Threading.CancellationTokenSource();
            polling = source;
            poll();

            async void poll()
            {
                while (!source.IsCancellationRequested && viewing)
                {
                    await perform(new Dictionary<string, object> { ["action"] = "frame" }, source.Token);
                    try
                    {
                        // notice the cancellation at once when the screen closes mid-wait
                        await Task.Delay(retryDelay, source.Token);
                    }
                    catch (System.Threading.Tasks.TaskCanceledException) { break; }
                }
            }
        }

        // Take, resume, and release contend for the same window on the server. A contender
        // that finds the window in motion is answered BROWSER_BUSY, so retry until another answer.
        private async System.Threading.Tasks.Task<Dictionary<string, object>> changeControl(string action)
        {
            // The last attempt returns its reply even if still BROWSER_BUSY, so callers always see
            // the server's own final answer.
            const int remaining = 20;  // 20 × 150ms, about three seconds
            for (int attempt = 0; attempt < remaining; attempt++)
            {
                var reply = await service.send(new Dictionary<string, object> { ["action"] = action });
                if (reply.@string("code") != "BROWSER_BUSY" || attempt == remaining - 1)
                    return reply;
                await Task.Delay(150);
            }
            return new Dictionary<string, object> { ["code"] = "BROWSER_BUSY" };
        }

        // The user wants to drive: take control, and immediately show a viewer they can use.
        public async System.Threading.Tasks.Task take()
        {
            // Counting this as pending input before waiting makes polls skip themselves, so a
            // frame request cannot slip in ahead of the take.
            pendingInput++;
            try
            {
                // busy admits one exchange with the server at a time; a closed screen ends the
                // wait so the take is abandoned.
                while (busy && viewing)
                    await Task.Delay(50);
                if (!viewing) return;
                busy = true;
                try
                {
                    var reply = await changeControl("take");
                    var code = reply.@string("code");
                    // PAUSING also counts as success: the agent is stopping and the user may
                    // drive.
                    if (code != "OK" && code != "PAUSING") { vc?.showStatus(Acheron.StringAcheron.get_localized("Unavailable")); return; }
                    manual = true;
                    returnedControl = false;
                    frameId = null;  // a frame taken before pausing could look like the viewer's screen
                    vc?.showMode(true);
                    vc?.showStatus(Acheron.StringAcheron.get_localized("Browser task paused."));
                    // Polling restarts under a fresh token, so frames keep arriving while the user
                    // drives.
                    startPolling();
                }
                catch (Exception) { vc?.showStatus(Acheron.StringAcheron.get_localized("Unavailable")); }
                finally { busy = false; }
            }
            finally { pendingInput--; }
        }

        /// Pressing and holding the viewer is a mouse held at a point, only while the
        /// user is driving.
        public void beginHold(double x, double y)
        {
            if (!manual || !viewing || holding) return;
            holding = true;
            // Read the release before holdTask is replaced, so this press waits on the release
            // that came before it.
            var previous = releaseTask;
            holdTask = press();

            async Task press()
            {
                // strict order: never let a hold overtake an unfinished release
                if (previous != null) await previous;
                await perform(new Dictionary<string, object> { ["action"] = "press", ["x"] = x, ["y"] = y });
            }
        }

        public void endHold()
        {
            if (!holding) return;
            holding = false;
            var pressed = holdTask;
            // Counted at once, not inside release(), so polls pause from the moment the finger
            // lifts until the release is answered.
            pendingInput++;
            releaseTask = release();

            async Task release()
            {
                try
                {
                    if (pressed != null) await pressed;  // releasing must follow the press
                    // Waits without checking viewing, so a release is still sent after the screen
                    // closes; only the status message is suppressed.
                    while (busy)
                        await System.Threading.Tasks.Task.Delay(50);
                    busy = true;
                    try { await changeControl("release"); }
                    catch (Exception) { if (viewing) vc?.showStatus(Acheron.StringAcheron.get_localized("Unavailable")); }
                    finally { busy = false; }
                }
                finally { pendingInput--; }
            }
        }

        // Hand control back to the agent once any hold and typing have settled.
        public async System.Threading.Tasks.Task resume()
        {
            // Order matters: the hold is ended and its release awaited, then the keyboard is
            // dismissed and any typing in flight finishes, so no input lands after control is
            // handed back.
            endHold();
            if (releaseTask != null) await releaseTask;
            vc?.keyboard.resignFirstResponder();
            if (editing != null) await editing;
            pendingInput++;
            try
            {
                while (busy && viewing)
                    await Task.Delay(50);
                if (!viewing) return;
                // Stops the poll so no frame request runs between the resume and the mode change.
                polling?.Cancel();
                busy = true;
                try
                {
                    // A resume already answered is not repeated.
                    Dictionary<string, object> reply = returnedControl
                        ? new Dictionary<string, object> { ["code"] = "OK" }
                        : await changeControl("resume");
                    if (reply.@string("code") != "OK")
                    {
                        // On any failure polling restarts, so the viewer keeps showing frames in
                        // the mode it was in.
                        vc?.showStatus(Acheron.StringAcheron.get_localized("Unavailable")); startPolling(); return;
                    }
                    // Recorded before the follow-up check, so a retry after a failed resumed()
                    // skips the resume request and only re-checks.
                    returnedControl = true;
                    var result = await service.resumed();
                    // The server reports the task already stopped: the screen closes instead of
                    // going back to watching.
                    if (result == "BROWSER_STOPPED") { stopViewing(); vc?.dismiss(true, null); return; }
                    if (result != "OK") { vc?.showStatus(Acheron.StringAcheron.get_localized("Unavailable")); startPolling(); return; }
                    manual = false;
                    frameId = null;
                    vc?.showMode(false);
                    vc?.showStatus(Acheron.StringAcheron.format(Acheron.StringAcheron.get_localized("Continuing with %@"),
                        new object[] { vc?.assistantName ?? Acheron.StringAcheron.get_localized("Daltalia") }));
                    startPolling();
                }
                catch (Exception) { vc?.showStatus(Acheron.StringAcheron.get_localized("Unavailable")); startPolling(); }
                finally { busy = false; }
            }
            finally { pendingInput--; }
        }

        // Stop: the app tells the server and the viewer closes once the server answers;
        // a failure leaves the viewer up and polling again.
        public async System.Threading.Tasks.Task stopTask()
        {
            endHold();
            pendingEdit = null;
            polling?.Cancel();
            vc?.keyboard.resignFirstResponder();
            // Set before the request so the viewer can treat its closing as part of stopping; it
            // is cleared if the stop fails.
            if (vc != null) vc.isStopping = true;
            try
            {
                await service.stop();
                vc?.dismiss(true, null);
            }
            catch (Exception)
            {
                if (vc != null) vc.isStopping = false;
                vc?.showStatus(Acheron.StringAcheron.get_localized("Unavailable"));
                startPolling();
            }
        }

        // The screen is leaving for good: end private view, stop polling, and drop the frame
        // so nothing freezes behind it.
        public void stopViewing()
        {
            endHold();
            // Cleared first so loops waiting on busy, the poll loop and the typing sender all end
            // on their next check.
            viewing = false;
            pendingEdit = null;
            vc?.hidePrivateContents();
            polling?.Cancel();
            polling = null;
            frameId = null;
            vc?.clearFrame();
        }

        /// Typing accumulates into one pending overwrite; a single sender passes on
        /// only the latest text until nothing is pending.
        public void edit(string text, string focusId)
        {
            // Each call overwrites the last, so only the newest text is sent; it is not appended.
            pendingEdit = new Dictionary<string, object> { ["action"] = "input", ["text"] = text, ["focusId"] = focusId };
            // A sender is already running and will pick up this text on its next pass.
            if (editing != null) return;
            var sending = sendEdits();
            // A sender that finished at once has already cleared editing; keep it cleared.
            editing = sending.IsCompleted ? null : sending;

            async System.Threading.Tasks.Task sendEdits()
            {
                try
                {
                    // Rechecked after each send, so text typed during a send goes out next; the
                    // loop ends once nothing new arrived or the screen closed.
                    while (pendingEdit is var latest && latest != null && viewing)
                    {
                        pendingEdit = null;  // this pass carries only the latest overwrite
                        await perform(latest);
                    }
                }
                finally { editing = null; }
            }
        }

        // Frame and watch requests are polls; every other action needs the user to be
        // driving with a frame on screen. A viewer scroll counts as input.
        public async System.Threading.Tasks.Task perform(Dictionary<string, object> action, System.Threading.CancellationToken cancellation = default)
        {
            var act = action.@string("action");
            bool isFrame = act == "frame" || act == "watch";
            bool isViewerScroll = action.ContainsKey("viewScroll");
            // Captured before waiting for busy, so a scroll is tied to the page shown when it was
            // made.
            var scrollPage = viewPage;
            if (!isFrame)
                if (!manual || frameId == null) return;
            // Polls never queue behind anything: skipping one while other work is in
            // flight keeps at most one poll outstanding.
            if (isFrame && !isViewerScroll && (busy || pendingInput > 0)) return;
            bool counts = !isFrame || isViewerScroll;
            // Counted input makes concurrent polls skip themselves until it is answered.
            if (counts) pendingInput++;
            try
            {
                while (busy && viewing)
                    await Task.Delay(50);
                // A screen closed during the wait drops the action instead of sending it.
                if (!viewing) return;
                busy = true;
                try
                {
                    if (isViewerScroll && manual) { return; }
                    await exchange(action, isFrame, isViewerScroll, scrollPage, cancellation);
                }
                finally { busy = false; }
            }
            finally
            {
                if (counts) pendingInput--;
            }
        }

        /// <summary>
        /// Malformed base64 gives null instead of throwing, so the caller decides how to handle a
        /// bad frame.
        /// </summary>
        private static byte[] decode(string base64)
        {
            try { return System.Convert.FromBase64String(base64); }
            catch (System.FormatException) { return null; }
        }

        private void showConnectionStatus()
        {
            // After a connection problem, polls slow from 100ms to 1.5s.
            retryDelay = 1500;
            // The message shows whether a frame has ever arrived: reconnecting after one,
            // connecting before.
            vc?.showStatus(receivedFrame ? Acheron.StringAcheron.get_localized("Browser connection interrupted. Reconnecting…")
                : Acheron.StringAcheron.get_localized("Connecting securely…"));
        }
    }
}
