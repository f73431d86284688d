/*
 * Shows an introduction screen for adding a secondary phone number: an icon, a title and a message
 * in a scroll view, with a Continue button and a Cancel button below them. viewDidLoad builds the
 * view tree and sets the localized texts, then calls updateColors for fonts and colors.
 * viewDidLayoutSubviews recomputes every frame on each layout pass, while themeDidChange reapplies
 * only colors and fonts. Continue dismisses the screen and then invokes onContinue. Cancel only
 * dismisses.
 */
namespace IxvoTia
{
	public class AlternateNumberIntroViewController : Acheron.AEViewController
	{
		readonly Acheron.AEScrollView scrollView = new(null);
		readonly Acheron.ImageView iconView = new(null) {contentMode = Acheron.ImageView.ContentMode.scaleAspectFit};
		readonly Acheron.Label titleLabel = new(null) {numberOfLines = 0};
		readonly Acheron.Label messageLabel = new(null) {numberOfLines = 0};
		readonly Acheron.AEButton continueButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
		readonly Acheron.AEButton cancelButton = AEButtonMitra.mitraSystem();
		/// <summary>
		/// Runs in the completion of the animated dismissal, so the caller's next step starts after
		/// this screen is gone. If it is null, Continue only dismisses.
		/// </summary>
		public System.Action onContinue;

		void layoutViews()
		{
			// Buttons and labels share one width: the tablet content width of the view minus 32
			// scaled units on each side.
			var inset = Acheron.Units.s(32);
			var contentWidth = TabletLayout.contentWidth(Acheron.ViewAcheron.width(view)) - inset * 2;
			view.cornerRadius = Acheron.Units.s(24);
			// Buttons are offset from the safe-area bottom. Cancel is 4 units up and 44 tall, so
			// Continue at 56 units leaves an 8-unit gap above it (4 + 44 + 8 = 56).
			cancelButton.bottom(0, -(safeAreaInsets.bottom + Acheron.Units.s(4)), contentWidth, Acheron.Units.s(44));
			continueButton.bottom(0, -(safeAreaInsets.bottom + Acheron.Units.s(56)), contentWidth, Acheron.Units.s(50));
			continueButton.radius = Acheron.Units.s(25);
			// The scroll view ends 28 units above Continue's top edge, so the buttons must be
			// placed before this line.
			scrollView.top(0, Acheron.Units.s(16), Acheron.ViewAcheron.width(view), Acheron.ViewAcheron.topEdge(continueButton) - Acheron.Units.s(28));
			iconView.top(0, 0, Acheron.Units.s(48), Acheron.Units.s(48));
			// Each label is placed below the previous view's bottom edge, so the icon, title,
			// message order matters. Heights come from the text wrapped at contentWidth.
			titleLabel.top(0, Acheron.ViewAcheron.bottomEdge(iconView) + Acheron.Units.s(20), contentWidth, titleLabel.textHeight(contentWidth));
			messageLabel.top(0, Acheron.ViewAcheron.bottomEdge(titleLabel) + Acheron.Units.s(16), contentWidth, messageLabel.textHeight(contentWidth));
			// The content height follows the message's bottom edge plus a margin, so long
			// localized text scrolls rather than running under the buttons.
			scrollView.contentHeight = Acheron.ViewAcheron.bottomEdge(messageLabel) + Acheron.Units.s(16);
		}

		void updateColors()
		{
			Acheron.ViewAcheron.set_backgroundColor(view, Theme.backMain);
			// Font sizes are multiplied by Units.S so that text scales along with the Units.s
			// geometry.
			titleLabel.pen = new Acheron.Pen(FontDaltalia.book(22 * Acheron.Units.S), Theme.textTitle, Acheron.Alignment.center);
			messageLabel.pen = new Acheron.Pen(FontDaltalia.regular(15 * Acheron.Units.S), Acheron.ColorAcheron.alpha(Theme.textBold, 0.8), Acheron.Alignment.center);
			cancelButton.pen = new Acheron.Pen(FontDaltalia.medium(16 * Acheron.Units.S), Theme.textSubtle, Acheron.Alignment.center);
			continueButton.fillColor = Theme.backControl;
			continueButton.pen = new Acheron.Pen(FontDaltalia.medium(17 * Acheron.Units.S), Theme.textTitle, Acheron.Alignment.center);
		}

		public override void viewDidLoad()
		{
			base.viewDidLoad();
			view.addSubview(scrollView);
			iconView.image = ImageDaltalia.daltalia("phone.badge.plus");
			iconView.tintColor = ColorMitra.mitraAccentText;
			scrollView.contentView.addSubview(iconView);
			titleLabel.text = Acheron.StringAcheron.localized("Alternate Phone Number");
			scrollView.contentView.addSubview(titleLabel);
			messageLabel.text = Acheron.StringAcheron.localized("Add a secondary phone number tied to your account. Daltalia can pick up inbound calls to this number and use it as a caller ID.\n\nOutbound calls use your primary number by default, but you can switch dynamically via Memories.");
			scrollView.contentView.addSubview(messageLabel);
			continueButton.title = Acheron.StringAcheron.localized("Continue");
			view.addSubview(continueButton);
			continueButton.addAction(() => dismiss(true, () => onContinue?.Invoke()));
			cancelButton.title = Acheron.StringAcheron.localized("Cancel");
			view.addSubview(cancelButton);
			cancelButton.addAction(() => dismiss(true, null));
			updateColors();
		}

		public override void viewDidLayoutSubviews()
		{
			base.viewDidLayoutSubviews();
			layoutViews();
		}

		public override void themeDidChange() => updateColors();
	}
}
