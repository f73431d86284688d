using System;
using Acheron;

namespace IxvoTia {
/// A notice card delivered by the server. Its link opens in the built-in browser; a card from an
/// assistant wears that assistant's picture, filling a rounded icon tile.
public class ServerCardFace : NoticeFace {
	public readonly string cardId;
	public readonly bool isOwned;
	readonly string cardSource;
	readonly string authorAssistantId;
	
	/// <summary>
	/// The card's icon, title and message; a web link adds an Open button that shows it in the built-in
	/// browser. The card is the user's own when it carries their user id (rather than going to everyone).
	/// </summary>
	public ServerCardFace (ServerCard card)
	: base(card.raw.icon, card.raw.title, card.raw.message, link(card) == null ? null : "Open".localized, link(card) is Uri url ? () => ApplicationDaltalia.openDaltalia(url) : null) {
		cardId = card.id;
		isOwned = card.raw.userId != null;
		cardSource = card.raw.source;
		authorAssistantId = card.raw.assistantId;
		if (authorAssistantId != null) {
			var assistant = Observers.assistants.assistant(authorAssistantId);
			setIconImage(AssistantAvatar.image(assistant?.avatar ?? "", assistant?.name ?? "", Units.s(52)));
		}
	}

	public override CardZone zone {
		get {
			switch (cardSource) {
				case "assistant": return CardZone.assistant;
				default: return CardZone.server;
			}
		}
	}
	
	/// <summary>
	/// Ids that differ only in case give the same identity.
	/// </summary>
	public override string identity { get { return "server:" + cardId.ToUpperInvariant(); } }
	
	public override void layoutSubviews () {
		base.layoutSubviews();
		if (authorAssistantId == null) {
			return;
		}
		// This runs after the base layout so that it overrides the 16-unit corners. 26 is half of
		// the 52-unit tile.
		ViewMitraTheme.applyFixedCorners(iconBackgroundView, Units.s(26));
		iconView.topLeft(0, 0, iconBackgroundView.width, iconBackgroundView.height);
		iconView.cornerRadius = Units.s(26);
	}
	
	static Uri link (ServerCard card) {
		string raw = card.raw.action;
		Uri url;
		// Only absolute URIs whose scheme starts with "http" are kept; anything else gives null.
		if (raw == null || !Uri.TryCreate(raw, UriKind.Absolute, out url) || !url.Scheme.StartsWith("http")) {
			return null;
		}
		return url;
	}
}
}
