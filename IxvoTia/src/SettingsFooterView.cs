/*
 * Settings footer with a sign-out row, a separator hairline and the app version line. The sign-out
 * container starts hidden. Tapping it calls the controller's onSignOutTapped with null. In
 * right-to-left layouts the sign-out icon is mirrored. Layout puts the row and hairline at the top
 * and centres the version text in the space below.
 */
using System;
using Microsoft.UI.Xaml.Automation;
using Acheron;
using static IxvoTia.SettingsViewController;
using static Acheron.Units;

namespace IxvoTia
{
	public class SettingsFooterView: AEView
	{
		public readonly SettingsController controller;

		readonly AEView signOutContainer = new ();
		readonly ImageView signOutIcon = new (null) { contentMode = ImageView.ContentMode.scaleAspectFit };
		readonly Label signOutLabel = new (null, null!);
		readonly Label versionLabel = new (null, null!);
		readonly ColorView hairline;

		public SettingsFooterView(SettingsController controller) {
			this.controller = controller;
			signOutContainer.isHidden = true;
			hairline = new ColorView(Theme.separator);

			this.addSubview(hairline);

			this.addSubview(signOutContainer);
			// Captures this view, so the tap always goes to the controller given at construction.
			signOutContainer.addAction(() => this.controller.onSignOutTapped(null));
			AutomationProperties.SetName(signOutContainer, "Sign Out".localized);

			signOutIcon.image = ImageDaltalia.daltalia("rectangle.portrait.and.arrow.right");
			signOutIcon.tintColor = Theme.textBold.alpha(0.5);
			if (Screen.layoutIsRTL) {
				// Flips around the icon's centre so the mirrored glyph stays in the same frame.
				signOutIcon.RenderTransformOrigin = new (0.5, 0.5);
				signOutIcon.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform { ScaleX = -1 };
			}
			signOutContainer.addSubview(signOutIcon);
			signOutLabel.text = "Sign Out".localized;
			signOutContainer.addSubview(signOutLabel);

			versionLabel.text = "Version %@".localized.format(Daltalia.version);
			this.addSubview(versionLabel);
		}

		public override void layoutSubviews() {
			// actionWidth comes from the static import of SettingsViewController.
			signOutContainer.top(0, 0, actionWidth(this), s(36));
			signOutLabel.pen = new Pen(FontDaltalia.regular(13 * S), Theme.textSubtle);
			signOutIcon.left(s(16), 0, s(24), s(24));
			signOutLabel.left(s(52), 0, signOutContainer.width - s(52), signOutContainer.height);

			hairline.top(0, s(12), this.width - s(40), s(0.5));

			versionLabel.pen = new Pen(FontDaltalia.regular(12 * S), Theme.textSubtle.alpha(0.6));
			// Centres the 20-high label below the 12 offset: with a height of 100 in unscaled
			// units, the top is 12 + (100 − 12 − 20) / 2 = 46.
			versionLabel.topLeft(s(20), s(12) + (this.height - s(12) - s(20)) / 2, this.width - s(40), s(20));
		}
	}
}
