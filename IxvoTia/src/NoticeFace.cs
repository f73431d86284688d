/*
 * Builds a home-screen notice card with an icon tile at the left, a title and body beside it, and
 * an optional action button below them. The constructor wires the subviews, and `setIcon` chooses
 * between a shipped photograph, an emoji glyph and a named image, recording that choice in
 * `isOwnIcon` and the hidden flags of `emojiLabel` and `iconView`. `layoutSubviews` then positions
 * everything and calls `layoutEmoji`, which reads that state to size the emoji and inset a
 * photograph. `faceHeight` measures the same texts, using widths derived from `cardWidth`, to
 * report the card's height before layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia {
public class NoticeFace : Face {
	public readonly AEView iconBackgroundView = new AEView();
	public readonly ImageView iconView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };

	/// An emoji drawn in the icon tile instead of an image. Hidden while `isOwnIcon` is true.
	private readonly Label emojiLabel = new Label();
	public readonly Label titleLabel = new Label() { numberOfLines = 0 };
	public readonly Label bodyLabel = new Label() { numberOfLines = 0 };
	public readonly AEButton actionButton = AEButtonMitra.mitraHomeAction();

	private readonly Action onAction;
	/// <summary>
	/// True only while `iconView` shows a shipped photograph, which makes `layoutEmoji` inset it
	/// instead of leaving the 28-unit centered size.
	/// </summary>
	private bool isOwnIcon;

	public NoticeFace(string icon, string title, string body, string action = null, Action onAction = null) {
		this.onAction = onAction;
		addSubview(iconBackgroundView);
		iconBackgroundView.addSubview(iconView);
		iconBackgroundView.addSubview(emojiLabel);
		setIcon(icon);
		titleLabel.text = title;
		addSubview(titleLabel);
		bodyLabel.text = body;
		addSubview(bodyLabel);
		// Without an action label the button is hidden, and `layoutSubviews` gives it zero height
		// while `faceHeight` adds no room for it.
		actionButton.isHidden = (action == null);
		actionButton.title = action;
		actionButton.addAction(actionTapped);
		addSubview(actionButton);
		// When a handler is given, tapping anywhere on the card runs it, just as the button does.
		if (onAction != null) {
			addAction(actionTapped);
		}
		colorSubviews();
	}

	private void actionTapped () {
		onAction?.Invoke();
	}
	
	/// An emoji, or a symbol name the emoji map knows, draws as a shipped photograph if there is
	/// one, otherwise as the emoji. Anything else is drawn as the image named `fallback`
	/// (`icon` when no fallback is given).
	public void setIcon (string icon, string fallback = null) {
		// A symbol name is normalised before lookup, so "person.2.fill" becomes "person.2" and
		// maps to "🫂". A name not in the map yields null.
		string emoji = isEmoji(icon) ? icon : emojiMap.GetValueOrDefault(symbolKey(icon));

		if (emoji != null) {
			string photo = photoIcons.GetValueOrDefault(emoji);
			Image photoImage = (photo == null ? null : Image.named(photo));
			// `Image.named` can return null. A missing asset then falls through to the emoji path.
			if (photoImage != null) {
				isOwnIcon = true;
				emojiLabel.isHidden = true;
				iconView.isHidden = false;
				iconView.image = photoImage;
				setNeedsLayout();
				return;
			}
		}
		isOwnIcon = false;

		// Some emoji only exist on Windows 11's font; elsewhere Segoe UI Emoji draws tofu.
		if (emoji != null && !hasGlyph(emoji)) {
			emoji = null;
		}

		if (fallback == null) {
			fallback = icon;
		}
		emojiLabel.text = emoji;
		emojiLabel.isHidden = (emoji == null);
		iconView.isHidden = (emoji != null);
		// The named image is tried first, then `ImageDaltalia.daltalia`. The fallback is only
		// reached when no emoji will be drawn.
		iconView.image = (emoji == null ? (Image.named(fallback)?.withRenderingMode(true) ?? ImageDaltalia.daltalia(fallback)) : null);
	}

	/// <summary>
	/// Shows the given image at the plain icon size. `isOwnIcon` is cleared, so `layoutEmoji` will
	/// not inset it, and a subclass may resize `iconView` after the base layout.
	/// </summary>
	public void setIconImage (Image image) {
		isOwnIcon = false;
		emojiLabel.isHidden = true;
		iconView.isHidden = false;
		iconView.image = image;
	}

	/// Sizes the emoji to the icon view's height across the whole tile; a shipped photograph
	/// is inset within the tile.
	protected void layoutEmoji () {
		// The font size comes from `iconView.height`, which `layoutSubviews` sets to 28 units just
		// before this call, so that order must be kept.
		emojiLabel.pen = new Pen(Font.system(iconView.height), Theme.textTitle, alignment: Alignment.center);
		emojiLabel.topLeft(0, 0, iconBackgroundView.width, iconBackgroundView.height);
		if (isOwnIcon) {
			// The 13% margins and 74% size fill the tile's middle. For a 52-unit tile this is
			// about 6.8 units of margin and a 38.5-unit square.
			iconView.topLeft(iconBackgroundView.width * 0.13, iconBackgroundView.height * 0.13,
				iconBackgroundView.width * 0.74, iconBackgroundView.height * 0.74);
		}
	}

	static bool isEmoji (string text) {
		// True for a non-empty string with no letters, digits, '.', '_' or '-'. "⭐️" passes, while
		// "ThumbsUp" and "person.2" do not.
		return (text.Length > 0 && !text.Any(c => char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == '-'));
	}

	/// Emoji drawn with an image the app ships instead of the font's glyph.
	private static readonly Dictionary<string, string> photoIcons = new Dictionary<string, string>() {
		["🔔"] = "HomeIconBell",
		["📲"] = "HomeIconOutgoing",
		["📞"] = "HomeIconPhone",
		["📣"] = "HomeIconMegaphone",
		["🗣️"] = "HomeIconVoice",
		["🫂"] = "HomeIconContacts",
		["🧩"] = "HomeIconConnectors",
		["✉️"] = "HomeIconEnvelope",
		["💻"] = "HomeIconMac",
		["⭐️"] = "HomeIconStar",
	};

	/// Glyphs absent from Segoe UI Emoji before Windows 11.
	private static readonly HashSet<string> windows11Only = new HashSet<string>() {
		"🫂",
	};

	private static bool hasGlyph (string emoji) {
		// A glyph is assumed present off Windows, on Windows build 22000 or later, or when it is
		// not listed in `windows11Only`.
		return !OperatingSystem.IsWindows() || OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000) || !windows11Only.Contains(emoji);
	}

	/// The emoji map's key for a symbol name: lowercased, minus `.fill`.
	static string symbolKey (string name) {
		string key = name.ToLowerInvariant();
		// Only a trailing ".fill" is removed: "Bell.fill" gives "bell", but "fill.bell" is left as
		// is.
		return (key.EndsWith(".fill") ? key.Substring(0, key.Length - 5) : key);
	}

	private static readonly Dictionary<string, string> emojiMap = new Dictionary<string, string>() {
		["sparkles"] = "✨",
		["star"] = "⭐️",
		["heart"] = "❤️",
		["gift"] = "🎁",
		["party.popper"] = "🎉",
		["bell"] = "🔔",
		["megaphone"] = "📣",
		["lightbulb"] = "💡",
		["info.circle"] = "💡",
		["calendar"] = "📅",
		["clock"] = "⏰",
		["alarm"] = "⏰",
		["phone"] = "📞",
		["outgoing"] = "📲",
		["phone.arrow.up.right"] = "📲",
		["phone.arrow.down.left"] = "📞",
		["envelope"] = "✉️",
		["message"] = "💬",
		["bubble.left"] = "💬",
		["bubble.left.and.bubble.right"] = "💬",
		["person"] = "👤",
		["person.2"] = "🫂",
		["lock"] = "🔒",
		["key"] = "🔑",
		["link"] = "🔗",
		["mappin"] = "📍",
		["mappin.and.ellipse"] = "📍",
		["mac"] = "💻",
		["laptopcomputer"] = "💻",
		["thumbsup"] = "👍",
		["hand.thumbsup"] = "👍",
		["creditcard"] = "💳",
		["dollarsign.circle"] = "💰",
		["waveform"] = "🗣️",
		["safari"] = "🧭",
		["globe"] = "🌐",
		["puzzlepiece"] = "🧩",
		["checkmark.circle"] = "✅",
		["checkmark.shield"] = "🛡️",
		["exclamationmark.triangle"] = "⚠️"
	};

	double titleWidth { get { return cardWidth - Units.s(32) - Units.s(16) - Units.s(52) - Units.s(12) - Units.s(44); } }
	double bodyWidth { get { return cardWidth - Units.s(32) - Units.s(16) - Units.s(52) - Units.s(12) - Units.s(16); } }

	protected Pen titlePen { get { return new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle); } }
	protected Pen bodyPen { get { return new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle); } }
	protected Pen actionPen { get { return new Pen(FontDaltalia.medium(12 * Units.S), Theme.textUser, alignment: Alignment.center); } }
	public override double faceHeight {
		get {
			double titleHeight = Math.Ceiling(titlePen.size(titleLabel.text ?? "", titleWidth).Height);
			double bodyHeight = Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", bodyWidth).Height);
			// The content is at least as tall as the icon tile. Reading Units.s(n) as n, a 20-unit
			// title and 18-unit body give 44, raised to 52, and with the button the card is
			// 16+52+12+34+16 = 130.
			double contentHeight = Math.Max(Units.s(52), titleHeight + Units.s(6) + bodyHeight);
			return (Units.s(16) + contentHeight + (actionButton.isHidden ? 0 : Units.s(12) + Units.s(34)) + Units.s(16));
		}
	}

	public override void colorSubviews() {
		iconBackgroundView.backgroundColor = Theme.backControl;
		iconView.tintColor = Theme.textButton;
		actionButton.fillColor = Theme.backActive;
	}

	public override void layoutSubviews() {
		titleLabel.pen = titlePen;
		bodyLabel.pen = bodyPen;
		actionButton.pen = actionPen;
		
		iconBackgroundView.topLeft(Units.s(16), Units.s(16), Units.s(52), Units.s(52));
		ViewMitraTheme.applyFixedCorners(iconBackgroundView, Units.s(16));
		iconView.center(0, 0, Units.s(28), Units.s(28));
		layoutEmoji();
		double titleWidth = width - iconBackgroundView.trailingEdge - Units.s(16 + 28);
		double titleHeight = Math.Ceiling(titlePen.size(titleLabel.text ?? "", titleWidth).Height);
		double bodyWidth = width - iconBackgroundView.trailingEdge - Units.s(16);
		double bodyHeight = Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", bodyWidth).Height);
		titleLabel.topLeft(iconBackgroundView.trailingEdge + Units.s(12), Units.s(16), titleWidth, titleHeight);
		// The body either sits below the title or is bottom-aligned with the icon tile, whichever
		// is lower. With the title ending at 36 and an 18-unit body, max(42, 68-18=50) puts it at
		// 50, so it ends flush with the tile.
		bodyLabel.topLeft(titleLabel.leadingEdge, Math.Max(titleLabel.bottomEdge + Units.s(6), iconBackgroundView.bottomEdge - bodyHeight), bodyWidth,bodyHeight);
		
		// The button hugs its title plus 24 units of padding but is never wider than the body
		// column.
		double actionWidth = Math.Ceiling(actionPen.size(actionButton.title ?? "").Width) + Units.s(24);
		actionWidth = Math.Min(bodyWidth, actionWidth);
		actionButton.topLeft(
			titleLabel.leadingEdge,
			Math.Max(bodyLabel.bottomEdge, iconBackgroundView.bottomEdge) + Units.s(12),
			actionWidth,
			actionButton.isHidden ? 0 : Units.s(34)
		);
		actionButton.radius = -1;
	}
}
}
