/*
 * A control that shows a region code and its dialing code, and opens a modal list for choosing
 * another. A button the size of the whole view runs onTapped, which marks the current region in
 * the shared modal and presents it. The modal's onSelected callback is wired to load. A pick there
 * therefore updates the stored codes, the label text and the button's accessibility status in one
 * step. The control starts as US +1.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using System;
using Windows.UI;

namespace IxvoTia;

public class CountryCodePicker : AEView
{
	readonly AEButton selectionButton = new AEButton();
	public readonly Label label = new Label();
	readonly ImageView imageView = new ImageView(ImageDaltalia.daltalia("chevron.down")) { contentMode = ImageView.ContentMode.scaleAspectFit };
	public readonly CountryCodePickerModal modal = new CountryCodePickerModal();

	public string regionCode { get; private set; } = "US";
	public int countryCode { get; private set; } = 1;

	public CountryCodePicker()
	{
		addSubview(label);
		addSubview(imageView);
		AutomationProperties.SetName(selectionButton, "Select Country Code".localized);
		selectionButton.addAction(onTapped);
		addSubview(selectionButton);
		load("US", 1);
		// The modal is created once and reused for every presentation; it hands each chosen region
		// and code straight to load.
		modal.onSelected = load;
	}

	public void load(string regionCode, int countryCode)
	{
		this.regionCode = regionCode;
		this.countryCode = countryCode;
		label.text = $"{regionCode} +{countryCode}";
		AutomationProperties.SetItemStatus(selectionButton, label.text);
	}

	/// <summary>
	/// RegionInfo throws ArgumentException for codes it does not recognize, and then the raw code
	/// is returned unchanged. The modal also uses this to sort and search regions.
	/// </summary>
	public static string regionName(string regionCode)
	{
		try { return new System.Globalization.RegionInfo(regionCode).DisplayName; }
		catch (ArgumentException) { return regionCode; }
	}

	void onTapped()
	{
		// Preselect the chosen region (the modal lists regions alphabetically, not codes).
		modal.selectedRegionCode = regionCode;
		modal.sheetDetents = [SheetDetent.medium, SheetDetent.large];
		// With no parent view controller there is nothing to present on, so the tap does nothing.
		this.parentViewController?.present(modal, true);
	}

	public override void layoutSubviews()
	{
		label.pen = new Pen(FontDaltalia.regular(16 * Units.S), Theme.textTitle, Alignment.left);
		label.left(Units.s(4.0), 0, Units.s(60.0), Units.s(20.0));
		imageView.right(-Units.s(4.0), 0, Units.s(8.0), Units.s(4.0));
		// The button was added after the label and chevron and spans the full bounds, so it covers
		// both and catches taps anywhere on the control.
		selectionButton.topLeft(0, 0, width, height);
	}
}
