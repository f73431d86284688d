/*
 * Shows a phone settings table where the user verifies caller ID or picks an outbound calling
 * mode, picks when incoming calls are answered, and looks up a SIP address for a virtual number. A
 * second class wraps the table in a page sheet. The visible sections are recomputed from the
 * caller-ID verification state on every table query. Taps on making-mode rows change user defaults
 * at once and sync them to the server, reverting if the sync fails. Answering taps go to a
 * CallAnsweringController, which is given this view controller in setupSubviews, and the public
 * present, loading and refresh methods are the UI it drives. The loadingModal field is shared by
 * withSipAddress, showLoading and hideLoading.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IndexPath = Acheron.IndexPath;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI;

namespace IxvoTia
{
    /// <summary>
    /// The table is always three sections: caller ID or making, then answering, then own number.
    /// The two host flags change how it looks and how the missed-call setup ends.
    /// </summary>
    public class PhoneViewController: SettingsTableViewController, CallAnsweringUI
    {
        /// <summary>True when embedded in the missed-call setup.</summary>
        public bool hostsMissedSetup;
        /// <summary>
        /// Invoked by finishMissedSetupIfIdle after hostsMissedSetup has been cleared, so it fires
        /// at most once per hosted setup.
        /// </summary>
        public Action onSetupFinished;
        /// <summary>True when embedded in the permissions sheet.</summary>
        public bool embedsInSheet;
        /// <summary>The in-progress modal while a setup request is in flight.</summary>
        AEViewController loadingModal;
        /// <summary>
        /// Set after the first successful fetch, and withSipAddress then reuses it instead of
        /// fetching again.
        /// </summary>
        string sipAddress;

        /// <summary>
        /// The fringe shows only when the controller stands alone, with neither host flag set.
        /// </summary>
        public override bool showsFringeOnTabSwitch => !hostsMissedSetup && !embedsInSheet;

        /// <summary>
        /// The member order fixes row order, because Enum.GetValues returns never, missed, all by
        /// value. Row index maps straight to a choice, and answeringChoices.Length (3) is the index
        /// of the extra test row.
        /// </summary>
        enum AnsweringChoice {
            never,
            missed,
            all,
        }

        enum Section
        {
            callerId,
            making,
            answering,
            ownNumber,
        }

        static string choiceTitle(AnsweringChoice choice) => choice switch
        {
            AnsweringChoice.never => "Never".localized,
            AnsweringChoice.missed => "Missed calls only".localized,
            _ => "Always".localized,
        };

        /// <summary>
        /// These strings are compared with the stored callAnsweringMode to work out the selected
        /// row.
        /// </summary>
        static string choiceMode(AnsweringChoice choice) => choice switch
        {
            AnsweringChoice.never => "off",
            AnsweringChoice.missed => "missed",
            _ => "all",
        };

        // Caller ID comes first until verified; once it is, making calls takes its place.
        List<Section> sections => isCallerIdVerified ? new List<Section>
            {
                Section.making,
                Section.answering,
                Section.ownNumber,
            }
            : new List<Section>
            {
                Section.callerId,
                Section.answering,
                Section.ownNumber,
            };

        /// <summary>
        /// Caller-ID verification is read from the user's onboarding state, so the section list
        /// changes when that flag does.
        /// </summary>
        bool isCallerIdVerified => Observers.user.isOnboardingComplete;

        readonly IReadOnlyList<OutboundCallingMode> makingModes = OutboundCallingMode.allCases;
        readonly AnsweringChoice[] answeringChoices = Enum.GetValues<AnsweringChoice>();
        /// <summary>
        /// Each choice is cast to nullable so that no match yields null rather than the first
        /// value. The ?? then gives default, which is never. Example: stored "missed" selects
        /// missed, and an unknown or null stored mode selects never.
        /// </summary>
        AnsweringChoice selectedAnswering => answeringChoices
            .Cast<AnsweringChoice?>()
            .FirstOrDefault(choice => choiceMode(choice!.Value) == Observers.userDefaults.callAnsweringMode)
            ?? default;

        public CallAnsweringController controller = new();

        public PhoneViewController() : base(true)
        {
        }

        /// <summary>
        /// Footer text for each section. A caller-ID restriction note is added after a blank line
        /// only when one exists. For the making section it also needs verification, which that
        /// section already implies.
        /// </summary>
        string noteFor(Section section) => section switch
        {
            Section.callerId => "Verify your number so Daltalia can place calls for you. People see your caller ID and actually pick up."
                .localized
                + (Daltalia.callerIdRestrictionNote is { } restriction ? "\n\n" + restriction : ""),
            Section.making => (
                    "Daltalia places calls for you from your phone number so people pick up. With Ask each time, Daltalia asks you before placing each call."
                        .localized
                    + " "
                    + "Calls to your own number are always allowed.".localized
                )
                + (isCallerIdVerified && Daltalia.callerIdRestrictionNote is { } restriction ? "\n\n" + restriction : ""),
            Section.answering => "Missed calls only lets Daltalia answer the calls you decline, miss, or don’t pick up — you always get the first chance. Always sends every call straight to Daltalia.".localized,
            _ => "Buy a virtual number from any VoIP provider and point it at your SIP address, and Daltalia answers every call to it. Forward your phone’s calls to that number to have Daltalia answer them too.".localized,
        };

        /// <summary>
        /// Runs then with the SIP address. If none is cached, it shows the loading sheet, fetches,
        /// caches the result, and runs then only after the sheet is dismissed, so the next alert is
        /// presented with nothing on top. On failure it dismisses the sheet, shows an error alert,
        /// and calls onFailure.
        /// </summary>
        void withSipAddress(System.Action<string> then, System.Action onFailure = null)
        {
            if (sipAddress is { } cached)
            {
                then(cached);
                return;
            }
            // showLoading does nothing while a loading sheet is already up, so overlapping fetches
            // share one sheet.
            showLoading();
            DaltaliaAPI.fetchSipAnsweringAddress(address =>
            {
                sipAddress = address;
                hideLoading(() => then(address));
            }, () =>
            {
                hideLoading(() =>
                {
                    presentError(
                        "Something Went Wrong".localized,
                        "Couldn’t load your SIP address. Please try again.".localized
                    );
                    onFailure?.Invoke();
                });
            });
        }

        /// <summary>
        /// Note the two names that differ only by case. This one fetches the address, and
        /// ShowSipAddress displays an address it is given.
        /// </summary>
        void showSipAddress() => withSipAddress(ShowSipAddress);

        void ShowSipAddress(string address) => presentSipAddress(
            "Your SIP Address".localized,
            "In your VoIP provider’s settings, set your number’s destination to this SIP address:\n\n%@".localized.format(address),
            address
        );

        /// <summary>
        /// Both buttons call onDismiss, and Copy also puts the address on the pasteboard. A
        /// caller's continuation therefore runs whichever button is tapped.
        /// </summary>
        void presentSipAddress(string title, string message, string address, System.Action onDismiss = null) =>
            new Alert(title, message)
               .addAction("Copy".localized, Alert.ActionStyle.@default, () =>
                {
                    Pasteboard.general.@string = address;
                    onDismiss?.Invoke();
                })
               .addAction("OK".localized, Alert.ActionStyle.cancel, () => onDismiss?.Invoke())
               .present(this);

        /// <summary>
        /// onDismiss is also passed as the failure callback, so the caller's flow continues even
        /// when the address can't be loaded.
        /// </summary>
        void presentOwnNumberForwarding(AnsweringMode mode, System.Action onDismiss)
        {
            // The format string is chosen first and localized afterwards, then the address
            // replaces its %@. Any mode other than all gets the conditional-forwarding text.
            var format = mode == AnsweringMode.all
                ? "In your VoIP provider’s settings, point your virtual number at this SIP address. Then, in your carrier’s settings, forward all calls to that virtual number.\n\n%@"
                : "In your VoIP provider’s settings, point your virtual number at this SIP address. Then, in your carrier’s settings, forward unanswered, busy, and unreachable calls to that virtual number.\n\n%@";
            withSipAddress(address => presentSipAddress(
                "Set Up Call Forwarding".localized,
                format.localized.format(address),
                address,
                onDismiss
            ), onDismiss);
        }

        /// <summary>
        /// Does nothing if a modal is already on screen. After verification it syncs permissions
        /// and reloads, and the recomputed sections can then swap caller ID for making.
        /// </summary>
        void presentVerifyCallerId()
        {
            if (presentedViewController != null) return;
            var modal = VerifyCallerIdViewController.sheet(this);
            modal.onVerified = () =>
            {
                DaltaliaAPI.syncPermissions();
                tableView.reloadData();
            };
            present(modal);
        }

        /// <summary>
        /// Optimistic update. The new mode is stored and shown before the server sync, and a
        /// failure restores previous and shows the server's reason.
        /// </summary>
        void selectMaking(OutboundCallingMode mode)
        {
            var previous = Observers.userDefaults.outboundCallingMode;
            // Skips only when the mode is already in effect and a mode was actually stored.
            // Tapping the effective default while nothing is stored still saves it explicitly.
            if (mode == Observers.userDefaults.effectiveOutboundCallingMode && previous != null) return;

            Observers.userDefaults.outboundCallingMode = mode;
            tableView.reloadData();
            DaltaliaAPI.syncPermissions(new Dictionary<string, string> { ["outbound_calling_mode"] = mode.rawValue }, reason =>
            {
                // previous may be null, which brings back the unset state rather than a concrete
                // mode.
                Observers.userDefaults.outboundCallingMode = previous;
                tableView.reloadData();
                presentError("Phone".localized, reason);
            });
        }

        /// <summary>
        /// Shows a page sheet with a single fixed-height detent. When modalInPresentation is true,
        /// the sheet can't be dismissed by swiping.
        /// </summary>
        void presentSheet(Acheron.AEViewController modal, double height, bool modalInPresentation = false)
        {
            modal.modalPresentationStyle = Acheron.ModalPresentationStyle.pageSheet;
            modal.isModalInPresentation = modalInPresentation;
            modal.sheetDetents = [Acheron.SheetDetent.@fixed(height)];
            present(modal);
        }
            
        /// <summary>
        /// The prompt has three actions: pick the one preset carrier name, open the full list, or
        /// just refresh the table.
        /// </summary>
        public void presentCarrierSelection(string carrierName, System.Action<string> onSelected)
        {
            var prompt = new CarrierPromptViewController(
                () => { onSelected("T-Mobile"); tableView.reloadData(); },
                () => presentCarrierList(carrierName, onSelected),
                () => tableView.reloadData()
            );
            presentSheet(prompt, CarrierPromptViewController.preferredHeight, modalInPresentation: false);
        }

        /// <summary>
        /// Unlike presentSheet, the list uses a detent of 75 percent of the height so a long list
        /// has room to scroll.
        /// </summary>
        void presentCarrierList(string carrierName, System.Action<string> onSelected)
        {
            var modal = new CarrierSelectionViewController(
                carrierName,
                onSelected,
                () => tableView.reloadData()
            );
            modal.modalPresentationStyle = Acheron.ModalPresentationStyle.pageSheet;
            modal.isModalInPresentation = false;
            modal.sheetDetents = [Acheron.SheetDetent.fraction(0.75)];
            present(modal);
        }

        public void presentSetupWizard(System.Action onFinished)
        {
            var wizard = new SetupWizardViewController();
            wizard.onFinished = onFinished;
            presentSheet(wizard, SetupWizardViewController.preferredHeight, modalInPresentation: false);
        }

        public void presentCallAnsweringTest() => presentSheet(new CallAnsweringTestViewController(), CallAnsweringTestViewController.preferredHeight, modalInPresentation: false);
        public void presentAnswerAllWarning(System.Action onContinue) => presentSheet(new AnswerAllWarningViewController(onContinue), AnswerAllWarningViewController.preferredHeight, modalInPresentation: false);
        
        /// <summary>
        /// The sheet is swipe-dismissible only when the prompt offers a nevermind option. Its
        /// cancel action stops the controller's dialing.
        /// </summary>
        public void presentDialCodePrompt(ForwardingDialPrompt prompt, System.Action<bool> onContinue)
        {
            var modal = new CallForwardingCodePromptViewController(prompt,
                onContinue,
                () => controller.cancelDialing()
            );
            presentSheet(modal, CallForwardingCodePromptViewController.preferredHeight, modalInPresentation: !prompt.showsNevermind);
        }
        
        public void presentGoogleFiVerification(System.Action onNext, System.Action onCancel) => presentSheet(new GoogleFiVerificationViewController(onNext, onCancel), GoogleFiVerificationViewController.preferredHeight, modalInPresentation: false);
        public void presentCarrierNote(string message, System.Action onNext, System.Action onCancel) => presentSheet(new CarrierNoteViewController(message, onNext, onCancel), CarrierNoteViewController.preferredHeight, modalInPresentation: false);

        /// <summary>
        /// For missed or all, a user who doesn't forward to the service's own number gets SIP-based
        /// instructions instead. Turning off always uses the alert below.
        /// </summary>
        public void presentCarrierForwardingInstructions(AnsweringMode mode, System.Action onDismiss = null)
        {
            if (mode != AnsweringMode.off && !Daltalia.forwardsToDaltaliaNumber)
            {
                presentOwnNumberForwarding(mode, onDismiss);
                return;
            }

            // The message shows the formatted number, but Copy Number puts the raw voip_number on
            // the pasteboard.
            var number = Daltalia.formatPhoneNumber(Observers.user.voip_number);
            var (title, message) = mode switch
            {
                AnsweringMode.missed => ("Set Up Call Forwarding".localized, "To answer missed calls, set up call forwarding in your carrier's app or settings. Forward unanswered, busy, and unreachable calls to:\n\n%@".localized.format(number)),
                AnsweringMode.all => ("Set Up Call Forwarding".localized, "To answer all calls, set up unconditional call forwarding in your carrier's app or settings. Forward all calls to:\n\n%@".localized.format(number)),
                _ => ("Disable Call Forwarding".localized, "To turn off call answering, disable call forwarding in your carrier's app or settings.".localized),
            };
            var alert = new Alert(title, message);
            if (mode != AnsweringMode.off)
            {
                alert.addAction("Copy Number".localized, Alert.ActionStyle.@default, () =>
                {
                    Pasteboard.general.@string = Observers.user.voip_number;
                    onDismiss?.Invoke();
                });
            }
            // When off, OK is the only button, so it takes the default style. Otherwise it is the
            // cancel beside Copy Number.
            alert.addAction("OK".localized, mode == AnsweringMode.off ? Alert.ActionStyle.@default : Alert.ActionStyle.cancel, () => onDismiss?.Invoke());
            alert.present(this);
        }

        /// <summary>
        /// Only one loading sheet exists at a time. It is shown modal-in-presentation so the user
        /// can't swipe it away mid-request.
        /// </summary>
        public void showLoading(string message = null)
        {
            if (loadingModal != null) return;
            var loading = new LoadingSheetViewController(message ?? "Setting up…".localized);
            loadingModal = loading;
            presentSheet(loading, LoadingSheetViewController.preferredHeight, true);
        }

        /// <summary>
        /// The field is cleared before dismissing so a later showLoading can present again. With
        /// nothing showing, completion runs at once, so callers can always rely on it running.
        /// </summary>
        public void hideLoading(System.Action completion = null)
        {
            var modal = loadingModal;
            if (modal == null)
            {
                completion?.Invoke();
                return;
            }
            loadingModal = null;
            modal.dismiss(true, completion);
        }

        public void refreshSelection() => tableView.reloadData();

        public void presentError(string title, string message) =>
            new Alert(title, message)
               .addAction("OK".localized, Alert.ActionStyle.@default, null)
               .present(this);

        /// <summary>
        /// Starts the missed-calls flow as if its row were tapped, then waits for it to settle
        /// before handing back.
        /// </summary>
        public void beginMissedSetup()
        {
            controller.onMissedTapped();
            finishMissedSetupIfIdle();
        }

        /// <summary>Waits until no modal is on screen and no dialing is in progress before handing back to the embedding controller.</summary>
        void finishMissedSetupIfIdle()
        {
            // Checks every 0.6 seconds. It stops quietly if the flag was already cleared or the
            // scope was cancelled. It waits again while this controller or its parent presents a
            // modal or dialing is in progress. Clearing the flag before the callback keeps a
            // second pending check, such as one from viewDidAppear, from firing it again.
            DispatchQueue.main.asyncAfter(0.6, () =>
            {
                if (!hostsMissedSetup || scope.isCancelled) return;
                if (presentedViewController != null || parent?.presentedViewController != null || controller.isDialing)
                {
                    finishMissedSetupIfIdle();
                    return;
                }
                hostsMissedSetup = false;
                onSetupFinished?.Invoke();
            });
        }

        public override void setupSubviews()
        {
            base.setupSubviews();

            // The answering controller needs this link before any row tap or beginMissedSetup
            // reaches it.
            controller.vc = this;
            title = "Phone".localized;

            tableView.separatorColor = Theme.separator;
            tableView.rowHeight = rowHeight;

            // While hosting the missed setup, only the flow's sheets and alerts are seen, so the
            // table is hidden and the background made clear.
            if (hostsMissedSetup)
            {
                view.backgroundColor = ColorAcheron.clear;
                tableView.isHidden = true;
            }
            if (embedsInSheet)
            {
                view.backgroundColor = ColorAcheron.clear;
            }
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            tableView.headerPen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle, Alignment.left);
        }

        /// <summary>
        /// When embedded in the sheet, the table fills the whole view and the base layout is
        /// skipped, because the parent sheet sets this view's frame.
        /// </summary>
        public override void layoutSubviews()
        {
            if (embedsInSheet) {
                tableView.topLeft(0, 0, view.width, view.height, false);
                return;
            }
            base.layoutSubviews();
        }

        /// <summary>
        /// Reloads on each appearance so checkmarks and sections match settings changed elsewhere.
        /// </summary>
        public override void viewWillAppear(bool animated)
        {
            base.viewWillAppear(animated);
            tableView.reloadData();
        }

        /// <summary>
        /// Restarts the idle check once the view is on screen, in case the hosted setup is already
        /// quiet.
        /// </summary>
        public override void viewDidAppear(bool animated) {
            base.viewDidAppear(animated);
            if (hostsMissedSetup)
                finishMissedSetupIfIdle();
        }

        /// <summary>
        /// Dialing is cancelled only when the controller is really leaving, by pop or dismissal,
        /// and not when it is merely covered by a presented sheet.
        /// </summary>
        public override void viewWillDisappear(bool animated)
        {
            base.viewWillDisappear(animated);
            if (!isMovingFromParent && !isBeingDismissed) return;
            
            if (controller.isDialing)
                controller.cancelDialing();
        }

        public override void teardown()
        {
            base.teardown();
            controller.tearDown();
        }

        static double rowHeight => Units.s(42);

        public override double heightForRow(AETableView tableView, IndexPath indexPath) => rowHeight;

        /// <summary>
        /// Caller ID and making share one title, so the first header stays the same across
        /// verification.
        /// </summary>
        public override string titleForHeader(AETableView tableView, int section) => sections[section] switch
        {
            Section.callerId => "Allow making calls".localized,
            Section.making => "Allow making calls".localized,
            Section.answering => "Allow answering calls".localized,
            _ => "Use your own virtual number".localized,
        };

        public override double heightForHeader(AETableView tableView, int section) => ScreenSettings.desktopHeaderHeight;

        public override UIElement viewForFooter(AETableView tableView, int section)
            => new SettingsSectionFooterView(noteFor(sections[section]), tableView);

        public override double heightForFooter(AETableView tableView, int section)
            => SettingsSectionFooterView.height(noteFor(sections[section]), tableView);

        /// <summary>
        /// Rows map through the current section list, so the same index means caller ID before
        /// verification and making after it.
        /// </summary>
        public override void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            switch (sections[indexPath.section])
            {
                case Section.callerId when !isCallerIdVerified:
                    presentVerifyCallerId();
                    break;
                case Section.making:
                    selectMaking(makingModes[indexPath.row]);
                    break;
                case Section.answering:
                    // Past the three modes, this row is the "try it out" action, not another mode.
                    if (indexPath.row == answeringChoices.Length)
                    {
                        presentCallAnsweringTest();
                        break;
                    }
                    switch (answeringChoices[indexPath.row])
                    {
                        case AnsweringChoice.never:
                            controller.onOffTapped();
                            break;
                        case AnsweringChoice.missed:
                            controller.onMissedTapped();
                            break;
                        case AnsweringChoice.all:
                            controller.onAllTapped();
                            break;
                    }
                    // Reloads right away so the checkmark moves, and a row count change adds or
                    // removes the test row.
                    tableView.reloadData();
                    break;
                case Section.ownNumber:
                    showSipAddress();
                    break;
            }
        }

        public override int numberOfSections(AETableView tableView) => sections.Count;

        /// <summary>
        /// The answering section gets a fourth test row unless the selection is never. Example:
        /// with missed selected, rows 0 to 2 are the choices and row 3 is the test.
        /// </summary>
        public override int numberOfRows(AETableView tableView, int section) => sections[section] switch
        {
            Section.making => makingModes.Count,
            Section.answering => answeringChoices.Length + (selectedAnswering != AnsweringChoice.never ? 1 : 0),
            _ => 1,
        };
        
        /// <summary>
        /// Reused cells are fully reset below, with text, tint, pen and accessory, so no state
        /// leaks between rows.
        /// </summary>
        public override UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            var cell = tableView.dequeue<DMTableViewCell>("cell", () => new DMTableViewCell(AETableViewCell.Style.@default));
            Color tint = Theme.textBold;
            var accessory = AETableViewCell.Accessory.none;

            switch (sections[indexPath.section])
            {
                case Section.callerId:
                    cell.textLabel.text = "Verify Caller ID".localized;
                    tint = Theme.checkmarkTint;
                    break;
                case Section.making:
                    var mode = makingModes[indexPath.row];
                    cell.textLabel.text = mode.title;
                    // The checkmark follows the effective mode, so a row is marked even when no
                    // mode has been stored yet.
                    if (mode == Observers.userDefaults.effectiveOutboundCallingMode)
                        accessory = AETableViewCell.Accessory.checkmark;
                    break;
                case Section.answering:
                    if (indexPath.row == answeringChoices.Length)
                    {
                        cell.textLabel.text = "Test Call Answering".localized;
                        tint = Theme.checkmarkTint;
                        break;
                    }
                    var choice = answeringChoices[indexPath.row];
                    cell.textLabel.text = choiceTitle(choice);
                    if (choice == selectedAnswering)
                        accessory = AETableViewCell.Accessory.checkmark;
                    break;
                case Section.ownNumber:
                    cell.textLabel.text = "Your SIP Address".localized;
                    accessory = AETableViewCell.Accessory.disclosureIndicator;
                    break;
            }

            // The pen is built after the switch so action rows (verify, test) use the accent tint
            // and all others the bold text color.
            cell.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), tint, Alignment.left);
            cell.accessoryTint = Theme.checkmarkTint;
            cell.accessoryType = accessory;
            
            return cell;
        }
    }

    /// <summary>
    /// Page sheet that shows a heading, a note, the phone settings table embedded as a child with
    /// embedsInSheet set, and a Done button that dismisses it.
    /// </summary>
    public class PhonePermissionsSheetViewController: DMViewController
    {
        readonly Label titleLabel = new Label(null, null) { numberOfLines = 0 };
        readonly Label noteLabel = new Label(null, null) { numberOfLines = 0 };
        readonly PhoneViewController phone = new();
        readonly AEButton doneButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);

        public PhonePermissionsSheetViewController()
        {
        }

        /// <summary>
        /// Returns without doing anything if the source already presents something. Otherwise it
        /// triggers a permissions sync, then shows the sheet at the large detent.
        /// </summary>
        public static void present(AEViewController from)
        {
            if (from.presentedViewController != null) return;
            DaltaliaAPI.syncPermissions();
            var modal = new PhonePermissionsSheetViewController();
            modal.modalPresentationStyle = Acheron.ModalPresentationStyle.pageSheet;
            modal.sheetDetents = [Acheron.SheetDetent.large];
            from.present(modal);
        }

        /// <summary>
        /// Called from both setupSubviews and colorSubviews so the button picks up theme colors
        /// again when they change.
        /// </summary>
        void applyDoneStyle()
        {
            doneButton.title = "Done".localized;
            doneButton.fillColor = Theme.backControl;
            doneButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);
        }

        public override void setupSubviews()
        {
            base.setupSubviews();

            titleLabel.text = "Caller ID verified".localized;
            view.addSubview(titleLabel);
            noteLabel.text = "Choose what Daltalia can do with your phone. You can change this anytime under Connectors.".localized;
            view.addSubview(noteLabel);

            // Set before the child's view is first used, so the child's setup and layout take the
            // embedded path.
            phone.embedsInSheet = true;
            addChild(phone);
            view.addSubview(phone.view);

            applyDoneStyle();
            doneButton.addAction(() => dismiss(true, null));
            view.addSubview(doneButton);
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            view.backgroundColor = Theme.backMain;
            applyDoneStyle();
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            // Despite the name, this is the content width: the view width minus 64 scaled units.
            var textInset = view.width - Units.s(64);
            titleLabel.pen = new Pen(FontDaltalia.book(22 * Units.S), Theme.textTitle, Alignment.center);
            noteLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);
            titleLabel.top(0, Units.s(24), textInset, Math.Ceiling(titleLabel.textHeight(textInset)));
            noteLabel.top(0, titleLabel.bottomEdge + Units.s(8), textInset, Math.Ceiling(noteLabel.textHeight(textInset)));
            // The button sits 16 scaled units above the bottom safe-area inset and is 50 units
            // tall. A radius of half the height rounds its ends fully.
            doneButton.bottom(0, -(safeAreaInsets.bottom + Units.s(16)), textInset, Units.s(50));
            doneButton.radius = Units.s(25);
            // The table fills the gap between the note and the button, with 8 units above and 12
            // below. Example: note bottom at 100 and button top at 700 give top 108 and height 700
            // − 12 − 100 − 8 = 580.
            phone.view.topLeft(0, noteLabel.bottomEdge + Units.s(8), view.width, doneButton.topEdge - Units.s(12) - noteLabel.bottomEdge - Units.s(8));
        }
    }
}
