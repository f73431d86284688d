/*
 * Builds a right-click menu for a text field whose entries call the field's own clipboard and
 * editing methods. Each time the menu opens, every entry is shown or collapsed from the field's
 * current state: read-only flag, selection, clipboard, undo history and text. If that leaves every
 * entry collapsed, the menu hides itself as soon as it has opened. Controls that are not a TextBox
 * get no menu.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Acheron;

// A context menu for a text field. MenuFlyout entries only show their shortcut
// text; the keys themselves stay with the field.
internal static class TextMenu
{
    /// <summary>
    /// Replaces the control's ContextFlyout with a new menu on each call; a control that is not a
    /// TextBox returns early and keeps its existing ContextFlyout.
    /// </summary>
    internal static void attach(Control control)
    {
        if (control is not TextBox field) return;
        var secret = control is PasswordBox;

        var menu = new MenuFlyout();
        var cut = sa(menu, field, "Cut", Symbol.Cut, "Ctrl+X", field.CutSelectionToClipboard);
        var copy = sa(menu, field, "Copy", Symbol.Copy, "Ctrl+C", field.CopySelectionToClipboard);
        var paste = sa(menu, field, "Paste", Symbol.Paste, "Ctrl+V", field.PasteFromClipboard);
        var undo = sa(menu, field, "Undo", Symbol.Undo, "Ctrl+Z", field.Undo);
        var redo = sa(menu, field, "Redo", Symbol.Redo, "Ctrl+Y", field.Redo);
        var selectAll = sa(menu, field, "Select All", null, "Ctrl+A", field.SelectAll);
        // Visibility is recomputed on every opening, not once, because selection, clipboard and
        // undo history change between openings.
        menu.Opening += (_, _) =>
        {
            var writable = !field.IsReadOnly;
            // Cut and copy need a non-empty selection.
            var shown = field.SelectionLength > 0;
            cut.Visibility = visible(!secret && writable && shown);
            copy.Visibility = visible(!secret && shown);
            // Paste needs a writable field and clipboard content the field reports it can accept.
            paste.Visibility = visible(writable && field.CanPasteClipboardContent);
            undo.Visibility = visible(!secret && writable && field.CanUndo);
            redo.Visibility = visible(!secret && writable && field.CanRedo);
            // An empty field has nothing to select
            var text = secret ? ((PasswordBox)control).Password : field.Text;
            selectAll.Visibility = visible(text.Length > 0);
        };
        // Nothing to offer: close instead of showing an empty menu.
        menu.Opened += (_, _) =>
        {
            // Opened follows Opening, so this check sees the visibility just set for this opening.
            if (menu.Items.All(entry => entry.Visibility == Visibility.Collapsed))
                menu.Hide();
        };
        control.ContextFlyout = menu;
    }

    /// <summary>
    /// Adds one entry to the menu in call order and returns it so Opening can toggle it; a null
    /// symbol leaves the entry without an icon, as for Select All.
    /// </summary>
    private static MenuFlyoutItem sa(MenuFlyout menu, TextBox field, string title, Symbol? symbol, string shortcut, Action action)
    {
        var item = new MenuFlyoutItem { Text = title.localized, KeyboardAcceleratorTextOverride = shortcut };
        if (symbol is { } icon) item.Icon = new SymbolIcon(icon);
        item.Click += (_, _) => action();
        menu.Items.Add(item);
        return item;
    }

    private static Visibility visible(bool shown) => shown ? Visibility.Visible : Visibility.Collapsed;
}
