/*
 * Shows a cell with a play/stop button over a glass backdrop and an Apply Changes button,
 * forwarding taps to a VoiceLanguageController. The controller stays null until load, and the
 * null-conditional calls ignore taps before then. showAppliedState disables and dims the button,
 * and showNormalState restores it and re-enables it only after the animation finishes.
 */
namespace IxvoTia;

public class VoicePreviewCell : VoiceCell
{
    public readonly GlassView previewContainer;
    public readonly PlayButton playButton;
    public readonly AEButton applyButton;

    public VoiceLanguageController? controller;

    public VoicePreviewCell()
    {
        previewContainer = GlassView.glass(Theme.glassStyle);
        playButton = new PlayButton();
        applyButton = AEButtonMitra.mitraGlass(Theme.glassStyle);

        this.backgroundColor = ColorAcheron.clear;
        this.addSubview(previewContainer);
        this.addSubview(playButton);
        // Taps made before load reach a null controller and do nothing.
        playButton.onPlay = () => controller?.onPlay();
        playButton.onStop = () => controller?.onPause();

        this.addSubview(applyButton);
        applyButton.addAction(() => controller?.onApplyChangesTapped());
    }

    public void load(VoiceLanguageController controller)
    {
        this.controller = controller;
        // Loading also resets the button's title and pen to the normal look.
        colorSubviews();
    }

    public void colorSubviews()
    {
        previewContainer.applyGlass(Theme.glassStyle);
        applyButton.title = "Apply Changes".localized; applyButton.pen = new Pen(FontDaltalia.medium(13.s()), Theme.textTitle);
    }

    public void showAppliedState()
    {
        // The button is disabled immediately, not inside the animation, so taps during the fade
        // are ignored.
        applyButton.isEnabled = false;
        ViewAnimation.animate(0.25, animations: () =>
        {
            applyButton.title = "Applying...".localized;
            applyButton.pen = new Pen(FontDaltalia.medium(13.s()), Theme.textSubtle);
            applyButton.alpha = 0.7;
        });
    }

    public void showNormalState(Action? completion = null)
    {
        ViewAnimation.animate(0.25, animations: () =>
        {
            colorSubviews();
            applyButton.alpha = 1;
        }, completion: () =>
        {
            // The button is re-enabled only when the fade completes, and the caller's completion
            // runs after that.
            applyButton.isEnabled = true;
            completion?.Invoke();
        });
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        previewContainer.left(16.s(), 0, 48.s(), 36.s());
        ViewMitraTheme.applyFixedCorners(previewContainer, 10.s());
        // The play button has exactly the container's frame, so it sits on the glass backdrop.
        playButton.left(16.s(), 0, 48.s(), 36.s());
        // With a right inset of 16.s(), the apply button's left edge falls at 76.s(), leaving a
        // 12.s() gap after the container, which ends at 64.s().
        applyButton.right(-16.s(), 0, this.width - 92.s(), 36.s());
    }
}
