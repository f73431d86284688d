/*
 * Two buttons: a base button that tracks a highlighted flag from pointer events, and a play/pause
 * toggle built on it. The flag turns on when the pointer is pressed and off on release, exit or
 * capture loss. PlayButton keeps `playing`, its icon and the onPlay/onStop callbacks in step,
 * whether the change comes from its own action or from play()/stop().
 */
using Acheron;
using System;

namespace IxvoTia;


/// <summary>Base class for buttons that track a highlighted state while pressed.</summary>
public class AXButton : AEView {
    bool _isHighlighted = false;
    public bool isHighlighted {
        get => _isHighlighted;
        set {
            _isHighlighted = value;
            // Each change requests a new layout pass, so subclasses can restyle from isHighlighted
            // in layoutSubviews.
            setNeedsLayout();
        }
    }

    public AXButton() {
        this.backgroundColor = ColorAcheron.clear;

        // Three separate events clear the flag, so a pointer that leaves the button without being
        // released does not stay highlighted.
        PointerPressed += (_, _) => isHighlighted = true;
        PointerReleased += (_, _) => isHighlighted = false;
        PointerExited += (_, _) => isHighlighted = false;
        PointerCaptureLost += (_, _) => isHighlighted = false; // Released programmatically or by the system rather than by the user lifting their finger
    }
}

public class PlayButton : AXButton {
    public bool playing { get; private set; } = false;
    public Action onPlay = () => { };
    public Action onStop = () => { };

    readonly ImageView imageView = new ImageView(Image.named("Play")?.withRenderingMode(true));

    public PlayButton() {
        imageView.tintColor = Theme.textTitle;
        imageView.IsHitTestVisible = false;
        this.addSubview(imageView);

        // Order matters: the flag flips first, so the icon and the callback both see the new
        // state.
        this.addAction(() => {
            playing = !playing;
            imageView.image = Image.named(playing ? "Pause": "Play")?.withRenderingMode(true);
            if (playing) onPlay();
            else onStop();
        });
    }

    /// <summary>Syncs the icon and fires <see cref="onPlay"/> without a tap.</summary>
    public void play() {
        // The guard skips a repeat call, so onPlay never fires twice in a row.
        if (playing) return;
        playing = true;
        imageView.image = Image.named("Pause")?.withRenderingMode(true);
        onPlay();
    }

    public void stop() {
        if (!playing) return;
        playing = false;
        imageView.image = Image.named("Play")?.withRenderingMode(true);
        onStop();
    }

    public override void layoutSubviews() {
        imageView.center(0, 0, Units.s(24), Units.s(24));
    }
}
