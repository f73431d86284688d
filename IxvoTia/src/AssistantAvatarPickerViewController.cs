/*
 * Builds the avatar settings screen as three stacked panels (sigils, colours, custom pictures)
 * with an Add Image button below, inside a scroll view capped in width. Each tap updates
 * selectedId, and for sigil or colour taps also selection, then redraws the borders through reload
 * and reports the id plus a copy of the custom list through onChange; the bool is true only after
 * a removal. The upload path runs from file picker to decode, then a 512 square PNG in a temp
 * file, then Firebase upload, then adopt on the main queue. setupSubviews must run before reload,
 * because reload indexes the button lists that it and rebuildCustomButtons fill.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxvoTia;

/// Picks the assistant's avatar: a sigil from the logo set in one of the palette
/// colours, or an uploaded picture kept as a custom avatar. Deleting a custom
/// avatar also removes it from storage.
public class AssistantAvatarPickerViewController : DMViewController {

	/// <summary>
	/// Holds either a sigil selection id or a custom image URL; reload compares it against both.
	/// </summary>
	string selectedId;
	/// <summary>
	/// The last sigil and colour pair, kept while a custom picture is selected so that later sigil
	/// or colour taps build on it.
	/// </summary>
	AssistantAvatar.Selection selection;
	/// <summary>
	/// A private copy taken with ToList, so the caller's list is never changed in place.
	/// </summary>
	readonly List<string> customIds;
	/// <summary>
	/// Receives the selected id, a fresh copy of the custom ids and whether the change was a
	/// removal.
	/// </summary>
	readonly Action<string, List<string>, bool> onChange;

	readonly AEScrollView scrollView = new AEScrollView(null);
	readonly AEView avatarPanel = new AEView();
	readonly AEView colorPanel = new AEView();
	readonly AEView customPanel = new AEView();
	readonly Label logoLabel = new Label(null, null);
	readonly Label colorLabel = new Label(null, null);
	readonly Label customLabel = new Label(null, null);
	/// <summary>
	/// Parallel to buttons and to the order of AssistantAvatar.Logo values; reload and layout pair
	/// them by index.
	/// </summary>
	readonly List<AssistantAvatarMotionView> avatarViews = new List<AssistantAvatarMotionView>();
	readonly List<AEButton> buttons = new List<AEButton>();
	readonly List<AEButton> colorButtons = new List<AEButton>();
	/// <summary>
	/// Not readonly because rebuildCustomButtons swaps in new lists each time the custom ids
	/// change.
	/// </summary>
	List<AEButton> customButtons = new List<AEButton>();
	List<AEButton> deleteButtons = new List<AEButton>();
	readonly AEButton addButton = AEButtonMitra.mitraSystem();
	readonly SpinnerView spinner = new SpinnerView(SpinnerView.Size.medium);

	public AssistantAvatarPickerViewController(string selected, List<string> customs, Action<string, List<string>, bool> onChange) {
		selectedId = selected;
		// A custom URL or an unknown id gives null from selection(), so the sigil grid falls back
		// to the default pair.
		selection = AssistantAvatar.selection(selected) ?? AssistantAvatar.defaultSelection;
		customIds = customs.ToList();
		this.onChange = onChange;
	}

	public override void setupSubviews() {
		base.setupSubviews();
		title = "Avatar".localized;
		view.addSubview(scrollView);

		foreach (var panel in new[] { avatarPanel, colorPanel, customPanel }) {
			panel.backgroundColor = Theme.backControl;
			scrollView.contentView.addSubview(panel);
		}

		logoLabel.text = "SIGIL".localized;
		avatarPanel.addSubview(logoLabel);
		colorLabel.text = "COLOR".localized;
		colorPanel.addSubview(colorLabel);
		customLabel.text = "CUSTOM".localized;
		customPanel.addSubview(customLabel);

		addButton.title = "Add Image".localized;
		addButton.image = Image.named("Plus")?.withRenderingMode(true);
		addButton.tintColor = ColorAcheron.white;
		addButton.fillColor = ColorMitra.mitraAccent;
		addButton.addAction(addTapped);
		scrollView.contentView.addSubview(addButton);

		spinner.hidesWhenStopped = true;
		spinner.color = ColorMitra.mitraAccent;
		scrollView.contentView.addSubview(spinner);
		// Layout reassigns each custom button's image, so a relayout shows avatars that finish
		// loading after the screen appears.
		NotificationCenter.publisher(AssistantAvatar.avatarDidLoad).sink(scope, _ => view.setNeedsLayout());

		// Each logo gets a motion view for the preview and a button on the same frame that takes
		// the tap and the selection ring.
		foreach (var logo in Enum.GetValues<AssistantAvatar.Logo>()) {
			var avatarView = new AssistantAvatarMotionView();
			avatarPanel.addSubview(avatarView);
			avatarViews.Add(avatarView);

			var button = AEButtonMitra.mitraCustom();
			AutomationProperties.SetName(button, logo.displayName);
			// foreach gives each closure its own logo, so every button reports its own sigil.
			button.addAction(() => tapped(logo));
			avatarPanel.addSubview(button);
			buttons.Add(button);
		}

		foreach (var logoColor in Enum.GetValues<AssistantAvatar.LogoColor>()) {
			var button = AEButtonMitra.mitraCustom();
			button.fillColor = logoColor.color;
			AutomationProperties.SetName(button, logoColor.displayName);
			button.addAction(() => colorTapped(logoColor));
			colorPanel.addSubview(button);
			colorButtons.Add(button);
		}

		// Must precede reload, which indexes customButtons by customIds position.
		rebuildCustomButtons();
		reload();
	}

	void rebuildCustomButtons() {
		// Old views are detached before the lists are replaced; otherwise stale buttons would stay
		// in customPanel.
		foreach (var view in customButtons.Concat(deleteButtons)) view.removeFromSuperview();
		customButtons = new List<AEButton>();
		deleteButtons = new List<AEButton>();
		foreach (var customId in customIds) {
			var button = AEButtonMitra.mitraCustom();
			button.addAction(() => customTapped(customId));
			customPanel.addSubview(button);
			customButtons.Add(button);

			var deleteButton = AEButtonMitra.mitraSystem();
			deleteButton.tintColor = ColorAcheron.white;
			deleteButton.fillColor = ColorAcheron.alpha(ColorAcheron.black, 0.75);
			deleteButton.image = ImageDaltalia.daltalia("xmark");
			AutomationProperties.SetName(deleteButton, "Delete image".localized);
			deleteButton.addAction(() => deleteTapped(customId));
			customPanel.addSubview(deleteButton);
			deleteButtons.Add(deleteButton);
		}
	}

	/// <summary>
	/// When a custom picture is selected, hasSelection is false, so no sigil or swatch gets a ring.
	/// Only the matching custom button gets one.
	/// </summary>
	void reload() {
		for (var i = 0; i < customIds.Count; i++) {
			customButtons[i].BorderBrush =  new SolidColorBrush(ColorMitra.mitraAccent);
			customButtons[i].BorderThickness = new Microsoft.UI.Xaml.Thickness(selectedId == customIds[i] ? Units.s(3.0) : 0.0);
		}
		var hasSelection = AssistantAvatar.selection(selectedId) != null;
		var logos = Enum.GetValues<AssistantAvatar.Logo>();
		for (var i = 0; i < logos.Length; i++) {
			var isSelected = hasSelection && logos[i] == selection.logo;
			// Every preview uses the current colour, so a colour tap recolours the whole sigil
			// grid.
			var previewId = new AssistantAvatar.Selection(logos[i], selection.logoColor).id;
			avatarViews[i].load(previewId, AssistantAvatar.pickerImage(previewId, logos[i].displayName, Units.s(64.0)));
			buttons[i].BorderBrush = new SolidColorBrush(Theme.textTitle);
			buttons[i].BorderThickness = new Microsoft.UI.Xaml.Thickness(isSelected ? Units.s(3.0) : 0.0);
		}
		var colors = Enum.GetValues<AssistantAvatar.LogoColor>();
		for (var i = 0; i < colors.Length; i++) {
			var isSelected = hasSelection && colors[i] == selection.logoColor;
			// Unselected swatches keep a thin faint outline rather than none, so light colours
			// stay visible.
			colorButtons[i].BorderThickness = new Microsoft.UI.Xaml.Thickness(isSelected ? Units.s(3.0) : Units.s(1.0));
			colorButtons[i].BorderBrush = new SolidColorBrush(isSelected ? Theme.textTitle : ColorAcheron.alpha(Theme.textSubtle, 0.4));
		}
		view.setNeedsLayout();
	}

	/// <summary>
	/// Keeps the colour and swaps the logo, so a sigil tap after choosing a custom picture restores
	/// the stored colour.
	/// </summary>
	void tapped(AssistantAvatar.Logo logo) {
		selection = new AssistantAvatar.Selection(logo, selection.logoColor);
		selectedId = selection.id;
		reload();
		// false marks a selection change rather than a removal.
		onChange(selectedId, customIds.ToList(), false);
	}

	void colorTapped(AssistantAvatar.LogoColor logoColor) {
		selection = new AssistantAvatar.Selection(selection.logo, logoColor);
		selectedId = selection.id;
		reload();
		onChange(selectedId, customIds.ToList(), false);
	}

	/// <summary>
	/// selection is left as it was, so the sigil pair survives for a later switch back.
	/// </summary>
	void customTapped(string customId) {
		selectedId = customId;
		reload();
		onChange(selectedId, customIds.ToList(), false);
	}

	void addTapped() {
		// The sheet is anchored to addButton. Both choices open the same picker and differ only in
		// start location.
		var alert = new Alert("Add an Image".localized, null, Alert.Style.actionSheet) { sourceView = addButton };
		alert.addAction("Photos".localized, Alert.ActionStyle.@default, () => pickImage(Windows.Storage.Pickers.PickerLocationId.PicturesLibrary));
		alert.addAction("Files".localized, Alert.ActionStyle.@default, () => pickImage(Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary));
		alert.addAction("Cancel".localized, Alert.ActionStyle.cancel);
		alert.present(this);
	}

	// One picker for both entry points limits what you can choose to images only.
	// The images library is the closest thing Windows has to Photos.
	async void pickImage(Windows.Storage.Pickers.PickerLocationId location) {
		var picker = new Windows.Storage.Pickers.FileOpenPicker {
			SuggestedStartLocation = location,
			ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail,
		};
		foreach (var filter in new[] { ".jpg", ".jpeg", ".png", ".heic", ".gif", ".webp", ".bmp" }) picker.FileTypeFilter.Add(filter);
		// A Windows picker belongs to a window — without an owner it never appears.
		if (Daltalia.window is AEWindow window) WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(window.window));

		// Null when the user cancels, in which case nothing changes on screen.
		var file = await picker.PickSingleFileAsync();
		if (file == null) return;

		// The spinner covers reading and decoding; upload turns it on again and it stays until the
		// upload callback.
		setWorking(true);
		try {
			var data = await File.ReadAllBytesAsync(file.Path);
			// A decode that yields no image and an exception while reading both end in the same
			// alert.
			if (await Image.decode(data) is { } image) upload(image);
			else { setWorking(false); reportUpload("Could not read image"); }
		}
		catch (Exception) { setWorking(false); reportUpload("Could not read image"); }
	}

	// Says what happened when an upload fails.
	void reportUpload(string reason) {
		// The reason goes only to the log; the user always sees the same generic message.
		Log.print($"[assistantAvatar] upload failed: {reason}");
		new Alert("Couldn't upload photo".localized,
			"Something went wrong uploading the image. Please try again.".localized,
			Alert.Style.alert)
			.addAction("OK".localized).present(this);
	}

	/// <summary>
	/// The add button is hidden while working because the spinner sits in its slot.
	/// </summary>
	void setWorking(bool working) {
		if (working) spinner.startAnimating(); else spinner.stopAnimating();
		addButton.isHidden = working;
		addButton.isEnabled = !working;
	}

	// A new picture becomes the selection; the sigil choice is kept for when the
	// uploads are removed.
	void adopt(string url) {
		// Re-adopting an existing URL selects it without adding a duplicate button.
		if (!customIds.Contains(url)) customIds.Add(url);
		selectedId = url;
		rebuildCustomButtons();
		reload();
		onChange(url, customIds.ToList(), false);
	}

	// Removes the custom image and also deletes the file from storage.
	// The image leaves the view model first — the network call never blocks the tap,
	// and a failed storage cleanup is only logged.
	void deleteTapped(string customId) {
		// Looked up before removal. A null path means nothing in storage is touched and only the
		// local entry goes.
		var path = AttachmentUploadObserver.gcsPath(customId);
		removeCustom(customId);
		if (path == null) return;
		// The callback only logs; the custom image is already gone from the view by then.
		Firebase.deleteChatMedia(path, error => {
			if (error != null) Log.print("[assistantAvatar] storage cleanup failed: " + error.Message);
		});
	}

	void removeCustom(string customId) {
		customIds.Remove(customId);
		AssistantAvatar.removeCustom(customId);
		// Falls back to the last remaining custom, otherwise to the sigil id. For example, with
		// [a, b, c] and a selected, removing a selects c; removing the only one selects
		// selection.id.
		if (selectedId == customId) selectedId = customIds.LastOrDefault() ?? selection.id;
		rebuildCustomButtons();
		reload();
		// true tells the owner this change came from a deletion.
		onChange(selectedId, customIds.ToList(), true);
	}

	void upload(Image image) {
		setWorking(true);
		// The picture is squared to 512 before PNG encoding; a null result stops here with an
		// alert.
		var data = ImagePNG.pngData(AssistantAvatar.squared(image, 512.0));
		if (data == null) { setWorking(false); reportUpload("Could not encode image"); return; }
		// A uuid file name keeps concurrent uploads from sharing a temp file.
		var temp = Path.Combine(Path.GetTempPath(), StringAcheron.uuid() + ".png");
		try {
			File.WriteAllBytes(temp, data);
		} catch (IOException error) {
			setWorking(false);
			reportUpload(error.Message);
			return;
		}
		// The same convention as chat media: a named folder inside the uploader's own.
		Firebase.uploadChatMedia(temp, Observers.user.userId + "/assistant-avatars/", StringAcheron.uuid() + ".png", "image/png", _ => { }, (gcsPath, error) => DispatchQueue.main.async(() => {
			setWorking(false);
			// The temp file is removed on success and failure alike; a failed delete is ignored.
			try { File.Delete(temp); } catch (IOException) { }
			// The stored id is the signed URL, and deleteTapped later derives the storage path
			// back from it.
			if (gcsPath != null) adopt(AttachmentUploadObserver.mediaSignURL(gcsPath));
			else reportUpload(error?.Message ?? "");
		}));
	}

	public override void layoutSubviews() {
		base.layoutSubviews();
		foreach (var label in new[] { logoLabel, colorLabel, customLabel })
			label.pen = new Acheron.Pen(FontDaltalia.medium(12.0 * Units.S), Theme.textSubtle, Alignment.left);
		// Content is no wider than Units.s(560) and starts below the navigation bar.
		var contentWidth = Math.Min(view.width, Units.s(560.0));
		scrollView.top(0, this.navBarHeight, contentWidth, view.height - this.navBarHeight);

		// The fixed height fits two rows of four: the second row ends at 42 + 78 + 64 = 184 of
		// 202.
		avatarPanel.top(0, Units.s(24.0), scrollView.width - Units.s(32.0), Units.s(202.0));
		avatarPanel.applyFixedCorners(Units.s(16.0));
		logoLabel.topLeft(Units.s(16.0), Units.s(14.0), avatarPanel.width - Units.s(32.0), Units.s(16.0));

		for (var i = 0; i < buttons.Count; i++) {
			var sizeS = Units.s(64.0);
			// Four 64 circles and three equal gaps fill the width inside the 16 margins on each
			// side.
			var spacing = (avatarPanel.width - Units.s(32.0) - sizeS * 4.0) / 3.0;
			// Integer division picks the row and i % 4 the column, so i = 5 lands in row 1, column
			// 1.
			var y = Units.s(42.0) + i / 4 * Units.s(78.0);
			avatarViews[i].topLeft(Units.s(16.0) + i % 4 * (spacing + sizeS), y, sizeS, sizeS);
			avatarViews[i].cornerRadius = sizeS / 2.0;
			buttons[i].topLeft(Units.s(16.0) + i % 4 * (spacing + sizeS), y, sizeS, sizeS);
			buttons[i].CornerRadius = new Microsoft.UI.Xaml.CornerRadius(sizeS / 2.0);
		}

		colorPanel.top(0, avatarPanel.bottomEdge + Units.s(16.0), avatarPanel.width, Units.s(90.0));
		colorPanel.applyFixedCorners(Units.s(16.0));
		colorLabel.topLeft(Units.s(16.0), Units.s(14.0), colorPanel.width - Units.s(32.0), Units.s(16.0));
		for (var i = 0; i < colorButtons.Count; i++) {
			// Eight swatches spread evenly across the panel width.
			var sizeS = Units.s(32.0);
			var gap = (colorPanel.width - Units.s(32.0) - sizeS * 8.0) / 7.0;
			colorButtons[i].topLeft(Units.s(16.0) + i * (sizeS + gap), Units.s(43.0), sizeS, sizeS);
			colorButtons[i].radius = Units.s(16.0);
			colorButtons[i].CornerRadius = new Microsoft.UI.Xaml.CornerRadius(Units.s(16.0));
		}

		// Rounds up to whole rows. Five customs give (5 + 3) / 4 = 2 rows, so the height is
		// Units.s(60) + 2·Units.s(64) + 1·Units.s(20).
		var customRows = (customButtons.Count + 3) / 4;
		// With no customs the panel is hidden and gets zero height.
		customPanel.isHidden = customButtons.Count == 0;
		customPanel.top(0, colorPanel.bottomEdge + Units.s(16.0), avatarPanel.width,
			customButtons.Count == 0 ? 0 : Units.s(60.0) + customRows * Units.s(64.0) + Math.Max(customRows - 1, 0) * Units.s(20.0));
		customPanel.applyFixedCorners(Units.s(16.0));
		customLabel.topLeft(Units.s(16.0), Units.s(14.0), customPanel.width - Units.s(32.0), Units.s(16.0));
		for (var i = 0; i < customButtons.Count; i++) {
			var button = customButtons[i];
			var sizeS = Units.s(64.0);
			var spacing = (customPanel.width - Units.s(32.0) - sizeS * 4.0) / 3.0;
			button.topLeft(Units.s(16.0) + i % 4 * (spacing + sizeS), Units.s(42.0) + i / 4 * (sizeS + Units.s(20.0)), sizeS, sizeS);
			button.radius = sizeS / 2.0;
			button.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(sizeS / 2.0);
			button.imageSize = sizeS;
			button.image = AssistantAvatar.image(customIds[i], "", sizeS);
			var deleteButton = deleteButtons[i];
			// The 18 wide badge starts 16 inside the trailing edge, so it overhangs the circle's
			// top right corner by 2.
			deleteButton.topLeft(button.trailingEdge - Units.s(16.0), button.topEdge - Units.s(2.0), Units.s(18.0), Units.s(18.0));
			deleteButton.radius = Units.s(9.0);
			deleteButton.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(Units.s(9.0));
			// The ring keeps the ✕'s two colours apart over any picture.
			deleteButton.BorderThickness = new Microsoft.UI.Xaml.Thickness(Units.s(1.0));
			deleteButton.BorderBrush = new SolidColorBrush(Theme.backControl);
			deleteButton.imageSize = Units.s(8.0);
		}

		// The add button follows whichever panel is last visible.
		var actionsBottom = customButtons.Count == 0 ? colorPanel.bottomEdge : customPanel.bottomEdge;
		addButton.top(0, actionsBottom + Units.s(16.0), avatarPanel.width, Units.s(50.0));
		addButton.radius = Units.s(12.0);
		addButton.pen = new Acheron.Pen(FontDaltalia.medium(16.0 * Units.S), ColorAcheron.white, Alignment.center);
		addButton.imageSize = Units.s(16.0);
		// The spinner takes the add button's row as a 50 square at the left edge.
		spinner.top(0, actionsBottom + Units.s(16.0), Units.s(50.0), Units.s(50.0));
		// Content height includes the bottom safe area so the add button can scroll clear of it.
		scrollView.contentHeight = addButton.bottomEdge + Units.s(24.0) + safeAreaInsets.bottom;
	}
}
