/*
 * Immutable records describe text styling and inline image attachments; callers derive variants
 * with `with`, and null properties carry no value.
 */
namespace Acheron;

using Windows.Foundation;
using Windows.UI;

public sealed record TextAttachment(Image image, Size size, double baselineOffset = 0, Color? tint = null);

public sealed record TextAttributes {
	public Font? font { get; init; }
	public Color? color { get; init; }
	public Color? background { get; init; }
	public bool underline { get; init; }
	public bool strikethrough { get; init; }
	public Uri? link { get; init; }
	public ParagraphStyle? paragraph { get; init; }
	public TextAttachment? attachment { get; init; }
	public bool thickened { get; init; }
	public string? mark { get; init; }
}
