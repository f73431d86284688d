/*
 * Drives a remote browser view: it polls frames from a service, lets the user take manual control,
 * forwards presses and typed text, and hands control back to the assistant. Most service calls
 * first wait in 50 ms steps for the busy flag to clear and then set it, so they run one after
 * another. Frame polls give way instead of waiting whenever busy is set or pendingInput counts
 * queued user actions. Each response handled in exchange updates frameId, viewPage, manual and the
 * view controller. Clearing viewing in stopViewing ends every waiting loop and polling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia
{
    public sealed class BrowserControlController
    {
        /// <summary>
        /// When true, load takes control at once instead of starting in watch mode.
        /// </summary>
        public readonly bool needsUser;
        /// <summary>
        /// Sent with watch requests so the service can tell viewers apart.
        /// </summary>
        public readonly string viewerId = StringAcheron.uuid();
        public BrowserControlViewController vc;
        public readonly BrowserControlService service;
        public string frameId, viewPage;
        /// <summary>
        /// returnedControl lets a repeated resume skip asking for control back again after a later
        /// step failed.
        /// </summary>
        public bool busy, manual, viewing = true, returnedControl;
        /// <summary>
        /// Picks between the first-connection message and the reconnecting message in
        /// showConnectionStatus.
        /// </summary>
        private bool receivedFrame;
        /// <summary>
        /// Count of user actions waiting or in flight; while it is above zero, frame polls are
        /// skipped so input gets the busy flag first.
        /// </summary>
        public int pendingInput;
        /// <summary>
        /// Milliseconds between polls: 100 normally, 300 after BROWSER_BUSY, 1500 after connection
        /// trouble.
        /// </summary>
        private int retryDelay = 100;
        private CancellationTokenSource polling;
        public bool holding;
        private Task holdTask, releaseTask;
        /// <summary>
        /// Latest unsent text input; a newer edit overwrites it, so intermediate texts can be
        /// dropped.
        /// </summary>
        private Dictionary<string, object> pendingEdit;
        public Task editing;

        public BrowserControlController(string assistantId, string taskId, bool needsUser = false)
        {
            service = new BrowserControlService(assistantId, taskId);
            this.needsUser = needsUser;
        }
        public async Task load()
        {
            if (needsUser || manual)
            {
                await take();
                return;
            }
            vc?.showMode(false);
            startPolling();
        }
        /// <summary>
        /// Cancels any earlier loop first; each loop checks its own captured source, so a replaced
        /// loop stops even though the field now holds a new one.
        /// </summary>
        private void startPolling()
        {
            polling?.Cancel();
            CancellationTokenSource source = polling = new CancellationTokenSource();
            poll();
            async void poll()
            {
                while (!source.IsCancellationRequested && viewing)
                {
                    await perform(new Dictionary<string, object> { ["action"] = "frame" }, source.Token);
                    // Cancelling during the delay throws, which ends the loop.
                    try { await Task.Delay(retryDelay, source.Token); }
                    catch (TaskCanceledException) { return; }
                }
            }
        }
        /// <summary>
        /// Retries while the service answers BROWSER_BUSY, 150 ms apart, up to 20 attempts; the
        /// 20th result is returned whatever its code.
        /// </summary>
        private async Task<Dictionary<string, object>> changeControl(string action)
        {
            for (int attempt = 0; attempt < 20; attempt++)
            {
                Dictionary<string, object> result = await service.send(new Dictionary<string, object> { ["action"] = action });
                if (result.@string("code") != "BROWSER_BUSY" || attempt == 19) return result;
                await Task.Delay(150);
            }
            return new Dictionary<string, object> { ["code"] = "BROWSER_BUSY" };
        }
        /// <summary>
        /// Raising pendingInput first makes polls step aside while this waits for busy.
        /// </summary>
        public async Task take()
        {
            pendingInput++;
            try
            {
                while (busy && viewing) await Task.Delay(50);
                if (!viewing) return;
                busy = true;
                try
                {
                    Dictionary<string, object> result = await changeControl("take");
                    string code = result.@string("code");
                    if (code != "OK" && code != "PAUSING") { vc?.showStatus("Unavailable".localized); return; }
                    // Clearing frameId makes perform drop input until a manual frame arrives; the
                    // restarted loop then requests "frame" rather than "watch".
                    manual = true; returnedControl = false; frameId = null; vc?.showMode(true); vc?.showStatus("Browser task paused.".localized); startPolling();
                }
                catch (Exception) { vc?.showStatus("Unavailable".localized); }
                finally { busy = false; }
            }
            finally { pendingInput--; }
        }
        /// <summary>
        /// The press waits for the previous release, so one hold's press and release cannot
        /// interleave with the next.
        /// </summary>
        public void beginHold(double x, double y)
        {
            if (!manual || !viewing || holding) return;
            holding = true;
            Task previous = releaseTask;
            holdTask = press();
            async Task press()
            {
                if (previous != null) await previous;
                await perform(new Dictionary<string, object> { ["action"] = "press", ["x"] = x, ["y"] = y });
            }
        }
        /// <summary>
        /// The release waits for its own press to finish and then sends a "release" control change
        /// with busy retries.
        /// </summary>
        public void endHold()
        {
            if (!holding) return;
            holding = false;
            Task pressed = holdTask;
            pendingInput++;
            releaseTask = release();
            async Task release()
            {
                try
                {
                    if (pressed != null) await pressed;
                    while (busy) await Task.Delay(50);
                    busy = true;
                    try { await changeControl("release"); }
                    catch (Exception) { if (viewing) vc?.showStatus("Unavailable".localized); }
                    finally { busy = false; }
                }
                finally { pendingInput--; }
            }
        }
        /// <summary>
        /// Coalesces typing: if a drain is running, only pendingEdit is replaced and the loop picks
        /// it up. Example: edits "a", "ab", "abc" while "a" is being sent result in "a" then "abc".
        /// </summary>
        public void edit(string text, string focusId)
        {
            pendingEdit = new Dictionary<string, object> { ["action"] = "input", ["text"] = text, ["focusId"] = focusId };
            if (editing != null && !editing.IsCompleted) return;
            editing = drain();
            async Task drain()
            {
                try
                {
                    while (true)
                    {
                        Dictionary<string, object> action = pendingEdit;
                        if (action == null || !viewing) break;
                        pendingEdit = null;
                        await perform(action);
                    }
                }
                finally { editing = null; }
            }
        }
        /// <summary>
        /// Actions other than frame polls need manual mode and a known frameId. A request carrying
        /// viewScroll counts as input and waits rather than being skipped.
        /// </summary>
        public async Task perform(Dictionary<string, object> action, CancellationToken cancellation = default)
        {
            bool isFrame = action.@string("action") is "frame" or "watch";
            bool isViewerScroll = action.ContainsKey("viewScroll");
            // Captured before waiting so a viewer scroll applies to the page the user was looking
            // at.
            string scrollPage = viewPage;
            if (!isFrame && (!manual || frameId == null)) return;
            if (isFrame && !isViewerScroll && (busy || pendingInput > 0)) return;
            bool isInput = !isFrame || isViewerScroll;
            if (isInput) pendingInput++;
            try
            {
                while (busy && viewing) await Task.Delay(50);
                if (!viewing) return;
                busy = true;
                try
                {
                    // A viewer scroll is dropped if control became manual while it waited.
                    if (isViewerScroll && manual) return;
                    await exchange(action, isFrame, isViewerScroll, scrollPage, cancellation);
                }
                finally { busy = false; }
            }
            finally { if (isInput) pendingInput--; }
        }

        /// <summary>
        /// Frame requests go out as "frame" in manual mode or as "watch" with viewerId and page
        /// otherwise.
        /// </summary>
        private async Task exchange(Dictionary<string, object> action, bool isFrame, bool isViewerScroll, string scrollPage, CancellationToken cancellation)
        {
            Dictionary<string, object> body = new Dictionary<string, object>(action);
            if (isFrame) { body["action"] = manual ? "frame" : "watch"; body["display"] = DaltaliaAPI.browserDisplay; if (!manual) { body["viewerId"] = viewerId; body["viewPage"] = isViewerScroll ? scrollPage : viewPage; } }
            body["frameId"] = frameId;
            try
            {
                Dictionary<string, object> result = await service.send(body);
                string sentAction = action.@string("action") ?? "";
                if (!isFrame || isViewerScroll)
                {
                    // Input retries, at most three passes: BROWSER_BUSY resends after 150 ms;
                    // STALE_FRAME fetches a fresh frameId and resends, except that text input is
                    // abandoned if the focused field changed.
                    for (int attempt = 0; attempt < 3; attempt++)
                    {
                        string code = result.@string("code") ?? "";
                        if (code == "BROWSER_BUSY") { await Task.Delay(150); result = await service.send(body); continue; }
                        if (code != "STALE_FRAME") break;
                        Dictionary<string, object> fresh = await service.send(new Dictionary<string, object> { ["action"] = "frame" });
                        if (sentAction == "input")
                        {
                            Dictionary<string, object> input = fresh.map("input");
                            if (input?.@string("id") != action.@string("focusId")) { vc?.showInput(null); return; }
                        }
                        string freshId = fresh.@string("frameId");
                        if (freshId == null) break;
                        body["frameId"] = freshId; result = await service.send(body);
                    }
                    string failure = result.@string("code");
                    if (failure != null && failure != "OK") Log.print("[BrowserControl] Browser " + sentAction + " answered " + failure);
                }
                // Responses that arrive after viewing stopped or the poll was cancelled change
                // nothing.
                if (viewing && !cancellation.IsCancellationRequested)
                {
                    string code = result.@string("code") ?? "";
                    retryDelay = code == "BROWSER_BUSY" ? 300 : 100;
                    if (code == "SESSION_EXPIRED" || code == "BROWSER_STOPPED") { polling?.Cancel(); frameId = null; stopViewing(); vc?.dismiss(true, null); }
                    else
                    {
                        string imageText = result.@string("image");
                        byte[] image = imageText == null ? null : decode(imageText);
                        if (image != null)
                        {
                            receivedFrame = true;
                            // Mode is read from every frame, so the view follows mode changes
                            // reported by the service.
                            manual = result.@bool("manual") == true; vc?.showMode(manual);
                            frameId = result.@string("frameId"); string page = result.@string("viewPage");
                            if (viewPage != null && page != null && viewPage != page) vc?.resetZoom();
                            viewPage = page;
                            // Remote size falls back to 1440 by 1000 when the response omits it.
                            if (vc != null) { vc.remoteWidth = result.@double("width") ?? 1440; vc.remoteHeight = result.@double("height") ?? 1000; }
                            vc?.showInput(result.map("input"));
                            vc?.showFrame(image);
                        }
                        else if (code == "COMPUTER_STARTING" || code == "CONTROL_UNAVAILABLE" || code == "BROWSER_TIMEOUT") showConnectionStatus();
                        else if (code != "OK" && code != "BROWSER_BUSY" && code != "STALE_FRAME") vc?.showStatus("Unavailable".localized);
                    }
                }
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
            catch (Exception failure) when (isFrame && (failure is System.Net.Http.HttpRequestException || failure is TaskCanceledException)) { if (viewing && !cancellation.IsCancellationRequested) showConnectionStatus(); }
            catch (Exception failure)
            {
                Log.print("[BrowserControl] Browser viewer failed: " + failure.GetType().Name + " code=" + failure.HResult);
                if (viewing && !cancellation.IsCancellationRequested) { frameId = null; vc?.clearFrame(); vc?.showStatus("Unavailable".localized); }
            }
        }
        /// <summary>
        /// Invalid base64 yields null, which is handled like a response without an image.
        /// </summary>
        private static byte[] decode(string base64) { try { return Convert.FromBase64String(base64); } catch (FormatException) { return null; } }
        private void showConnectionStatus()
        {
            retryDelay = 1500;
            vc?.showStatus(receivedFrame ? "Browser connection interrupted. Reconnecting…".localized : "Connecting securely…".localized);
        }
        /// <summary>
        /// Ends any hold and waits for its release and for pending edits, so that input is sent
        /// before control is handed back. Each failure shows a status and restarts polling.
        /// </summary>
        public async Task resume()
        {
            endHold(); if (releaseTask != null) await releaseTask; vc?.keyboard.resignFirstResponder(); if (editing != null) await editing; pendingInput++;
            try
            {
                while (busy && viewing) await Task.Delay(50);
                if (!viewing) return;
                polling?.Cancel(); busy = true;
                try
                {
                    Dictionary<string, object> result = returnedControl ? new Dictionary<string, object> { ["code"] = "OK" } : await changeControl("resume");
                    if (result.@string("code") != "OK") { vc?.showStatus("Unavailable".localized); startPolling(); return; }
                    returnedControl = true;
                    // A BROWSER_STOPPED state closes the view.
                    string state = await service.resumed();
                    if (state == "BROWSER_STOPPED") { stopViewing(); vc?.dismiss(true, null); return; }
                    if (state != "OK") { vc?.showStatus("Unavailable".localized); startPolling(); return; }
                    manual = false; frameId = null; vc?.showMode(false);
                    vc?.showStatus(StringAcheron.format("Continuing with %@".localized, vc?.assistantName ?? "Daltalia".localized));
                    startPolling();
                }
                catch (Exception) { vc?.showStatus("Unavailable".localized); startPolling(); }
                finally { busy = false; }
            }
            finally { pendingInput--; }
        }
        /// <summary>
        /// Does not wait for the busy flag; if stopping fails, the stopping state is undone and
        /// polling restarts.
        /// </summary>
        public async Task stopTask()
        {
            endHold(); pendingEdit = null; polling?.Cancel(); vc?.keyboard.resignFirstResponder(); if (vc != null) vc.isStopping = true;
            try { await service.stop(); vc?.dismiss(true, null); }
            catch (Exception) { if (vc != null) vc.isStopping = false; vc?.showStatus("Unavailable".localized); startPolling(); }
        }
        /// <summary>
        /// Clears viewing, which ends the waits in take, perform and resume, the polling loop and
        /// the edit drain.
        /// </summary>
        public void stopViewing()
        {
            endHold(); viewing = false; pendingEdit = null; vc?.hidePrivateContents(); polling?.Cancel(); polling = null; frameId = null; vc?.clearFrame();
        }
    }
}
