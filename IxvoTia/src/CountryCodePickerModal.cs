/*
 * A sheet that lists supported regions sorted by their localized display names, with a search bar
 * that filters by name, dialing code or region code. filteredCountries is the one list that
 * numberOfRows, cell and didSelectRow all index into, so it is replaced before every reloadData.
 * Each appearance clears the search and restores the full list. Tapping a row reports the region
 * and its dialing code through onSelected and then dismisses the sheet. The row matching
 * selectedRegionCode, which the presenting picker sets beforehand, gets a checkmark.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.UI;

namespace IxvoTia;

public class CountryCodePickerModal : AEViewController, AETableViewDataSource, AETableViewDelegate
{
	readonly Label label = new Label { numberOfLines = 0 };
	readonly SearchBar searchBar = new SearchBar();
	readonly AETableView tableView = new AETableView();
	readonly Label nothingLabel = new Label();
	List<string> filteredCountries = new();
	public Action<string, int> onSelected = (_, _) => { };
	/// <summary>Region to preselect (the list is alphabetical, not ordered by code).</summary>
	public string selectedRegionCode = "US";

	/// <summary>
	/// This is a computed property, so every read rebuilds and re-sorts the full list. The
	/// current-culture comparison on display names makes the order follow the user's language
	/// rather than the region codes.
	/// </summary>
	static List<string> allCountries => Daltalia.phoneNumberKit.GetSupportedRegions().OrderBy(CountryCodePicker.regionName, StringComparer.CurrentCulture).ToList();

	public override void viewDidLoad()
	{
		base.viewDidLoad();
		label.text = "Select Country Code".localized;
		view.addSubview(label);
		view.backgroundColor = Theme.backPopup;
		searchBar.placeholder = "Search for a country".localized;
		SearchBarMitra.applyDesktopField(searchBar);
		searchBar.onTextChange = textDidChange;
		view.addSubview(searchBar);
		// The list is filled before the data source is assigned, so the table's first row-count
		// query already sees every region.
		filteredCountries = allCountries;
		tableView.dataSource = this;
		tableView.@delegate = this;
		tableView.rowHeight = Units.s(44.0);
		tableView.Background = null; tableView.separatorColor = Theme.separator;
		view.addSubview(tableView);
		nothingLabel.text = "No countries found.".localized;
		nothingLabel.isHidden = true;
		view.addSubview(nothingLabel);
	}

	public override void viewDidLayoutSubviews()
	{
		base.viewDidLayoutSubviews();
		label.pen = new Pen(FontDaltalia.book(17 * Units.S), Theme.textTitle);
		nothingLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);
		// The title height is measured at the width it will wrap to and rounded up so the last
		// line is not clipped. The search bar, table and empty-state label are each placed from
		// the bottom edge of the view above them, so these calls must run in this order.
		label.top(0, Units.s(18.0), view.width - Units.s(48.0), Math.Ceiling(label.textHeight(view.width - Units.s(48.0))));
		searchBar.top(0, label.bottomEdge + Units.s(24.0), view.width - Units.s(24.0), Units.s(49.0));
		tableView.top(0, searchBar.bottomEdge + Units.s(3.0), view.width, view.height - searchBar.bottomEdge - Units.s(3.0));
		nothingLabel.top(0, tableView.topEdge + Units.s(60.0), view.width - Units.s(40.0), Units.s(20.0));
	}

	public override void viewWillAppear(bool animated)
	{
		base.viewWillAppear(animated);
		// The search and list are reset and the table reloaded so the checkmark follows the
		// selectedRegionCode set just before this presentation.
		searchBar.text = "";
		filteredCountries = allCountries;
		tableView.reloadData();
	}

	void textDidChange(string searchText)
	{
		// A region matches if any one of three tests passes. Its display name contains the text,
		// ignoring case in the current culture. Its dialing code as invariant digits contains it,
		// so "4" matches both 44 and 49. Or its region code contains it ignoring case, so "gb"
		// matches GB.
		filteredCountries = searchText.Length == 0
			? allCountries
			: allCountries.Where(regionCode =>
				CountryCodePicker.regionName(regionCode).Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
				Daltalia.phoneNumberKit.GetCountryCodeForRegion(regionCode).ToString(CultureInfo.InvariantCulture).Contains(searchText) ||
				regionCode.Contains(searchText, StringComparison.OrdinalIgnoreCase)
			).ToList();
		// The empty-state label shows only when something was typed and nothing matched; an empty
		// search never shows it.
		nothingLabel.isHidden = filteredCountries.Count > 0 || searchText.Length == 0;
		tableView.reloadData();
	}

	public void didSelectRow(AETableView tableView, IndexPath indexPath)
	{
		string region = filteredCountries[indexPath.row];
		int code = Daltalia.phoneNumberKit.GetCountryCodeForRegion(region);
		// A dialing code of 0 is reported as 1, the same substitution cell makes, so the picker
		// shows what the row displayed.
		onSelected(region, code == 0 ? 1 : code);
		dismiss(true);
	}

	public int numberOfRows(AETableView tableView, int section)
	{
		return filteredCountries.Count;
	}

	public Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath)
	{
		// Cells are reused, so every property, including the accessory, is set on each call;
		// otherwise a reused cell could keep another row's checkmark.
		AETableViewCell cell = tableView.dequeue("cell", () => new AETableViewCell());
		string regionCode = filteredCountries[indexPath.row];
		int countryCode = Daltalia.phoneNumberKit.GetCountryCodeForRegion(regionCode);
		cell.textLabel.text = $"{CountryCodePicker.regionName(regionCode)} +{(countryCode == 0 ? 1 : countryCode)}";
		cell.textLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Alignment.left);
		cell.horizontalInset = Units.s(24.0);
		cell.accessoryTint = Theme.checkmarkTint;
		cell.accessoryType = regionCode == selectedRegionCode ? AETableViewCell.Accessory.checkmark : AETableViewCell.Accessory.none;
		return cell;
	}
}
