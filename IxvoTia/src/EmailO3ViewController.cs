/*
 * Runs a two-stage e-mail verification screen. In the first stage the primary button is enabled
 * only while the field's trimmed text looks like an address, and a tap stores that text in
 * pendingEmail and passes it to controller.onSendEmailVerification. showVerificationStage then
 * switches to the second stage: the note label's copy changes with an animation, the field is
 * hidden, and the resend button appears. In that stage the primary button calls
 * onConfirmEmailVerification and the secondary button requests a resend. Only applyStage writes
 * stage, and the layout pass reads stage to place the note label.
 */
using System;
using System.Text.RegularExpressions;
using Acheron;

namespace IxvoTia {
	/// E-mail verification step of the onboarding. The user enters an e-mail address, a verification
	/// e-mail is requested, and the screen moves to its second stage, where the user opens the link
	/// and confirms, or asks for the e-mail again.
	public class EmailO3ViewController : O3ViewController {
		
		public enum Stage { enterEmail, awaitingVerification }
		/// <summary>
		/// Before viewDidLoad calls applyStage, this holds the enum default, enterEmail.
		/// </summary>
		public Stage stage { get; private set; }
		/// The address that was most recently e-mailed, shown back on the second stage.
		public string pendingEmail { get; private set; } = "";
		
		public EmailO3ViewController() : base(Mode.email) { }

		private readonly AEButton primaryButton = AEButtonMitra.mitraSystem();
		private readonly TextField emailField = new TextField(false) { keyboardType = TextField.KeyboardType.email };
		private readonly GlassView emailView = new GlassView();
		private readonly AEButton secondaryButton = AEButtonMitra.mitraSystem();
		/// <summary>
		/// Sits inside primaryButton and takes the place of its title while
		/// setDoButtonLoading(true) is in effect.
		/// </summary>
		private readonly SpinnerView linkSpinner = new SpinnerView(SpinnerView.Size.small);
		
		/// <summary>
		/// Blocks overlapping resends from the first tap until three seconds after the result
		/// arrives.
		/// </summary>
		private bool isResending;
		/// <summary>
		/// Null means there is no title to restore when loading ends.
		/// </summary>
		private string savedPrimaryTitle;
		
		public override void colorSubviews() {
			base.colorSubviews();
			primaryButton.fillColor = ColorMitra.mitraAccent;
			linkSpinner.color = ColorAcheron.white;
			emailView.applyInputSurface();
		}
		
		public override void viewDidLoad() {
			instructionLabel.text = "Add your email".localized;
			base.viewDidLoad();
			// primaryButton replaces doButton. setDoButtonLoading is overridden below, so the
			// loading state shows on primaryButton instead.
			skipButton.isHidden = true;
			doButton.isHidden = true;
			
			primaryButton.titleLabel.numberOfLines = 2;
			view.addSubview(primaryButton);
			primaryButton.addAction(onPrimaryTapped);
			primaryButton.addSubview(linkSpinner);
			
			emailField.autocorrection = false;
			emailField.placeholder = "Email".localized;
			// The Return key goes through the same enabled check, so an implausible address can't
			// be submitted from the keyboard either.
			emailField.onReturn = () => {
				if (primaryButton.isEnabled) {onPrimaryTapped();}
			};
			emailField.onChange = _ => {
				emailFieldChanged();
			};
			emailView.contentView.addSubview(emailField);
			view.addSubview(emailView);
			
			secondaryButton.titleLabel.numberOfLines = 2;
			view.addSubview(secondaryButton);
			secondaryButton.addAction(onResendTapped);
			
			// This runs last, after every subview is attached, so the copy, visibility and focus
			// all apply to views that are already in the hierarchy.
			applyStage(Stage.enterEmail);
		}
		
		public override void viewDidLayoutSubviews() {
			base.viewDidLayoutSubviews();
			// The content is capped at s(354) wide and otherwise leaves s(16) on each side.
			double contentWidth = Math.Min(Units.s(354), view.width - Units.s(32));
			
			primaryButton.pen = new Pen(FontDaltalia.medium(14 * Units.S), ColorAcheron.white, Alignment.center);
			primaryButton.radius = Units.s(8);
			secondaryButton.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle, Alignment.center);
			emailField.pen = new Pen(FontDaltalia.regular(16 * Units.S), Theme.textButton, Alignment.natural);
			emailView.cornerRadius = Units.s(8);
			
			instructionLabel.top(0, Units.s(96), contentWidth, Units.s(64));
			emailView.top(0, instructionLabel.bottomEdge + Units.s(24), contentWidth, Units.s(44));
			emailField.center(0, 0, contentWidth - Units.s(24), Units.s(32));
			// In the second stage the e-mail field is hidden, so the note label moves up under the
			// instruction label and grows to s(72) to fit the address line plus the message.
			noteLabel.top(0, (stage == Stage.enterEmail ? emailView.bottomEdge : instructionLabel.bottomEdge) + Units.s(12), contentWidth, stage == Stage.enterEmail ? Units.s(56) : Units.s(72));
			primaryButton.top(0, noteLabel.bottomEdge + Units.s(24), contentWidth, Units.s(44));
			secondaryButton.top(0, primaryButton.bottomEdge + Units.s(10), contentWidth, Units.s(40));
			linkSpinner.center(0, 0, Units.s(16), Units.s(16));
		}
		
		/// <summary>
		/// While loading, the button is disabled and its title is blanked so the spinner shows.
		/// Ending a load that never started leaves the title as it is, because savedPrimaryTitle is
		/// null.
		/// </summary>
		public override void setDoButtonLoading(bool loading) {
			primaryButton.isEnabled = !loading;
			if (loading) {
				savedPrimaryTitle = primaryButton.title;
				primaryButton.title = "";
				linkSpinner.startAnimating();
			}else{
				linkSpinner.stopAnimating();
				string savedTitle = savedPrimaryTitle;
				if (savedTitle != null) {
					primaryButton.title = savedTitle;
				}
				savedPrimaryTitle = null;
			}
		}
		
		/// <summary>
		/// The cross-fade runs only when animated is set and the stage actually changes. Visibility
		/// and focus update at once either way, and setNeedsLayout is needed because the layout
		/// depends on stage.
		/// </summary>
		public void applyStage(Stage newStage, bool animated = false) {
			Stage previousStage = stage;
			stage = newStage;
			if (animated && previousStage != newStage) {
				ViewAnimation.transition(noteLabel, 0.3, applyStageCopy);
			}else{
				applyStageCopy();
			}
			emailView.isHidden = (stage != Stage.enterEmail);
			secondaryButton.isHidden = (stage != Stage.awaitingVerification);
			view.setNeedsLayout();
			if (stage == Stage.enterEmail) {
				emailField.becomeFirstResponder();
			}else{
				emailField.resignFirstResponder();
			}
		}
		
		private void applyStageCopy() {
			switch (stage) {
			case Stage.enterEmail:
				instructionLabel.text = "Add your email".localized;
				noteLabel.text = "We'll email you a link to confirm it.".localized;
				primaryButton.title = "Continue".localized;
				// This recomputes the enabled state from the current text, so entering this stage
				// never leaves the button enabled for an empty field.
				emailFieldChanged();
				break;
			case Stage.awaitingVerification:
				instructionLabel.text = "Verify by Email".localized;
				// The address goes on the first line and the instruction on the next, which is why
				// this stage gets the taller note label.
				noteLabel.text = pendingEmail
					+ "\n"
					+ "Open the link we just emailed you, then tap Continue.".localized;
				primaryButton.title = "Continue".localized;
				primaryButton.isEnabled = true;
				secondaryButton.isEnabled = true;
				secondaryButton.title = "Try Again".localized;
				break;
			}
		}
		
		private void onResendTapped() {
			// Taps are ignored outside the verification stage and while a resend is still in
			// flight.
			if (stage != Stage.awaitingVerification || isResending) {return;}
			isResending = true;
			secondaryButton.isEnabled = false;
			secondaryButton.title = "Resending...".localized;
			// The outcome title stays up for three seconds. The button is restored only if the
			// stage is still awaiting verification, but isResending is always cleared.
			controller.onResendEmailVerification(success => {
				secondaryButton.title = success ? "Done".localized : "Failed to resend".localized;
				DispatchQueue.main.asyncAfter(3, () => {
					if (stage == Stage.awaitingVerification) {
						secondaryButton.title = "Try Again".localized;
						secondaryButton.isEnabled = true;
					}
					isResending = false;
				});
			});
		}
		
		public void onPrimaryTapped() {
			switch (stage) {
			case Stage.enterEmail:
				// Null text counts as empty. The address is stored before sending so the second
				// stage can show it.
				pendingEmail = (emailField.text ?? "").Trim();
				controller.onSendEmailVerification(pendingEmail);
				break;
			case Stage.awaitingVerification:
				controller.onConfirmEmailVerification();
				break;
			}
		}
		
		/// Called by the controller once an e-mail has been requested.
		public void showVerificationStage() {
			applyStage(Stage.awaitingVerification, true);
		}
		
		// MARK: - Helpers
		
		private void emailFieldChanged() {
			// The same trimming as onPrimaryTapped, so the text that is validated is the text that
			// gets sent.
			primaryButton.isEnabled = isPlausibleEmail((emailField.text ?? "").Trim());
		}
		
		/// A cheap client-side match so the Continue button enables right away; the server decides
		/// whether an e-mail is usable.
		public static bool isPlausibleEmail(string email) {
			return email.Length <= 254 && Regex.IsMatch(email, "^[^\\s@]+@[^\\s@]+\\.[^\\s@]+$");
		}
	}
}
