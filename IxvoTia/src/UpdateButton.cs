/*
 * Shows the update button as a download icon that fades into a text caption. The caption is the
 * download percentage while `Updater.progress` has a value, "Update" while the pointer is over the
 * button, and nothing otherwise. Entering or leaving with the pointer changes `hovered` and calls
 * `refresh`, which also takes the enabled state from `Updater.canUpdate`. `preferredWidth` uses
 * the same caption, and `onWidthChanged` runs inside the animation so that its owner can resize
 * the button.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;
using Windows.UI;
using Windows.UI.ViewManagement;

namespace IxvoTia;

// The update button: an icon, or the download progress or its caption while hovered.
internal sealed class UpdateButton : AEButton
	{
	private bool hovered;
	public Action onWidthChanged = () => { };

	public UpdateButton()
	: base(null, null)
		{
		fillColor = ColorAcheron.rgb(0x8C6A88);
		highlightColor = ColorAcheron.white.alpha(0.25);
		disabledAlpha = 1;
		image = Image.named("MacUpdateDownload")?.withRenderingMode(true);
		tintColor = ColorAcheron.white;
		title = "Update".localized;
		titleLabel.pen = new Pen(FontDaltalia.medium(12 * Units.S), ColorAcheron.white);
		titleLabel.alpha = 0;
		AutomationProperties.SetName(this, "Update".localized);
		PointerEntered += (_, _) => hover(true);
		PointerExited += (_, _) => hover(false);
		addAction(Updater.update);
		}

	private string? caption
		{
		// Progress comes before hover, so a value of 0.42 shows as 42 percent in the locale's P0
		// format, even while the pointer is over the button.
		get => Updater.progress is { } percent ? percent.ToString("P0", Localization.locale) : hovered ? "Update".localized : null;
		}

	public double preferredWidth
		{
		get
			{
			string? title = caption;
			// With only the icon the button is 26 scaled units wide. With a caption it is the
			// text's measured width plus 20 units.
			return title == null ? Units.s(26) : pen.size(title).Width + Units.s(20);
			}
		}

	private void hover(bool inside)
		{
		if (inside == hovered)
			return;
		hovered = inside;
		refresh();
		}

	public void refresh()
		{
		isEnabled = Updater.canUpdate;
		string? text = caption;
		// When the caption goes away, the old text is kept so that it fades out instead of
		// vanishing.
		if (text != null)
			titleLabel.text = text;
		// The animation takes 0 seconds when the system turns animations off.
		ViewAnimation.animate(new UISettings().AnimationsEnabled ? 0.18 : 0, () =>
			{
			imageView.alpha = text == null ? 1 : 0;
			titleLabel.alpha = text != null ? 1 : 0;
			onWidthChanged();
			}, null);
		}

	public override void layoutSubviews()
		{
		base.layoutSubviews();
		// The pen is rebuilt on each layout so that the font picks up the current value of
		// `Units.S`.
		titleLabel.pen = new Pen(FontDaltalia.medium(12 * Units.S), ColorAcheron.white);
		ViewAcheron.center(imageView, 0, 0, Units.s(14), Units.s(14), false);
		ViewAcheron.topLeft(titleLabel, 0, 0, this.width, this.height, false);
		}
	}
