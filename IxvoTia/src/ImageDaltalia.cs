/*
 * Resolves an icon name to a bundled image through up to three lookups: the name itself, a
 * redirect table, then a table keyed by SF Symbol names with a default icon. Every image returned
 * is switched to template rendering, so it takes the tint of wherever it is drawn. The redirect
 * table is public and its entries can be changed by other code; the SF Symbol table is private to
 * this class.
 */
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public static class ImageDaltalia
{
	// Look up the bundled image first, then the bundled asset it is drawn with
	// under another name. Otherwise map an SF Symbol name to a bundled asset;
	// anything unmapped falls back to "InfoCircle".
	public static Image daltalia(string name)
	{
		// A name that is itself a bundled asset wins, so adding an asset named like an SF Symbol
		// overrides that symbol's mapping below.
		if (Image.named(name) is { } bundled)
			return bundled.withRenderingMode(true);                    // isTemplate

		// Both lookups must succeed. A redirect whose target asset is absent drops through to the
		// SF Symbol map instead of returning null.
		if (mirroredDaltaliaImages.GetValueOrDefault(name) is { } mirroredName &&
			Image.named(mirroredName) is { } mirroredBundled)
			return mirroredBundled.withRenderingMode(true);

		// Unknown names yield the default icon, so "star" gives InfoCircle. Null comes back only
		// when the chosen asset itself cannot be loaded.
		var fallbackName = sfMap.GetValueOrDefault(name) ?? "InfoCircle";
		return Image.named(fallbackName)?.withRenderingMode(true);    // isTemplate
	}

	// Names drawn with a bundled asset of another name, tried before the SF Symbol map.
	public static readonly Dictionary<string, string> mirroredDaltaliaImages = new()
	{
		["arrow-share-right"] = "ReplyConnector",
		["chevron.navigation.left"] = "NavigationChevron",
		["chevron.compact.left"] = "Chevron",
	};

	/// <summary>
	/// Keys are SF Symbol names and values are bundled asset names. Many keys share one asset:
	/// every doc-style symbol lands on Paperclip, for example. The left compact and navigation
	/// chevrons are not listed here because they sit in the redirect table above.
	/// </summary>
	static readonly Dictionary<string, string> sfMap = new()
	{
		["checkmark"] = "pwCheckmark",
		["checkmark.circle.fill"] = "CheckMark",
		["checkmark.square.fill"] = "Task",
		["square"] = "Square",
		["circle"] = "Circle",
		["chevron.left"] = "ArrowLeft",
		["chevron.right"] = "Chevron",
		["chevron.forward"] = "Chevron",
		["chevron.compact.right"] = "Chevron",
		["chevron.navigation.right"] = "NavigationChevron",
		["xmark"] = "pwClose",
		["xmark.circle.fill"] = "pwClose",
		["plus"] = "Plus",
		["plus.circle.fill"] = "Plus",
		["play.fill"] = "Play",
		["play.circle.fill"] = "Play",
		["pause.fill"] = "Pause",
		["pause.circle.fill"] = "AudioPause",
		["stop.fill"] = "Stop",
		["mic.fill"] = "Mic",
		["arrow.counterclockwise"] = "Sync",
		["arrow.uturn.backward"] = "Sync",
		["folder.fill"] = "Folder",
		["folder.badge.plus"] = "FolderPlus",
		["lock"] = "Lock",
		["gift"] = "Credits",
		["phone.fill"] = "Phone",
		["phone.arrow.up.right"] = "PhoneUp",
		["phone.arrow.down.left"] = "PhoneIncoming",
		["phone.arrow.right.fill"] = "PhoneForwarding",
		["phone.badge.plus"] = "AddPerson",
		["doc.on.doc"] = "Clipboard",
		["chevron.left.forwardslash.chevron.right"] = "Terminal",
		["square.and.arrow.up"] = "Share",
		["photo"] = "Photo",
		["photo.fill"] = "Photo",
		["video"] = "Camera",
		["ellipsis"] = "Ellipses",
		["waveform"] = "Waveform",
		["recordingtape"] = "Record",
		["gearshape"] = "Settings",
		["person.2"] = "Contact",
		["safari"] = "Globe",
		["globe"] = "Globe",
		["moon.fill"] = "DayTime",
		["apple.logo"] = "Apple",
		["sparkles"] = "Daltalia",
		["lock.fill"] = "Lock",
		["heart.fill"] = "Heart",
		["key.fill"] = "Key",
		["lightbulb.fill"] = "Daltalia",
		["textformat"] = "sEdit",
		["arrow.up"] = "ArrowUp",
		["arrow.down"] = "ArrowDown",
		["arrow.up.arrow.down"] = "Filter",
		["arrow.up.right"] = "Outgoing",
		["rectangle.portrait.and.arrow.right"] = "Leave",
		["exclamationmark.triangle"] = "ServerError",
		["exclamationmark.triangle.fill"] = "ServerError",
		["doc.fill"] = "Paperclip",
		["doc.text.fill"] = "Paperclip",
		["doc.text"] = "Paperclip",
		["doc.richtext.fill"] = "Paperclip",
		["doc.plaintext.fill"] = "Paperclip",
		["doc.zipper"] = "Paperclip",
		["doc"] = "Paperclip",
		["tablecells.fill"] = "Task",
		["rectangle.fill.on.rectangle.fill"] = "Photo",
		["play.rectangle.fill"] = "Play",
		["play.rectangle"] = "Play",
		["chart.bar.doc.horizontal.fill"] = "Paperclip",
		["archivebox.fill"] = "Paperclip",
		["arrowshape.turn.up.left"] = "ReplyConnector",
		["arrow.turn.right.up"] = "ArrowTurnRightUp",
		["arrow.turn.right.down"] = "ArrowTurnRightDown",
		["location"] = "LocationPin",
		["mappin.and.ellipse"] = "LocationPin",
		["person.crop.circle"] = "Contact",
		["headphones"] = "Headphones",
		["calendar"] = "DayTime",
		["bag"] = "Credits",
		["link"] = "Globe",
		["bell.fill"] = "Alarm",
		["alarm.fill"] = "Alarm",
		["fork.knife"] = "Map",
		["checklist"] = "Task",
	};
}
