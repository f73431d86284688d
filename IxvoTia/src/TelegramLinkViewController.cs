/*
 * Walks a Telegram account link through a one-row-per-section table whose shape follows the status
 * the server returns. The step comes from status.state and is the phone step while status is null.
 * Each submit sends the current field to the matching ConnectorAPI call. Its callback either
 * finishes, popping the controller and calling onLinked once, or stores the new status, which
 * changes the sections and the field shown. On first appearance the controller submits once on its
 * own with the prefilled number. Failures show an alert, an expired code returns to the phone
 * step, and teardown calls onCancel unless linking finished.
 */
using Acheron;
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IndexPath = Acheron.IndexPath;

namespace IxvoTia {
    /// <summary>
    /// The steps connecting a Telegram account: the number, then the login code Telegram sends, then the two-step verification
    /// password when the account has one. `onLinked` hands back the linked connection.
    /// </summary>
    public class TelegramLinkViewController : SettingsTableViewController {
        public Action<ConnectorConnection> onLinked;
        public Action onCancel;
        /// <summary>
        /// The phone step shows only the field and its action. The code step adds a resend row only
        /// when the status names a nextType. Every other state gets a restart row.
        /// </summary>
        Section[] sections => step == "phone" ? new[] { Section.field, Section.action } :
            step == "code" && status?.nextType != null ? new[] { Section.field, Section.action, Section.resend, Section.restart } :
            new[] { Section.field, Section.action, Section.restart };
        /// <summary>
        /// Prefilled with the signed-in user's number in E.164 form, or left empty when that
        /// conversion gives null.
        /// </summary>
        string phone = StringDaltalia.toE164(Observers.user.phoneNumber) ?? "";
        string code = "";
        string password = "";
        bool revealsPassword = false;
        bool busy = false;
        TelegramLinkStatus status;
        /// <summary>
        /// finished makes onLinked and onCancel mutually exclusive, and requestedOnOpen limits the
        /// automatic submit to the first appearance.
        /// </summary>
        bool finished = false, requestedOnOpen = false;
        readonly SpinnerView busySpinner = new SpinnerView(SpinnerView.Size.small);
        /// <summary>
        /// A code must have at least 3 characters after trimming, so " 12 " cannot be submitted. A
        /// password only needs to be non-empty. The phone step needs
        /// WhatsAppLinkViewController.e164 to accept the number. Nothing can be submitted while
        /// busy.
        /// </summary>
        bool canSubmit => !busy && step switch { "code" => code.Trim().Length >= 3, "password" => password.Length > 0, _ => WhatsAppLinkViewController.e164(phone) != null };
        /// <summary>
        /// A null status means the phone step.
        /// </summary>
        string step => status?.state ?? "phone";

        public TelegramLinkViewController() : base(true) {
        }

        string footerNote(Section section) {
            // Only the action section has a note. Other sections return null, and heightForFooter
            // then gives them a plain 8-unit gap.
            if (section != Section.action) return null;
            switch (step) {
            case "code":
                switch (status?.codeType) {
                case "sms": return "Telegram texted you a login code.".localized;
                case "call": return "Telegram is calling you with a login code.".localized;
                case "email": return "Telegram emailed you a login code.".localized;
                case "fragment": return "Telegram sent a login code through Fragment.".localized;
                // An unknown or missing codeType falls back to the in-app Telegram chat wording.
                default: return "Telegram sent a login code to the “Telegram” chat in your Telegram app.".localized;
                }
            case "password":
                var note = "Your account has two-step verification. Enter the password you set in Telegram.".localized;
                // The hint is appended only when it is a non-empty string.
                return status?.hint is { Length: > 0 } ? note + " " + "Hint: %@".localized.format(status.hint) : note;
            default: return "Telegram sends you a login code. No computer needed. The first sign-in can take a couple of minutes.".localized;
            }
        }

        void setBusy(bool busy) {
            this.busy = busy;
            busySpinner.isHidden = !busy;
            if (busy) busySpinner.startAnimating(); else busySpinner.stopAnimating();
            // The reload redraws the action label, its colour and which rows can be selected,
            // since all of them depend on busy.
            tableView.reloadData();
        }

        void submit(bool resending = false) {
            // A resend only checks busy, because the code field may still be empty. Other submits
            // need canSubmit, which already requires not busy.
            if (resending ? busy : !canSubmit) return;
            setBusy(true);
            // When the status finishes the link, busy is left set because the controller has
            // already been popped. Otherwise the new status replaces the old one and reshapes the
            // table on the reload in setBusy.
            Action<TelegramLinkStatus> done = status => {
                if (finish(status)) return;
                this.status = status;
                setBusy(false);
            };
            switch (step) {
            case "code":
                if (resending) ConnectorAPI.resendTelegramCode(done, fail);
                else ConnectorAPI.telegramCode(code.Trim(), done, fail);
                break;
            case "password":
                ConnectorAPI.telegramPassword(password, done, fail);
                break;
            default:
                var e164 = WhatsAppLinkViewController.e164(phone);
                // If the number no longer parses, busy is cleared and no request is sent.
                if (e164 is null) { setBusy(false); break; }
                ConnectorAPI.linkTelegram(e164, done, fail);
                break;
            }
        }

        void restart() {
            // Clearing status returns the table to the phone step. The phone number is kept so it
            // can be edited rather than retyped.
            status = null; code = ""; password = "";
            tableView.reloadData();
        }

        bool finish(TelegramLinkStatus status) {
            // Only a linked status that carries a connection finishes, and only the first time.
            if (finished || !status.isLinked || status.connection is not {} connection) return false;
            finished = true;
            busySpinner.stopAnimating();
            // The controller is popped before onLinked runs. Because finished is already set,
            // teardown then skips onCancel.
            this.navigationController?.popViewController(animated: false);
            onLinked?.Invoke(connection);
            return true;
        }

        public override void setupSubviews() {
            base.setupSubviews();

            title = "Telegram";
            tableView.rowHeight = Units.s(46);
            tableView.separatorColor = Theme.separator;

            busySpinner.isHidden = true;
            view.addSubview(busySpinner);
        }

        public override void colorSubviews() {
            base.colorSubviews();
            busySpinner.color = Theme.textSubtle;
        }

        public override void layoutSubviews() {
            base.layoutSubviews();
            busySpinner.topRight(-Units.s(20), safeAreaInsets.top + Units.s(10), Units.s(20), Units.s(20));
            view.bringSubviewToFront(busySpinner);
        }

        public override void viewDidAppear(bool animated) {
            base.viewDidAppear(animated);
            // Skipped on later appearances, and skipped once any status has arrived.
            if (requestedOnOpen || status is not null) return;
            requestedOnOpen = true;
            // Submits with the prefilled number. If that number does not pass canSubmit, nothing
            // is sent and the phone field simply waits for input.
            submit();
        }

        public override void teardown() {
            base.teardown();
            // Leaving without a finished link reports a cancel.
            if (!finished) onCancel?.Invoke();
        }

        public override double heightForRow(AETableView tableView, IndexPath indexPath) => Units.s(46);

        public override UIElement? viewForFooter(AETableView tableView, int section) {
            var note = footerNote(sections[section]);
            if (note is null) return null;
            return new SettingsSectionFooterView(note, tableView);
        }

        public override double heightForFooter(AETableView tableView, int section) {
            var note = footerNote(sections[section]);
            return note is null ? Units.s(8) : SettingsSectionFooterView.height(note, tableView);
        }

        /// <summary>
        /// The action row is selectable only when the current input can be submitted, resend and
        /// restart rows only while idle, and the field row never.
        /// </summary>
        public override bool canSelectRow(AETableView tableView, IndexPath indexPath)
            => sections[indexPath.section] switch {
                Section.action => canSubmit,
                Section.resend or Section.restart => !busy,
                _ => false
            };

        public override void didSelectRow(AETableView tableView, IndexPath indexPath) {
            switch (sections[indexPath.section]) {
            case Section.action:  submit(); break;
            case Section.resend:  submit(resending: true); break;
            case Section.restart: restart(); break;
            }
        }

        public override int numberOfSections(AETableView tableView) => sections.Length;
        public override int numberOfRows(AETableView tableView, int section) => 1;
        public override UIElement cell(AETableView tableView, IndexPath indexPath) {
            if (sections[indexPath.section] == Section.field) {
                var fieldCell = tableView.dequeue<VaultFieldCell>("field", () => new VaultFieldCell());
                // Captured at load, so typing reloads the table only when submittability flips,
                // not on every keystroke. The reload rebuilds this cell too, so it is laid out at
                // once and the field takes its focus back before the next key.
                bool wasSubmittable = canSubmit;
                switch (step) {
                case "code":
                    // The login code uses the default keyboard, not the phone keypad.
                    fieldCell.load("Login code".localized, code, showsReveal: false, secure: false, keyboardType: TextField.KeyboardType.@default);
                    fieldCell.onChanged = text => {
                        code = text;
                        if (canSubmit != wasSubmittable) { tableView.reloadData(); tableView.layoutIfNeeded(); fieldCell.beginEditing(); }
                    };
                    break;
                case "password":
                    fieldCell.load("Password".localized, password, showsReveal: true, secure: !revealsPassword, keyboardType: TextField.KeyboardType.@default);
                    fieldCell.onChanged = text => {
                        password = text;
                        if (canSubmit != wasSubmittable) { tableView.reloadData(); tableView.layoutIfNeeded(); fieldCell.beginEditing(); }
                    };
                    // Toggling reveal flips the flag and reloads, so the cell is loaded again with
                    // secure set the other way.
                    fieldCell.onToggleReveal = () => { revealsPassword = !revealsPassword; tableView.reloadData(); };
                    break;
                default:
                    fieldCell.load("Phone number".localized, phone, showsReveal: false, secure: false, keyboardType: TextField.KeyboardType.phone);
                    fieldCell.onChanged = text => {
                        phone = text;
                        if (canSubmit != wasSubmittable) { tableView.reloadData(); tableView.layoutIfNeeded(); fieldCell.beginEditing(); }
                    };
                    break;
                }
                return fieldCell;
            }
            // Rows other than the field share one plain reusable cell, with the accessory cleared
            // each time.
            var cell = tableView.dequeue<DMTableViewCell>("cell", () => new DMTableViewCell());
            cell.accessoryType = AETableViewCell.Accessory.none;
            if (sections[indexPath.section] == Section.action) {
                // The label changes to a progress wording while busy, so the row shows that a
                // request is running.
                cell.textLabel.text = step switch {
                    "code" => busy ? "Checking…".localized : "Continue".localized,
                    "password" => busy ? "Signing in…".localized : "Sign in".localized,
                    _ => busy ? "Sending a code…".localized : "Send code".localized
                };
                // The label is tinted as enabled only while canSubmit holds, and greyed otherwise.
                cell.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), color: canSubmit ? Theme.checkmarkTint : Theme.textSubtle, alignment: Alignment.left);
                return cell;
            }
            // The remaining rows are restart or resend. The resend wording offers a call when
            // nextType is "call" and a text for any other value.
            cell.textLabel.text = sections[indexPath.section] == Section.restart
                ? "Use a different number".localized
                : status?.nextType == "call" ? "Call me with the code instead".localized : "Text me the code instead".localized;
            cell.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), color: busy ? Theme.textSubtle : Theme.textBold, alignment: Alignment.left);
            return cell;
        }

        void fail(string reason) {
            // An expired code resets to the phone step before busy is cleared, so the reload in
            // setBusy already shows the phone field.
            if (reason == "telegram_code_expired") restart();
            setBusy(false);
            // An invalid_phone reason gets its own copy with a country-code example. Every other
            // reason is worded by ConnectorErrorCopy.message.
            new Alert("Couldn’t connect Telegram".localized, reason == "invalid_phone" ? "Enter your Telegram number with its country code, like +1 415 555 0101.".localized : ConnectorErrorCopy.message(reason)).addAction("OK".localized).present(this);
        }

        /// <summary>
        /// Sections are looked up by their position in the array the sections property returns, not
        /// by these enum values.
        /// </summary>
        enum Section { field, action, resend, restart }
    }
}
