/*
 * Hosts WhatsApp Web in a headless Chromium driven over the DevTools protocol, with two attached
 * tabs: a page that loads WhatsApp Web and a room that is a blank page served locally. launch
 * opens both tabs, installs the injected scripts and request interception, then navigates them.
 * call and fire evaluate scripts in either tab. Browser events are moved to the main queue and
 * routed through handle, which covers messages, interception, screencast frames and crashes. The
 * browser, page, room and launching fields are shared state: closePages and exited clear them, and
 * events or launches from a browser that is no longer current are ignored. The linking window
 * mirrors the page by screencast and sends input back; when no browser can be found, the user is
 * offered a Chromium install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia
{
    /// <summary>
    /// Runs WhatsApp Web in a headless Chromium so calls can be made from this machine,
    /// with a screencast window for linking the account.
    /// </summary>
    public sealed class WhatsAppWebHost
    {
        /// <summary>
        /// Receives each non-empty JSON object that page scripts post through the binding.
        /// </summary>
        public Action<Dictionary<string, object>> onMessage;
        /// <summary>
        /// Raised before a crashed page is reloaded or an exited browser is relaunched.
        /// </summary>
        public Action onRestart;

        private const string whatsAppURL = "https://web.whatsapp.com/";
        private const string roomURL = "https://localhost/mitra-call-room";
        private const int width = 900;
        private const int height = 760;
        /// <summary>
        /// Set by showLinking and hideLinking; launch and present read it, so a window asked for
        /// during startup appears once the page session exists.
        /// </summary>
        public bool isShowingLinking { get; private set; }

        private Chromium browser;
        /// <summary>
        /// May be null; showLinking, launch and installChromium look it up again.
        /// </summary>
        private string browserPath = Chromium.find();
        /// <summary>
        /// Target id of the page tab; intercept compares it with a request's frameId so that only
        /// the page's top frame is restricted.
        /// </summary>
        private string pageTarget;
        private string page;
        private string room;
        private ScreencastWindow linking;
        /// <summary>
        /// Starts far in the past, so the first exit is never treated as a quick one in exited.
        /// </summary>
        private Date launchedAt = Date.distantPast;
        /// <summary>
        /// Task of the launch in progress, or null; call waits on it before evaluating.
        /// </summary>
        private Task launching;
        private bool installingChromium;
        private bool stopped;

        // Gives every page the message handler it has under WebKit, routed through a binding.
        private const string binding = "__mitraWhatsAppCall";
        /// <summary>
        /// Runs only in top frames that have no real webkit handler. It defines a webkit-style
        /// messageHandlers object whose postMessage JSON-encodes its argument and hands it to the
        /// binding, and it ignores any error from that call.
        /// </summary>
        private const string messageShim =
            "(() => {\n  if (window.top !== window || globalThis.webkit?.messageHandlers?.mitraWhatsAppCall) return;\n  const postMessage = body => { try { globalThis.__mitraWhatsAppCall(JSON.stringify(body)); } catch (_) {} };\n  Object.defineProperty(globalThis, 'webkit', {configurable: true, value: {messageHandlers: {mitraWhatsAppCall: {postMessage}}}});\n})();";

        // A headless Chromium driven over a debugging pipe, with nothing synced or prompted.
        private static readonly string[] browserArguments = {
            "--headless=new",
            "--remote-debugging-pipe",
            "--no-first-run",
            "--no-default-browser-check",
            "--disable-sync",
            "--deny-permission-prompts",
            "--autoplay-policy=no-user-gesture-required",
            "--disable-background-timer-throttling",
            "--disable-backgrounding-occluded-windows",
            "--disable-renderer-backgrounding",
            $"--window-size={width},{height}"
        };

        /// <summary>
        /// Script sources read by create: start scripts run in the page's top frame before its own
        /// scripts, end scripts are evaluated after each DOMContentLoaded, and room scripts run in
        /// every room document.
        /// </summary>
        private readonly string dataFolder;
        private readonly List<string> startScripts;
        private readonly List<string> endScripts;
        private readonly List<string> roomScripts;

        /// <summary>
        /// The launch starts at once and is not awaited; callers meet it through launching.
        /// </summary>
        private WhatsAppWebHost(string dataFolder, List<string> startScripts, List<string> endScripts, List<string> roomScripts)
        {
            this.dataFolder = dataFolder;
            this.startScripts = startScripts;
            this.endScripts = endScripts;
            this.roomScripts = roomScripts;
            this.launching = this.launch();
        }

        /// <summary>
        /// Loads the scripts from a DesktopMessaging folder beside the app and returns null if any
        /// of them can't be read.
        /// </summary>
        public static WhatsAppWebHost create(string dataFolder)
        {
            var directory = Path.Combine(AppContext.BaseDirectory, "DesktopMessaging");
            var startScripts = new List<string> { readScript("MitraCallAudio"), readScript("WhatsAppCallAudio") };
            var endScripts = new List<string> { readScript("wppconnect-wa"), readScript("WhatsAppBridge") };
            var roomScripts = new List<string> { readScript("MitraCallAudio"), readScript("livekit-client"), readScript("MitraCallSeat") };
            if (startScripts.Concat(endScripts).Concat(roomScripts).Any(source => source == null))
            {
                return null;
            }
            return new WhatsAppWebHost(dataFolder, startScripts.OfType<string>().ToList(), endScripts.OfType<string>().ToList(), roomScripts.OfType<string>().ToList());

            // Any read failure becomes null, so one missing file makes create return null.
            string readScript(string name) { try { return File.ReadAllText(Path.Combine(directory, name + ".js")); } catch { return null; } }
        }

        public async Task<object> call(string script, Dictionary<string, object> arguments = null, bool inRoom = false)
        {
            // The task is copied to a local first because launch sets the field to null in its
            // finally block.
            if (this.launching is { } launching) await launching;
            if (this.browser is not { } web || (inRoom ? this.room : this.page) is not { } session)
                throw new WhatsAppHostException("whatsapp_loading");

            Dictionary<string, object> reply;
            // awaitPromise and returnByValue make the reply carry the settled result of the async
            // wrapper as a plain JSON value.
            try { reply = await web.send("Runtime.evaluate", new() { ["expression"] = expression(script, arguments), ["awaitPromise"] = true, ["returnByValue"] = true }, session); }
            catch (Exception error) { throw new WhatsAppHostException(this.stopped ? "whatsapp_host_stopped" : "whatsapp_host_unavailable: " + error.Message); }

            // An exception thrown inside the page arrives in the reply rather than as a .NET
            // exception, so it is turned into one here.
            if (reply.map("exceptionDetails") is { } details) throw new WhatsAppHostException(exceptionMessage(details));
            // Returns null when the result has no value, for example when the script returns
            // nothing.
            return reply.map("result") is { } result ? result.GetValueOrDefault("value") : null;
        }

        /// <summary>
        /// Unlike call, this does not wait for a launch and does not look at the reply; it does
        /// nothing when the session isn't ready.
        /// </summary>
        public void fire(string script, Dictionary<string, object> arguments = null, bool inRoom = false)
        {
            if (this.browser is not { } web || (inRoom ? this.room : this.page) is not { } session) return;
            web.send("Runtime.evaluate", new() { ["expression"] = expression(script, arguments) }, session);
        }

        public void showLinking()
        {
            this.isShowingLinking = true;
            // During an install the window only shows the install status, because there is no page
            // to mirror yet.
            if (this.installingChromium) { this.linkingWindow().show(); return; }
            // IsCompleted != false holds when launching is null or finished, so a restart happens
            // only when there is no browser and no launch in progress.
            if (this.browser == null && this.launching?.IsCompleted != false)
            {
                this.browserPath ??= Chromium.find();
                if (this.browserPath == null) { this.offerChromium(); return; }
                this.restart();
            }
            // Does nothing if the browser isn't up yet; a restart above has only just begun.
            this.fire("globalThis.DaltaliaWhatsApp?.cancelLinkCode?.()");
            // Shows nothing until the page session exists; launch calls present again once it
            // does.
            this.present();
        }

        private void offerChromium()
        {
            var tool = Chromium.installer();
            // With no installer available, the user is only told to install a browser.
            if (tool == null) { needsBrowser(); return; }
            new Alert(StringAcheron.get_localized("WhatsApp Needs Chromium"), StringAcheron.get_localized("On Linux, Mitra runs WhatsApp in Chromium. Install it now? Your computer will ask for your password."), Alert.Style.alert)
                .addAction(StringAcheron.get_localized("Not Now"), Alert.ActionStyle.cancel)
                .addAction(StringAcheron.get_localized("Install Chromium"), Alert.ActionStyle.@default, () => this.installChromium(tool))
                .present();
        }

        /// <summary>
        /// async void: install failures are caught below, and the result is judged by whether a
        /// browser can be found afterwards.
        /// </summary>
        private async void installChromium(string[] tool)
        {
            this.installingChromium = true;
            var linking = this.linkingWindow();
            linking.status(StringAcheron.get_localized("Installing Chromium…"));
            if (this.isShowingLinking) { linking.show(); }
            int status;
            try { status = await Chromium.install(tool); }
            catch (Exception error) { Log.print("WhatsAppWebHost: could not install Chromium: " + error.Message); status = -1; }
            this.installingChromium = false;
            // Finding a browser counts as success whatever the exit status, and starts it.
            if ((this.browserPath = Chromium.find()) is { }) { this.restart(); return; }
            linking.status(null);
            linking.hide();
            // An exit status of 126 ends quietly; any other failing status, including -1 from a
            // thrown install, shows the needs-browser alert.
            if (status != 126) { needsBrowser(); }
        }

        private static void needsBrowser()
        {
            new Alert(StringAcheron.get_localized("WhatsApp Needs Chrome"), StringAcheron.get_localized("On Linux, Mitra runs WhatsApp in Google Chrome or Chromium. Install one, then try again."), Alert.Style.alert)
                .addAction(StringAcheron.get_localized("OK"), Alert.ActionStyle.cancel)
                .present();
        }

        /// <summary>
        /// Also the linking window's close callback, so closing the window stops the screencast as
        /// well.
        /// </summary>
        public void hideLinking()
        {
            this.isShowingLinking = false;
            this.linking?.hide();
            if (this.browser is { } web && this.page is { } session) web.send("Page.stopScreencast", null, session);
        }

        public void restart()
        {
            // After stop this is a no-op, which also cancels the relaunches that exited schedules.
            if (this.stopped) return;
            this.closePages();
            this.launching = this.launch();
        }

        /// <summary>
        /// Permanent: stopped blocks restart, relaunch and crash reloads, and a launch still
        /// running quits its own browser when it reaches its stale check.
        /// </summary>
        public void stop()
        {
            this.stopped = true;
            this.closePages();
            this.linking?.close();
            this.linking = null;
        }

        private async Task launch()
        {
            Chromium launched = null;
            try
            {
                // Having no browser throws into the catch below, which logs the error.
                var browserPath = this.browserPath ?? (this.browserPath = Chromium.find()) ?? throw new ChromiumException("no Chrome, Chromium, Edge or Brave on this PC");
                var profile = this.profile(browserPath);
                Directory.CreateDirectory(profile);
                var web = Chromium.launch(browserPath, [.. WhatsAppWebHost.browserArguments, "--user-data-dir=" + profile, "about:blank"]);
                // browser is set before the first await so that the check after setup can tell
                // whether a restart or stop replaced this launch.
                this.browser = launched = web;
                this.launchedAt = Date.now;
                // Callbacks are moved to the main queue and carry their own browser, so handle and
                // exited can ignore a browser that has been replaced.
                web.onEvent = (method, parameters, session) => DispatchQueue.main.async(() => this.handle(web, method, parameters, session));
                web.onExit = () => DispatchQueue.main.async(() => this.exited(web));

                // Look like any other Chrome.
                var version = await web.send("Browser.getVersion");
                // Without a userAgent the override is an empty string.
                var agent = (version.@string("userAgent") ?? "").Replace("HeadlessChrome/", "Chrome/");

                // Pages left over from before are closed once the new ones are open.
                var offered = await web.send("Target.getTargets");
                // Page targets that exist before the new tabs open, such as the about:blank tab
                // from the launch arguments; they are closed only after both new tabs exist,
                // without waiting for replies.
                var stale = offered.maps("targetInfos")
                    ?.Where(target => target.@string("type") == "page")
                    .Select(target => target.@string("targetId") ?? "")
                    .ToList() ?? new List<string>();
                // Needed for the Target.targetCreated events that handle uses to close popups.
                await web.send("Target.setDiscoverTargets", new() { ["discover"] = true });

                var (pageTarget, page) = await WhatsAppWebHost.open(web, agent);
                var (_, room) = await WhatsAppWebHost.open(web, agent);
                foreach (var target in stale) web.send("Target.closeTarget", new() { ["targetId"] = target });

                // The wrapper keeps start scripts out of subframes.
                foreach (var source in this.startScripts)
                    await web.send("Page.addScriptToEvaluateOnNewDocument", new() { ["source"] = "if (window.top === window) {\n" + source + "\n}" }, page);
                // Every Document request in the page, subframes included, pauses in intercept
                // until it is continued, fulfilled or failed.
                await web.send("Fetch.enable", new()
                {
                    ["patterns"] = new List<object> { new Dictionary<string, object> { ["urlPattern"] = "*", ["resourceType"] = "Document" } }
                }, page);
                foreach (var source in this.roomScripts) await web.send("Page.addScriptToEvaluateOnNewDocument", new() { ["source"] = source }, room);
                // The room intercepts only its own URL, so it never reaches the network for it.
                await web.send("Fetch.enable", new()
                {
                    ["patterns"] = new List<object> { new Dictionary<string, object> { ["urlPattern"] = roomURL } }
                }, room);

                // Another restart or a stop during the awaits means this browser is no longer
                // wanted; it is quit without touching the shared fields.
                if (this.stopped || this.browser != web) { web.quit(); return; }
                this.pageTarget = pageTarget;
                this.page = page;
                this.room = room;
                // The sessions are stored before navigating so that events and interceptions from
                // the first loads match page and room.
                web.send("Page.navigate", new() { ["url"] = WhatsAppWebHost.whatsAppURL }, this.page);
                web.send("Page.navigate", new() { ["url"] = roomURL }, this.room);
                if (this.isShowingLinking) this.present();
            }
            catch (Exception error)
            {
                Log.print("WhatsAppWebHost: could not start: " + error.Message);
                // closePages clears state only when no browser was started or this launch's
                // browser is still current; otherwise only this launch's own browser is quit.
                if (launched == null || this.browser == launched) this.closePages();
                else launched.quit();
            }
            finally
            {
                // Clearing launching lets showLinking start a new launch later.
                this.launching = null;
            }
        }

        /// <summary>
        /// Opens a tab in its own window and attaches a flattened session. It sets the user agent,
        /// a fixed 900×760 viewport at scale 1 and focus emulation, enables Page and Runtime
        /// events, and installs the binding and message shim. Returns the target id and the session
        /// id, and throws if either is missing.
        /// </summary>
        private static async Task<(string, string)> open(Chromium web, string agent)
        {
            var reply = await web.send("Target.createTarget", new() { ["url"] = "about:blank", ["newWindow"] = true });
            var target = reply.@string("targetId") ?? throw new ChromiumException("no tab");
            reply = await web.send("Target.attachToTarget", new() { ["targetId"] = target, ["flatten"] = true });
            var session = reply.@string("sessionId") ?? throw new ChromiumException("no session");
            await web.send("Emulation.setUserAgentOverride", new() { ["userAgent"] = agent }, session);
            await web.send("Emulation.setDeviceMetricsOverride", new() { ["width"] = WhatsAppWebHost.width, ["height"] = WhatsAppWebHost.height, ["deviceScaleFactor"] = 1, ["mobile"] = false }, session);
            await web.send("Emulation.setFocusEmulationEnabled", new() { ["enabled"] = true }, session);
            await web.send("Page.enable", null, session);
            await web.send("Runtime.enable", null, session);
            await web.send("Runtime.addBinding", new() { ["name"] = binding }, session);
            await web.send("Page.addScriptToEvaluateOnNewDocument", new() { ["source"] = messageShim }, session);
            return (target, session);
        }

        // A Snap build of Chromium, or a small launcher that calls one, keeps its profile
        // under ~/snap/chromium/common instead of the data folder.
        private string profile(string browserPath)
        {
            // A browser counts as Snap if its path is under /snap/, or if it is a file under 4096
            // bytes that mentions /snap/bin/. FileInfo.Length throws for a missing file, and
            // launch's catch handles that.
            var snap = browserPath.StartsWith("/snap/", StringComparison.Ordinal)
                || (new FileInfo(browserPath) is { Length: < 4096 } launcher && File.ReadAllText(launcher.FullName).Contains("/snap/bin/", StringComparison.Ordinal));
            if (!snap) return Path.Combine(this.dataFolder, "chromium");
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify);
            // For example, a data folder of /home/a/data/acct/wa gives ~/snap/chromium/common/
            // plus a fixed folder plus acct.
            return Path.Combine(home, "snap", "chromium", "common", "mitra", Path.GetFileName(Path.GetDirectoryName(this.dataFolder)) ?? "whatsapp");
        }

        private void present()
        {
            if (!this.isShowingLinking || this.browser is not { } web || this.page is not { } session) return;
            this.linkingWindow().show();
            // Frames arrive as Page.screencastFrame events on the page session.
            web.send("Page.startScreencast", new() { ["format"] = "jpeg", ["quality"] = 85, ["maxWidth"] = WhatsAppWebHost.width, ["maxHeight"] = WhatsAppWebHost.height }, session);
        }

        /// <summary>
        /// Created once and reused until stop. Input from the window is sent as protocol commands
        /// to the page, and dropped while there is no page.
        /// </summary>
        private ScreencastWindow linkingWindow() => this.linking ??= new("WhatsApp", WhatsAppWebHost.width, WhatsAppWebHost.height, (method, parameters) =>
        {
            if (this.browser is { } web && this.page is { } session) web.send(method, parameters, session);
        }, this.hideLinking);

        private void handle(Chromium web, string method, Dictionary<string, object> parameters, string session)
        {
            if (web != this.browser) return;
            switch (method)
            {
                case "Runtime.bindingCalled":
                    if (parameters.@string("name") != binding) break;
                    // The payload must parse to a JSON object with at least one entry; anything
                    // else is dropped.
                    if (JSON.parse(parameters.@string("payload") ?? "") is not Dictionary<string, object> message || message.Count == 0) break;
                    this.onMessage?.Invoke(message);
                    break;
                case "Page.domContentEventFired":
                    // The end scripts run again on every page load, and their results are not
                    // awaited.
                    if (session != this.page) break;
                    foreach (var source in this.endScripts)
                        web.send("Runtime.evaluate", new() { ["expression"] = source }, session);
                    break;
                case "Fetch.requestPaused":
                    this.intercept(web, parameters, session);
                    break;
                case "Target.targetCreated":
                    // A tab with an opener is a popup and is closed through the browser-level
                    // connection.
                    if (parameters.map("targetInfo") is { } info && info.@string("openerId") != null)
                        web.send("Target.closeTarget", new() { ["targetId"] = info.@string("targetId") }, null);
                    break;
                case "Page.screencastFrame":
                    if (session != this.page) break;
                    // Each frame is acknowledged, because the screencast sends no further frames
                    // until it is.
                    web.send("Page.screencastFrameAck", new() { ["sessionId"] = parameters.GetValueOrDefault("sessionId") }, session);
                    if (parameters.@string("data") is not { } data) break;
                    this.linking?.frame(Convert.FromBase64String(data));
                    break;
                case "Inspector.targetCrashed":
                    // The crashed tab is reloaded in place rather than the whole browser being
                    // restarted.
                    if (this.stopped) break;
                    Log.print("WhatsAppWebHost: a page crashed; reloading");
                    this.onRestart?.Invoke();
                    web.send("Page.reload", null, session);
                    break;
            }
        }

        private void intercept(Chromium web, Dictionary<string, object> parameters, string session)
        {
            var request = parameters.@string("requestId") ?? "";
            var url = (parameters.map("request")?.@string("url")) ?? "";

            // The room is a blank local page served from here.
            if (session == this.room && url == WhatsAppWebHost.roomURL)
            {
                web.send("Fetch.fulfillRequest", new()
                {
                    ["requestId"] = request,
                    ["responseCode"] = 200,
                    ["responseHeaders"] = new List<object> { new Dictionary<string, object> { ["name"] = "Content-Type", ["value"] = "text/html; charset=utf-8" } },
                    ["body"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("<!doctype html><title>Mitra</title>"))
                }, session);
                return;
            }

            // The top frame of the page may only load WhatsApp Web.
            if (session == this.page && parameters.@string("frameId") == this.pageTarget)
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var address) || address.Scheme != "https" || address.Host != "web.whatsapp.com")
                {
                    web.send("Fetch.failRequest", new() { ["requestId"] = request, ["errorReason"] = "BlockedByClient" }, session);
                    return;
                }
            }
            web.send("Fetch.continueRequest", new() { ["requestId"] = request }, session);
        }

        private void exited(Chromium web)
        {
            // A browser quit through closePages has already been cleared from browser, so it ends
            // here and is not relaunched.
            if (web != this.browser) return;
            this.browser = null;
            this.page = null;
            this.room = null;
            if (this.stopped) return;
            Log.print("WhatsAppWebHost: the browser quit; relaunching");
            this.onRestart?.Invoke();
            // An exit less than 30 after launch waits 30 before restarting, to avoid a tight crash
            // loop; a later exit restarts after 1.
            DispatchQueue.main.asyncAfter(Date.now.timeIntervalSince(this.launchedAt) < 30 ? 30 : 1, this.restart);
        }

        private void closePages()
        {
            var web = this.browser;
            // The fields are cleared before quitting so that the exit callback sees a different
            // browser and schedules no relaunch.
            this.browser = null;
            this.page = null;
            this.room = null;
            web?.quit();
        }

        private static string expression(string script, Dictionary<string, object> arguments)
        {
            var values = arguments ?? new Dictionary<string, object>();
            // For example, script "return a + b" with {a: 1, b: 2} becomes an async function(a, b)
            // applied to the JSON array of values [1, 2]; the keys must be valid JavaScript
            // parameter names.
            return $"(async function({string.Join(", ", values.Keys)}) {{\n{script}\n}}).apply(null, {StringAcheron.toJSON(values.Values.ToList(), false)})";
        }

        private static string exceptionMessage(Dictionary<string, object> details)
            => details.map("exception")?.@string("description")?.Split('\n').FirstOrDefault()?.Trim() is { Length: > 0 } message ? message
                : details.@string("text") ?? "whatsapp_host_failed";
    }
}
