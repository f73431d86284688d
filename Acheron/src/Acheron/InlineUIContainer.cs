/*
 * Span that carries an optional UI element, which RichTextBlock lifts out as an icon.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Documents;

namespace Acheron;

public class InlineUIContainer : Span
{
    public UIElement? Child { get; set; }
}
