/*
 * A settings row with a fixed label and a button that shows the chosen target and runs the action
 * given by the last call to load. The button's tap is wired once, in the constructor, through
 * onTap, so loading a reused cell only replaces that delegate.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia
{
	/// <summary>Where compaction begins: a control that shows the chosen target and opens its menu.</summary>
	internal sealed class TargetCell : DMTableViewCell
	{
		public readonly AEButton button;

		private readonly Label titleLabel;
		private System.Action onTap;

		/// <summary>A new instance of the cell.</summary>
		public TargetCell () : base (AETableViewCell.Style.@default)
		{
			this.button = AEButtonMitra.mitraCustom ();
			this.titleLabel = new Label { text = "Target, in tokens".localized };
			AutomationProperties.SetName (this.button, this.titleLabel.text);
			this.button.addAction (() => this.onTap?.Invoke ());

			this.addSubview (this.titleLabel);
			this.addSubview (this.button);
		}

		/// <summary>Shows the chosen target and what tapping it does.</summary>
		public void load (string target, System.Action onTap)
		{
			// A null target still leaves the arrow, so the button never has an empty title.
			this.button.title = target + "  ▾";
			this.onTap = onTap;

			this.setNeedsLayout ();
		}

		/// <inheritdoc/>
		public override void layoutSubviews ()
		{
			base.layoutSubviews ();

			this.titleLabel.pen = new Pen (FontDaltalia.regular (12 * Units.S), Theme.textTitle, Alignment.natural);

			this.button.pen = new Pen (FontDaltalia.medium (12 * Units.S), ColorMitra.mitraAccentText, Alignment.center);

			// The button is as wide as its title text plus 16 scaled units of padding.
			double buttonWidth = System.Math.Ceiling (this.button.pen.size (this.button.title ?? "").Width) + Units.s (16);
			this.button.right (-ScreenSettings.rowInset, 0, buttonWidth, Units.s (28));
			this.button.radius = Units.s (6);

			// The label gets the row width left after both insets and the button, so it never runs
			// under the button.
			this.titleLabel.left (ScreenSettings.rowInset, 0, this.width - 2 * ScreenSettings.rowInset - buttonWidth, Units.s (20));
		}
	}
}
