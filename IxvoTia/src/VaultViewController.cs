using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using IxvoTia;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;


namespace IxvoTia;

/// The Credentials Vault tab. Pulled fresh each time the view appears (the user may have added
/// items from another device), with a search field matching by name. Tapping an item pushes its edit view.
public class VaultViewController : SettingsTableViewController {
	/// <summary>
	/// Replaced wholesale on every reload; a failed fetch leaves it empty rather than keeping the
	/// previous list.
	/// </summary>
	List<VaultItem> items = [];
	readonly SearchBar searchBar = new();
	readonly Label nothingLabel = new();
	readonly Label emptyLabel = new() { numberOfLines = 0 };
	string searchQuery = "";
	bool loaded;
	int unreadable;

	/// <summary>
	/// An empty query returns the stored list itself, not a copy. Matches on either the display
	/// name or the raw name, ignoring case in the current culture.
	/// </summary>
	List<VaultItem> rows => searchQuery.Length == 0 ? items : items
		.Where(item => item.displayName.Contains(searchQuery, StringComparison.CurrentCultureIgnoreCase) || item.name.Contains(searchQuery, StringComparison.CurrentCultureIgnoreCase))
		.ToList();

	/// <summary>
	/// The locked row is hidden while searching, since locked items have no name to match against.
	/// </summary>
	bool showsLocked => unreadable > 0 && searchQuery.Length == 0;

	// The account object can land after this view first appeared, before any row has been built,
	// so this is read at cell-building time rather than baked in when the list is loaded or filtered.
	static string? lockedNote {
		get {
			// No account yet, or an account with no vault key: the user is told to update the app
			// on the saving device.
			if (Observers.user.user?.raw is not { } account || account.vaultKeyId is not { } keyId) {
				return "To unlock them here, update Daltalia on the device where you saved them, then open it.".localized;
			}

			// This device already holds the account's key, so only the saving device still has
			// work to do.
			if (VaultKeyring.heldKeyId == keyId) {
				return "They'll unlock after you open Daltalia on the device that saved them.".localized;
			}

			// Both a holding peer and a verification code are needed to write the approval
			// message; without either, the saving device is treated as signed out.
			if (VaultKeyring.holder(account) is not { } peer || VaultKeyring.verificationCode is not { } code) {
				return "They were saved on a device that's no longer signed in to Daltalia.".localized;
			}

			return StringAcheron.format(
				"To unlock them here, open Daltalia on %1$@ and allow this device. The code is %2$@.".localized,
				DevicesViewController.name(peer), code);
		}
	}

	public override bool keepsDesktopSearchInSettings => true;

	/// <summary>
	/// Matches the card width of the grouped table, so the search field lines up with the rows.
	/// </summary>
	public override double desktopSearchWidth => tableView.width - 2 * tableView.cardInset;

	const string infoSeenKey = "hasSeenVaultInfoCards";

	public VaultViewController() : base(grouped: true) { }

	public override void setupSubviews() {
		base.setupSubviews();
		title = "Credentials Vault".localized;
		// Big enough for two lines of text and the little icon-and-label underneath.
		tableView.rowHeight = Units.s(56);
		tableView.Background = null;

		var menu = new Menu().add("Add".localized, onAdd, "\uE710")
			.add("How the Vault Works".localized, showInfo, "\uE946");

		var moreMenuButton = new BarButtonItem(null, null, "\uE712") { accessibilityLabel = "More".localized };
		moreMenuButton.action = () => BarButtonItemMenu.presentMenu(moreMenuButton, menu);
		navigationItem.rightBarButtonItems = new[] { moreMenuButton };

		searchBar.placeholder = StringAcheron.format("Search %@".localized, "Credentials Vault".localized.ToLower(Localization.locale));
		SearchBarMitra.applyCapsuleField(searchBar);
		searchBar.onTextChange = text => {
			searchQuery = text.Trim();
			reloadList();
		};
		searchBar.onSearch = () => searchBar.resignFirstResponder();
		ViewControllerDaltalia.configureSearchPlacement(this, searchBar);

		nothingLabel.isHidden = true;
		view.addSubview(nothingLabel);

		emptyLabel.isHidden = true;
		view.addSubview(emptyLabel);

		// The user's vault key lives on the account object, so re-pull when it changes after
		// the first load. Skipping the first emission: viewWillAppear already loads.
		Observers.user.userFlow.dropFirst().sink(scope, _ => {
			if (loaded) {
				reload();
			}
		});
	}

	public override void colorSubviews() {
		base.colorSubviews();
		tableView.separatorColor = Theme.separator;
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		nothingLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.center);
		emptyLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle, Alignment.center);

		var sideInset = Units.s(20);
		var labelWidth = view.width - 2 * sideInset;
		nothingLabel.center(width: labelWidth, height: Units.s(20), dy: -Units.s(24));
		emptyLabel.top(dy: nothingLabel.bottomEdge + Units.s(8), width: labelWidth, height: Math.Ceiling(emptyLabel.textHeight(labelWidth)));
	}

	public override void viewWillAppear(bool animated) {
		base.viewWillAppear(animated);
		reload();
	}

	public override void viewDidAppear(bool animated) {
		base.viewDidAppear(animated);
		// Once ever, the first time the vault is opened.
		if (UserDefaults.standard.@bool(infoSeenKey)) {
			return;
		}

		UserDefaults.standard.set(true, infoSeenKey);
		showInfo();
	}

	void showInfo() => present(new InfoCardsViewController(VaultInfoCards.cards));

	/// Pulls the vault list and redraws, fading the list in on the first load.
	async void reload() {
		(List<VaultItem> items, int unreadable) result;
		try {
			result = await DaltaliaAPI.fetchVault();
		} catch {
			result = default;
		}
		// Read before loaded is set, so only the very first completed fetch hides the views and
		// fades them in over 0.3 seconds.
		bool first = !loaded;
		items = result.items ?? [];
		unreadable = result.unreadable;
		loaded = true;
		if (first) {
			tableView.alpha = 0;
			nothingLabel.alpha = 0;
			emptyLabel.alpha = 0;
		}

		reloadList();
		if (first) {
			ViewAnimation.animate(0.3, () => {
				tableView.alpha = 1;
				nothingLabel.alpha = 1;
				emptyLabel.alpha = 1;
			});
		}
	}

	void reloadList() {
		var searching = searchQuery.Length > 0;
		// Before the first load nothing is known, so the empty labels stay hidden. A locked row
		// counts as content even when no item is readable.
		var empty = loaded && rows.Count == 0 && !showsLocked;
		nothingLabel.text = searching
			? "No results found.".localized
			: "Nothing here yet.".localized;
		emptyLabel.text = searching
			? "Search came up empty.".localized
			: "Your vault items will appear here.".localized;
		nothingLabel.isHidden = !empty;
		emptyLabel.isHidden = !empty;
		tableView.reloadData();
		view.setNeedsLayout();
	}

	void onAdd() {
		var picker = new VaultKindPickerViewController();
		picker.onPick = kind => {
			// The editor receives the full unfiltered list, not the search results.
			var vc = new VaultEntryViewController(null, kind: kind, others: items);
			vc.onSaved = () => {
				reload();
				if (navigationController is { } nc) {
					// After saving, the kind picker is dropped from the stack so going back lands
					// on the list rather than the picker.
					nc.setViewControllers([.. nc.viewControllers.Where(controller => controller != picker)]);
				}
			};
			navigationController?.pushViewController(vc);
		};
		navigationController?.pushViewController(picker);
	}

	void push(VaultEntryViewController vc) {
		vc.onSaved = reload;
		navigationController?.pushViewController(vc);
	}

	/// <summary>
	/// With locked items and no search, section 0 holds the single locked row and section 1 the
	/// items; otherwise section 0 holds the items.
	/// </summary>
	public override int numberOfSections(AETableView tableView) => showsLocked ? 2 : 1;

	public override int numberOfRows(AETableView tableView, int section) => showsLocked && section == 0 ? 1 : rows.Count;

	public override UIElement cell(AETableView tableView, IndexPath indexPath) {
		var cell = tableView.dequeue<VaultItemCell>("cell", () => new VaultItemCell());
		if (showsLocked && indexPath.section == 0) {
			// The locked row passes no icon, which also hides its chevron because it opens
			// nothing.
			cell.load(StringAcheron.format("%lld locked".localized, unreadable), lockedNote, null);
			return cell;
		}
		var item = rows[indexPath.row];
		string? subtitle = item.entry.kind switch {
			VaultEntryKind.login => item.entry.username,
			VaultEntryKind.creditCard => item.entry.maskedCardNumber,
			_ => item.entry.kind.title,
		};
		// Two saved items of the same kind competing to fill the same slot would otherwise look identical.
		var rivals = VaultItem.ranked(items.Where(item.competes));
		if (rivals.Count > 1 && VaultEntryViewController.priorityTitle(rivals.FindIndex(rival => rival.id == item.id)) is { } priorityLabel) {
			// Empty parts are dropped so a missing username doesn't leave a leading separator.
			subtitle = string.Join(" · ", new[] { subtitle ?? "", priorityLabel }.Where(part => part.Length > 0));
		}
		cell.load(
			item.displayName.Length == 0 ? "Untitled".localized : item.displayName,
			subtitle,
			item.entry.kind.iconName);
		return cell;
	}

	public override bool canSelectRow(AETableView tableView, IndexPath indexPath) => !showsLocked || indexPath.section != 0;

	public override void didSelectRow(AETableView tableView, IndexPath indexPath) {
		if (showsLocked && indexPath.section == 0) {
			return;
		}
		push(new VaultEntryViewController(item: rows[indexPath.row], others: items));
	}

	public override double heightForRow(AETableView tableView, IndexPath indexPath) {
		if (!showsLocked || indexPath.section != 0) {
			return Units.s(56);
		}
		// The row grows with the wrapped note; every other row keeps the fixed 56-unit height.
		return VaultItemCell.rowHeight(lockedNote!, tableView.width - 2 * tableView.cardInset);
	}
}

/// A vault item row: its name and a subtitle, with its kind's icon and a chevron.
class VaultItemCell : DMTableViewCell {
	readonly ImageView iconView = new() { contentMode = ImageView.ContentMode.scaleAspectFit };
	readonly Label titleLabel = new();
	readonly Label subtitleLabel = new() { numberOfLines = 0 };
	readonly ImageView chevron = new(Image.named("sChevron")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit };

	static Pen subtitlePen => new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle);

	public VaultItemCell() : base(DMTableViewCell.Style.@default) {
		this.addSubview(iconView);
		this.addSubview(titleLabel);
		this.addSubview(subtitleLabel);
		// The chevron sits on the trailing edge of every row, which reads as "go back" the
		// moment the language runs right to left. Mirrored alongside the rest of the layout.
		if (Screen.layoutIsRTL) {
			chevron.RenderTransformOrigin = new(0.5, 0.5);
			chevron.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform { ScaleX = -1 };
		}
		this.addSubview(chevron);
	}

	/// How tall a row is when its subtitle is the locked item's bit of explanation, wrapping to more
	/// than one line.
	public static double rowHeight(string subtitle, double width) =>
		Units.s(12) + Units.s(20) + Units.s(3) + Math.Ceiling(subtitlePen.size(subtitle, width - 2 * ScreenSettings.rowInset).Height) + Units.s(12);

	public void load(string title, string? subtitle, string? iconName) {
		titleLabel.text = title;
		subtitleLabel.text = subtitle;
		iconView.image = iconName == null ? null : Image.named(iconName)?.withRenderingMode(true);
		iconView.tintColor = Theme.textBold;
		iconView.isHidden = iconName == null;
		chevron.tintColor = Theme.textBold;
		// The chevron follows the icon, so a row with no icon never suggests it can be opened.
		chevron.isHidden = iconName == null;
		AutomationProperties.SetName(this, title);
		setNeedsLayout();
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		titleLabel.pen = new Pen(FontSettings.rowTitle, Theme.textTitle);
		subtitleLabel.pen = subtitlePen;

		// With an icon, the text starts past the inset, the 18-unit icon and a 14-unit gap.
		double iconLeadingInset = iconView.isHidden ? ScreenSettings.rowInset : (ScreenSettings.rowInset + Units.s(18) + Units.s(14));
		double chevronTrailingGap = chevron.isHidden ? 0 : Units.s(24);
		double textWidth = this.width - iconLeadingInset - ScreenSettings.rowInset - chevronTrailingGap;

		iconView.left(ScreenSettings.rowInset, 0, Units.s(18), Units.s(18));
		chevron.right(-ScreenSettings.rowInset, 0, Units.s(16), Units.s(16));

		double subtitleHeight = Math.Ceiling(subtitleLabel.textHeight(textWidth));
		// The title and subtitle are centred together as one block; a long subtitle pushes the
		// title upward.
		titleLabel.topLeft(iconLeadingInset, (this.height - Units.s(20) - Units.s(3) - subtitleHeight) / 2, textWidth, Units.s(20));
		subtitleLabel.topLeft(iconLeadingInset, titleLabel.bottomEdge + Units.s(3), textWidth, subtitleHeight);
	}
}
