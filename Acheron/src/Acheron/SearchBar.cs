/*
 * Builds a capsule-shaped search field from a tinted backdrop, a magnifier, a single-line
 * TextField and a clear button that shows only while there is text. The TextField's change, return
 * and focus callbacks are passed on to the public onTextChange, onSearch, onBeginEditing and
 * onEndEditing actions. Each path that changes the text calls updateClear, so the clear button
 * keeps step with it. One tint colors the magnifier, the clear button and the placeholder. An
 * extension also moves a TextField's caret to its end.
 */
using System;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI;

namespace Acheron;

// Cocoa's UISearchBar, in the Safari style: a capsule, a magnifier at rest, and an x once there's text.
public class SearchBar : AEView
{
    // Shared by every search bar.
    private static readonly Image searchGlyph = Image.svg(SFSymbol.magnifyingglass, true);
    private static readonly Image clearGlyph = Image.svg(SFSymbol.xmarkCircleFill, true);

    private readonly ColorView capsule = new(ColorAcheron.alpha(ColorAcheron.black, 0.06));
    private readonly ImageView magnifier = new(searchGlyph) { contentMode = ImageView.ContentMode.scaleAspectFit };
    public readonly TextField textField = new(multiline: false);
    private readonly ImageView clearButton = new(clearGlyph) { contentMode = ImageView.ContentMode.scaleAspectFit };

    public Action<string> onTextChange = _ => { };
    public Action onSearch = () => { };
    public Action onBeginEditing = () => { };
    public Action onEndEditing = () => { };
    public SearchBar()
    {
        addSubview(capsule);
        addSubview(magnifier);

        // updateClear runs before the public callback, so the clear button is already current when
        // subscribers see the change.
        textField.onChange = value => { updateClear(); onTextChange(value); };
        textField.onReturn = () => onSearch();
        textField.onFocus = focused => { if (focused) onBeginEditing(); else onEndEditing(); };
        addSubview(textField);

        clearButton.isUserInteractionEnabled = true;
        // Clearing goes through the text setter, so the clear button hides in the same step.
        clearButton.addAction(() => { text = ""; });
        addSubview(clearButton);
        tintColor = ColorAcheron.rgb(0x8E8E93);
        updateClear();
    }

    /// <summary>
    /// The field is written only when the value really differs, but updateClear runs either way.
    /// </summary>
    public string text { get => textField.text; set { if (value != textField.text) textField.text = value; updateClear(); } }
    public string placeholder { get => textField.placeholder; set => textField.placeholder = value; }
    /// <summary>
    /// A capsule with no color set reads back as clear.
    /// </summary>
    public Color fieldColor { get => capsule.backgroundColor ?? ColorAcheron.clear; set => capsule.backgroundColor = value; }
    private Color tint;
    public Color tintColor { get => tint; set { tint = value; magnifier.tintColor = value; clearButton.tintColor = value; textField.placeholderColor = value; } }
    public Pen pen { get => textField.pen; set => textField.pen = value; }

    // tintColor is resolved at assignment; out here it is just another app color to update.
    public override void recolor(Func<Color, Color> resolve) => tintColor = resolve(tintColor);

    private void updateClear() => clearButton.isHidden = textField.text.Length == 0;

    public void resignFirstResponder() => textField.resignFirstResponder();

    public override void layoutSubviews()
    {
        double height = Units.s(36);
        capsule.cornerRadius = Units.s(18);
        capsule.left(Units.s(8), 0, width - Units.s(16), height);
        magnifier.left(Units.s(18), 0, Units.s(18), Units.s(18));
        // The clear button sits 16 in from the right edge, and the text box ends 42 from it and
        // starts at 44, just past the magnifier at 18 to 36, so the three never overlap.
        clearButton.right(-Units.s(16), 0, Units.s(18), Units.s(18));
        textField.left(Units.s(44), 0, width - Units.s(44) - Units.s(42), height);
    }
}

public static class TextFieldCaret
{
    // Puts the caret of the field's text box after its last character.
    public static void moveCaretToEnd(this TextField field)
    {
        // Only direct TextBox children of the field are affected.
        foreach (UIElement child in field.Children)
            if (child is TextBox textBox)
                textBox.SelectionStart = textBox.Text.Length;
    }
}
