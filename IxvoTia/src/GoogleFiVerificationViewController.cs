/*
 * Asks the user to register the forwarding number, read from the current user's voip_number, in
 * another app's call forwarding settings, and shows that number in a tappable pill that copies it.
 * Next then reports onNext and Nevermind reports onCancel, each after the sheet finishes
 * dismissing. didAct stops presentationControllerDidDismiss from reporting onCancel a second time.
 * Title, description, pill and hint stack from the top, while Next and Nevermind are anchored to
 * the bottom above the safe area.
 */
namespace IxvoTia;

public class GoogleFiVerificationViewController : DMViewController
{
		readonly Action onNext;
		readonly Action onCancel;
		/// <summary>
		/// Set by both buttons before dismiss so the swipe-dismiss path is skipped.
		/// </summary>
		bool didAct = false;

		/// <summary>
		/// 56% of the screen, capped at 430 scaled units; a 700-high screen gives 392.
		/// </summary>
		public static double preferredHeight => Math.Min(Screen.height * 0.56, Units.s(430));

		/// <summary>
		/// Read on every access; the label text is set once in setupSubviews, but each copy takes
		/// the current value.
		/// </summary>
		string forwardingNumber => Observers.user.voip_number;

		public GoogleFiVerificationViewController(Action onNext, Action onCancel)
		{
				this.onNext = onNext;
				this.onCancel = onCancel;
		}

		public override void presentationControllerDidDismiss()
		{
				// onCancel is invoked without a null check, so the constructor needs a non-null
				// handler.
				if (!didAct)
						onCancel();
		}

		readonly Label titleLabel = new Label(){ numberOfLines = 0 };
		readonly Label descriptionLabel = new Label(){ numberOfLines = 0 };
		readonly AEButton numberPill = AEButtonMitra.mitraCustom();
		readonly Label numberLabel = new Label(){};
		readonly ImageView copyIcon = new ImageView { contentMode = Acheron.ImageView.ContentMode.scaleAspectFit };
		readonly Label copiedLabel = new Label(){};
		readonly AEButton nextButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
		readonly AEButton nevermindButton = AEButtonMitra.mitraSystem();

		/// <summary>
		/// Each tap schedules its own 2 s reset of the hint; with taps at 0 s and 1.5 s, the hint
		/// reverts at 2 s, only 0.5 s after the second tap.
		/// </summary>
		void copyNumber()
		{
				Pasteboard.general.@string = forwardingNumber;
				copiedLabel.text = "Copied!".localized;
				copiedLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), ColorMitra.mitraAccentText);
				DispatchQueue.main.asyncAfter(2, () =>
				{
						copiedLabel.text = ScreenSettings.tapToCopy;
						copiedLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
				});
		}

		void applyNextButtonStyle()
		{
				nextButton.title = "Next".localized;
				nextButton.fillColor = Theme.backControl;
				nextButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle);
		}

		public override void setupSubviews()
		{
				base.setupSubviews();
				titleLabel.text = "Verify With Google Fi".localized;
				view.addSubview(titleLabel);
				// The pill shows only subviews, so its accessible name and help text are set
				// through automation properties.
				Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(numberPill, "Copy".localized);
				Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(numberPill, ScreenSettings.tapToCopy);
				numberPill.addAction(copyNumber);
				view.addSubview(numberPill);
				// The label shows the formatted number, while copyNumber puts the unformatted
				// value on the pasteboard.
				numberLabel.text = Daltalia.formatPhoneNumber(forwardingNumber);
				numberPill.addSubview(numberLabel);
				copyIcon.image = ImageDaltalia.daltalia("doc.on.doc");
				numberPill.addSubview(copyIcon);
				copiedLabel.text = ScreenSettings.tapToCopy;
				view.addSubview(copiedLabel);
				descriptionLabel.text = "Open the Google Fi app, go to your call forwarding settings, and add this number. When prompted, just verify the number — do NOT turn on \"Forward call to this number\" or all your calls will be forwarded. Once verified, tap Next.".localized;
				view.addSubview(descriptionLabel);
				applyNextButtonStyle();
				nextButton.addAction(() =>
				{
						didAct = true;
						dismiss(completion: onNext);
				});
				view.addSubview(nextButton);
				nevermindButton.addAction(() =>
				{
						didAct = true;
						dismiss(completion: onCancel);
				});
				view.addSubview(nevermindButton);
		}

		public override void colorSubviews()
		{
				base.colorSubviews();
				view.backgroundColor = Theme.backMain;
				numberPill.fillColor = Theme.backControl;
				copyIcon.tintColor = ColorMitra.mitraAccentText;
				copiedLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
				applyNextButtonStyle();
				nevermindButton.title = "Nevermind".localized;
				nevermindButton.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
		}

		public override void layoutSubviews()
		{
				base.layoutSubviews();
				var contentWidth = view.width - Units.s(48);
				titleLabel.pen = new Pen(FontDaltalia.medium(24 * Units.S), Theme.textBold);
				descriptionLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle);
				numberLabel.pen = new Pen(FontDaltalia.medium(22 * Units.S), ColorMitra.mitraAccentText);

				titleLabel.top(0, Units.s(18), contentWidth, titleLabel.textHeight(contentWidth), false);
				descriptionLabel.top(0, titleLabel.bottomEdge + Units.s(12), contentWidth, descriptionLabel.textHeight(contentWidth), false);
				// Nevermind sits 8 units above the bottom safe-area inset, and Next sits 4 units
				// above Nevermind.
				nevermindButton.bottom(0, -(safeAreaInsets.bottom + Units.s(8)), contentWidth, Units.s(32), false);
				nextButton.top(0, nevermindButton.topEdge - Units.s(54) - Units.s(4), contentWidth, Units.s(54), false);
				nextButton.radius = Units.s(27);
				// At scale 1, 150 units of text gives 150 + 12 gap + 18 icon = 180, and the pill
				// adds 20 padding per side for 220.
				var numberWidth = numberLabel.pen.size(numberLabel.text ?? "").Width;
				var pillWidth = numberWidth + Units.s(12) + Units.s(18);
				numberPill.top(0, descriptionLabel.bottomEdge + Units.s(8), pillWidth + Units.s(40), Units.s(52), false);
				numberPill.radius = Units.s(14);
				numberLabel.topLeft(Units.s(20), 0, numberWidth, Units.s(52), false);
				// The icon is vertically centred in the 52-high pill: (52 − 18) / 2 = 17.
				copyIcon.topLeft(numberLabel.trailingEdge + Units.s(12), (Units.s(52) - Units.s(18)) / 2, Units.s(18), Units.s(18), false);
				copiedLabel.top(0, numberPill.bottomEdge + Units.s(4), contentWidth, Units.s(18), false);
		}
}
