using System;
using Acheron;
namespace IxvoTia
{
	// Verify email by link (modal sheet). Stage 1 takes the address and sends
	// the link; stage 2 waits for the click in the inbox, rechecking when the
	// app comes back to the foreground, with Continue as an explicit check.
	public class EmailVerificationSheetViewController : DMViewController
	{
		enum Stage
		{
			email,
			awaitingVerification,
		}

		static bool presentedThisLaunch;

		public static void markSatisfiedThisLaunch()
		{
			presentedThisLaunch = true;
		}

		// --- Who needs it ---

		// Apple and Google sign-ins are not asked; a fresh email signup gets an hour first.
		public static bool isNeeded
		{
			get
			{
				var raw = Observers.user.user?.raw;
				if (raw == null || raw.email_verified_at != null) return false;
				if (raw.signup_provider is "apple" or "google") return false;
				if (Observers.userDefaults.emailSignupAt is { } signupAt
					&& new Date().timeIntervalSince(signupAt) < 3600) return false;
				return true;
			}
		}

		// --- Presentation ---

		public static void presentIfNeeded(AEViewController from)
		{
			if (!isNeeded || presentedThisLaunch || from.presentedViewController != null) return;
			presentedThisLaunch = true;     // decline or close for good this launch
			presentSheet(from);
		}

		// No launch memory: every call can present it again.
		public static void presentForVerification(AEViewController from, Action? onVerified)
		{
			if (from.presentedViewController != null || Observers.user.user?.raw.email_verified_at != null) return;
			presentSheet(from, onVerified: onVerified);
		}

		public static void presentFromSetup(AEViewController from, Action? onVerified)
		{
			presentForVerification(from, onVerified);
		}

		public static void presentForEditing(AEViewController from, Action? onVerified)
		{
			if (from.presentedViewController != null) return;
			presentSheet(from, isEditingExistingEmail: true, onVerified: onVerified);
		}

		static void presentSheet
		(
			AEViewController from,
			bool isEditingExistingEmail = false,
			Action? onVerified = null
		)
		{
			// Close the pushed chat first; the sheet does not sit over it.
			Daltalia.rootShell?.chatViewController?.programmaticallyDismiss();

			var vc = new EmailVerificationSheetViewController();
			vc.isEditingExistingEmail = isEditingExistingEmail;
			vc.onVerified = onVerified;
			vc.preferredContentSize = new Windows.Foundation.Size(480.s(), 266.s());
			vc.modalPresentationStyle = ModalPresentationStyle.OverTop;
			from.present(vc);
		}

		// --- Stage 1: the controls ---

		// In the email stage this sends the link; once it is sent it checks for the click.
		void onDoneTapped()
		{
			if (isBusy) return;
			switch (stage)
			{
				case Stage.email:
					var from = emailField.text.Trim();
					// Nothing is sent and no alert shows for an implausible address; the Done
					// button is normally disabled in that case by updateDoneEnabled.
					if (!EmailO3ViewController.isPlausibleEmail(from)) return;
					// Stored before sending because resend, confirm and the foreground recheck all
					// reuse this address after the field is hidden.
					pendingEmail = from;
					sendVerificationEmail();
					break;
				case Stage.awaitingVerification:
					confirmVerification();
					break;
			}
		}

		void onSecondaryTapped()
		{
			switch (stage)
			{
				case Stage.email:
					// "Not Now": close the sheet.
					emailField.resignFirstResponder();
					dismiss(animated: true);
					break;
				case Stage.awaitingVerification:
					// The secondary button is "Try Again" here.
					resendVerificationEmail();
					break;
			}
		}

		void sendVerificationEmail()
		{
			if (isBusy || !EmailO3ViewController.isPlausibleEmail(pendingEmail)) return;
			setBusy(true);
			DaltaliaAPI.requestEmailVerification(pendingEmail, result => {
				DispatchQueue.main.async(() => {
					switch (result)
					{
						case DaltaliaAPI.EmailVerificationSendResult.AlreadyVerified:
							// The address was already verified on the server, so this skips stage
							// 2 and runs the confirm path directly. That path clears isBusy itself
							// when it finishes.
							confirmPreparedVerification();
							break;

						case DaltaliaAPI.EmailVerificationSendResult.Sent:
							setBusy(false);
							applyVerificationStage();
							break;

						// A failure with no error attached still unlocks the sheet and shows the
						// generic message.
						case DaltaliaAPI.EmailVerificationSendResult.Failed failed:
							if (failed.error is { } error)
							{
								handleVerificationSendFailure(error);
							}
							else
							{
								setBusy(false);
								showEmailError("");
							}
							break;
					}
				});
			});
		}

		void handleVerificationSendFailure(Exception error)
		{
			setBusy(false);
			showEmailError(error.Message,
				emailAlreadyInUse: Firebase.emailVerificationEmailAlreadyInUse(error));
		}

		// Same endpoint as the first send (see DaltaliaAPI.requestEmailVerification).
		void resendVerificationEmail()
		{
			if (isBusy) return;
			setBusy(true);
			DaltaliaAPI.requestEmailVerification(pendingEmail, result => {
				DispatchQueue.main.async(() => {
					// Any result except Failed counts as a successful resend, AlreadyVerified
					// included.
					var success = result is not DaltaliaAPI.EmailVerificationSendResult.Failed;
					setBusy(false);
					showResendResult(success);
				});
			});
		}

		// --- Stage 2: awaiting the click ---

		// On demand rather than polling: once when the app comes back to the
		// foreground (the link was usually opened in a browser) and once per
		// "Continue" tap. Not-yet answers stay quiet; only "Continue" shows them.
		void confirmVerification()
		{
			if (isBusy) return;
			setBusy(true);
			// Split from confirmVerification so the AlreadyVerified send path can reach it while
			// isBusy is already true from the send.
			confirmPreparedVerification();
		}

		void confirmPreparedVerification()
		{
			// The user is refreshed before onVerified runs, so callbacks that read Observers.user
			// see the new verification state.
			DaltaliaAPI.confirmEmailVerification(pendingEmail, _ => {
				Observers.user.refreshUser(() => {
					DispatchQueue.main.async(() => {
						setBusy(false);
						onVerified?.Invoke();
						emailField.resignFirstResponder();
						dismiss(animated: true);
					});
				});
			}, reason => {
				DispatchQueue.main.async(() => {
					setBusy(false);
					showEmailError(reason);
				});
			});
		}

		void recheckOnForeground()
		{
			// Skipped while busy, and busy until it answers, so it does not race a Continue tap.
			// An empty pendingEmail means nothing was ever sent.
			if (stage != Stage.awaitingVerification || isBusy || pendingEmail.Length == 0) return;
			setBusy(true);
			DaltaliaAPI.confirmEmailVerification(pendingEmail, _ => {
				Observers.user.refreshUser(() => {
					DispatchQueue.main.async(() => {
						setBusy(false);
						onVerified?.Invoke();
						emailField.resignFirstResponder();
						dismiss(animated: true);
					});
				});
			}, _ => DispatchQueue.main.async(() => setBusy(false)));
		}

		// --- Layout state ---

		void applyVerificationStage()
		{
			stage = Stage.awaitingVerification;
			// Drops any earlier subscription, so reaching stage 2 twice leaves one listener, not
			// two.
			foregroundSubscription?.Dispose();
			foregroundSubscription = NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive)
				.sink(scope, _ => recheckOnForeground());
			titleLabel.text = "Verify by Email".localized;
			noteLabel.text = $"{pendingEmail}\n{"Open the link we just emailed you, then tap Continue.".localized}";
			emailBox.isHidden = true;
			doneButton.title = "Continue".localized;
			secondaryButton.title = "Try Again".localized;
			updateDoneEnabled();
			view.setNeedsLayout();
			emailField.resignFirstResponder();
		}

		void updateDoneEnabled()
		{
			// In stage 2 the field is hidden, so only isBusy gates the button there.
			var ready = stage == Stage.awaitingVerification
				|| EmailO3ViewController.isPlausibleEmail(emailField.text.Trim());
			doneButton.isEnabled = ready && !isBusy;
		}

		void setBusy(bool busy)
		{
			isBusy = busy;
			emailField.isUserInteractionEnabled = !busy;
			secondaryButton.isEnabled = !busy;
			updateDoneEnabled();
		}

		void showResendResult(bool success)
		{
			// Cancels an older pending reset so it cannot overwrite a newer result's title before
			// its own 3 seconds are up.
			resendResetWorkItem?.cancel();
			secondaryButton.title = success ? "Done".localized : "Failed to resend".localized;
			// A newer result cancels the pending reset.
			var resetWork = new DispatchWorkItem(() => {
				// The reset is skipped if the stage has changed by the time it fires.
				if (stage != Stage.awaitingVerification) return;
				secondaryButton.title = "Try Again".localized;
			});
			resendResetWorkItem = resetWork;
			DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, 3, resetWork);
		}

		void showEmailError(string reason, bool emailAlreadyInUse = false)
		{
			string message;
			if (emailAlreadyInUse)
			{
				message = "That account is already linked to another Mitra account.".localized;
			}
			else if (reason.Contains("not verified yet"))
			{
				message = "That link hasn't been opened yet — check your email, then tap Continue.".localized;
			}
			else
			{
				message = "Something went wrong. Please try again.".localized;
			}
			showAlert(message);
		}

		void showAlert(string message)
		{
			var alert = new Alert("Error".localized, message);
			alert.addAction("OK".localized, Alert.ActionStyle.@default, null);
			alert.present(this);
		}

		// --- Views ---

		public override void setupSubviews()
		{
			base.setupSubviews();
			view.backgroundColor = Theme.backMain;
			var hasEmail = (Observers.user.user?.raw.email ?? "").Length > 0;
			titleLabel.text = isEditingExistingEmail
				? "Email".localized
				: hasEmail ? "Verify your email".localized : "Add your email".localized;
			view.addSubview(titleLabel);
			noteLabel.text = "Get receipts and account notices".localized;
			view.addSubview(noteLabel);

			emailField.placeholder = "Email".localized;
			emailField.keyboardType = TextField.KeyboardType.email;
			emailField.autocorrection = false;
			emailField.onReturn = onDoneTapped;
			emailField.onChange = _ => updateDoneEnabled();
			// When editing, the Firebase address is preferred over the stored profile address,
			// with an empty string as the final fallback.
			emailField.text = (isEditingExistingEmail
				? Firebase.email ?? Observers.user.user?.raw.email
				: Observers.user.user?.raw.email) ?? "";
			emailBox.addSubview(emailField);
			view.addSubview(emailBox);

			doneButton.fillColor = ColorMitra.mitraAccent;
			doneButton.disabledAlpha = 0.4;
			doneButton.title = "Continue".localized;
			view.addSubview(doneButton);
			doneButton.addAction(onDoneTapped);

			secondaryButton.title = "Not Now".localized;
			secondaryButton.fillColor = Theme.backControl;
			view.addSubview(secondaryButton);
			secondaryButton.addAction(onSecondaryTapped);

			updateDoneEnabled();
		}

		public override void colorSubviews()
		{
			base.colorSubviews();
			emailBox.backgroundColor = Theme.backControl;
			secondaryButton.fillColor = Theme.backControl;
			emailField.placeholderColor = Theme.textSubtle;
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			var margin = 24.s();
			var contentWidth = view.width - margin * 2;

			titleLabel.pen = new() { font = FontDaltalia.medium(18 * Units.S), color = Theme.textTitle, align = Alignment.natural };
			noteLabel.pen = new() { font = FontDaltalia.regular(13 * Units.S), color = Theme.textSubtle, align = Alignment.natural };
			emailField.pen = new() { font = FontDaltalia.regular(14 * Units.S), color = Theme.textTitle, align = Alignment.natural };
			doneButton.pen = new() { font = FontDaltalia.medium(13 * Units.S), color = ColorAcheron.white, align = Alignment.center };
			secondaryButton.pen = new() { font = FontDaltalia.regular(13 * Units.S), color = Theme.textTitle, align = Alignment.center };

			// Heights are rounded up with Ceiling so the last line of wrapped text is not clipped.
			titleLabel.topLeft(margin, margin, contentWidth, Math.Ceiling(titleLabel.textHeight(contentWidth)));
			noteLabel.topLeft(margin, titleLabel.bottomEdge + 8.s(), contentWidth, Math.Ceiling(noteLabel.textHeight(contentWidth)));
			emailBox.topLeft(margin, noteLabel.bottomEdge + 20.s(), contentWidth, 36.s());
			emailBox.cornerRadius = 8.s();
			emailField.left(12.s(), 0, emailBox.width - 24.s(), 36.s());

			// The button grows with its title but never shrinks below the minimum. For example, a
			// 50pt title gives max(96, 50 + 28) = 96, while a 90pt title gives 118.
			var doneWidth = Math.Max(96.s(), doneButton.pen.size(doneButton.title ?? "").Width + 28.s());
			var secondaryWidth = Math.Max(88.s(), secondaryButton.pen.size(secondaryButton.title ?? "").Width + 24.s());
			doneButton.bottomRight(-margin, -margin, doneWidth, 40.s());
			doneButton.radius = 7.s();
			// The secondary button sits to the left of Done, 8pt apart, so it shifts whenever
			// Done's width changes.
			secondaryButton.bottomRight(-margin - doneWidth - 8.s(), -margin, secondaryWidth, 40.s());
			secondaryButton.radius = 7.s();

			// The sheet shrinks to its content; the email box is hidden while awaiting the click.
			var fitHeight = (stage == Stage.awaitingVerification ? noteLabel.bottomEdge : emailBox.bottomEdge)
				+ 28.s() + 40.s() + margin;
			// The 0.5 tolerance stops layout from resetting the size over and over on rounding
			// noise.
			if (Math.Abs(preferredContentSize.Height - fitHeight) > 0.5)
			{
				preferredContentSize = new Windows.Foundation.Size(preferredContentSize.Width, fitHeight);
			}
		}

		// --- State ---

		readonly Label titleLabel = new() { numberOfLines = 0 };
		readonly Label noteLabel = new() { numberOfLines = 0 };
		readonly ColorView emailBox = new ColorView(Theme.backControl);
		readonly TextField emailField = new TextField();
		readonly AEButton doneButton = AEButtonMitra.mitraCustom();
		readonly AEButton secondaryButton = AEButtonMitra.mitraSystem();

		Stage stage;
		string pendingEmail = "";
		bool isBusy;
		bool isEditingExistingEmail;
		DispatchWorkItem? resendResetWorkItem;
		IDisposable? foregroundSubscription;
		Action? onVerified;

		// Window height for the standard sheet: caption above, note under it,
		// email box and controls under that.
		public static double preferredHeight
		{
			get
			{
				// This is computed for the static default sheet width, not a live view, so it can
				// be read before any instance exists.
				var contentWidth = MacModalAffordance.defaultWidth - 62.s();
				var titleHeight = Math.Ceiling(StringPen.size("Add your email".localized,
					new() { font = FontDaltalia.book(22 * Units.S), color = Theme.textTitle, align = Alignment.center }, contentWidth).Height);
				var noteHeight = Math.Ceiling(StringPen.size("Get receipts and account notices".localized,
					new() { font = FontDaltalia.regular(14 * Units.S), color = Theme.textSubtle, align = Alignment.center }, contentWidth).Height);
				// The sum is the top margin, title, gap, note, gap, field, gap, button row,
				// padding and bottom margin, in that order. Keep it in step with any change to
				// those spacings.
				return 24.s() + titleHeight + 6.s() + noteHeight + 16.s() + 56.s() + 16.s() + 50.s() + 4.s() + 40.s() + 8.s();
			}
		}
	}
}
