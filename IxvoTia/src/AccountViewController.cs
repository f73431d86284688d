using Acheron;

namespace IxvoTia;

/// One list, every surface — the account, usage & billing, and the pages it drills into.
public class AccountViewController : SettingsTableViewController
{
    public enum Page
    {
        account,
        usageBilling,
        creditsSpent,
        creditResets,
    }

    private readonly Page page;

    private bool isSyncingCarrier;

    // Categories shown on Usage & billing before the "Show All" link.
    private const int topLines = 3;

    public override bool showsFringeOnTabSwitch => true;

    /// <summary>
    /// Each case is a record, so equality is by value. Every instance of a field-less case equals
    /// the shared static one, which is what Contains, IndexOf and == rely on. A SpentLine equals
    /// another only when the group matches.
    /// </summary>
    private abstract record Row
    {
        public static Row spentLine(string group) => new SpentLine(group);

        public static readonly Row name = new Name();
        public static readonly Row email = new Email();
        public static readonly Row phone = new Phone();
        public static readonly Row alternatePhone = new AlternatePhone();
        public static readonly Row forwardingNumber = new ForwardingNumber();
        public static readonly Row carrier = new Carrier();
        public static readonly Row balanceBar = new BalanceBar();
        public static readonly Row usageBreakdown = new UsageBreakdown();
        public static readonly Row showAll = new ShowAll();
        public static readonly Row nothingUsed = new NothingUsed();
        public static readonly Row callContext = new CallContext();
        public static readonly Row boughtCredits = new BoughtCredits();
        public static readonly Row autoReload = new AutoReload();
        public static readonly Row freeResets = new FreeResets();
        public static readonly Row autoReset = new AutoReset();
        public static readonly Row subscription = new Subscription();

        public sealed record Name : Row;
        public sealed record Email : Row;
        public sealed record Phone : Row;
        public sealed record AlternatePhone : Row;
        public sealed record ForwardingNumber : Row;
        public sealed record Carrier : Row;
        public sealed record BalanceBar : Row;
        public sealed record UsageBreakdown : Row;
        public sealed record ShowAll : Row;
        public sealed record NothingUsed : Row;
        public sealed record CallContext : Row;
        public sealed record BoughtCredits : Row;
        public sealed record AutoReload : Row;
        public sealed record FreeResets : Row;
        public sealed record AutoReset : Row;
        public sealed record Subscription : Row;
        public sealed record SpentLine(string group) : Row;
    }

    // A section's rows, with an optional header title and an optional footer note.
    private record Section(Row[] rows, string? title = null, string? note = null);

    /// The sections of the current page — on Usage & billing: the balance, where it went,
    /// the call rate, bought credits, then automatic reload and credit resets.
    private Section[] sections
    {
        get
        {
            // Account is the whole account — identity and phone. Usage & billing is
            // everything to do with credits and money, and "Where Your Credits Went" a
            // level down.
            if (page == Page.account)
            {
                return
                [
                    new([Row.name, Row.email]),
                    new([Row.phone, Row.alternatePhone, Row.forwardingNumber, Row.carrier]),
                    new([Row.subscription]),
                ];
            }

            if (page == Page.creditsSpent)
            {
                // The breakdown first, then one row for each category that spent credits.
                return
                [
                    new([Row.usageBreakdown]),
                    new((usage?.balance?.lines ?? []).Where(line => line.credits > 0).Select(line => Row.spentLine(line.kind)).ToArray()),
                ];
            }

            if (page == Page.creditResets)
            {
                return
                [
                    new([Row.freeResets],
                        note: StringAcheron.localized("A credit reset brings your credits back to your plan’s full monthly amount. You and a friend you invite each get one when they join.")),
                    new([Row.autoReset],
                        note: StringAcheron.localized("Use a credit reset automatically when your credits run out. Off: a credit reset is used only when you choose to.")),
                ];
            }

            // With no balance read yet, the page shows only the balance row. heightForRow gives
            // that row a fixed placeholder height when there is no hero.
            if (usage?.balance is not { } balance)
            {
                return [new([Row.balanceBar])];
            }

            // Whether anything was spent decides between the summary card with Show All and the
            // single "Nothing used yet." row.
            var used = balance.lines.Any(line => line.credits > 0);
            var sections = new List<Section>
            {
                new([Row.balanceBar],
                    note: StringAcheron.localized("Calls, messages, connectors and the cloud computer all draw from these credits."))
            };

            // Underneath the balance: a short summary card of what the month has gone on,
            // then the bought credits it runs out into.
            sections.Add(new(
                used ? [Row.usageBreakdown, Row.showAll] : [Row.nothingUsed],
                title: StringAcheron.localized("Where Your Credits Went")));

            // The rate the call meter bills at right now, shown when calls are priced by context.
            if (callContext?.pricing ?? false)
            {
                sections.Add(new([Row.callContext],
                    note: StringAcheron.localized("Calls cost more when Daltalia carries more of your memories and diary. Compacting your context lowers the rate.")));
            }

            sections.Add(new([Row.boughtCredits],
                note: StringAcheron.localized("Bought credits are used once the month’s credits run out. They never expire.")));

            // Automatic reload is offered only to paid subscribers. The reload-failure
            // explanation, when there is one, goes in this section's footer.
            sections.Add(new(
                Observers.appStore.isPaidSubscriber
                    ? new[] { Row.autoReload, Row.freeResets }
                    : new[] { Row.freeResets },
                note: reloadFailureNote));
            return sections.ToArray();
        }
    }

    private Row rowAt(IndexPath indexPath) => sections[indexPath.section].rows[indexPath.row];

    private IndexPath? indexPathOf(Row row)
    {
        // The sections are rebuilt on every access. Reading them once keeps the section index and
        // the row index from the same snapshot.
        var all = sections;
        var section = Array.FindIndex(all, item => item.rows.Contains(row));
        if (section >= 0)
        {
            return new IndexPath(section, Array.IndexOf(all[section].rows, row));
        }
        return null;
    }

    // The last values read, so a new page opens on them before its live read lands.
    // Kept in memory only.
    private static UsageSummary? lastUsage;
    private static CallContextSummary? lastCallContext;
    private static SavedCard? lastCard;

    // Carrier sync, subscription management and upgrades go through the account controller.
    public readonly AccountController controller = new();

    private UsageSummary? usage = lastUsage;
    private CallContextSummary? callContext = lastCallContext;
    private SavedCard? card = lastCard;

    // A fading glass pill for short confirmations and warnings.
    private readonly GlassView toastView = GlassView.glass(Theme.glassStyle);
    private readonly ImageView toastIcon = new() { contentMode = ImageView.ContentMode.scaleAspectFit };
    private readonly Label toastLabel = new();
    private DispatchWorkItem? toastHideWorkItem;

    // What the table last rendered, so it reloads only when that changes.
    private string renderedState = "";

    /// <summary>
    /// The page is fixed at construction. Every section, title and height decision branches on it.
    /// </summary>
    public AccountViewController(Page page = Page.account) : base(true) => this.page = page;

    public void showToast(string message, bool isWarning = false)
    {
        // A pending hide is cancelled so that a newer message gets its full 1.6 seconds on screen
        // instead of vanishing on the earlier timer.
        toastHideWorkItem?.cancel();
        toastLabel.text = message;
        toastIcon.image = ImageDaltalia.daltalia(isWarning ? "exclamationmark.triangle.fill" : "checkmark.circle.fill");
        toastIcon.tintColor = isWarning ? ColorAcheron.rgb(0xFF9500) : Theme.checkmarkTint;
        // Only a hidden toast is first placed 6 units lower, so it rises into place. A visible one
        // just changes its text in a shorter animation.
        var wasHidden = toastView.alpha < 0.01;
        if (wasHidden)
        {
            layoutToast(Units.s(6));
        }
        ViewAnimation.animate(wasHidden ? 0.20 : 0.15, () =>
        {
            toastView.alpha = 1;
            layoutToast(0);
        });
        var hideWorkItem = new DispatchWorkItem(() =>
        {
            ViewAnimation.animate(0.22, () =>
            {
                toastView.alpha = 0;
                layoutToast(Units.s(6));
            });
        });
        toastHideWorkItem = hideWorkItem;
        DispatchQueue.main.asyncAfter(1.6, hideWorkItem);
    }

    private void layoutToast(double drop)
    {
        var maxWidth = Units.s(340);
        // Example: on a 400-unit-wide view, the toast is min(400 − 32, 340) = 340 wide, and its
        // label is 340 − 52 = 288 wide. The height is at least 44, or the label height plus 20
        // when that is larger.
        var toastWidth = Math.Min(view.width - Units.s(32), maxWidth);
        var labelWidth = toastWidth - Units.s(52);
        var labelHeight = toastLabel.textHeight(labelWidth);
        var toastHeight = Math.Max(Units.s(44), labelHeight + Units.s(20));
        // The pill sits 18 units above the bottom safe-area inset. A positive drop moves it down,
        // which is how it slides in and out.
        toastView.topLeft((view.width - toastWidth) / 2, view.height - safeAreaInsets.bottom - toastHeight - Units.s(18) + drop, toastWidth, toastHeight);
        toastIcon.left(Units.s(14), 0, Units.s(18), Units.s(18));
        toastLabel.left(Units.s(42), 0, labelWidth, labelHeight);
    }

    private void onCopyForwardingNumber()
    {
        Pasteboard.general.@string = Observers.user.voip_number;
        showToast(StringAcheron.localized("Number copied to clipboard"));
    }

    private void onEditAlternatePhone()
    {
        // With no alternate number on the account, Set opens the same intro the
        // onboarding flow shows — what it gets the number for, with nothing pre-filled —
        // so adding one is the same surface either way. An existing number keeps its
        // editor, which adds the remove those already had.
        if (Observers.user.alternate_phone_number.Length > 0)
        {
            presentAlternatePhoneEditor();
            return;
        }
        var intro = new AlternateNumberIntroViewController();
        intro.onContinue = presentAlternatePhoneEditor;
        intro.sheetDetents = [SheetDetent.medium, SheetDetent.large];
        present(intro, true);
    }

    /// The alternate-number editor, presented as a sheet.
    private void presentAlternatePhoneEditor()
    {
        var sheet = new EditAlternatePhoneViewController();
        sheet.onComplete = () =>
        {
            tableView.reloadData();
            showToast(StringAcheron.localized("Alternate number updated"), false);
        };
        sheet.onRemoved = () =>
        {
            tableView.reloadData();
            showToast(StringAcheron.localized("Alternate number removed"), false);
        };
        sheet.sheetDetents = [SheetDetent.medium, SheetDetent.large];
        present(sheet);
    }

    private void onSyncPhone()
    {
        // Changing the number is its own verified step (SMS code), not a carrier refresh.
        var sheet = new ChangePhoneNumberViewController();
        sheet.sheetDetents = [SheetDetent.medium, SheetDetent.large];
        // A sheet leaves this page on screen without appearance callbacks, so its closing (after a
        // switch has refreshed the user) redraws the rows that changed.
        sheet.view.Unloaded += (_, _) => reloadIfChanged();
        present(sheet);
    }

    /// Verify the email already on the account: re-delivers the code — the first one may
    /// never have reached this inbox — and opens the verifier.
    private void onVerifyEmail()
        => EmailVerificationSheetViewController.presentForVerification(this, () => tableView.reloadData());

    private void onEditEmail()
        => EmailVerificationSheetViewController.presentForEditing(this, () => tableView.reloadData());

    private void onSyncCarrier()
    {
        // This guard stops a second sync from starting while one is already in flight.
        if (isSyncingCarrier)
        {
            return;
        }

        controller.onSyncCarrier();
    }

    /// Called from the app when submitSyncCarrier emits IsLoading. Phone and carrier
    /// synchronize one account together, so one flag dims both action buttons until the
    /// server's fresh read patches the observer.
    public void setSyncLoading(bool loading)
    {
        isSyncingCarrier = loading;
        // On pages without a carrier row there is nothing to redraw, so only the flag is stored.
        if (indexPathOf(Row.carrier) is { } indexPath)
        {
            tableView.reloadRows([indexPath]);
        }
    }

    private void onManageSubscriptionTapped()
    {
        if (Observers.appStore.isBilledOnOtherPlatform)
        {
            var alert = new Alert(
                title: StringAcheron.localized("Subscription"),
                message: Observers.appStore.billedElsewhereMessage,
                style: Alert.Style.actionSheet);
            alert.addAction(StringAcheron.localized("OK"), Alert.ActionStyle.@default);
            alert.present(this);
            return;
        }
        if (!Observers.appStore.canManageSubscription)
        {
            return;
        }

        controller.onManageSubscriptionTapped();
    }

    private void onUpgradeTapped()
    {
        controller.onUpgradeTapped();
    }

    /// Buy Credits opens the tier's package sheet.
    private void onBuyUsageCreditsTapped()
    {
        UsageAlert.presentBuyCredits(this, () => showToast(StringAcheron.localized("Something went wrong. Please try again."), true));
    }

    private void onUseResetTapped()
    {
        var alert = new Alert(
            message: StringAcheron.localized("A credit reset brings your credits back to your plan’s full monthly amount."),
            title: StringAcheron.localized("Use a Credit Reset?"),
            style: Alert.Style.actionSheet);
        alert.addAction(StringAcheron.localized("Cancel"), Alert.ActionStyle.cancel);
        alert.addAction(StringAcheron.localized("Use Reset"), Alert.ActionStyle.@default, () => useUsageReset());
        alert.present(this);
    }

    private async Task useUsageReset()
    {
        try
        {
            var done = await StripeBilling.useUsageReset();
            if (done)
            {
                showToast(StringAcheron.localized("Credits added"));
            }
            else
            {
                var alert = new Alert(
                    message: StringAcheron.localized("Your credits are already full. Your reset is saved for later."),
                    title: null,
                    style: Alert.Style.actionSheet);
                alert.addAction(StringAcheron.localized("OK"), Alert.ActionStyle.@default);
                alert.present(this);
            }
        }
        catch (Exception)
        {
            showToast(StringAcheron.localized("Something went wrong. Please try again."), true);
        }

        // Reads the outcome back — the resets left and, if granted, the credits.
        await refreshUsage();
    }

    private async Task refreshUsage()
    {
        // Usage & billing also shows the call rate, the saved card and store prices.
        if (page == Page.usageBilling)
        {
            // These three reads run alongside the usage fetch and are not awaited. Each one
            // updates its own field and triggers its own reload when it lands.
            refreshCallContext();
            refreshCard();
            // A price is an App Store product's display price: it loads with the product list,
            // often a second or more after the page draws — the tier package sheet's buttons
            // wait on it otherwise.
            refreshPrices();
        }
        try { usage = await DaltaliaAPI.fetchUsage(); }
        // Optimistic: the local balance shown until a live read replaces it.
        catch (Exception) { return; }
        lastUsage = usage;
        reloadIfChanged();
    }

    private async Task refreshCallContext()
    {
        try { callContext = await DaltaliaAPI.fetchCallContext(); }
        // Optimistic: the cells already shown stand until a live read replaces them.
        catch (Exception) { return; }
        lastCallContext = callContext;
        reloadIfChanged();
    }

    /// <summary>
    /// Store prices are not part of displayState, so reloadIfChanged would miss them. The table is
    /// reloaded unconditionally once the prices arrive.
    /// </summary>
    private async Task refreshPrices()
    {
        await Observers.appStore.ensureBillingPrices();
        tableView.reloadData();
    }

    private async Task refreshCard()
    {
        try { card = (await StripeBilling.status()).card; }
        // Optimistic: the local card display stands until a live read replaces it.
        catch (Exception) { return; }
        lastCard = card;
        reloadIfChanged();
    }

    private string? reloadFailureNote
    {
        get
        {
            // A note appears only when reload is off and the usage carries a failure code. Any
            // code other than the two named ones gets the no-card wording.
            if (usage is not { autoReloadOn: false, reloadFailure: { } failure })
            {
                return null;
            }

            return failure switch
            {
                "card_declined" => StringAcheron.localized("Automatic reload turned off: your card was declined. Turn it on to try again."),
                "authentication_required" => StringAcheron.localized("Automatic reload turned off: your bank needs you to confirm the charge. Buy credits once to confirm your card, then turn it on again."),
                _ => StringAcheron.localized("Automatic reload turned off: there’s no card on file. Turn it on to add one."),
            };
        }
    }

    // The sheet opens instantly with the rules and the card last read.
    private void presentAutoReloadSheet(bool editing)
    {
        var sheet = new AutoReloadViewController(
            usage?.autoReloadSettings ?? UsageSummary.defaultAutoReload,
            usage?.balance?.left,
            card,
            editing);
        sheet.onSave = settings => setAutoReload(settings);
        sheet.onTurnOff = confirmAutoReloadOff;
        present(sheet);
    }

    /// Turning off asks first; confirming writes the current rules with chat and calls off.
    private void confirmAutoReloadOff()
    {
        AutoReloadViewController.confirmTurnOff(this,
            () => setAutoReload((usage?.autoReloadSettings ?? UsageSummary.defaultAutoReload) with { chat = false, calls = false }));
    }

    private async Task setAutoReload(AutoReload settings)
    {
        // One write with the new rules. With no card on file the server refuses, and the
        // checkout is the way to add one together with the rules.
        try
        {
            // Judged off the last shown picture, before the write lands.
            var wasOn = usage?.autoReloadOn ?? false;

            var (freshUsage, freshCard) = await StripeBilling.setAutoReload(settings);

            // The reply is the server's own view after the write.
            showToast(!settings.isOn
                ? StringAcheron.localized("Automatic reload turned off")
                : wasOn ? StringAcheron.localized("Automatic reload updated") : StringAcheron.localized("Automatic reload turned on"));
            usage = freshUsage;
            card = freshCard;
            lastUsage = freshUsage;
            lastCard = freshCard;

            // Turning it on may settle a reload whose webhook lands in Stripe's own time,
            // so re-read the usage once a little later.
            if (settings.isOn)
            {
                DispatchQueue.main.asyncAfter(4, () => refreshUsage());
            }
        }
        catch (StripeBilling.NoCardException)
        {
            // No card on file: the checkout adds one along with these rules.
            try
            {
                await StripeBilling.open(null, null, null, settings);
            }
            catch (Exception)
            {
                showToast(StringAcheron.localized("Something went wrong. Please try again."), true);
            }
        }
        catch (Exception)
        {
            showToast(StringAcheron.localized("Something went wrong. Please try again."), true);
        }

        // The baseline is reset and the table reloaded on every outcome, success or failure, so
        // the rows never keep showing a half-applied state. A later reloadIfChanged then compares
        // against what this reload drew.
        renderedState = displayState;
        tableView.reloadData();
    }

    // Everything the table shows, as one string: any change to it re-renders the table.
    private string displayState
    {
        get
        {
            var user = Observers.user;
            var store = Observers.appStore;
            // Fields are joined with the unit separator U+001F rather than a comma or pipe, which
            // names, emails and carrier names can contain, so two different states are less likely
            // to produce the same string. Numbers use the invariant culture so a change of locale
            // alone does not count as a change of content.
            return string.Join('\u001F',
                user.name,
                user.user?.raw.email ?? "",
                (user.user?.raw.email_verified_at is not null).ToString(),
                user.phoneNumber,
                user.alternate_phone_number,
                user.voip_number,
                user.carrier_name,
                user.creditsLeft.ToString(System.Globalization.CultureInfo.InvariantCulture),
                store.currentTierName,
                store.monthlyAllotment.ToString(System.Globalization.CultureInfo.InvariantCulture),
                store.currentSubscriptionExpirationDate?.ToString() ?? "",
                store.isPaidSubscriber.ToString(),
                store.canManageSubscription.ToString(),
                store.isBilledOnOtherPlatform.ToString(),
                isSyncingCarrier.ToString(),
                usage is { } summary ? $"{summary.percentLeft}|{summary.credits}|{summary.resets}|{summary.autoReset}|{summary.resetsAt}|{summary.autoReloadOn}|{summary.autoReloadSettings}|{summary.reloadFailure}|{string.Join(",", summary.breakdown ?? [])}|{balanceState(summary.balance)}" : "-",
                card?.text ?? "-",
                callContext is { } context ? $"{context}|{string.Join(",", context.contextParts)}|{string.Join(",", context.tiers)}" : "-");
        }
    }

    /// <summary>
    /// A null balance gives an empty string, which still differs from any non-null balance, because
    /// those always contain at least the record's own text.
    /// </summary>
    private static string balanceState(CreditBalance? balance)
        => balance is null ? "" : $"{balance}|{string.Join(",", balance.lines.Select(line => $"{line}|{string.Join(",", line.items ?? [])}"))}";

    private void reloadIfChanged()
    {
        // Reloads only when what the table shows has changed.
        var displayed = displayState;
        if (displayed == renderedState)
        {
            return;
        }
        renderedState = displayed;
        tableView.reloadData();
    }

    // The Account-page row's value and action, which open the sheet rather than drilling.
    private string autoReloadValue
        => usage is { autoReloadOn: true } summary
            ? StringAcheron.format(StringAcheron.localized("%1$@ when under %2$@"), StripeBilling.price(summary.autoReloadCredits), StripeBilling.price(summary.autoReloadSettings.below))
            : StringAcheron.localized("Off");

    private (string Action, Action Handler) autoReloadAction
        => (StringAcheron.localized(usage?.autoReloadOn == true ? "Manage" : "Turn On"), onAutoReloadTapped);

    private void onAutoReloadTapped() => presentAutoReloadSheet(usage?.autoReloadOn == true);

    private void presentCompaction(CallContextSummary context)
    {
        var sheet = new ContextCompactionViewController(context);
        // The page repaints with what the sheet changed: no other signal arrives for it.
        sheet.onChange = fresh =>
        {
            // The static copy is updated as well, so pages opened later also start from the
            // compacted context.
            lastCallContext = fresh;
            callContext = fresh;
            tableView.reloadData();
        };
        navigationController?.pushViewController(sheet, true);
    }

    // The page repaints with the account.
    private void onCreditsChanged()
    {
        reloadIfChanged();
    }

    private static string formatRenewal(Date date) =>
        date.format(DateTemplate.bestPattern("yMMMMd", Daltalia.appLocale), Daltalia.appLocale);

    /// The opening hero: what is left and what it is worth, what is spent of what it was
    /// given, the burn rate projected to the date it runs out — when it would last the
    /// month, the renewal date instead — and one action: buying when paying, upgrading on
    /// the free plan.
    private BalanceCell.Hero? balanceHero
    {
        get
        {
            if (usage?.balance is not { } balance)
            {
                return null;
            }

            // A negative balance is shown as zero. given is what was used plus what is left: 6,000
            // used and 12,400 left give 18,400, and a bar fraction of 12,400 / 18,400 ≈ 0.67. The
            // fraction is capped at 1 and is 0 when nothing was given.
            var left = Math.Max(0, balance.left);
            var given = balance.used + left;
            // The call rate comes from the call-context read when one has loaded, and from the
            // balance's own rate otherwise.
            var perMinute = callContext?.tierCreditsPerMinute ?? balance.creditsPerMinute;
            string descriptor;
            // The checks run in priority order: out of credits, then a projected run-out date,
            // then the renewal date, then no text at all.
            if (left <= 0)
            {
                descriptor = StringAcheron.localized("You’re out of credits.\nBuy credits to keep Daltalia working for you.");
            }
            else if (date(balance.runsOutAt) is { } runsOutAt)
            {
                descriptor = StringAcheron.format(StringAcheron.localized("At this pace, you’ll run out around %@."), formatDay(runsOutAt));
            }
            else if (date(balance.renewsAt) is { } renewsAt)
            {
                descriptor = StringAcheron.format(StringAcheron.localized("Renews %@."), formatDay(renewsAt));
            }
            else
            {
                descriptor = "";
            }

            var paying = Observers.appStore.isPaidSubscriber;
            return new BalanceCell.Hero(
                credits(Math.Floor(left)),
                credits(Math.Round(given)),
                CallTime.compact(Math.Floor(left / perMinute)),
                CallTime.compact(Math.Floor(given / perMinute)),
                given > 0 ? Math.Min(1, left / given) : 0,
                descriptor,
                left > 0 && balance.runsOutAt is not null,
                paying ? StringAcheron.localized("Buy Credits") : StringAcheron.localized("Upgrade"));
        }
    }

    private Microsoft.UI.Xaml.UIElement balanceCell()
    {
        var cell = tableView.dequeue<BalanceCell>("balance", () => new BalanceCell());
        if (balanceHero is not { } hero)
        {
            return cell;
        }
        cell.load(hero);
        // The one action takes whatever the hero promises: Buy Credits on a balance that
        // buys, Upgrade on the one that cannot.
        cell.onAction = () => { if (Observers.appStore.isPaidSubscriber) onBuyUsageCreditsTapped(); else onUpgradeTapped(); };
        return cell;
    }

    private Microsoft.UI.Xaml.UIElement disclosureCell(string title, string? value, bool tinted = false, bool subtle = false, bool opens = true)
    {
        var cell = tableView.dequeue<DisclosureCell>("disclosure", () => new DisclosureCell());
        cell.load(title, value, tinted: tinted, subtle: subtle, opens: opens);
        return cell;
    }

    /// Usage & billing drills down from its rows; elsewhere they act in place.
    private bool linksDown => page == Page.usageBilling;

    private string resetsText => usage?.resets.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "–";

    private static string formatDay(Date day) =>
        day.format(DateTemplate.bestPattern("MMMMd", Daltalia.appLocale), Daltalia.appLocale);

    // Whole numbers are grouped ("18,400"); fractions keep two decimals at most.
    private static string credits(double value) =>
        value.ToString("#,##0.##", Daltalia.appLocale);

    /// <summary>
    /// Whole rates go through the integer format: 3 gives "3 credits a minute". Fractional ones use
    /// the credits format: 2.5 gives "2.5 credits a minute".
    /// </summary>
    private static string rateText(double value) =>
        value == Math.Round(value)
            ? StringAcheron.format(StringAcheron.localized("%lld credits a minute"), (long)value)
            : StringAcheron.format(StringAcheron.localized("%@ credits a minute"), credits(value));

    /// The timestamps the account serializes as ISO strings.
    private static Date? date(string? iso) => iso is { } value ? Date.fromISOFormatted(value) : null;

    /// The desktop counterpart to ValueCell: the same hairline capsule control as the row's
    /// far end — copy, sync, manage, verify.
    private Microsoft.UI.Xaml.UIElement desktopValueCell(Row row)
    {
        var cell = tableView.dequeue<DesktopValueCell>("value", () => new DesktopValueCell());
        var title = "";
        var value = "";
        Action? action = null;
        string? actionTitle = null;
        Image? actionImage = null;
        switch (row)
        {
            case Row.Name:
                title = StringAcheron.localized("Name");
                value = Observers.user.name;
                break;
            case Row.Email:
                {
                    var email = Observers.user.user?.raw.email ?? "";
                    var verified = email.Length > 0 && Observers.user.user?.raw.email_verified_at is not null;
                    title = StringAcheron.localized("Email");
                    value = email.Length == 0 ? StringAcheron.localized("Not Set") : email;
                    // An empty email shows Add but still opens the verification flow. Only a
                    // verified, non-empty address opens the editor.
                    actionTitle = StringAcheron.localized(verified ? "Edit" : email.Length == 0 ? "Add" : "Verify");
                    action = verified ? onEditEmail : onVerifyEmail;
                    break;
                }
            case Row.Phone:
                title = StringAcheron.localized("Phone Number");
                value = Daltalia.formatPhoneNumber(Observers.user.phoneNumber);
                // Changing the number is its own verified step now (SMS code), not a carrier refresh.
                actionTitle = StringAcheron.localized("Sync");
                actionImage = Image.named("Sync")?.withRenderingMode(true);
                action = onSyncPhone;
                break;
            case Row.AlternatePhone:
                title = StringAcheron.localized("Alternate Phone Number");
                value = Observers.user.alternate_phone_number.Length == 0 ? StringAcheron.localized("Not Set") : Daltalia.formatPhoneNumber(Observers.user.alternate_phone_number);
                actionTitle = StringAcheron.localized("Edit");
                action = onEditAlternatePhone;
                break;
            case Row.ForwardingNumber:
                title = StringAcheron.localized("Forwarding Phone Number");
                value = Daltalia.formatPhoneNumber(Observers.user.voip_number);
                actionTitle = StringAcheron.localized("Copy");
                actionImage = ImageDaltalia.daltalia("doc.on.doc");
                action = onCopyForwardingNumber;
                break;
            case Row.Carrier:
                title = StringAcheron.localized("Carrier");
                value = Observers.user.carrier_name.Length == 0 ? StringAcheron.localized("Unknown") : Observers.user.carrier_name;
                actionTitle = StringAcheron.localized("Sync");
                actionImage = Image.named("Sync")?.withRenderingMode(true);
                action = onSyncCarrier;
                break;
            case Row.Subscription:
                title = StringAcheron.localized("Subscription");
                value = Observers.appStore.currentTierName;
                actionTitle = StringAcheron.localized(Observers.appStore.isPaidSubscriber ? "Manage" : "Upgrade");
                action = Observers.appStore.isPaidSubscriber ? onManageSubscriptionTapped : onUpgradeTapped;
                // A paid plan that can't be managed here and isn't billed elsewhere shows Manage
                // with no action. onManageSubscriptionTapped would otherwise do nothing anyway.
                if (Observers.appStore.isPaidSubscriber && !Observers.appStore.canManageSubscription && !Observers.appStore.isBilledOnOtherPlatform)
                {
                    action = null;
                }
                break;
            case Row.FreeResets:
                title = StringAcheron.localized("Credit Resets");
                value = resetsText;
                // The action appears only when there are resets to spend. canUseReset then chooses
                // between using one and upgrading.
                if (usage is { resets: > 0 } usageStats)
                {
                    // A free-tier user runs out into nothing: there is nothing to send them to
                    // but the plans.
                    actionTitle = StringAcheron.localized(usageStats.canUseReset ? "Use" : "Upgrade");
                    action = usageStats.canUseReset ? onUseResetTapped : onUpgradeTapped;
                }
                break;
            case Row.AutoReload:
                title = StringAcheron.localized("Automatic reload");
                value = autoReloadValue;
                actionTitle = autoReloadAction.Action;
                action = autoReloadAction.Handler;
                break;
        }
        cell.label.text = title;
        cell.valueLabel.text = value;
        cell.setAction(actionTitle, actionImage, action);
        // While a carrier sync is in flight, both the phone and carrier buttons are disabled,
        // because both rows go through the same flag.
        cell.button.isEnabled = !(isSyncingCarrier && (row == Row.carrier || row == Row.phone));
        return cell;
    }

    // The one settings toggle — the same frosted switch capsule as Show Memories or Never
    // Idle, on a row of its own because it is not a value to drill into.
    private Microsoft.UI.Xaml.UIElement autoResetCell()
    {
        var cell = tableView.dequeue<IntroductionSwitchCell>("switch", () => new IntroductionSwitchCell());
        cell.load(StringAcheron.localized("Use resets automatically"), usage?.autoReset == true);
        // The switch stays disabled until a usage read exists, so the first toggle can't write
        // against an unknown state.
        cell.toggle.isEnabled = usage is not null;
        cell.onToggled = on => setAutoReset(on);
        return cell;
    }

    /// Straight from the account, like connector visibility and the language — no Save
    /// page, since one switch has no draft to collect. The server's reply is the usage
    /// with the new rule folded in.
    private async Task setAutoReset(bool on)
    {
        try
        {
            // On success the reply replaces the usage without a reload. The switch already shows
            // the new position.
            usage = await StripeBilling.setUsageAutoReset(on);
            lastUsage = usage;
        }
        catch (Exception)
        {
            // A toast, and the row redrawn from the value still held.
            showToast(StringAcheron.localized("Something went wrong. Please try again."), true);
            // Reloading the row redraws the switch from usage.autoReset, which still holds the old
            // value, so the switch returns to its previous position.
            if (indexPathOf(Row.autoReset) is { } indexPath)
            {
                tableView.reloadRows([indexPath]);
            }
        }
    }

    private Microsoft.UI.Xaml.UIElement usageBreakdownCell()
    {
        var cell = tableView.dequeue<UsageBreakdownCell>("breakdown", () => new UsageBreakdownCell());

        if (usage?.balance is { } balance)
        {
            // Every category on Where Your Credits Went, the top ones on Usage & billing.
            cell.load(balance.lines,
                page == Page.creditsSpent ? 0 : linksDown ? topLines : (int?)null);
        }

        return cell;
    }

    private Microsoft.UI.Xaml.UIElement spentLineCell(string group)
    {
        var cell = tableView.dequeue<DisclosureCell>("spentLine", () => new DisclosureCell());
        var line = usage?.balance?.lines.FirstOrDefault(line => line.kind == group);
        cell.load(UsageBreakdownCell.title(group),
                  line is { } spentLine ? CostText.credits(spentLine.credits) : null,
                  tinted: false, subtle: false, opens: true,
                  dot: UsageBreakdownCell.color(group));
        return cell;
    }

    public override void setupSubviews()
    {
        base.setupSubviews();
        // The account controller reports back through this view controller, so this must be set
        // before any of its actions run.
        controller.vc = this;

        title = page switch { Page.account => StringAcheron.localized("Account"), Page.usageBilling => StringAcheron.localized("Usage & Billing"), Page.creditsSpent => StringAcheron.localized("Where Your Credits Went"), _ => StringAcheron.localized("Credit Resets") };
        tableView.separatorColor = Theme.separator;

        ViewMitraTheme.applyFixedCorners(toastView, Units.s(14));
        toastView.alpha = 0;
        toastView.isUserInteractionEnabled = false;
        view.addSubview(toastView);
        toastIcon.image = ImageDaltalia.daltalia("checkmark.circle.fill");
        toastIcon.tintColor = Theme.checkmarkTint;
        toastView.contentView.addSubview(toastIcon);
        toastLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle);
        toastView.contentView.addSubview(toastLabel);

        NotificationCenter.publisher(NotificationUserObserver.creditsDidChange).sink(scope, _ => onCreditsChanged());
        NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope, _ => reloadIfChanged());
        NotificationCenter.publisher(NotificationAppStoreObserver.productsDidLoad).sink(scope, _ => reloadIfChanged());
        // Back in the app, the usage is read again.
        NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, note => refreshUsage());
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        view.backgroundColor = Theme.backMain;
        tableView.separatorColor = Theme.separator;
        toastView.applyGlass(Theme.glassStyle);
        // The pen is rebuilt because its colour comes from the theme. The reload repaints the
        // cells in the new colours.
        toastLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle);
        tableView.reloadData();
    }

    public override void viewWillAppear(bool animated)
    {
        base.viewWillAppear(animated);
        // What the table last drew is the baseline, so a change made while the page was away
        // (a phone switch) reloads it now; the refreshed user and usage reload it only when they
        // change it.
        reloadIfChanged();
        Observers.user.refreshUser(() => reloadIfChanged());
        refreshUsage();
    }

    public override int numberOfSections(AETableView tableView) => sections.Length;

    public override int numberOfRows(AETableView tableView, int section) => sections[section].rows.Length;

    public override string? titleForHeader(AETableView tableView, int section) => sections[section].title;

    /// <summary>
    /// On pages other than Usage &amp; billing, rows without a case of their own fall through to
    /// the action-button cell.
    /// </summary>
    public override Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath)
        => rowAt(indexPath) switch
        {
            Row.UsageBreakdown => usageBreakdownCell(),
            Row.BalanceBar => balanceCell(),
            Row.ShowAll => disclosureCell(StringAcheron.localized("Show All"), null, tinted: true),
            Row.NothingUsed => disclosureCell(StringAcheron.localized("Nothing used yet."), null, subtle: true, opens: true),
            Row.CallContext => disclosureCell(StringAcheron.localized("Call Rate"), (callContext?.tierCreditsPerMinute ?? usage?.balance?.creditsPerMinute) is { } rate ? rateText(rate) : null),
            Row.BoughtCredits => disclosureCell(StringAcheron.localized("Bought credits"), usage?.balance is { } balance ? credits(balance.bought) : "–", opens: Observers.appStore.isPaidSubscriber),
            Row.AutoReload when linksDown => disclosureCell(StringAcheron.localized("Automatic reload"), autoReloadValue),
            Row.FreeResets when linksDown => disclosureCell(StringAcheron.localized("Credit Resets"), resetsText),
            Row.AutoReset => autoResetCell(),
            Row.SpentLine { group: { } group } => spentLineCell(group),
            _ => desktopValueCell(rowAt(indexPath))
        };

    /// <summary>
    /// This must agree with didSelectRow. Call Rate is selectable only when a compaction is on
    /// offer, and Bought credits only for paid subscribers.
    /// </summary>
    public override bool canSelectRow(AETableView tableView, IndexPath indexPath) => rowAt(indexPath) switch
        {
            Row.AutoReload => usage is not null,
            Row.CallContext => callContext?.compaction is not null,
            Row.BoughtCredits => Observers.appStore.isPaidSubscriber,
            Row.ShowAll or Row.SpentLine => true,
            Row.FreeResets => linksDown,
            _ => false
        };

    public override void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
        switch (rowAt(indexPath))
        {
            case Row.AutoReload:
                onAutoReloadTapped();
                break;
            // A call context has to be loaded before the compaction page can open. Without one,
            // the tap does nothing.
            case Row.CallContext when callContext is { } context:
                presentCompaction(context);
                break;
            case Row.BoughtCredits:
                onBuyUsageCreditsTapped();
                break;
            // Each drill-down needs a navigation controller. Without one, the tap does nothing.
            case Row.ShowAll when navigationController is { } nav:
                nav.pushViewController(new AccountViewController(Page.creditsSpent), true);
                break;
            case Row.FreeResets when navigationController is { } nav:
                nav.pushViewController(new AccountViewController(Page.creditResets), true);
                break;
            case Row.SpentLine { group: { } group } when navigationController is { } nav:
                nav.pushViewController(new UsageItemsViewController(group, UsageBreakdownCell.title(group)), true);
                break;
        }
    }

    // Each section's note rides in a footer.
    public override Microsoft.UI.Xaml.UIElement viewForFooter(AETableView tableView, int section)
    {
        var note = sections[section].note;
        // With no note, the footer view is null and its height is -1. The two methods must stay in
        // step.
        return note is null ? null! : new SettingsSectionFooterView(note, tableView);
    }

    public override double heightForFooter(AETableView tableView, int section)
    {
        var note = sections[section].note;
        return note is null ? -1 : SettingsSectionFooterView.height(note, tableView);
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath)
    {
        var row = rowAt(indexPath);
        if (row == Row.usageBreakdown)
        {
            // On the Where Your Credits Went page the breakdown is the content; on Usage &
            // billing it's the height of the top rows' summary.
            if (page == Page.creditsSpent)
            {
                return UsageBreakdownCell.height(0);
            }

            if (linksDown)
            {
                // On Usage & billing the height follows at most topLines spending categories: five
                // categories that spent credits give a height for 3.
                return UsageBreakdownCell.height(Math.Min(topLines, usage?.balance?.lines.Count(line => line.credits > 0) ?? 0));
            }
            // Elsewhere: every line and each of its items.
            return UsageBreakdownCell.height(usage?.balance is { } fallback ? fallback.lines.Sum(line => 1 + (line.items?.Count ?? 0)) : 0);
        }

        if (row == Row.balanceBar)
        {
            return balanceHero is { } hero ? BalanceCell.height(hero, tableView.width) : Units.s(120);
        }

        if (row is Row.ShowAll or Row.NothingUsed or Row.SpentLine || (linksDown && row is Row.AutoReload or Row.FreeResets or Row.CallContext or Row.BoughtCredits))
        {
            return Units.s(42);
        }

        return Units.s(48);
    }
}
