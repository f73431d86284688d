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
