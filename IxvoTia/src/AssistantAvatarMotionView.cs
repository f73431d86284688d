/*
 * Animates a logo image inside a transparent view that ignores hit testing, driven by the live
 * call state. A call plays a short start motion and then a repeating loop, and when the call ends
 * a settling motion plays; each of these uses frames chosen by the selected logo. Each motion
 * eases through its list of poses with one shared bezier curve, and a display-link callback
 * applies the result as the logo container's transform. The link exists only while a motion is set
 * and no pause reason is held. Backgrounding, window load state and explicit pause/resume each add
 * or remove their own reason. A generation counter drops a delayed loop start that belongs to an
 * earlier call state.
 */
using Acheron;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using Windows.UI.ViewManagement;

namespace IxvoTia;

/// <summary>
/// Provides low-latency effect layers whose lifecycle follows native visibility.
/// </summary>
public sealed class AssistantAvatarMotionView : AEView
{
    /// <summary>
    /// Read fresh on every access, so a change to the system animation setting takes effect at the
    /// next start or end of a call.
    /// </summary>
    private static bool reduceMotion => new UISettings().AnimationsEnabled == false;
    /// <summary>
    /// Maps normalized time in 0..1 to eased progress through a motion's frames; every Motion uses
    /// it.
    /// </summary>
    private static readonly Func<double, double> curve = Tween.bezier(0.35, 0, 0.2, 1);
    private readonly AEView logoView = new(); private readonly ImageView imageView = new(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
    /// <summary>
    /// pauseReasons starts with window, so no display link runs until the Loaded event removes that
    /// reason; callGeneration rises on every real call-state change.
    /// </summary>
    private AssistantAvatar.Selection? loadedSelection; private bool callActive; private int callGeneration; private readonly HashSet<PauseReason> pauseReasons = [PauseReason.window];
    private Motion? motion; private DisplayLink? link; private double lastTick; private readonly Scope scope = new();

    /// <summary>Creates a transparent motion layer.</summary>
    public AssistantAvatarMotionView()
    {
        Background = null;
        IsHitTestVisible = false;
        logoView.Background = null;
        this.addSubview(logoView);
        logoView.addSubview(imageView);
        // Background and foreground use the application reason only, so they cannot clear an
        // explicit pause or the window reason.
        NotificationCenter.publisher(ApplicationLifecycle.didEnterBackground).sink(scope, this, static (motion, _) => motion.setPaused(true, PauseReason.application));
        NotificationCenter.publisher(ApplicationLifecycle.willEnterForeground).sink(scope, this, static (motion, _) => motion.setPaused(false, PauseReason.application));
        Loaded += (_, _) => setPaused(false, PauseReason.window);
        Unloaded += (_, _) => setPaused(true, PauseReason.window);
    }

    /// <summary>Assigns the integrated logo mark without changing its composition bounds.</summary>
    public void load(string id, Image image)
    {
        // When a call is already active, the start motion restarts with the new logo's frames;
        // otherwise the new logo is used at the next call start.
        loadedSelection = AssistantAvatar.selection(id);
        imageView.image = image;
        if (callActive) startCallMotion();
    }

    /// <summary>Starts or gracefully settles the effect that matches the live call state.</summary>
    public void setCallActive(bool active)
    {
        // Setting the same state again returns early, so it neither restarts the motion nor
        // invalidates a pending loop start.
        if (callActive == active) return;
        callActive = active;
        callGeneration += 1;
        if (active) startCallMotion();
        else endCallMotion();
    }

    /// <summary>Releases the display link while the avatar is outside its owning page.</summary>
    public void pause() => setPaused(true, PauseReason.@explicit);

    /// <summary>Allows the current motion to run again when visible.</summary>
    public void resume() => setPaused(false, PauseReason.@explicit);

    private void startCallMotion()
    {
        // With reduced motion the logo is held at identity and nothing is scheduled.
        if (reduceMotion) { stopMotion(); apply(Pose.identity); return; }
        int generation = callGeneration;
        var logo = loadedSelection?.logo;
        run(new([.. callStartFrames(logo)], duration: 0.58, repeats: false));
        // After the 0.58 second start motion, switches to the looping frames only if the call is
        // still active and unchanged. For example, ending and restarting within 0.58 seconds
        // raises the generation by two, so the old callback returns.
        DispatchQueue.main.asyncAfter(0.58, () => { if (!callActive || generation != callGeneration) return; run(new(callLoopFrames(logo), callLoopDuration(logo), true)); });
    }

    private void endCallMotion()
    {
        // Captures the pose on screen so the settling motion begins where the loop left off
        // instead of jumping.
        var visible = motion?.pose ?? Pose.identity;
        stopMotion();
        apply(Pose.identity);
        if (reduceMotion) return;
        // The frames are the captured pose followed by the logo's end frames. For sun that gives
        // visible, (1.025, 0.96, y 2), identity, played once over 0.5 seconds.
        var frames = new List<Pose>(1 + callEndFrames(loadedSelection?.logo).Count) { visible };
        frames.AddRange(callEndFrames(loadedSelection?.logo));
        run(new(frames, duration: 0.5, repeats: false));
    }

    /// <summary>
    /// Loop period in seconds for each logo; a null or unlisted logo uses 1.8.
    /// </summary>
    private static double callLoopDuration(AssistantAvatar.Logo? logo) => logo switch
    {
        AssistantAvatar.Logo.eclipse => 1.55,
        AssistantAvatar.Logo.comet or AssistantAvatar.Logo.constellation => 2.15,
        AssistantAvatar.Logo.nebula => 1.9,
        _ => 1.8,
    };

    /// <summary>
    /// Each list starts and ends at identity, so the start motion begins from rest and hands over
    /// to the loop, which also begins at identity. Positional arguments are scaleX and scaleY.
    /// </summary>
    private static List<Pose> callStartFrames(AssistantAvatar.Logo? logo) => logo switch
    {
        AssistantAvatar.Logo.sun => [Pose.identity, new(0.96, 1.10, y: -3), new(1.035, 0.97, y: 1), Pose.identity],
        AssistantAvatar.Logo.moon => [Pose.identity, new(0.95, 1.12, y: -3), new(1.04, 0.97), Pose.identity],
        AssistantAvatar.Logo.eclipse => [Pose.identity, new(y: -4, rotation: -0.075), new(y: 2, rotation: 0.05), Pose.identity],
        AssistantAvatar.Logo.comet => [Pose.identity, new(x: -4, rotation: -0.055), new(x: 3, rotation: 0.035), Pose.identity],
        AssistantAvatar.Logo.pulsar => [Pose.identity, new(1.10, 0.98), new(0.97, 1.02), Pose.identity],
        AssistantAvatar.Logo.nebula => [Pose.identity, new(1.09, 1.09, rotation: 0.045), new(0.98, 0.98, rotation: -0.025), Pose.identity],
        AssistantAvatar.Logo.zenith => [Pose.identity, new(1.09, 0.98), new(0.97, 1.02), Pose.identity],
        AssistantAvatar.Logo.constellation => [Pose.identity, new(x: -3, rotation: -0.065), new(x: 2, rotation: 0.04), Pose.identity],
        _ => [Pose.identity, new(1.055, 1.055), Pose.identity],
    };

    /// <summary>
    /// The loop lists begin and end at identity, so wrapping from the last frame to the first is
    /// seamless. In zenith's entries the third positional argument is x, giving a sideways offset
    /// of ±1.5.
    /// </summary>
    private static List<Pose> callLoopFrames(AssistantAvatar.Logo? logo) => logo switch
    {
        AssistantAvatar.Logo.sun => [Pose.identity, new(0.985, 1.05, y: -2), new(1.02, 0.985, y: 1), Pose.identity],
        AssistantAvatar.Logo.moon => [Pose.identity, new(0.99, 1.06, y: -2), new(1.02, 0.985), Pose.identity],
        AssistantAvatar.Logo.eclipse => [Pose.identity, new(y: -2.5, rotation: -0.045), new(y: 1.5, rotation: 0.045), Pose.identity],
        AssistantAvatar.Logo.comet => [Pose.identity, new(x: -2.5, y: -1.5, rotation: -0.025), new(x: 2.5, y: 1, rotation: 0.025), Pose.identity],
        AssistantAvatar.Logo.pulsar => [Pose.identity, new(1.045, 0.99), new(0.98, 1.015), Pose.identity],
        AssistantAvatar.Logo.nebula => [Pose.identity, new(1.04, 1.04, rotation: 0.025), new(0.99, 0.99, rotation: -0.018), Pose.identity],
        AssistantAvatar.Logo.zenith => [Pose.identity, new(1.045, 0.99, 1.5), new(0.985, 1.015, -1.5), Pose.identity],
        AssistantAvatar.Logo.constellation => [Pose.identity, new(x: -2, rotation: -0.035), new(x: 2, rotation: 0.035), Pose.identity],
        _ => [Pose.identity, new(1.035, 1.035, y: -1.5), Pose.identity],
    };

    /// <summary>
    /// Each end list finishes at identity, so a completed settle leaves the logo at rest.
    /// </summary>
    private static List<Pose> callEndFrames(AssistantAvatar.Logo? logo) => logo switch
    {
        AssistantAvatar.Logo.sun => [new(1.025, 0.96, y: 2), Pose.identity],
        AssistantAvatar.Logo.moon => [new(1.035, 0.95, y: 2), Pose.identity],
        AssistantAvatar.Logo.eclipse => [new(y: 2.5, rotation: -0.03), Pose.identity],
        AssistantAvatar.Logo.comet => [new(x: 2, rotation: 0.03), Pose.identity],
        AssistantAvatar.Logo.pulsar => [new(0.96, 1.02), Pose.identity],
        AssistantAvatar.Logo.nebula => [new(0.96, 0.96, rotation: -0.025), Pose.identity],
        AssistantAvatar.Logo.zenith => [new(0.965, 1.02), Pose.identity],
        AssistantAvatar.Logo.constellation => [new(x: 1.5, rotation: 0.035), Pose.identity],
        _ => [new(0.97, 0.97), Pose.identity],
    };

    /// <summary>
    /// Replaces any current motion, and a link that is already running is kept. Resetting lastTick
    /// starts the new motion's elapsed time from now.
    /// </summary>
    private void run(Motion next)
    {
        motion = next;
        lastTick = DisplayLink.timestamp;
        updatePauseState();
    }

    private void stopMotion() { motion = null; link?.invalidate(); link = null; }

    /// <summary>
    /// Runs on each display-link frame and advances elapsed by the wall time since the previous
    /// tick.
    /// </summary>
    private void tick()
    {
        if (motion is null) return;
        var now = DisplayLink.timestamp;
        motion.elapsed += now - lastTick; lastTick = now;
        apply(motion.pose);
        // Repeating motions never finish here; a loop ends only through stopMotion.
        if (!motion.isFinished) return;
        apply(Pose.identity);
        stopMotion();
    }

    private void apply(Pose pose) => logoView.transform = new(pose.x, pose.y, pose.rotation, pose.scaleX, pose.scaleY);
    /// <summary>
    /// The link resumes only once every reason is cleared. For example, after pause() a return to
    /// the foreground still leaves explicit in the set, so the link stays off. The set also keeps
    /// repeated pauses with the same reason from stacking.
    /// </summary>
    private void setPaused(bool paused, PauseReason reason) { if (paused) pauseReasons.Add(reason); else pauseReasons.Remove(reason); updatePauseState(); }
    private void updatePauseState()
    {
        if (pauseReasons.Count > 0 || motion is null) { link?.invalidate(); link = null; return; }
        // Resetting lastTick when the link is created keeps time spent paused out of elapsed, so a
        // motion continues where it stopped.
        if (link is not null) return; lastTick = DisplayLink.timestamp; link = new(tick);
    }
    public override void layoutSubviews() { logoView.topLeft(0, 0, this.width, this.height); imageView.topLeft(0, 0, logoView.width, logoView.height); }

    /// <summary>
    /// Positional order is scaleX, scaleY, x, y, rotation; the defaults equal the identity pose.
    /// </summary>
    private readonly record struct Pose(double scaleX = 1, double scaleY = 1, double x = 0, double y = 0, double rotation = 0)
    {
        public double scaleX { get; init; } = scaleX; public double scaleY { get; init; } = scaleY; public double x { get; init; } = x; public double y { get; init; } = y; public double rotation { get; init; } = rotation;
        public static readonly Pose identity = new(1, 1, 0, 0, 0);
        /// <summary>
        /// Interpolates each component linearly: t of 0 yields a and 1 yields b.
        /// </summary>
        public static Pose lerp(Pose a, Pose b, double t) => new(a.scaleX + (b.scaleX - a.scaleX) * t, a.scaleY + (b.scaleY - a.scaleY) * t, a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.rotation + (b.rotation - a.rotation) * t);
    }

    private sealed class Motion(List<Pose> frames, double duration, bool repeats)
    {
        public readonly List<Pose> frames = frames; public readonly double duration = duration; public readonly bool repeats = repeats; public double elapsed;
        public Pose pose { get {
            // A repeating motion wraps elapsed into 0..1 within one period, while a one-shot
            // motion clamps at 1.
            var t = repeats ? elapsed % duration / duration : Math.Min(elapsed / duration, 1);
            // For example, 4 frames at eased progress 0.5 give scaled 1.5 and index 1, so frames 1
            // and 2 blend at 0.5. At progress 1, scaled is 3, the clamp sets index to 2 and the
            // fraction is 1, giving the last frame. This needs at least two frames.
            var scaled = curve(t) * (frames.Count - 1); var index = Math.Min((int)scaled, frames.Count - 2);
            return Pose.lerp(frames[index], frames[index + 1], scaled - index);
        } }
        public bool isFinished => !repeats && elapsed >= duration;
    }

    /// <summary>
    /// application comes from lifecycle notifications, explicit from pause and resume, and window
    /// from Loaded and Unloaded.
    /// </summary>
    private enum PauseReason { application, @explicit, window }
}
