/*
 * Runs a two-stage sheet that collects an email address, asks the server to send a verification
 * link, and then confirms the verification before dismissing. The static entry points decide
 * whether and how to show the sheet, and all of them end in presentSheet. Inside the sheet, the
 * stage field decides what the two buttons do: onDoneTapped leads to sendVerificationEmail and
 * then confirmVerification, while onSecondaryTapped either closes the sheet or resends the link.
 * Every server callback hops back to the main queue before it touches isBusy or the views. setBusy
 * is the single switch that locks input while a request is running.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp;
using Windows.Foundation;

namespace IxvoTia;

public class EmailVerificationSheetViewController : DMViewController
{
    /// <summary>
    /// The stage moves forward only, from email to awaitingVerification, and only
    /// applyVerificationStage moves it. It decides the button actions, the labels and which view
    /// sits above the buttons in layout.
    /// </summary>
    private enum Stage { email, awaitingVerification }

    private Stage stage = Stage.email;
    /// <summary>
    /// True from the moment a request starts until its callback lands on the main queue. Every
    /// entry point that starts a request checks this flag so that two requests never overlap.
    /// </summary>
    private bool isBusy;
    private bool isEditingExistingEmail;
    /// <summary>
    /// Holds the pending reset of the resend button's title, so a newer resend can cancel the older
    /// one.
    /// </summary>
    private DispatchWorkItem? resendResetWorkItem;

    /// <summary>
    /// This is false when there is no signed-in user, when the email is already verified, or when
    /// the account signed up through Apple or Google.
    /// </summary>
    public static bool isNeeded
    {
        get
        {
            var u = Observers.user.user?.raw;
            if (u is null) return false;
            if (u.email_verified_at is not null) return false;
            if (u.signup_provider is "apple" or "google") return false;
            // Give a fresh email signup a beat before nagging.
            if (Observers.userDefaults.emailSignupAt is { } signupAt
                && new Date().timeIntervalSince(signupAt) < 60 * 60) return false;
            // The signup window is measured in seconds. For example, a signup 1800 seconds ago is
            // still inside the 3600-second window, so the sheet is not needed yet.
            return true;
        }
    }

    /// <summary>
    /// This is static, so it holds for the whole process rather than for one sheet. Only
    /// markSatisfiedThisLaunch and presentIfNeeded set it.
    /// </summary>
    private static bool presentedThisLaunch;

    /// Marks the once-per-launch auto-trigger as used, so an earlier manual
    /// open in the same launch suppresses the app's own auto-trigger.
    public static void markSatisfiedThisLaunch() => presentedThisLaunch = true;

    public static void presentIfNeeded(AEViewController from)
    {
        if (!isNeeded) return;
        // Once per launch, and not over another modal, only over the plain
        // chat. A manual open (the setup screen) isn't capped by this, so
        // both go through presentSheet.
        if (presentedThisLaunch || from.presentedViewController is not null) return;
        // The flag is set before presenting, so a second call in the same launch returns early
        // even if this presentation never completes.
        presentedThisLaunch = true;
        presentSheet(from);
    }

    // Opens the sheet on demand, e.g. the setup to-do list row. Not capped
    // by presentedThisLaunch since it's user-initiated, and doesn't claim
    // the once-per-launch auto-trigger.
    public static void presentForVerification(AEViewController from, System.Action? onVerified)
    {
        if (from.presentedViewController is not null) return;
        // An already verified user gets no sheet here. presentForEditing skips this check so that
        // a verified address can still be changed.
        if (Observers.user.user?.raw.email_verified_at is not null) return;
        presentSheet(from, onVerified: onVerified);
    }

    public static void presentFromSetup(AEViewController from, System.Action? onVerified)
        => presentForVerification(from, onVerified);

    // Opens the sheet on demand to add or edit an email, e.g. the profile
    // screen's row. Works as both add and edit, unlike presentForVerification,
    // which is only for an unverified email.
    public static void presentForEditing(AEViewController from, System.Action? onVerified)
    {
        if (from.presentedViewController is not null) return;
        presentSheet(from, isEditingExistingEmail: true, onVerified: onVerified);
    }

    private static void presentSheet(AEViewController from, bool isEditingExistingEmail = false, System.Action? onVerified = null)
    {
        // Any programmatically shown chat controller is dismissed first, so the sheet is not
        // stacked on top of it.
        Daltalia.rootShell?.chatViewController?.programmaticallyDismiss();
        var vc = new EmailVerificationSheetViewController();
        vc.isEditingExistingEmail = isEditingExistingEmail;
        vc.onVerified = onVerified;
        // This is only the starting height. layoutSubviews replaces the height once the real text
        // has been measured.
        vc.preferredContentSize = new Size(Units.s(480), Units.s(266));
        vc.modalPresentationStyle = ModalPresentationStyle.pageSheet;
        from.present(vc);
    }

    private readonly Label titleLabel = new() { numberOfLines = 0 };
    private readonly Label noteLabel = new() { numberOfLines = 0 };
    private readonly ColorView emailBox = new(Theme.backControl);
    private readonly TextField emailField = new(false);
    private readonly AEButton doneButton = AEButtonMitra.mitraCustom();
    private readonly AEButton notNowButton = AEButtonMitra.mitraSystem();
    /// <summary>
    /// The trimmed address that was last submitted. Send, resend and confirm all reuse it, even
    /// after the email field is hidden.
    /// </summary>
    private string pendingEmail = "";
    private System.IDisposable? foregroundSubscription;
    /// <summary>
    /// Runs only after a successful confirm, just before the sheet dismisses itself.
    /// </summary>
    private System.Action? onVerified;

    private void onDoneTapped()
    {
        if (isBusy) return;
        switch (stage)
        {
            case Stage.email:
                var email = emailField.text.Trim();
                if (!EmailO3ViewController.isPlausibleEmail(email)) return;
                pendingEmail = email;
                sendVerificationEmail();
                break;
            case Stage.awaitingVerification:
                confirmVerification();
                break;
        }
    }

    private void onSecondaryTapped()
    {
        switch (stage)
        {
            case Stage.email:
                // The keyboard is dropped before dismissing, so it does not outlive the sheet.
                emailField.resignFirstResponder();
                dismiss(animated: true);
                break;
            case Stage.awaitingVerification:
                // In the awaiting stage, the secondary button is relabelled "Try Again" and sends
                // the same address again.
                resendVerificationEmail();
                break;
        }
    }

    /// Step 1: ask the server to send the verification email to this address.
    private void sendVerificationEmail()
    {
        // The address is checked again because Return on the keyboard can reach this path even
        // when the button would be disabled.
        if (isBusy || !EmailO3ViewController.isPlausibleEmail(pendingEmail)) return;
        setBusy(true);
        DaltaliaAPI.requestEmailVerification(pendingEmail, result =>
        {
            DispatchQueue.main.async(() =>
            {
                switch (result)
                {
                    case DaltaliaAPI.EmailVerificationSendResult.AlreadyVerified:
                        // Server already treats this exact address as verified -
                        // there's nothing left to confirm, so skip awaitingVerification
                        // entirely and go straight to the final re-check step.
                        confirmPreparedVerification();
                        break;
                    case DaltaliaAPI.EmailVerificationSendResult.Sent:
                        // Busy is cleared before the stage switches, so updateDoneEnabled inside
                        // applyVerificationStage turns Continue on.
                        setBusy(false);
                        applyVerificationStage();
                        break;
                    case DaltaliaAPI.EmailVerificationSendResult.Failed failed when failed.error is { } error:
                        handleVerificationSendFailure(error);
                        break;
                    // A failure with no error attached still unlocks the sheet and shows the generic message.
                    case DaltaliaAPI.EmailVerificationSendResult.Failed:
                        setBusy(false);
                        showEmailError("");
                        break;
                }
            });
        });
    }

    private void handleVerificationSendFailure(System.Exception error)
    {
        setBusy(false);
        var alreadyInUse = Firebase.emailVerificationEmailAlreadyInUse(error);
        // Another account already uses this address.
        showEmailError(error.Message, emailAlreadyInUse: alreadyInUse);
    }

    private void resendVerificationEmail()
    {
        if (isBusy) return;
        setBusy(true);
        DaltaliaAPI.requestEmailVerification(pendingEmail, result =>
        {
            DispatchQueue.main.async(() =>
            {
                setBusy(false);
                // Both Sent and AlreadyVerified count as success here. The stage stays as it is
                // either way.
                showResendResult(result is not DaltaliaAPI.EmailVerificationSendResult.Failed);
            });
        });
    }

    /// Step 2: the user has tapped Continue - ask the server for the final
    /// answer.
    private void confirmVerification()
    {
        if (isBusy) return;
        setBusy(true);
        // The caller must set busy before confirmPreparedVerification runs, because that method
        // never sets the flag itself.
        confirmPreparedVerification();
    }

    private void confirmPreparedVerification()
    {
        DaltaliaAPI.confirmEmailVerification(pendingEmail, _ =>
        {
            // The user is refreshed before dismissing, so checks such as isNeeded see the new
            // verification state as soon as the sheet closes.
            Observers.user.refreshUser(() =>
            {
                DispatchQueue.main.async(() =>
                {
                    setBusy(false);
                    onVerified?.Invoke();
                    emailField.resignFirstResponder();
                    dismiss(animated: true);
                });
            });
        }, reason =>
        {
            DispatchQueue.main.async(() =>
            {
                setBusy(false);
                // A reason that contains "not verified yet" becomes the "link hasn't been opened"
                // message; any other reason becomes the generic error.
                showEmailError(reason);
            });
        });
    }

    private void recheckOnForeground()
    {
        // Runs only while awaiting the link, idle and with an address; busy until it answers, so a
        // Continue tap meanwhile does not confirm a second time.
        if (stage != Stage.awaitingVerification || isBusy || pendingEmail.Length == 0) return;
        setBusy(true);
        DaltaliaAPI.confirmEmailVerification(pendingEmail, _ =>
        {
            Observers.user.refreshUser(() =>
            {
                DispatchQueue.main.async(() =>
                {
                    setBusy(false);
                    onVerified?.Invoke();
                    emailField.resignFirstResponder();
                    dismiss(animated: true);
                });
            });
        }, _ => DispatchQueue.main.async(() => setBusy(false))); // No reason to surface on an auto re-check - the user didn't do anything wrong by switching apps.
    }

    private void applyVerificationStage()
    {
        stage = Stage.awaitingVerification;
        // Any earlier subscription is disposed first, so calling this again never leaves two
        // foreground listeners behind.
        foregroundSubscription?.Dispose();
        // Returning to the app after opening the link triggers an automatic confirm, so the user
        // does not need to tap Continue.
        foregroundSubscription = NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, _ => recheckOnForeground());
        titleLabel.text = StringAcheron.get_localized("Verify by Email");
        noteLabel.text = pendingEmail + "\n" + StringAcheron.get_localized("Open the link we just emailed you, then tap Continue.");
        // The email box is hidden rather than removed. layoutSubviews switches to measuring from
        // noteLabel because of this.
        emailBox.isHidden = true;
        doneButton.title = StringAcheron.get_localized("Continue");
        notNowButton.title = StringAcheron.get_localized("Try Again");
        updateDoneEnabled();
        // The button titles have changed, and layout sizes the buttons from their titles, so a new
        // layout pass is requested.
        view.setNeedsLayout();
        emailField.resignFirstResponder();
    }

    private void updateDoneEnabled()
    {
        // While awaiting the link, Continue needs no valid text. In the email stage it follows the
        // plausibility of the trimmed field text, and in both stages it stays off while busy.
        var enabled = stage == Stage.awaitingVerification
            || EmailO3ViewController.isPlausibleEmail(emailField.text.Trim());
        doneButton.isEnabled = enabled && !isBusy;
    }

    private void setBusy(bool busy)
    {
        isBusy = busy;
        // Input is locked along with both buttons, so the address cannot change while its request
        // is in flight.
        emailField.isUserInteractionEnabled = !busy;
        notNowButton.isEnabled = !busy;
        updateDoneEnabled();
    }

    private void showResendResult(bool success)
    {
        // Cancelling the earlier reset means that two quick resends keep the newer "Done" or
        // "Failed to resend" title for its full delay.
        resendResetWorkItem?.cancel();
        notNowButton.title = success
            ? StringAcheron.get_localized("Done")
            : StringAcheron.get_localized("Failed to resend");
        resendResetWorkItem = new DispatchWorkItem(() =>
        {
            // The title resets only if the sheet is still awaiting the link when the delay ends.
            if (stage == Stage.awaitingVerification)
                notNowButton.title = StringAcheron.get_localized("Try Again");
        });
        // The reset runs on the main queue after a delay of 3.
        DispatchWorkItemAcheron.asyncAfter(DispatchQueue.main, 3, resendResetWorkItem);
    }

    private void showEmailError(string reason, bool emailAlreadyInUse = false)
    {
        // The already-in-use flag takes priority over the reason text. An empty reason always ends
        // in the generic message.
        var message = emailAlreadyInUse
            ? StringAcheron.get_localized("That account is already linked to another Daltalia account.")
            : reason.Contains("not verified yet")
                ? StringAcheron.get_localized("That link hasn't been opened yet — check your email, then tap Continue.")
                : StringAcheron.get_localized("Something went wrong. Please try again.");
        showAlert(message);
    }

    private void showAlert(string message)
    {
        var alert = new Alert(StringAcheron.get_localized("Error"), message);
        alert.addAction(StringAcheron.get_localized("OK"), Alert.ActionStyle.@default, null);
        alert.present(this);
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        view.backgroundColor = Theme.backMain;

        var hasEmail = (Observers.user.user?.raw.email ?? "").Length > 0;
        // Editing always shows "Email". Otherwise, the title depends on whether the account
        // already has an address: "Verify your email" if it does, "Add your email" if not.
        titleLabel.text = isEditingExistingEmail
            ? StringAcheron.get_localized("Email")
            : hasEmail ? StringAcheron.get_localized("Verify your email") : StringAcheron.get_localized("Add your email");
        view.addSubview(titleLabel);
        noteLabel.text = StringAcheron.get_localized("Get receipts and account notices");
        view.addSubview(noteLabel);

        emailField.placeholder = StringAcheron.get_localized("Email");
        emailField.keyboardType = TextField.KeyboardType.email;
        emailField.autocorrection = false;
        // Pressing Return follows the same path as tapping Continue, including the busy and
        // plausibility checks.
        emailField.onReturn = onDoneTapped;
        emailField.onChange = _ => updateDoneEnabled();
        emailField.text = isEditingExistingEmail
            ? Firebase.email ?? Observers.user.user?.raw.email ?? ""
            : Observers.user.user?.raw.email ?? "";
        emailBox.addSubview(emailField);
        view.addSubview(emailBox);

        doneButton.fillColor = ColorMitra.mitraAccent;
        doneButton.disabledAlpha = 0.4;
        doneButton.title = StringAcheron.get_localized("Continue");
        view.addSubview(doneButton);
        doneButton.addAction(onDoneTapped);

        notNowButton.title = StringAcheron.get_localized("Not Now");
        notNowButton.fillColor = Theme.backControl;
        view.addSubview(notNowButton);
        notNowButton.addAction(onSecondaryTapped);

        // Done is evaluated once against the prefilled text, so a valid prefilled address starts
        // enabled.
        updateDoneEnabled();
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        // The theme colours are applied again here, so a theme change restyles the views without
        // rebuilding them.
        emailBox.backgroundColor = Theme.backControl;
        notNowButton.fillColor = Theme.backControl;
        emailField.placeholderColor = Theme.textSubtle;
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        var padding = Units.s(24);
        var contentWidth = view.width - padding * 2;

        // The pens are rebuilt on every layout, so a change of Units.S or the theme is picked up.
        titleLabel.pen = new Acheron.Pen(FontDaltalia.medium(18 * Units.S), Theme.textTitle);
        noteLabel.pen = new Acheron.Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
        emailField.pen = new Acheron.Pen(FontDaltalia.regular(14 * Units.S), Theme.textTitle);
        doneButton.pen = new Acheron.Pen(FontDaltalia.medium(13 * Units.S), ColorAcheron.white, Alignment.center);
        notNowButton.pen = new Acheron.Pen(FontDaltalia.regular(13 * Units.S), Theme.textTitle, Alignment.center);

        titleLabel.topLeft(padding, padding, contentWidth, Math.Ceiling(titleLabel.textHeight(contentWidth)));
        noteLabel.topLeft(padding, titleLabel.bottomEdge + Units.s(8), contentWidth, Math.Ceiling(noteLabel.textHeight(contentWidth)));
        emailBox.topLeft(padding, noteLabel.bottomEdge + Units.s(20), contentWidth, Units.s(36));
        emailBox.cornerRadius = Units.s(8);
        emailField.left(Units.s(12), 0, emailBox.width - Units.s(24), Units.s(36));

        // Each button is as wide as its title plus side padding, with a minimum width. For
        // example, a title 50 wide gives 50 + 28 = 78, which is raised to the minimum of 96.
        var doneWidth = Math.Max(Units.s(96), doneButton.pen.size(doneButton.title ?? "").Width + Units.s(28));
        var notNowWidth = Math.Max(Units.s(88), notNowButton.pen.size(notNowButton.title ?? "").Width + Units.s(24));
        doneButton.bottomRight(-padding, -padding, doneWidth, Units.s(40));
        doneButton.radius = Units.s(7);
        // The secondary button is anchored to the bottom right, offset by the done button's width
        // plus an 8 gap, so it always sits just left of Continue.
        notNowButton.bottomRight(-padding - doneWidth - Units.s(8), -padding, notNowWidth, Units.s(40));
        notNowButton.radius = Units.s(7);

        // The email box collapses once the verification stage replaces it, so h
        // tracks whichever of the two actually ends up under the button stack.
        var lastContentEdge = stage == Stage.awaitingVerification ? noteLabel.bottomEdge : emailBox.bottomEdge;
        // The height adds a 28 gap, the 40-high button row and the bottom padding. For example, if
        // the content ends at 150 with a padding of 24, h becomes 150 + 28 + 40 + 24 = 242.
        var h = lastContentEdge + Units.s(28) + Units.s(40) + padding;
        // The height is only written back when it changes by more than half a point, so layouts
        // that repeat with the same content do not keep resizing the sheet.
        if (Math.Abs(preferredContentSize.Height - h) > 0.5) preferredContentSize = new Size(preferredContentSize.Width, h);
    }

    public static double preferredHeight
    {
        get
        {
            // This is a static estimate that needs no live view. It measures the "Add your email"
            // title and the note text at a width 62 less than the default modal width.
            var contentWidth = MacModalAffordance.defaultWidth - Units.s(62);
            var titleH = Math.Ceiling(StringPen.size(StringAcheron.get_localized("Add your email"), new Acheron.Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center), contentWidth).Height);
            var noteH = Math.Ceiling(StringPen.size(StringAcheron.get_localized("Get receipts and account notices"), new Acheron.Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center), contentWidth).Height);
            // The sum is the top margin, the two text heights and fixed spacings and control
            // heights between and below them.
            return Units.s(24) + titleH + Units.s(6) + noteH + Units.s(16) + Units.s(56) + Units.s(16) + Units.s(50) + Units.s(4) + Units.s(40) + Units.s(8);
        }
    }
}
