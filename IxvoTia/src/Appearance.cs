using System.Collections.Generic;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
namespace IxvoTia
{
	public class AppearanceController
	{
		public AppearanceViewController vc;

		public void onThemeSelected(Theme.Option option)
		{
			Log.print($"onThemeSelected [{ThemeOptionMitra.toString(option)}]");
			Theme.set(option);
		}

		// Sets the window icon and remembers the choice so the next launch
		// can put this icon back.
		public void onAppIconChanged(string name)
		{
			Log.print($"onAppIconChanged [{name}]");
			// The choice is persisted only when the icon was actually applied. With no window, an
			// unknown name or a missing image, the stored choice stays unchanged.
			if (!applyDockIcon(name)) return;
			UserDefaults.standard.set(name, "desktopDockIcon");
			vc.tableView.reloadData();    // the checkmark moves; only visible rows repaint
		}

		public static void restoreDockIcon()
		{
			// When nothing is stored, "AppIcon" is the default; updateCheckmarks marks it selected
			// in that same case.
			applyDockIcon(UserDefaults.standard.@string("desktopDockIcon") ?? "AppIcon");
		}

		// The icon's PNG bytes go to the window.
		static bool applyDockIcon(string name)
		{
			// These keys must match the names in AppearanceIconCell.appIcons, or applyDockIcon
			// returns false for that choice.
			var appIconAssetNames = new Dictionary<string, string>()
			{
				["AppIcon"]          = "Icon-Black",
				["AppIcon-White"]    = "Icon-White",
				["AppIcon-Cream"]    = "Icon-Cream",
				["AppIcon-Gradient"] = "Icon-Gradient",
			};
			if (Daltalia.window?.window.AppWindow == null) return false;
			var assetName = appIconAssetNames.GetValueOrDefault(name);
			if (assetName == null) return false;
			if (Image.named(assetName)?.pngData() is not { } pngBytes) return false;
			X11.setIcon(Daltalia.window.window, pngBytes);
			return true;
		}
	}

	public record AppIcon(string name, string preview);

	public class AppearanceIconCell : DMTableViewCell
	{
		public AppearanceController controller;

		public readonly IReadOnlyList<AppIcon> appIcons =
		[
			new("AppIcon",          "Icon-Black"),
			new("AppIcon-White",    "Icon-White"),
			new("AppIcon-Cream",    "Icon-Cream"),
			new("AppIcon-Gradient", "Icon-Gradient"),
		];

		readonly AEButton[] iconButtons;
		readonly bool[] selected;

		public AppearanceIconCell() : base()
		{
			// The four buttons line up by index with appIcons; the loops below hard-code 4 for
			// that reason.
			iconButtons = new AEButton[]
			{
				AEButtonMitra.mitraCustom(),
				AEButtonMitra.mitraCustom(),
				AEButtonMitra.mitraCustom(),
				AEButtonMitra.mitraCustom(),
			};
			selected = new bool[4];
			for (int i = 0; i < 4; i++)
			{
				// A copy is taken for each pass so every closure uses its own index instead of the
				// last loop value.
				var index = i;
				iconButtons[i].image = Image.named(appIcons[i].preview);
				AutomationProperties.SetName(iconButtons[i], $"{"App Icon".localized} {i + 1}");
				this.addSubview(iconButtons[i]);
				iconButtons[i].addAction(() =>
				{
					// controller is only set by load, so a tap before load would dereference null.
					controller.onAppIconChanged(appIcons[index].name);
					// This rereads the stored setting, so a rejected apply leaves the old
					// checkmark in place.
					updateCheckmarks();
				});
			}
			updateCheckmarks();
		}

		public void load(AppearanceController controller)
		{
			this.controller = controller;
			updateCheckmarks();
		}

		void updateCheckmarks()
		{
			var current = UserDefaults.standard.@string("desktopDockIcon");
			for (int i = 0; i < 4; i++)
			{
				// A null stored value counts as the default "AppIcon".
				selected[i] = (current == null && appIcons[i].name == "AppIcon") || current == appIcons[i].name;
				iconButtons[i].BorderBrush = new SolidColorBrush(ColorMitra.mitraAccent);
				// The selection is drawn as a ring in layoutSubviews and exposed as item status.
				AutomationProperties.SetItemStatus(iconButtons[i], selected[i] ? "Selected".localized : "");
			}
			setNeedsLayout();
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			for (int i = 0; i < iconButtons.Length; i++)
			{
				var button = iconButtons[i];
				button.left(ScreenSettings.rowInset + i * 64.s(), 0, 48.s(), 48.s());
				button.imageSize = 48.s();
				button.radius = 12.s();
				button.CornerRadius = new(12.s());
				// The border doubles as the selection ring: 2 when selected, 0 otherwise, with the
				// brush color set in updateCheckmarks.
				button.BorderThickness = new(((selected[i] ? 2 : 0)).s());
			}
		}
	}

	public class AppearanceSampleCell : DMTableViewCell
	{
		public AppearanceController controller;

		readonly ColorView boldView = new ColorView(Theme.textBold);
		readonly ColorView foreView = new ColorView(Theme.textButton);
		readonly ColorView bigView = new ColorView(Theme.textButton);

		public AppearanceSampleCell() : base()
		{
			this.addSubview(boldView);
			this.addSubview(foreView);
			this.addSubview(bigView);
		}

		public void load(AppearanceController controller)
		{
			this.controller = controller;
			// Colors are reapplied on every load so a theme change shows up; the constructor
			// values only hold for the theme at creation.
			boldView.backgroundColor = Theme.textBold;
			foreView.backgroundColor = Theme.textButton;
			bigView.backgroundColor = Theme.textButton;
		}

		public override void layoutSubviews()
		{
			base.layoutSubviews();
			boldView.topLeft(16.s(), 16.s(), 40.s(), 8.s());
			boldView.cornerRadius = 4.s();
			foreView.topLeft(16.s(), boldView.bottomEdge + 12.s(), this.width - 2 * 16.s(), 8.s());
			foreView.cornerRadius = 4.s();
			// bigView fills the space left in the cell below foreView, minus a 16pt bottom inset.
			bigView.topLeft(16.s(), foreView.bottomEdge + 12.s(), this.width - 2 * 16.s(),
				this.height - foreView.bottomEdge - 12.s() - 16.s());
			bigView.cornerRadius = 8.s();
		}
	}
}
