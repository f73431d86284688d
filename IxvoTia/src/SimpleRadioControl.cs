/*
 * A segmented selector that builds one button per option string and draws a thin accent line under
 * the selected button's label. Selection goes through the selectedOption setter, which refills
 * button backgrounds, sets accessibility status and requests layout. A tap fires
 * onSelectionChanged only when the option changes, while setSelected always fires it. Layout
 * measures each option's natural width and shrinks all buttons by one shared factor when they do
 * not fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

public class SimpleRadioControl : AEView {
	public readonly IReadOnlyList<string> options;
	private readonly ColorView selectionLine = new ColorView(ColorMitra.mitraAccent);
	public readonly IReadOnlyList<AEButton> buttons;
	public readonly double padding;
	private string _selectedOption = "";
	public Action<string> onSelectionChanged;

	public string selectedOption {
		get => _selectedOption;
		set {
			_selectedOption = value;
			updateButtonStates();
		}
	}

	/// <summary>
	/// Computes each option's natural width as its text width in the medium 13-point font plus
	/// Units.s(16), but never less than Units.s(44). A new Pen is built on every access.
	/// </summary>
	private IReadOnlyList<double> desktopButtonWidths {
		get {
			var measurementPen = new Pen(FontDaltalia.medium(13 * Units.S));
			return options.Select(option => Math.Max(Units.s(44), StringPen.size(option, measurementPen).Width + Units.s(16))).ToList();
		}
	}

	/// <summary>
	/// Sums the natural widths and adds one Units.s(6) gap between each pair of buttons, so zero or
	/// one button adds no gap.
	/// </summary>
	public double preferredDesktopWidth => desktopButtonWidths.Sum() + Units.s(6) * Math.Max(0, buttons.Count - 1);

	public SimpleRadioControl(IReadOnlyList<string> options, double? padding = null) {
		this.options = options;
		this.padding = padding ?? Units.s(16);
		buttons = options.Select(option => {
			var button = AEButtonMitra.mitraCustom();
			button.title = option;
			return button;
		}).ToList();
		foreach (var button in buttons) {
			addSubview(button);
			// Each closure captures its own button, and the tap handler reads that button's title
			// as the option. Duplicate option strings therefore highlight every matching button at
			// once.
			button.addAction(() => {
				onButtonTapped(button);
			});
		}
		selectionLine.isUserInteractionEnabled = false;
		addSubview(selectionLine);
		// Selecting through the property runs updateButtonStates. With no options the selection is
		// "", which matches no button.
		selectedOption = options.FirstOrDefault() ?? "";
		// Re-applies the theme-dependent fill colours whenever the theme changes.
		ActualThemeChanged += (_, _) => updateButtonStates();
	}

	private void updateButtonStates() {
		for (var buttonIndex = 0; buttonIndex < buttons.Count; buttonIndex++) {
			var isSelected = options[buttonIndex] == selectedOption;
			buttons[buttonIndex].fillColor = isSelected ? Theme.backSelect : Acheron.ColorAcheron.clear;
			AutomationProperties.SetItemStatus(buttons[buttonIndex], isSelected ? "Selected".localized : "");
		}
		// Text colours and the selection line's position are set in layoutSubviews, so a layout
		// pass is requested here.
		selectionLine.backgroundColor = ColorMitra.mitraAccent;
		setNeedsLayout();
	}

	/// <summary>
	/// Unlike a tap, this fires the callback even when the option is already selected or is not in
	/// options.
	/// </summary>
	public void setSelected(string option) {
		selectedOption = option;
		onSelectionChanged?.Invoke(option);
	}

	private void onButtonTapped(AEButton sender) {
		var option = sender.title;
		// Ignores re-taps of the current option, so listeners hear only about real changes.
		if (option == null || option == selectedOption) return;
		selectedOption = option;
		onSelectionChanged?.Invoke(option);
	}

	public override void layoutSubviews() {
		var naturalDesktopWidths = desktopButtonWidths;
		// The scale is capped at 1, so buttons shrink but never stretch. For example, a width of
		// 200 with three buttons and gaps of 6 leaves 188; natural widths summing to 240 give a
		// scale of about 0.78. Math.Max(1, …) avoids dividing by zero when there are no options.
		var availableWidth = width - Units.s(6) * Math.Max(0, buttons.Count - 1);
		var scale = Math.Min(1, availableWidth / Math.Max(1, naturalDesktopWidths.Sum()));
		var x = 0.0;
		for (var optionIndex = 0; optionIndex < buttons.Count; optionIndex++) {
			var button = buttons[optionIndex];
			var isSelected = options[optionIndex] == selectedOption;
			button.pen = new Pen(FontDaltalia.medium(13 * Units.S), isSelected ? Theme.textSelect : Theme.textSubtle, Alignment.center);
			button.radius = Units.s(8);
			var buttonWidth = naturalDesktopWidths[optionIndex] * scale;
			button.topLeft(x, 0, buttonWidth, height);
			if (isSelected) {
				// Caps the line's width at the button width minus 16 padding. The line is centred
				// under the label, 2 high, along the bottom edge.
				var labelWidth = Math.Min(buttonWidth - Units.s(16), button.pen.size(options[optionIndex]).Width);
				selectionLine.bottomLeft(x + (buttonWidth - labelWidth) / 2, 0, labelWidth, Units.s(2));
				selectionLine.cornerRadius = Units.s(1);
			}
			x += buttonWidth + Units.s(6);
		}
	}
}
