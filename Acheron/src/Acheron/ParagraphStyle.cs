/*
 * Immutable paragraph layout values set once through init accessors; spacings and indents default
 * to zero, the tab stop to null, and alignment to natural.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Controls;
using Windows.UI.Text;

namespace Acheron;

//	Platform-neutral paragraph metadata.
public sealed record ParagraphStyle() {
	public double lineSpacing { get; init; }
	public double paragraphSpacingBefore { get; init; }
	public double paragraphSpacing { get; init; }
	public double firstLineHeadIndent { get; init; }
	public double headIndent { get; init; }
	public double? tabStop { get; init; }
	public Alignment alignment { get; init; } = Alignment.natural;
}
