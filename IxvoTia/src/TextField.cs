using System;
using System.Linq;
using Acheron;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.System;
using Windows.UI.Core;

namespace IxvoTia;

public static class TextViewDaltalia
{
	// Vertical center for composer controls: the middle of the text frame's
	// last line, so the controls stay anchored to the bottom row as the text
	// grows upward.
	public static double composerControlCenterY(this TextField textView, Rect textFrame)
	{
		// "Ag" measures one line with both an ascender and a descender, rounded up to whole units.
		var lineHeight = Math.Ceiling(textView.pen.size("Ag").Height);
		// Text shorter than a line centers within its own frame instead of going above it.
		return textFrame.Bottom - Math.Min(textFrame.Height, lineHeight) / 2;
	}

	extension(TextField textView)
	{
		// Height the text needs at the field's current width, measured on the
		// native TextBox; one line's height while there is no width or no TextBox.
		public double anticipatedHeight
		{
			get
			{
				var width = textView.width;
				// Before layout gives it a width, or without a native TextBox, only one line's
				// height can be known.
				if (width <= 0 || textView.Children.OfType<TextBox>().FirstOrDefault() is not { } textField)
					return Math.Ceiling(textView.pen.size("Ag").Height);

				// The height is unbounded so DesiredSize reports the full wrapped height at this
				// width.
				textField.Measure(new Size(width, double.PositiveInfinity));
				return Math.Ceiling(textField.DesiredSize.Height);
			}
		}
	}
}

// Enter invokes `onSend`; Shift+Enter and IME composition fall through to the
// platform default. The numpad Enter arrives as VirtualKey.Enter too.
public sealed class DesktopComposerTextView : TextField
{
	public System.Action onSend;
	bool composing, sent;

	public DesktopComposerTextView() : base(true)
	{
		// Composition state is tracked so the Enter that confirms an IME candidate never sends.
		if (Children.OfType<TextBox>().FirstOrDefault() is { } textField)
		{
			textField.TextCompositionStarted += (_, _) => composing = true;
			textField.TextCompositionEnded += (_, _) => composing = false;
			// Uno's Skia TextBox still inserts the Enter after a handled PreviewKeyDown (its
			// PostKeyDown ignores Handled), so the one text change right after a send is refused.
			textField.BeforeTextChanging += (_, e) => { e.Cancel = sent; sent = false; };
		}
		PreviewKeyDown += (sender, e) =>
		{
			if (e.Key != VirtualKey.Enter || composing ||
				Children.OfType<TextBox>().FirstOrDefault() is not { IsReadOnly: false }) return;
			if (InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift)
				.HasFlag(CoreVirtualKeyStates.Down)) return;    // Shift+Enter inserts a newline.
			// The key is marked handled before the callback, and the newline is refused even if
			// onSend is unset.
			e.Handled = true;
			onSend?.Invoke();
			sent = true;
		};
	}
}
