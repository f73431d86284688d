/*
 * Renders a rounded glass playback bar with skip-back, play/pause and skip-ahead buttons, elapsed
 * and remaining time labels, and a 0 to 1 position slider. Button taps and slider releases go out
 * through the delegate, and player state comes back in through update, which redraws labels, icon
 * and slider. A tracking flag set by pointer events on the slider keeps update from moving the
 * thumb while the user drags it. Layout chains the controls from the leading edge and lets the
 * slider fill whatever width is left.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;
using Image = Acheron.Image;

namespace IxvoTia;

public class AudioControls : GlassView
{
	public readonly Label timeSoFar = new(), timeRemaining = new();
	/// <summary>
	/// Value is a fraction of the duration, not seconds; the 0.001 step gives a thousandth of the
	/// track per step.
	/// </summary>
	public readonly Slider slider = new()
	{
		Minimum = 0,
		Maximum = 1,
		StepFrequency = 0.001,
		IsThumbToolTipEnabled = false
	};
	public readonly AEButton playButton = AEButtonMitra.mitraCustom();
	public readonly AEButton back10sButton = AEButtonMitra.mitraCustom();
	public readonly AEButton ahead10sButton = AEButtonMitra.mitraCustom();

	/// <summary>
	/// True between pointer press and release or capture loss, so update does not fight the user's
	/// drag.
	/// </summary>
	private bool tracking;

	public AudioControlsDelegate? @delegate;

	public AudioControls()
	{
		ViewMitraTheme.applyDesktopInputSurface(this);
		contentView.addSubview(timeSoFar);
		contentView.addSubview(timeRemaining);
		slider.Foreground = new SolidColorBrush(ColorMitra.mitraAccent);
		// The trailing true asks for pointer events even after the slider's own handling has
		// marked them handled.
		slider.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler((_, _) => tracking = true), true);
		slider.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler((_, _) =>
		{
			tracking = false;
			// Only the release reports a seek, with the fractional value the delegate must scale
			// by the duration.
			@delegate?.onSliderReleased(slider.Value);
		}), true);
		slider.AddHandler(UIElement.PointerCaptureLostEvent, new PointerEventHandler((_, _) => tracking = false), true);

		playButton.image = Image.named("AudioPlay")?.withRenderingMode(true);
		playButton.addAction(() => @delegate?.onPlayTapped());
		contentView.addSubview(playButton);
		back10sButton.image = Image.named("AudioBack10s")?.withRenderingMode(true);
		back10sButton.addAction(() => @delegate?.onBack10sTapped());
		contentView.addSubview(back10sButton);
		ahead10sButton.image = Image.named("AudioAhead10s")?.withRenderingMode(true);
		ahead10sButton.addAction(() => @delegate?.onAhead10sTapped());
		contentView.addSubview(ahead10sButton);

		contentView.addSubview(slider);
		colorSubviews();
	}

	/// <summary>
	/// Re-applies theme colours to the surface, buttons and slider track; the constructor calls it
	/// once.
	/// </summary>
	public void colorSubviews()
	{
		ViewMitraTheme.applyDesktopInputSurface(this);
		foreach (var button in new[] { playButton, back10sButton, ahead10sButton })
			button.tintColor = Theme.textButton;
		slider.Background = new SolidColorBrush(Theme.separator);
	}

	private static string formatTime(double seconds)
	{
		// NaN, infinite or negative input shows "0:00".
		if (!double.IsFinite(seconds) || seconds < 0)
			return "0:00";
		var total = (int)seconds;
		// Minutes are not split into hours: 125.7 truncates to 125 and gives "2:05", 3700 gives
		// "61:40".
		return total / 60 + ":" + (total % 60).ToString("00");
	}

	public void update(AudioPlaybackObserver.PlayerState state)
	{
		playButton.image = Image.named(state.isPlaying ? "AudioPause" : "AudioPlay")?.withRenderingMode(true);
		playButton.tintColor = Theme.textButton;
		timeSoFar.text = formatTime(state.currentTime);
		// Clamped so an overrun shows "-0:00"; for duration 90 and time 30.4 the 59.6 seconds left
		// show as "-0:59".
		timeRemaining.text = "-" + formatTime(Math.Max(0, state.duration - state.currentTime));
		// A zero duration would divide by zero, so the slider keeps its last value until one is
		// known.
		if (!tracking && state.duration > 0)
			slider.Value = state.currentTime / state.duration;
	}

	public override void layoutSubviews()
	{
		var labelPen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.left);
		// Left-to-right, elapsed time is right-aligned and remaining time left-aligned so both sit
		// against the slider; right-to-left reverses this.
		timeSoFar.pen = labelPen.clone(alignment: Screen.layoutIsRTL ? Alignment.natural : Alignment.right);
		timeRemaining.pen = Screen.layoutIsRTL ? labelPen.clone(alignment: Alignment.right) : labelPen;
		// Radius of half the height gives pill-shaped ends.
		ViewMitraTheme.applyFixedCorners(this, this.height / 2);
		back10sButton.left(Units.s(16), 0, Units.s(24), Units.s(24));
		playButton.left(back10sButton.trailingEdge + Units.s(16), 0, Units.s(20), Units.s(20));
		ahead10sButton.left(playButton.trailingEdge + Units.s(16), 0, Units.s(24), Units.s(24));
		timeSoFar.left(ahead10sButton.trailingEdge + Units.s(16), 0, Units.s(36), Units.s(12));
		timeRemaining.right(-Units.s(8), 0, Units.s(36), Units.s(12));
		// Width is the gap between the two labels less 8 scaled units on each side.
		slider.left(timeSoFar.trailingEdge + Units.s(8), 0, timeRemaining.leadingEdge - timeSoFar.trailingEdge - 2 * Units.s(8), Units.s(32));
	}
}
