using System.Collections.Generic;
using System.Linq;

using Windows.Foundation;
using Windows.UI;

using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;

using Acheron;

namespace IxvoTia;


/// A control that allows the user to select one of several options
public class RadioControl : AEView
{
	private int selectedIndex;				// The index of the currently selected option
	private readonly List<AEButton> optionButtons = new(); // Visual representations of each option

	/// The options to choose from
	public readonly IReadOnlyList<string> options;

	/// The option currently selected; setting it updates the control display if the
	/// option is valid
	public string selectedOption { get => options[selectedIndex]; set
	{
		// IndexOf returns the first match, so duplicate option titles always select the earliest
		// one.
		var index = options.ToList().IndexOf(value);

		// Values not in options are ignored, keeping selectedIndex valid for the selectedOption
		// getter.
		if ( index < 0 )
			return;

		selectedIndex = index;
		colorSubviews();
		// Text colour is set in layoutSubviews, so a relayout is needed for the new selection to
		// show in the title pen as well as the fill.
		setNeedsLayout();
	}}
	
	/// A callback invoked whenever the user selects an option
	public Action<string> onSelectionChanged;

	public RadioControl( IReadOnlyList<string> options )
	{
		this.options = options;

		// Create and configure an AEButton for each option
		foreach ( var option in options )
		{
			var button = AEButtonMitra.mitraSystem();
			button.title = option;
			button.addAction(() =>
			{
				// Routed through the setter so the button and a programmatic selection follow the
				// same path; the callback fires even when the option was already selected.
				setSelectedOption(option);
				this.onSelectionChanged?.Invoke(option);
			});
			this.addSubview(button);
			optionButtons.Add(button);
		}

		colorSubviews();

		// Theme colours are read at call time, so they must be reapplied whenever the theme
		// switches.
		ActualThemeChanged += ( _, _ ) => colorSubviews();
	}

	/// Sets the selected option if it exists in options
	public void setSelectedOption( string option )
	{
		selectedOption = option;
	}

	// Update the visual appearance of each option based on whether it is currently
	// selected, providing clear visual feedback about the current selection
	private void colorSubviews()
	{
		for ( int i = 0; i < optionButtons.Count; i++ )
		{
			var button = optionButtons[i];
			var isSelected = selectedIndex == i;
		
			button.fillColor = isSelected ? Theme.backSelect : Theme.backControl;
			button.BorderBrush = new SolidColorBrush(isSelected ? ColorMitra.mitraAccent : Theme.separator);
			AutomationProperties.SetItemStatus(button, isSelected ? StringAcheron.localized("Selected") : "");
		}
	}

	public override void layoutSubviews()
	{
		var numberOfOptions = options.Count;

		for ( var i = 0; i < optionButtons.Count; i++ )
		{
			var optionButton = optionButtons[i];
			var isSelected = selectedIndex == i;
			optionButton.pen = new Pen(
				FontDaltalia.medium(Sizes.control),
				isSelected ? Theme.textSelect : Theme.textTitle,
				alignment: Alignment.center
			);
			
			// Each slot is (width + gap) / n wide, so button i starts at i times that and its
			// width is the slot minus one gap. With width 300, three options and a 6 gap, the
			// buttons are 96 wide at x = 0, 102 and 204.
			ViewAcheron.topLeft
			(
				optionButton,
				i * (this.width + Units.s(6)) / numberOfOptions, 
				0, 
				(this.width - (numberOfOptions - 1d) * Units.s(6)) / numberOfOptions, 
				this.height
			);

			optionButton.radius = Units.s(8);
			optionButton.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(Units.s(8));
			optionButton.BorderThickness = new Microsoft.UI.Xaml.Thickness(Units.s(isSelected ? Sizes.thickStroke : Sizes.divider));
		}
	}
}
