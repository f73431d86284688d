/*
 * Shows the user's referral code, who referred them, and the friends who joined with their code,
 * as a grouped settings table. A cached code is shown at once, and the fetched referral info is
 * then parsed by apply into an Info object. The rows property rebuilds the table's cards from that
 * object on every access. Table sections are the hero header, then one card per row group, then
 * the footer. Copy, share and redeem actions report their outcome through one bottom toast, and
 * each new toast replaces the one before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IndexPath = Acheron.IndexPath;
using Windows.Foundation;
using Windows.UI;
using Acheron;

namespace IxvoTia;

//*** Referral

public class ReferralViewController : SettingsTableViewController
{
	public override bool showsFringeOnTabSwitch => true;

	/// <summary>
	/// Starts from the code cached by an earlier successful load, so the hero can show before the
	/// network replies; an empty string means no code is known yet.
	/// </summary>
	private string code = Observers.userDefaults.myReferralCode ?? "";
	/// <summary>
	/// Stays null until the first successful fetch; while it is null, rows is empty and the table
	/// has only the hero and footer sections.
	/// </summary>
	private Info? info;
	private readonly ReferralHeroView heroView = new ReferralHeroView();
	private readonly ReferralFooterView footerView = new ReferralFooterView();
	private readonly SpinnerView spinner = new SpinnerView(SpinnerView.Size.medium);
	private readonly GlassView toastView = GlassView.glass(Theme.glassStyle);
	private readonly ImageView toastIcon = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
	private readonly Label toastLabel = new Label();
	/// <summary>
	/// Pending hide for the current toast, kept so a newer toast can cancel it and stay up for its
	/// own full duration.
	/// </summary>
	private DispatchWorkItem? toastHideWorkItem;

	//* Init

	public ReferralViewController() : base(grouped: true) { }

	//* Rows

	private sealed record ReferralEntry(string name, string? createdAt, bool resetEarned);

	/// <summary>
	/// One line item in the list: the referring banner, a friend row, or the empty state.
	/// </summary>
	private abstract record Row
	{
		public sealed record ReferredBy(ReferralEntry entry) : Row;
		public sealed record Referral(ReferralEntry entry) : Row;
		public sealed record EmptyState() : Row;
	}

	/// <summary>
	/// Parsed form of the referral response; the defaults cover keys missing from the response.
	/// </summary>
	private sealed class Info
	{
		public string code = "";
		public List<ReferralEntry> referrals = new List<ReferralEntry>();
		public bool canRedeemCode;
		public ReferralEntry? referredBy;
	}

	/// <summary>
	/// Grouped rows: the referring banner (when applicable) and the friend rows each get their own
	/// card. The empty state reads as the list's placeholder inside the card.
	/// </summary>
	private List<List<Row>> rows
	{
		get
		{
			// Before any load, no cards are built, so no empty-state row flashes up before data
			// arrives.
			if (info == null)
				return new List<List<Row>>();
			// A list with no referrals still gets a card holding one EmptyState row, so the
			// friends card is always present once info is loaded.
			var referralRows = info.referrals.Count != 0
				? info.referrals.Select(entry => (Row)new Row.Referral(entry)).ToList()
				: new List<Row> { new Row.EmptyState() };
			// Example: a referrer plus two friends gives [[ReferredBy], [Referral, Referral]];
			// with no referrer only the friends card is returned.
			return info.referredBy is { } referredBy
				? new List<List<Row>> { new List<Row> { new Row.ReferredBy(referredBy) }, referralRows }
				: new List<List<Row>> { referralRows };
		}
	}

	/// <summary>
	/// Maps a table section to its row group: section 0 (hero) and section rows.Count + 1 (footer)
	/// fall outside and get an empty list. Example: with two groups, sections 1 and 2 map to
	/// rows[0] and rows[1], and section 3 is the footer.
	/// </summary>
	private List<Row> section(int index)
	{
		return index != 0 && index <= rows.Count ? rows[index - 1] : new List<Row>();
	}

	//* Subviews

	public override void setupSubviews()
	{
		base.setupSubviews();

		title = "Invite a Friend".localized;

		tableView.separatorColor = Theme.separator;
		tableView.rowHeight = Units.s(56);

		heroView.copyButton.addAction(onCopyTapped);
		heroView.shareButton.addAction(onShareTapped);

		footerView.alpha = 0;

		spinner.hidesWhenStopped = true;
		view.addSubview(spinner);
		// With no cached code the hero stays hidden behind the spinner until apply reveals it.
		if (code.Length == 0)
		{
			spinner.startAnimating();
			heroView.isHidden = true;
		}
		else
		{
			heroView.codeLabel.text = code;
		}

		ViewMitraTheme.applyFixedCorners(toastView, Units.s(14));
		toastView.alpha = 0;
		toastView.isUserInteractionEnabled = false;
		view.addSubview(toastView);

		toastIcon.image = ImageDaltalia.daltalia("checkmark.circle.fill");
		toastIcon.tintColor = Theme.checkmarkTint;
		toastView.addSubview(toastIcon);
		toastView.addSubview(toastLabel);

		// Any subscription state change unhides the table.
		NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope!, (_) =>
		{
			tableView.isHidden = false;
		});

		loadInfo();
	}

	public override void colorSubviews()
	{
		base.colorSubviews();

		view.backgroundColor = Theme.backMain;
		tableView.separatorColor = Theme.separator;
		tableView.headerPen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textSubtle, Alignment.left);
		spinner.color = Theme.textTitle;
		heroView.colorSubviews();
		toastView.applyGlass(Theme.glassStyle);
		tableView.reloadData();
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		spinner.center(0, 0, Units.s(24), Units.s(24));

		toastLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textTitle, Alignment.left);

		// Keeps the toast in its lowered position while invisible, so a layout pass does not move
		// a hidden toast to its shown spot.
		layoutToast(toastView.alpha < 0.01 ? Units.s(6) : 0);
	}

	//* Load

	private void loadInfo(bool retry = true)
	{
		// The first failure schedules one retry after a second with retry off. A second failure
		// stops the spinner, reveals the footer and shows a warning toast. Success and failure
		// both hop to the main queue before touching views.
		DaltaliaAPI.fetchReferralInfo(attributes =>
		{
			DispatchQueue.main.async(() => apply(attributes));
		}, _ =>
		{
			DispatchQueue.main.async(() =>
			{
				if (retry)
				{
					DispatchQueue.main.asyncAfter(1, () => loadInfo(retry: false));
					return;
				}
				spinner.stopAnimating();
				ViewAnimation.animate(0.3, () => footerView.alpha = 1);
				showToast("Couldn't load referral info".localized, isWarning: true);
			});
		});
	}

	private void apply(Dictionary<string, object?> attributes)
	{
		var info = new Info { code = attributes.@string("code") ?? "" };
		// If the referrals key is absent, the empty default list stays, which renders as the empty
		// state; entries without a name fall back to "A friend".
		if (attributes.maps("referrals") is { } referrals)
		{
			info.referrals = referrals.Select(entry => new ReferralEntry(
				entry.@string("name") ?? "A friend".localized,
				entry.@string("createdAt"),
				entry.@bool("resetEarned") ?? false
			)).ToList();
		}
		info.canRedeemCode = attributes.@bool("canRedeemCode") ?? false;
		if (attributes.map("referredStatus") is { } referred)
		{
			info.referredBy = new ReferralEntry(
				referred.@string("referrerName") ?? "A friend".localized,
				null,
				referred.@bool("resetEarned") ?? false
			);
		}

		// Read before this.info is replaced, so the footer fades in only on the first successful
		// load and not after a redeem reload.
		bool firstLoad = this.info == null;
		this.info = info;

		// The Redeem button exists only while the server allows redeeming, so a reload after a
		// successful redeem can remove it.
		navigationItem.rightBarButtonItem = info.canRedeemCode ? new BarButtonItem(
			"Redeem".localized, null, null, BarButtonItem.Style.plain, onRedeemTapped
		) : null;

		spinner.stopAnimating();
		code = info.code;
		// Caches the code for the next time this screen opens.
		Observers.userDefaults.myReferralCode = info.code;
		heroView.codeLabel.text = code;
		heroView.copyButton.isEnabled = code.Length > 0;
		// Only true when there was no cached code, so the fade-in runs at most once per screen.
		if (heroView.isHidden)
		{
			heroView.alpha = 0;
			heroView.isHidden = false;
			ViewAnimation.animate(0.3, () => heroView.alpha = 1);
		}
		tableView.reloadData();
		if (firstLoad)
			ViewAnimation.animate(0.3, () => footerView.alpha = 1);
	}

	//* Actions

	private void onCopyTapped()
	{
		if (code.Length == 0)
			return;
		Pasteboard.general.@string = code;
		showToast("Code copied to clipboard".localized);
	}

	private void onShareTapped()
	{
		if (code.Length == 0)
			return;
		ShareSheet.present(new ReferralShareItemSource(code).fill);
	}

	private void onRedeemTapped()
	{
		var alert = new Alert(
			"Referral Code".localized,
			"Enter a friend’s referral code. Each account can use one.".localized,
			Alert.Style.alert
		);
		alert.addTextField(field =>
		{
			field.placeholder = "MITRA-XXXX".localized;
			field.autocorrection = false;
		});
		alert.addAction("Redeem".localized, Alert.ActionStyle.@default, () =>
		{
			// Input is trimmed and blank input is ignored without a request.
			string entered = (alert.textFields.FirstOrDefault()?.text ?? "").Trim();
			if (entered.Length > 0)
				redeem(entered);
		});
		alert.addAction("Cancel".localized, Alert.ActionStyle.cancel, () => { });
		alert.present(this);
	}

	private void redeem(string entered)
	{
		DaltaliaAPI.redeemReferralCode(entered, result =>
		{
			DispatchQueue.main.async(() =>
			{
				// A missing or false applied flag counts as a rejected code.
				if (!(result.@bool("applied") ?? false))
				{
					showToast("That code didn’t work. Check it and try again.".localized, isWarning: true);
					return;
				}
				// Upper-casing only affects the message; the code is sent as typed after trimming.
				showToast(StringAcheron.format("Code %@ applied".localized, entered.ToUpperInvariant()));
				// The server gave us a reset credit; pull the fresh user so the plan values catch up.
				Observers.user.refreshUser(() => { });
				// Reloads referral info so referredBy and the Redeem button reflect the redeemed
				// code.
				loadInfo();
			});
		}, _ =>
		{
			DispatchQueue.main.async(() => showToast("Something went wrong. Please try again.".localized, isWarning: true));
		});
	}

	//* Toast

	public void showToast(string message, bool isWarning = false)
	{
		// Cancelling the old hide means a second toast within 1.6 seconds is not cut short by the
		// first one's timer.
		toastHideWorkItem?.cancel();

		toastLabel.text = message;
		toastIcon.image = ImageDaltalia.daltalia(isWarning ? "exclamationmark.triangle.fill" : "checkmark.circle.fill");
		toastIcon.tintColor = isWarning ? ColorAcheron.rgb(0xFF9500) : Theme.checkmarkTint;

		// When hidden, the toast is first placed 6 scaled units lower so it slides up as it fades
		// in; an already visible toast just updates in place with a shorter animation.
		bool wasHidden = toastView.alpha < 0.01;
		if (wasHidden)
			layoutToast(Units.s(6));
		ViewAnimation.animate(wasHidden ? 0.2 : 0.15, () =>
		{
			toastView.alpha = 1;
			layoutToast(0);
		});

		DispatchWorkItem hide = new DispatchWorkItem(() =>
		{
			ViewAnimation.animate(0.22, () =>
			{
				toastView.alpha = 0;
				layoutToast(Units.s(6));
			});
		});
		toastHideWorkItem = hide;
		DispatchQueue.main.asyncAfter(1.6, hide);
	}

	/// <summary>
	/// drop pushes the toast down by that many points; 0 is its resting place. Example at scale 1
	/// in a 390-wide view: width = min(358, 340) = 340 and the text gets 288 after the 14 inset, 18
	/// icon, 10 gap and right margin. The height is at least 44, and the bottom sits 18 above the
	/// safe area.
	/// </summary>
	private void layoutToast(double drop)
	{
		double width = Math.Min(view.width - Units.s(32), Units.s(340));
		double textWidth = width - Units.s(52);
		double textHeight = toastLabel.textHeight(textWidth);
		double height = Math.Max(Units.s(44), textHeight + Units.s(20));
		toastView.topLeft((view.width - width) / 2, view.height - safeAreaInsets.bottom - height - Units.s(18) + drop, width, height);
		toastIcon.left(Units.s(14), 0, Units.s(18), Units.s(18));
		toastLabel.left(toastIcon.trailingEdge + Units.s(10), 0, textWidth, textHeight);
	}

	//* Rows & cells

	private static string? formatJoinDate(string? iso)
	{
		// Returns null when the timestamp is missing or does not parse, so that part of the row
		// details is dropped.
		if (iso is { } && Date.fromISOFormatted(iso) is { } date)
			return date.format(DateTemplate.bestPattern("yMMMd"));
		return null;
	}

	public override int numberOfSections(AETableView tableView)
	{
		// Sections are the hero header, one card per row group, and the footer.
		return rows.Count + 2; // Hero header + one card per section + footer
	}

	public override int numberOfRows(AETableView tableView, int section)
	{
		return this.section(section).Count;
	}

	public override string? titleForHeader(AETableView tableView, int section)
	{
		var entries = this.section(section);
		if (entries.Count == 0)
			return null;
		// Only the referring banner's card starts with a ReferredBy row, so the first row tells
		// the two cards apart; hero and footer sections have no rows and no title.
		return entries[0] is Row.ReferredBy ? "Referral Code".localized : "Friends Joined".localized;
	}

	public override UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		// The referring banner reuses the friend cell with a gift icon, and its subtitle depends
		// on whether the reset credit was already earned.
		if (section(indexPath.section)[indexPath.row] is Row.ReferredBy(var entry))
		{
			var cell = tableView.dequeue("friend", () => new ReferralFriendCell());
			cell.load(
				StringAcheron.format("Joined with %@’s code".localized, entry.name),
				entry.resetEarned ? "Credit reset earned".localized : "You and your friend each get a credit reset.".localized,
				"Gift"
			);
			return cell;
		}
		if (section(indexPath.section)[indexPath.row] is Row.Referral(var referral))
		{
			var cell = tableView.dequeue("friend", () => new ReferralFriendCell());
			// Only the parts that exist are joined, giving "Joined <date> · Credit reset earned",
			// just one of them, or an empty string when neither applies.
			string? details = string.Join(" · ", new string?[]
			{
				formatJoinDate(referral.createdAt) is { } joinDate ? "Joined".localized + " " + joinDate : null,
				referral.resetEarned ? "Credit reset earned".localized : null
			}.OfType<string>());
			cell.load(referral.name, details, "checkmark.circle.fill");
			return cell;
		}
		var emptyCell = tableView.dequeue("empty", () => new ReferralEmptyCell());
		emptyCell.load("No friends invited yet. Share your code!".localized);
		return emptyCell;
	}

	public override bool canSelectRow(AETableView tableView, IndexPath indexPath)
	{
		return false;
	}

	public override double heightForRow(AETableView tableView, IndexPath indexPath)
	{
		// The empty-state placeholder is shorter than the friend rows.
		return section(indexPath.section)[indexPath.row] is Row.EmptyState ? Units.s(50) : Units.s(66);
	}

	public override UIElement? viewForHeader(AETableView tableView, int section)
	{
		return section == 0 ? heroView : null;
	}

	public override double heightForHeader(AETableView tableView, int section)
	{
		return section == 0 ? heroView.height(tableView.width) : -1;
	}

	public override UIElement? viewForFooter(AETableView tableView, int section)
	{
		// The footer belongs to the last section, whose index moves with the number of cards.
		return section == rows.Count + 1 ? footerView : null;
	}

	public override double heightForFooter(AETableView tableView, int section)
	{
		return section == rows.Count + 1 ? footerView.height(tableView.width) : -1;
	}
}
