/*
 * Settings screen for a desktop calling app. It shows a checkmark list of calling modes and one of
 * answering modes, but only once the carrier account is linked for this computer; until then a
 * single Connect row stands in. A tapped mode is stored on the app at once, the table reloads, and
 * the change is pushed through DaltaliaAPI.syncPermissions; if that reports a reason, the old
 * value is restored and an alert appears. A cached carrierConnected flag decides which sections
 * exist and is refreshed from the connector catalog on appear and when the application becomes
 * active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
namespace IxvoTia
{
	// Make and answer the app's calls on the computer.
	public static class DesktopCallAppSettings
	{
		public static string get_makingNote (DesktopCallApp app) => "Mitra calls from your own %@, so people see you calling. With Ask each time, Mitra asks you in chat before dialing. Calls are audio only.".localized.format ("WhatsApp");

		/// <summary>
		/// Returns early only if making is already the effective mode and a value is stored. With
		/// nothing stored (previous null), even the default is written: if effective is X and
		/// nothing is stored, tapping X still stores and syncs X. A failed sync restores previous,
		/// which can be null again.
		/// </summary>
		public static void select (this DesktopCallApp app, OutboundCallingMode making, AEViewController on, AETableView tableView)
		{
			var current = app;
			var previous = current.callingMode;
			if (making == current.effectiveCallingMode && previous.HasValue)
				return;

			current.callingMode = making;
			sync (current, current.callingKey, making.rawValue, on, tableView, () => current.callingMode = previous);
		}

		/// <summary>
		/// Same optimistic store-then-sync pattern as the calling overload, applied to the
		/// answering mode and its key.
		/// </summary>
		public static void select (this DesktopCallApp app, DesktopAnsweringMode answering, AEViewController on, AETableView tableView)
		{
			var current = app;
			var previous = current.answeringMode;
			if (answering == current.effectiveAnsweringMode && previous.HasValue)
				return;

			current.answeringMode = answering;
			sync (current, current.answeringKey, answering.rawValue, on, tableView, () => current.answeringMode = previous);
		}

		/// <summary>
		/// Reloads first, so the checkmark moves before the request finishes. The callback that
		/// receives a reason runs revert, reloads so the rows show the restored value, and presents
		/// an alert on the on controller titled with the app title read here.
		/// </summary>
		static void sync (this DesktopCallApp app, string key, string value, AEViewController on, AETableView tableView, Action revert)
		{
			tableView.reloadData ();
			var title = app.title;
			DaltaliaAPI.syncPermissions (new Dictionary<string, string> { [key] = value }, reason => {
				revert ();
				tableView.reloadData ();
				new Alert (title, reason).addAction ("OK".localized).present (on);
			});
		}

		public static string get_answeringNote () => "With Missed calls only, a call rings for you first and Mitra picks up if you haven’t after 10 seconds. With Always, Mitra answers right away. Video calls are always left for you, and your computer must be on with Mitra open.".localized;
	}

	public class DesktopCallsViewController : SettingsTableViewController
	{
		public readonly DesktopCallApp app;
		public Action onConnectCarrier;

		readonly IReadOnlyList<OutboundCallingMode> makingModes = OutboundCallingMode.allCases;
		readonly IReadOnlyList<DesktopAnsweringMode> answeringModes = DesktopAnsweringMode.allCases;

		public DesktopCallsViewController (DesktopCallApp app) : base (true)
		{
			this.app = app;
		}

		// Make and answer are only possible once WhatsApp has linked on the computer, so
		// the carrier leads and the two toggles wait on it.
		enum Section { carrier, making, answering }
		/// <summary>
		/// Cached connection state that the sections list is derived from, so it should change only
		/// together with a reload, as refreshCarrier does.
		/// </summary>
		bool carrierConnected;
		List<Section> sections => carrierConnected ? [Section.making, Section.answering] : [Section.carrier];

		string carrierName => app.carrier.displayName;

		/// <summary>
		/// True when the cached catalog holds a connected item for the carrier's provider whose
		/// connection reports hasMac, or which has no connection object at all (the ?? true). A
		/// null catalog counts as not connected.
		/// </summary>
		bool isCarrierConnected => ConnectorAPI.cachedCatalog?.Any (item => item.provider == app.carrier.provider && item.isConnected
			&& (item.connection?.hasMac ?? true)) ?? false;

		/// <summary>
		/// Unlike isCarrierConnected, a missing connection counts as false here; this only chooses
		/// which carrier footer text is shown.
		/// </summary>
		bool messagesOnComputer => ConnectorAPI.cachedCatalog?.Any (item => item.provider == app.carrier.provider && item.isConnected
			&& item.connection?.isOnComputer == true) ?? false;

		void refreshCarrier ()
		{
			// Flips and reloads only on a real change, so repeated refreshes that give the same
			// answer leave the table alone.
			if (isCarrierConnected == carrierConnected)
				return;
			carrierConnected = !carrierConnected;
			tableView.reloadData ();
		}

		void selectMaking (OutboundCallingMode mode) => app.select (mode, this, tableView);

		void selectAnswering (DesktopAnsweringMode mode) => app.select (mode, this, tableView);

		string footerNote (Section section) => section switch {
			Section.carrier => messagesOnComputer
				? "Your WhatsApp messages are linked in Mitra. Calls still need WhatsApp linked in Mitra on your computer.".localized
				: "WhatsApp calls go through the WhatsApp account linked in Mitra on your computer. Link WhatsApp first.".localized,
			Section.making => IxvoTia.DesktopCallAppSettings.get_makingNote (app),
			_ => IxvoTia.DesktopCallAppSettings.get_answeringNote (),
		};

		void reloadState ()
		{
			refreshCarrier ();
			// Updates from the cached catalog at once, then again when a fresh catalog arrives; a
			// failed fetch is ignored and the cached state stays.
			ConnectorAPI.catalog (_ => refreshCarrier (), _ => { });
		}

		public override void setupSubviews ()
		{
			base.setupSubviews ();
			title = app.title;
			tableView.separatorColor = Theme.separator;
			tableView.rowHeight = Units.s (42.0);
			carrierConnected = isCarrierConnected;

			NotificationCenter.publisher (ApplicationLifecycle.didBecomeActive).sink (scope, _ => {
				// Skips the refresh while the view is not attached to a XAML tree.
				if (view.XamlRoot == null)
					return;
				reloadState ();
			});
		}

		public override void colorSubviews ()
		{
			base.colorSubviews ();
			tableView.headerPen = new Pen (
				FontDaltalia.medium (13 * Units.S),
				Theme.textSubtle,
				Alignment.left);
		}

		public override void viewWillAppear (bool animated)
		{
			base.viewWillAppear (animated);
			tableView.reloadData ();
			reloadState ();
		}

		public override string titleForHeader (AETableView tableView, int section) => sections [section] switch {
			Section.making => "Allow making calls".localized,
			Section.answering => "Allow answering calls".localized,
			_ => null,
		};

		/// <summary>
		/// The carrier section has no title (titleForHeader gives null), so it gets only a small
		/// top gap.
		/// </summary>
		public override double heightForHeader (AETableView tableView, int section) => sections [section] == Section.carrier ? Units.s (12.0) : ScreenSettings.desktopHeaderHeight;

		public override UIElement viewForFooter (AETableView tableView, int section) => new SettingsSectionFooterView (footerNote (sections [section]), tableView);

		/// <summary>
		/// Adds 20 scaled units below each footer except the last section's.
		/// </summary>
		public override double heightForFooter (AETableView tableView, int section) => SettingsSectionFooterView.height (footerNote (sections [section]), tableView) + (section < sections.Count - 1 ? Units.s (20.0) : 0.0);

		public override void didSelectRow (AETableView tableView, IndexPath indexPath)
		{
			switch (sections [indexPath.section]) {
			case Section.carrier:
				// Hands off to whoever set onConnectCarrier; nothing happens if it is unset.
				onConnectCarrier?.Invoke ();
				break;
			case Section.making:
				// Row indexes line up with makingModes because numberOfRows returns its count for
				// this section.
				selectMaking (makingModes [indexPath.row]);
				break;
			case Section.answering:
				selectAnswering (answeringModes [indexPath.row]);
				break;
			}
		}

		public override int numberOfSections (AETableView tableView) => sections.Count;

		public override int numberOfRows (AETableView tableView, int section) => sections [section] switch {
			Section.making => makingModes.Count,
			Section.answering => answeringModes.Count,
			_ => 1,
		};

		public override UIElement cell (AETableView tableView, IndexPath indexPath)
		{
			var cell = tableView.dequeue<DMTableViewCell> ("cell", () => new DMTableViewCell (AETableViewCell.Style.@default));
			var textColor = Theme.textBold;
			var accessory = AETableViewCell.Accessory.none;
			switch (sections [indexPath.section]) {
			case Section.carrier:
				cell.textLabel.text = "Connect %@".localized.format (carrierName);
				textColor = Theme.checkmarkTint;
				break;
			case Section.making:
				var mode = makingModes [indexPath.row];
				cell.textLabel.text = mode.title;
				// Compared with the effective mode, so a default shows its checkmark even when
				// nothing is stored.
				if (mode == app.effectiveCallingMode)
					accessory = AETableViewCell.Accessory.checkmark;
				break;
			case Section.answering:
				var answer = answeringModes [indexPath.row];
				cell.textLabel.text = answer.title;
				if (answer == app.effectiveAnsweringMode)
					accessory = AETableViewCell.Accessory.checkmark;
				break;
			}
			cell.textLabel.pen = new Pen (
				FontDaltalia.regular (12 * Units.S),
				textColor,
				Alignment.left);
			cell.accessoryTint = Theme.checkmarkTint;
			cell.accessoryType = accessory;
			return cell;
		}
	}

}
