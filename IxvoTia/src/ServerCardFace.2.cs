/*
 * Shows server-sent cards on the NoticeFace layout, placed in the assistant zone when the source
 * is "assistant" and in the server zone otherwise. The identity upper-cases the id, so ids that
 * differ only in case map to the same identity. When there is an author assistant id, the icon
 * fills its tile and both are rounded by s(26), half of the s(52) tile.
 */
using Acheron;

namespace IxvoTia;

public class ServerCardFace : NoticeFace {
	public readonly string cardId;
	public readonly bool isOwned;
	readonly string cardSource;
	readonly string? authorAssistantId;

	public override CardZone zone => cardSource == "assistant" ? CardZone.assistant : CardZone.server;
	public override string identity => $"server:{cardId.ToUpperInvariant()}";

	public override void layoutSubviews() {
		base.layoutSubviews();
		if (authorAssistantId == null) return;
		ViewMitraTheme.applyFixedCorners(iconBackgroundView, s(26));
		iconView.topLeft(0, 0, iconBackgroundView.width, iconBackgroundView.height);
		iconView.cornerRadius = s(26);
	}

	/// <summary>
	/// Only absolute URIs whose scheme starts with "http" (so http or https) are returned; anything
	/// else gives null.
	/// </summary>
	static Uri? link(ServerCard card)
		=> card.raw.action is string action && Uri.TryCreate(action, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? uri : null;
}
