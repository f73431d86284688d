/*
 * Shared scaled sizes for the settings screen, plus a table controller and a section header that
 * both inset content to those sizes. The table sits below the top safe area and its width follows
 * SettingsViewController.contentWidth.
 */
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Acheron;

namespace IxvoTia
{
	public static class ScreenSettings
	{
		/// <summary>
		/// Computed on each read, so every use sees the current Units scale.
		/// </summary>
		public static double rowInset => Units.s(28);
		public static double desktopHeaderHeight => Units.s(38);
		public static string tapToCopy => StringAcheron.localized("Click to copy");
	}

	public class SettingsTableViewController : DMTableViewController
	{
		public SettingsTableViewController(bool grouped = false) : base(grouped)
		{
		}

		public void layoutSettingsTable()
		{
			// Offsets the table by the top safe-area inset and shortens it by the same amount, so
			// its bottom stays at the view's bottom.
			tableView.top(width: SettingsViewController.contentWidth(view), height: view.height - safeAreaInsets.top, dy: safeAreaInsets.top);
		}

		public override void setupSubviews()
		{
			base.setupSubviews();
			applyDesktopRowInsets();
		}

		public override void layoutSubviews()
		{
			layoutSettingsTable();
		}
	}

	public class DesktopSettingsSectionHeader : AEView
	{
		public readonly Label label = new Label(null, null);

		public DesktopSettingsSectionHeader()
		{
			addSubview(label);
		}

		public override void layoutSubviews()
		{
			// The pen is rebuilt on every layout pass, so theme color and scale are read fresh
			// each time.
			label.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle, Alignment.left);
			label.left(dx: ScreenSettings.rowInset, width: width - 2 * ScreenSettings.rowInset, height: Units.s(20));
		}
	}
}
