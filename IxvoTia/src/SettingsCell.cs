/*
 * Renders one row of a settings list: a title, an optional icon or assistant avatar, and one
 * trailing accessory chosen by the item, which is either a chevron with optional detail text or a
 * switch. load fills every subview from a SettingsItem and requests layout. layoutSubviews then
 * sizes the trailing accessory first and gives the title whatever width is left. Switch changes
 * reach the owner only through onToggled, which load clears, so the owner must assign it after
 * each load.
 */
#nullable enable
using System;
using Acheron;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia;

public class SettingsCell : DMTableViewCell
{
	public readonly DaltaliaSwitch toggle;
	public readonly ImageView iconView;
	public readonly ColorView rowBackground;
	Label valueLabel;
	ImageView chevronView;

	public SettingsItem? item;
	public Action<bool>? onToggled;
	public double iconSize;
	public double contentInset;
	public double iconPadding;

	public enum Accessory
	{
		chevron,
		toggle
	}

	/// <summary>
	/// Subclasses can override this to supply detail text; a non-null result replaces display.Item3
	/// and also becomes the automation help text on toggle rows.
	/// </summary>
	public virtual string? secondaryText(SettingsItem item) { return null; }

	public SettingsCell() : base(Style.subtitle)
	{
		toggle = new DaltaliaSwitch();
		iconView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
		rowBackground = new ColorView(ColorAcheron.clear) { IsHitTestVisible = false };
		valueLabel = new Label();
		chevronView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };

		// Index 0 keeps the row background beneath every other subview, and because it ignores hit
		// testing, taps still reach the cell.
		insertSubview(rowBackground, 0);
		addSubview(iconView);
		addSubview(valueLabel);
		addSubview(chevronView);
		addSubview(toggle);

		// In right-to-left layouts the chevron is mirrored horizontally about its centre to match
		// the reversed reading direction.
		if (Screen.layoutIsRTL)
		{
			chevronView.RenderTransformOrigin = new(0.5, 0.5);
			chevronView.RenderTransform = new ScaleTransform { ScaleX = -1 };
		}

		// The switch is bound once to a fixed forwarder, so replacing onToggled for each item
		// needs no rebinding.
		toggle.onValueChanged = onToggledTarget;
	}

	public void load(SettingsItem item)
	{
		this.item = item;
		// Cleared so that a reused cell never reports toggles to the previous item's handler.
		onToggled = null;

		// Detail falls back to display.Item3 except on toggle rows, where only secondaryText can
		// supply it.
		var toggleState = item.display.Item4 == SettingsItem.Accessory.toggle ? null : item.display.Item3;
		var detail = secondaryText(item) ?? toggleState;

		textLabel.text = item.display.Item2;
		textLabel.pen = new Pen(FontSettings.rowTitle, Theme.textBold);

		iconView.image = item.display.Item1 is { } icon ? ImageDaltalia.daltalia(icon) : null;
		iconView.tintColor = Theme.textBold;
		iconView.cornerRadius = 0;

		// Assistant rows replace the icon with a rounded avatar; if the assistant is not found,
		// the avatar is built from empty strings.
		if (item is SettingsItem.AssistantSettings row && row.id is { } assistantID)
		{
			var assistant = Observers.assistants.assistant(assistantID);
			iconView.image = AssistantAvatar.image(assistant?.raw.body.avatar ?? "", assistant?.raw.name ?? "", Units.s(24));
			iconView.cornerRadius = Units.s(9);
		}
		iconView.isHidden = iconView.image is null;
		iconSize = Units.s(18);
		contentInset = ScreenSettings.rowInset;
		iconPadding = Units.s(12);

		valueLabel.text = detail ?? "";
		valueLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Screen.layoutIsRTL ? Alignment.left : Alignment.right);

		chevronView.image = Image.named("sChevron")?.withRenderingMode(true);
		chevronView.tintColor = Theme.textBold;

		chevronView.isHidden = item.display.Item4 != SettingsItem.Accessory.chevron;
		// The value label shows only on non-toggle rows whose detail is non-empty.
		valueLabel.isHidden = item.display.Item4 == SettingsItem.Accessory.toggle || string.IsNullOrEmpty(detail);
		toggle.isHidden = item.display.Item4 != SettingsItem.Accessory.toggle;
		toggle.onTintColor = ColorMitra.mitraSwitch;
		toggle.thumbTintColor = ColorAcheron.white;
		rowBackground.isHidden = true;

		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, item.display.Item2);
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(this, detail ?? "");
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(toggle, item.display.Item2);

		setNeedsLayout();
	}

	/// <summary>
	/// Hides every trailing accessory, so the next layout pass reserves no trailing width and the
	/// title extends to the inset.
	/// </summary>
	public void clearAccessory()
	{
		toggle.isHidden = true;
		chevronView.isHidden = true;
		valueLabel.isHidden = true;
	}

	void onToggledTarget(bool on) { onToggled?.Invoke(on); }

	public override void layoutSubviews()
	{
		base.layoutSubviews();
		// The chevron's frame is the image's own size passed through Units.s, or zero when there
		// is no image.
		var chevronSize = new Windows.Foundation.Size(Units.s(chevronView.image?.size.Width ?? 0), Units.s(chevronView.image?.size.Height ?? 0));
		var chevronWidth = chevronView.isHidden ? 0 : chevronSize.Width;
		var chevronReservedWidth = chevronView.isHidden ? 0 : chevronSize.Width + Units.s(6);
		// Measured text width is rounded up and capped at Units.s(150), so long detail cannot
		// crowd out the title.
		var valueWidth = valueLabel.isHidden ? 0 : Math.Min(Math.Ceiling(valueLabel.pen!.size(valueLabel.text ?? "").Width), Units.s(150));
		// Toggle rows reserve the switch width; otherwise the chevron alone is reserved when no
		// detail shows, or chevron plus Units.s(6) plus detail width when it does.
		var trailingWidth = !toggle.isHidden ? DaltaliaSwitch.size.Width : (valueLabel.isHidden ? chevronWidth : chevronReservedWidth + valueWidth);
		var labelX = contentInset + (iconView.isHidden ? 0 : (iconSize + iconPadding));

		rowBackground.topLeft(0, 0, width, height);
		rowBackground.CornerRadius = new(Units.s(8));
		iconView.left(contentInset, 0, iconSize, iconSize);
		toggle.right(-ScreenSettings.rowInset, 0, DaltaliaSwitch.size.Width, DaltaliaSwitch.size.Height);
		chevronView.right(-ScreenSettings.rowInset, 0, chevronSize.Width, chevronSize.Height);
		valueLabel.right(-ScreenSettings.rowInset - chevronReservedWidth, 0, valueWidth, Units.s(20));
		// The title takes what remains, less an 8-unit gap when anything trails: width 400, labelX
		// 46, contentInset 16 and a trailing width of 51 leave 400 − 46 − 16 − 51 − 8 = 279.
		textLabel.left(labelX, 0, width - labelX - contentInset - trailingWidth - (trailingWidth > 0 ? Units.s(8) : 0), height);
	}
}
