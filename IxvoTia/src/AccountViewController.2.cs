/*
 * Drives one settings-style table that shows either the account details or the usage and billing
 * screen, fixed by the page passed to the constructor. The section list is rebuilt from the page
 * and the current usage on every access, and each table callback maps an index path to a Row
 * through it. Data comes from the user and app-store observers, from usage and card fetches, and
 * from billing writes. Each source updates the fields and the static caches, then reloads only
 * when displayState differs from renderedState. A glass toast at the bottom reports the result of
 * each action.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Windows.UI;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace IxvoTia
{
	public class AccountViewController : SettingsTableViewController
	{
		/// <summary>
		/// A section's rows appear in array order. A null note means no footer: viewForFooter
		/// returns null and heightForFooter returns -1.
		/// </summary>
		record Section(Row[] rows, string title = null, string note = null);

		/// <summary>
		/// cell() sends usage, chatUsage, usageBreakdown, autoReset and autoReload to their own
		/// builders. Every other row goes to desktopValueCell, which has a case for each of them.
		/// </summary>
		enum Row
		{
			name, email, phone, alternatePhone, forwardingNumber, carrier, usage, chatUsage, usageBreakdown,
			usageCredits, autoReload, freeResets, autoReset, subscription
		}

		readonly Page page;

		public enum Page { account, usageBilling }

		/// <summary>
		/// Static, so a newly created controller starts from the last fetched usage and card (see
		/// the field initializers below) instead of dashes. Both are written after each successful
		/// fetch or billing write.
		/// </summary>
		static UsageSummary lastUsage;
		static SavedCard lastCard;

		public override bool showsFringeOnTabSwitch => true;

		// Sections are framed by `page`: the Account page keeps the personal details with the
		// tier-limited actions (forwarding, carrier, alternate number, subscription) grouped apart;
		// Usage & Billing is a phone-style breakdown of the weekly turn and the banked credits.  (sg)
		Section[] sections
		{
			get
			{
				// The account page is three fixed sections and does not depend on usage.
				if(page == Page.account) {
					return new[] {
						new Section(new[] { Row.name, Row.email }),
						new Section(new[] { Row.phone, Row.alternatePhone, Row.forwardingNumber, Row.carrier }),
						new Section(new[] { Row.subscription }),
					};
				}
				// Usage & Billing varies with the data. A free user with no breakdown gets four
				// sections (usage, credits, resets, auto reset); a paid subscriber with a
				// breakdown gets six. Section indexes therefore shift as data arrives, which is
				// why rows are found by value through indexPathOf.
				var sections = new List<Section> { new Section(new[] { Row.usage, Row.chatUsage }) };
				if(usage?.breakdown?.Count > 0)
					sections.Add(new Section(
						new[] { Row.usageBreakdown },
						"This Week".localized,
						"What your chat usage went to since the week began.".localized));
				sections.Add(new Section(
					new[] { Row.usageCredits },
					"Credits".localized,
					"Credits are used automatically once your weekly chat usage runs out. They never expire.".localized));
				if(Observers.appStore.isPaidSubscriber)
					sections.Add(new Section(new[] { Row.autoReload }, note: reloadFailureNote));
				sections.Add(new Section(
					new[] { Row.freeResets },
					"Weekly Resets".localized,
					"A reset refills your chat usage for the rest of the week. You get one free when a friend you invite subscribes.".localized));
				sections.Add(new Section(
					new[] { Row.autoReset },
					note: "Use a free reset automatically when your weekly chat usage runs out, before any credits. Off: a reset is used only when you choose to.".localized));
				return sections.ToArray();
			}
		}

		/// <summary>
		/// Rebuilds the section list on each call, so it always matches the current usage and
		/// subscription state.
		/// </summary>
		Row rowAt(IndexPath indexPath) => sections[indexPath.section].rows[indexPath.row];

		/// <summary>
		/// Reads the sections once, so the section search and the row search use the same layout.
		/// Returns null when the row is not on this page, for example carrier on Usage &amp;
		/// Billing.
		/// </summary>
		IndexPath? indexPathOf(Row row)
		{
			var sections = this.sections;
			int section = Array.FindIndex(sections, item => item.rows.Contains(row));
			return section >= 0 ? new IndexPath(section, Array.IndexOf(sections[section].rows, row)) : null;
		}

		public readonly AccountController controller = new AccountController();
		UsageSummary usage = lastUsage;
		SavedCard card = lastCard;
		readonly GlassView toastView = GlassView.glass(Theme.glassStyle);
		readonly ImageView toastIcon = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
		readonly Label toastLabel = new Label(null, null);
		/// <summary>
		/// The displayState drawn by the last reload; reloadIfChanged compares against it.
		/// </summary>
		string renderedState = "";

		/// <summary>
		/// The pending fade-out. It is cancelled when a new toast starts so an older timer can't
		/// hide the newer message early.
		/// </summary>
		DispatchWorkItem toastHideWorkItem;

		public AccountViewController(Page page = Page.account) : base(true)
		{
			this.page = page;
		}

		public void showToast(string message, bool isWarning = false)
		{
			// Cancelling first means the 1.6-second hide timer restarts from this message.
			toastHideWorkItem?.cancel();

			toastLabel.text = message;
			toastIcon.image = ImageDaltalia.daltalia(isWarning ? "exclamationmark.triangle.fill" : "checkmark.circle.fill");
			toastIcon.tintColor = isWarning ? Color.rgb(0xFF9500) : Theme.checkmarkTint;
			// Near-zero alpha means the toast is hidden. It is then placed 6 scaled units low and
			// animated up as it fades in over 0.2 s. An already visible toast only changes its
			// text and re-lays out over 0.15 s.
			var appearing = toastView.alpha < 0.01;
			if(appearing)
				layoutToast(drop: Units.s(6));
			ViewAnimation.animate(duration: appearing ? 0.2 : 0.15, animations: () => {
				toastView.alpha = 1;
				layoutToast(drop: 0);
			});
			// The hide step reverses the entrance: it fades out and drops 6 units over 0.22 s.
			var workItem = new DispatchWorkItem(() => ViewAnimation.animate(duration: 0.22, animations: () => {
				toastView.alpha = 0;
				layoutToast(drop: Units.s(6));
			}));
			toastHideWorkItem = workItem;
			DispatchQueue.main.asyncAfter(1.6, workItem);
		}

		// A plain message toast that stays legible on the white background; fades in and out.
		void layoutToast(double drop)
		{
			// Width is the view width minus 32, capped at 340 (scaled). For a 300-wide view at
			// scale 1, width is 268 and the label gets 216: a 42 left inset plus a 10 right
			// margin. Height is at least 44, or the label height plus 20. The toast sits 18 above
			// the bottom safe area, plus the drop.
			var width = Math.Min(view.width - Units.s(32), Units.s(340));
			var labelWidth = width - Units.s(52);
			var labelHeight = toastLabel.textHeight(labelWidth);
			var height = Math.Max(Units.s(44), labelHeight + Units.s(20));
			toastView.topLeft((view.width - width) / 2, view.height - safeAreaInsets.bottom - height - Units.s(18) + drop, width, height);
			toastIcon.left(Units.s(14), 0, Units.s(18), Units.s(18));
			toastLabel.left(Units.s(42), 0, labelWidth, labelHeight);
		}

		void onCopyForwardingNumber()
		{
			// Copies the raw stored number, not the formatted text shown in the row.
			Pasteboard.general.@string = Observers.user.voip_number;
			showToast("Number copied to clipboard".localized);
		}

		void onEditAlternatePhone()
		{
			// First-time users get the education screen before the editor.  (i5c)
			if(Observers.user.alternate_phone_number.Length > 0) {
				presentAlternatePhoneEditor();
				return;
			}
			var intro = new AlternateNumberIntroViewController();
			intro.onContinue = () => presentAlternatePhoneEditor();
			intro.sheetDetents = new[] { SheetDetent.medium, SheetDetent.large };
			present(intro);
		}

		void presentAlternatePhoneEditor()
		{
			var editor = new EditAlternatePhoneViewController();
			// Both outcomes reload the whole table because the alternate number is read straight
			// from the user observer when the row is drawn.
			editor.onComplete = () => {
				tableView.reloadData();
				showToast("Alternate number updated".localized);
			};
			editor.onRemoved = () => {
				tableView.reloadData();
				showToast("Alternate number removed".localized);
			};
			editor.sheetDetents = new[] { SheetDetent.medium, SheetDetent.large };
			present(editor);
		}

		void onSyncPhone()
		{
			var vc = new ChangePhoneNumberViewController();
			vc.sheetDetents = new[] { SheetDetent.medium, SheetDetent.large };
			present(vc);
		}

		void onVerifyEmail()
		{
			EmailVerificationSheetViewController.presentForVerification(this, () => tableView.reloadData());
		}

		void onEditEmail()
		{
			EmailVerificationSheetViewController.presentForEditing(this, () => tableView.reloadData());
		}

		bool isSyncingCarrier;

		void onSyncCarrier()
		{
			// Ignores taps while a sync is marked as running. Only setSyncLoading changes this
			// flag.
			if(isSyncingCarrier)
				return;

			controller.onSyncCarrier();
		}

		// While a carrier sync runs, the carrier row re-renders with its button disabled.
		public void setSyncLoading(bool loading)
		{
			isSyncingCarrier = loading;
			// On Usage & Billing there is no carrier row, so only the flag changes. The flag is
			// also part of displayState, so a later reloadIfChanged redraws with it.
			if(indexPathOf(Row.carrier) is { } indexPath)
				tableView.reloadRows(new[] { indexPath });
		}

		void onAddCreditsTapped()
		{
			controller.onAddCreditsTapped();
		}

		// For a user billed on another platform the button opens an explainer instead.  (sg.3.0)
		void onManageSubscriptionTapped()
		{
			// This check comes before canManageSubscription so users billed elsewhere always get
			// the explanation. desktopValueCell also keeps the button visible for them.
			if(Observers.appStore.isBilledOnOtherPlatform) {
				new Alert("Subscription".localized, Observers.appStore.billedElsewhereMessage, Alert.Style.alert)
					.addAction("OK".localized, Alert.ActionStyle.@default, null)
					.present(this);
				return;
			}
			if(!Observers.appStore.canManageSubscription) // another account's sub during a grace window (mj2)
				return;

			controller.onManageSubscriptionTapped();
		}

		void onUpgradeTapped()
		{
			controller.onUpgradeTapped();
		}

		void onBuyUsageCreditsTapped()
		{
			// The callback runs on failure and shows a warning toast.
			UsageAlert.presentBuyCredits(this, () => showToast("Something went wrong. Please try again.".localized, isWarning: true));
		}

		// Spends a banked free reset to refill chat usage for the rest of the week (fj)
		void onUseResetTapped()
		{
			// Only the Use Reset action calls useUsageReset. Cancel does nothing.
			new Alert("Use a Free Reset?".localized,
				"Your chat usage goes back to full for the rest of this week.".localized,
				Alert.Style.alert)
				.addAction("Cancel".localized, Alert.ActionStyle.cancel, null)
				.addAction("Use Reset".localized, Alert.ActionStyle.@default, () => useUsageReset())
				.present(this);
		}

		async Task useUsageReset()
		{
			try {
				// True means the week was refilled. False means nothing had been used yet, so the
				// reset stays banked.
				if(await StripeBilling.useUsageReset())
					showToast("Chat usage reset".localized);
				else
					new Alert(null, "You haven’t used any of this week’s chat usage yet. Your reset is saved for later.".localized, Alert.Style.alert)
						.addAction("OK".localized, Alert.ActionStyle.@default, null)
						.present(this);
			} catch(Exception) {
				showToast("Something went wrong. Please try again.".localized, isWarning: true);
			}
			// Runs after success, after a "nothing to reset" result and after an exception, so the
			// reset count and percentage always come from the server.
			await refreshUsage();
		}

		// Pulls the live week (reset date, banked credits, free resets) each time the sheet
		// shows, alongside the saved card for Usage & Billing.  (sg.1.0)
		async Task refreshUsage()
		{
			// The card fetch is started without awaiting it, so it runs alongside the usage fetch.
			// Each one calls reloadIfChanged when it finishes.
			if(page == Page.usageBilling)
				refreshCard();
			try {
				// If the fetch throws, usage and the cache keep their previous values and nothing
				// reloads.
				usage = await DaltaliaAPI.fetchUsage();
			} catch(Exception) { return; }

			lastUsage = usage;
			reloadIfChanged();
		}

		async Task refreshCard()
		{
			try {
				card = (await StripeBilling.status()).card;
			} catch(Exception) { return; }

			lastCard = card;
			reloadIfChanged();
		}

		// Why automatic reload switched itself off, shown under its row.
		string reloadFailureNote => usage is { autoReloadOn: false, reloadFailure: string failure }
			? failure switch {
				"card_declined" => "Automatic reload turned off: your card was declined. Turn it on to try again.".localized,
				"authentication_required" => ("Automatic reload turned off: your bank needs you to confirm the charge. "
					+ "Buy credits once to confirm your card, then turn it on again.").localized,
				_ => "Automatic reload turned off: there’s no card on file. Turn it on to add one.".localized,
			}
			: null;

		/// <summary>
		/// Shows the stored auto-reload state. The switch is disabled until usage has loaded.
		/// </summary>
		UIElement autoReloadCell()
		{
			var cell = tableView.dequeue("switch", () => new IntroductionSwitchCell());
			cell.load("Automatic reload".localized, usage?.autoReloadOn ?? false);
			cell.toggle.isEnabled = usage != null;
			// The reload redraws the switch from usage, which is unchanged at this point. The
			// visible state therefore only changes once setAutoReload stores the server's answer.
			// Turning on opens the setup sheet; turning off asks for confirmation.
			cell.onToggled = on => {
				tableView.reloadData();
				if(on)
					presentAutoReloadSheet(false);
				else
					confirmAutoReloadOff();
			};
			return cell;
		}

		void presentAutoReloadSheet(bool editing)
		{
			// Without usage the sheet starts from the default settings. editing is false when
			// opened from the switch and true when opened by selecting the row.
			var sheet = new AutoReloadViewController(
				usage?.autoReloadSettings ?? UsageSummary.defaultAutoReload, usage?.credits, card, editing) {
				onSave = settings => setAutoReload(settings),
				onTurnOff = () => confirmAutoReloadOff(),
			};
			present(sheet);
		}

		void confirmAutoReloadOff()
		{
			// Turning off keeps the stored settings and clears only chat and calls, so the other
			// settings in the record are kept for the next time it is turned on.
			AutoReloadViewController.confirmTurnOff(this, () =>
				setAutoReload((usage?.autoReloadSettings ?? UsageSummary.defaultAutoReload) with { chat = false, calls = false }));
		}

		// Turning it on, turning it off, or changing the setting is one write for both halves.
		async Task setAutoReload(AutoReload settings)
		{
			try {
				// Captured before the write so the toast can tell the cases apart: off gives
				// "turned off", off to on gives "turned on", on to on gives "updated".
				var wasOn = usage?.autoReloadOn ?? false;
				(usage, card) = await StripeBilling.setAutoReload(settings);
				showToast(!settings.isOn ? "Automatic reload turned off".localized
					: wasOn ? "Automatic reload updated".localized
					: "Automatic reload turned on".localized);
				lastUsage = usage;
				lastCard = card;
				if(settings.isOn)
					DispatchQueue.main.asyncAfter(4, () => refreshUsage()); // simulator delivers the credits webhook late (mj5)
			} catch(StripeBilling.NoCardException) {
				// No card on file: open checkout carrying the chosen settings.
				try {
					// Checkout receives the chosen settings.
					await StripeBilling.open(autoReload: settings);
				} catch(Exception) {
					showToast("Something went wrong. Please try again.".localized, isWarning: true);
				}
			} catch(Exception) {
				showToast("Something went wrong. Please try again.".localized, isWarning: true);
			}
			// Every path ends here, including failures, so a full reload redraws the switch from
			// whatever usage now holds.
			renderedState = displayState;
			tableView.reloadData();
		}

		// Display-relevant subset (excludes view height etc. so only content changes trigger reload)
		string displayState
		{
			get
			{
				var u = Observers.user;
				var a = Observers.appStore;
				// Fields are joined with U+001F so neighbouring values can't run together;
				// "ab"+"c" and "a"+"bc" give different strings. Numbers use the invariant culture
				// so a locale change alone does not alter the state. Missing usage or card adds
				// "-".
				return string.Join("\u001F",
					u.name, u.user?.raw.email ?? "", (u.user?.raw.email_verified_at != null).ToString(), u.phoneNumber,
					u.alternate_phone_number, u.voip_number, u.carrier_name, u.creditsLeft.ToString(CultureInfo.InvariantCulture), a.currentTierName, a.monthlyAllotment.ToString(CultureInfo.InvariantCulture), a.currentSubscriptionExpirationDate?.ToString() ?? "",
					a.isPaidSubscriber.ToString(),
					a.canManageSubscription.ToString(), // billing-split control flips without a tier change (sg.3.0)
					a.isBilledOnOtherPlatform.ToString(),
					isSyncingCarrier.ToString(),
					// The live week and saved card drive the Usage & Billing screen too (sg.1.0)
					usage is { } summary ? $"{summary.percentLeft}|{summary.credits}|{summary.resets}|{summary.autoReset}|{summary.resetsAt}|{summary.autoReloadOn}|{summary.autoReloadSettings}|{summary.reloadFailure}|{string.Join(",", summary.breakdown ?? new List<UsageShare>())}" : "-",
					card?.text ?? "-");
			}
		}

		// Compares before reloading so credits changes don't scroll the table to top (sg)
		void reloadIfChanged()
		{
			// Fetches and notifications use this guard. setAutoReload instead sets renderedState
			// itself and always reloads.
			var state = displayState;
			if(state == renderedState)
				return;
			renderedState = state;
			tableView.reloadData();
		}

		string usageValueText {
			get {
				if(usage == null)
					return "–";
				// Whole percent, using Math.Round's default to-even rounding: 42.6 shows 43%, 42.5
				// shows 42%. A dash until usage loads.
				return "%lld%% left".localized.format((long)Math.Round(usage.percentLeft));
			}
		}

		/// <summary>
		/// Gauge fraction: 120 becomes 1.0, -5 becomes 0, and no usage becomes 0.
		/// </summary>
		double usageRatio => Math.Clamp(usage?.percentLeft ?? 0, 0, 100) / 100.0;

		string usageFootnote {
			get {
				// A known reset date is shown with date and time. Usage with no reset date means
				// the week hasn't started yet.
				if(usage is { resetDate: { } reset })
					return "Resets ".localized + reset.format(DateTemplate.bestPattern("yMMMdjmm", Daltalia.appLocale), Daltalia.appLocale);
				return usage != null
					? "Your week starts with your next use".localized
					: " "; // single space keeps the cell's height steady
			}
		}

		string usageCreditsText {
			get {
				if(usage == null)
					return "–";
				// A dash until usage loads, otherwise the banked credit count.
				return "%lld remaining".localized.format(usage.credits);
			}
		}

		void onCreditsChanged()
		{
			reloadIfChanged();
		}

		/// <summary>
		/// Date only, with the month written out. The chat footnote includes the time.
		/// </summary>
		static string formatRenewal(Date date) =>
			date.format(DateTemplate.bestPattern("yMMMMd", Daltalia.appLocale), Daltalia.appLocale);

		/// <summary>
		/// title and value start empty and the action starts null; a row keeps these defaults
		/// unless its case sets them. setAction receives the null action for rows that have no
		/// button.
		/// </summary>
		UIElement desktopValueCell(Row row)
		{
			var cell = tableView.dequeue("value", () => new DesktopValueCell());
			var title = "";
			var value = "";
			var actionTitle = (string)null;
			Action action = null;
			Image actionImage = null;
			switch(row) {
				case Row.name:
					title = "Name".localized;
					value = Observers.user.name;
					break;
				case Row.email: {
					var emailAddress = Observers.user.user?.raw.email ?? "";
					// Counts as verified only when an address exists and a verification time is
					// set. An empty address shows Add but still opens the verification flow.
					var verified = emailAddress.Length > 0 && Observers.user.user is { } user &&
						user.raw.email_verified_at != null;
					title = "Email".localized;
					value = emailAddress.Length == 0 ? "Not Set".localized : emailAddress;
					actionTitle = (verified ? "Edit" : emailAddress.Length == 0 ? "Add" : "Verify").localized;
					action = verified ? onEditEmail : onVerifyEmail;
					break;
				}
				case Row.phone:
					title = "Phone Number".localized;
					value = Daltalia.formatPhoneNumber(Observers.user.phoneNumber);
					actionTitle = "Sync".localized;
					actionImage = Image.named("Sync")?.withRenderingMode(true);
					action = onSyncPhone;
					break;
				case Row.alternatePhone:
					title = "Alternate Phone Number".localized;
					value = Observers.user.alternate_phone_number.Length == 0 ? "Not Set".localized : Daltalia.formatPhoneNumber(Observers.user.alternate_phone_number);
					actionTitle = "Edit".localized;
					action = onEditAlternatePhone;
					break;
				case Row.forwardingNumber:
					title = "Forwarding Phone Number".localized;
					value = Daltalia.formatPhoneNumber(Observers.user.voip_number);
					actionTitle = "Copy".localized;
					actionImage = ImageDaltalia.daltalia("doc.on.doc");
					action = onCopyForwardingNumber;
					break;
				case Row.carrier:
					title = "Carrier".localized;
					value = Observers.user.carrier_name.Length == 0 ? "Unknown".localized : Observers.user.carrier_name;
					actionTitle = "Sync".localized;
					actionImage = Image.named("Sync")?.withRenderingMode(true);
					action = onSyncCarrier;
					break;
				case Row.subscription:
					title = "Subscription".localized;
					value = Observers.appStore.currentTierName;
					actionTitle = (Observers.appStore.isPaidSubscriber ? "Manage" : "Upgrade").localized;
					action = Observers.appStore.isPaidSubscriber ? onManageSubscriptionTapped : onUpgradeTapped;
					// A paid plan that can't be managed here and is not billed elsewhere gets no
					// action. Billed-elsewhere users keep the button, which shows the explainer.
					if(Observers.appStore.isPaidSubscriber &&
						!Observers.appStore.canManageSubscription &&
						!Observers.appStore.isBilledOnOtherPlatform)
						action = null; // account sub during a grace window: hide the dead button (mj2)
					break;
				case Row.usageCredits:
					title = "Current balance".localized;
					value = usageCreditsText;
					// Only paid subscribers can buy more credits from this row.
					if(Observers.appStore.isPaidSubscriber) {
						actionTitle = "Add more".localized;
						action = onBuyUsageCreditsTapped;
					}
					break;
				case Row.freeResets:
					title = "Free Resets".localized;
					value = usage?.resets.ToString() ?? "–";
					// The Use button appears only when at least one reset is banked.
					if((usage?.resets ?? 0) > 0) {
						actionTitle = "Use".localized;
						action = onUseResetTapped;
					}
					break;
			}
			cell.label.text = title;
			cell.valueLabel.text = value;
			cell.setAction(actionTitle, actionImage, action);
			// While a carrier sync runs, the phone and carrier buttons are both disabled. Every
			// other row's button stays enabled.
			cell.button.isEnabled = (!isSyncingCarrier) || (row != Row.carrier && row != Row.phone);
			return cell;
		}

		UIElement autoResetCell()
		{
			var cell = tableView.dequeue("switch", () => new IntroductionSwitchCell());
			cell.load("Use resets automatically".localized, usage?.autoReset ?? false);
			cell.toggle.isEnabled = usage != null;
			// The write goes out straight away with no confirmation.
			cell.onToggled = on => setAutoReset(on);
			return cell;
		}

		async Task setAutoReset(bool on)
		{
			try {
				// On success the switch already shows the new value, so only the stored usage is
				// updated.
				usage = await StripeBilling.setUsageAutoReset(on);
				lastUsage = usage;
			} catch(Exception) {
				showToast("Something went wrong. Please try again.".localized, isWarning: true);
				// On failure, reloading the row redraws the switch from the unchanged usage, which
				// flips it back.
				if(indexPathOf(Row.autoReset) is { } indexPath)
					tableView.reloadRows(new[] { indexPath });
			}
		}

		UIElement desktopUsageCell(Row row)
		{
			var cell = tableView.dequeue("usage", () => new DesktopUsageCell());
			if(row == Row.chatUsage) {
				cell.title = "Chat Usage".localized;
				cell.ratio = usageRatio;
				cell.showsGauge = true;
				cell.track.isHidden = false;
				cell.renewalLabel.isHidden = false;
				cell.valueLabel.text = usageValueText;
				cell.renewalLabel.text = usageFootnote;
				cell.addButton.isHidden = true;
			} else {
				// The usage row shows call time; chatUsage shows the chat gauge.
				cell.title = "Call hours".localized;
				// Gauge in minutes, shaded by how many of the plan/trial minutes remain. Free (no monthly allotment) shows no gauge.
				var total = Observers.appStore.monthlyAllotment;
				var left = Math.Max(0, Observers.user.creditsLeft);
				// The gauge is left over total, capped at 1, when total is positive; for example,
				// 900 left of 600 gives 1. Negative credits count as 0. With no allotment the
				// ratio is 0 and the gauge, track and renewal label are hidden.
				cell.ratio = total > 0 ? Math.Min(1, left / total) : 0;
				cell.showsGauge = total > 0;
				cell.track.isHidden = !cell.showsGauge;
				cell.renewalLabel.isHidden = !cell.showsGauge;
				cell.valueLabel.text = total > 0 ? CallTime.compact(left) + " / " + CallTime.compact(total) : CallTime.compact(left);
				// The renewal line uses the subscription expiration date. It is null when there is
				// none.
				cell.renewalLabel.text = Observers.appStore.currentSubscriptionExpirationDate is { } dActive ? "Resets ".localized + formatRenewal(dActive) : null;
				// "Add call minutes" for paid subscribers.
				cell.addButton.isHidden = !Observers.appStore.isPaidSubscriber;
				// The handler is always set, but the button is hidden unless the user is a paid
				// subscriber.
				cell.onAdd = onAddCreditsTapped;
			}
			return cell;
		}

		UIElement usageBreakdownCell()
		{
			var cell = tableView.dequeue("breakdown", () => new UsageBreakdownCell());
			// An empty list when usage hasn't loaded. heightForRow uses the same fallback.
			cell.load(usage?.breakdown ?? new List<UsageShare>());
			return cell;
		}

		public override void setupSubviews()
		{
			base.setupSubviews();
			// Links the controller to this view controller as the table is set up.
			controller.vc = this;
			title = page == Page.account ? "Account".localized : "Usage & Billing".localized;
			tableView.separatorColor = Theme.separator; // Native hairline under Liquid Glass (5i7x8)
			toastView.applyFixedCorners(Units.s(14));
			// Starts hidden; showToast reads this alpha to choose its entrance animation. With
			// touches disabled it does not block the table beneath.
			toastView.alpha = 0;
			toastView.isUserInteractionEnabled = false;
			view.addSubview(toastView);
			toastIcon.image = ImageDaltalia.daltalia("checkmark.circle.fill");
			toastIcon.tintColor = Theme.checkmarkTint;
			toastView.contentView.addSubview(toastIcon);
			toastLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle, Alignment.left, lineSpacing: 1);
			toastView.contentView.addSubview(toastLabel);
			// Each subscription is held by scope. Credit, subscription and product changes redraw
			// only on real change; becoming active fetches fresh usage.
			NotificationCenter.publisher(NotificationUserObserver.creditsDidChange).sink(scope, _ => onCreditsChanged()); // Reactive credits (c6c)
			NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope, _ => reloadIfChanged()); // Subscription section (fuj)
			NotificationCenter.publisher(NotificationAppStoreObserver.productsDidLoad).sink(scope, _ => reloadIfChanged()); // Cold-launch plans arrive after first draw (1pa)
			NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, note => refreshUsage());
		}

		public override void colorSubviews()
		{
			base.colorSubviews();
			view.backgroundColor = Theme.backMain;
			tableView.separatorColor = Theme.separator;
			toastView.applyGlass(Theme.glassStyle);
			// The pen is rebuilt so the toast text follows the current theme's title color.
			toastLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle, Alignment.left, lineSpacing: 1);
			tableView.reloadData();
		}

		public override void viewWillAppear(bool animated)
		{
			base.viewWillAppear(animated);
			// Records what is about to be drawn, so the user and usage refreshes below reload only
			// if they bring different data.
			renderedState = displayState;
			Observers.user.refreshUser(() => reloadIfChanged());
			refreshUsage();
		}

		// MARK: Table

		public override int numberOfSections(AETableView tableView) => sections.Length;

		public override int numberOfRows(AETableView tableView, int section) => sections[section].rows.Length;

		public override string titleForHeader(AETableView tableView, int section) => sections[section].title;

		/// <summary>
		/// Chooses each row's builder by row value, not position, so it stays correct as sections
		/// come and go.
		/// </summary>
		public override UIElement cell(AETableView tableView, IndexPath indexPath) =>
			rowAt(indexPath) switch {
				Row.usage => desktopUsageCell(rowAt(indexPath)),
				Row.chatUsage => desktopUsageCell(rowAt(indexPath)),
				Row.usageBreakdown => usageBreakdownCell(),
				Row.autoReset => autoResetCell(),
				Row.autoReload => autoReloadCell(),
				_ => desktopValueCell(rowAt(indexPath)),
			};

		/// <summary>
		/// Only an enabled auto-reload row can be selected; selecting it opens the sheet in editing
		/// mode.
		/// </summary>
		public override bool canSelectRow(AETableView tableView, IndexPath indexPath) =>
			rowAt(indexPath) == Row.autoReload && (usage?.autoReloadOn ?? false);

		public override void didSelectRow(AETableView tableView, IndexPath indexPath)
		{
			if(rowAt(indexPath) == Row.autoReload)
				presentAutoReloadSheet(editing: true);
		}

		public override UIElement viewForFooter(AETableView tableView, int section)
		{
			var note = sections[section].note;
			// Sections without a note have no footer view.
			return note == null ? null : new SettingsSectionFooterView(note, tableView);
		}

		public override double heightForFooter(AETableView tableView, int section)
		{
			var note = sections[section].note;
			// Returns -1 in place of a height when there is no note.
			return note == null ? -1 : SettingsSectionFooterView.height(note, tableView);
		}

		public override double heightForRow(AETableView tableView, IndexPath indexPath)
		{
			// Breakdown height depends on its entries, and chat usage is always 82. Other value
			// rows are 48. The calls row is 48 without an allotment; with one it is 82 when a
			// renewal date is shown and 64 when not.
			if(rowAt(indexPath) == Row.usageBreakdown)
				return UsageBreakdownCell.height(usage?.breakdown ?? new List<UsageShare>());
			if(rowAt(indexPath) == Row.chatUsage)
				return Units.s(82);
			if(rowAt(indexPath) != Row.usage)
				return Units.s(48);
			if(Observers.appStore.monthlyAllotment <= 0)
				return Units.s(48); // Free: calls row stays one line; gauge + renewal only appear when real minutes exist (av34)
			return Observers.appStore.currentSubscriptionExpirationDate != null ? Units.s(82) : Units.s(64); // Gauge + "Resets …" footnote
		}
	}
}
