using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace Acheron;

// Cocoa's UIMenu builder, on WinUI's flyout. Builds once, presents as many times as asked.
public class Menu
{
    // Paints a destructive item.
    public static Color destructiveColor = ColorAcheron.rgb(0xC42B1C);

    // Menu entries are a small closed set of shapes; a record is the natural carrier for that.
    private abstract record Entry;
    // A shortcut label is display-only — the keypress itself is still handled wherever the item is wired.
    private sealed record Item(string title, Action handler, string glyph, bool destructive, bool disabled, string subtitle, string shortcut) : Entry;
    private sealed record Submenu(string title, Menu menu, string glyph) : Entry;
    private sealed record Separator : Entry;

    private readonly List<Entry> entries = new();

    public Menu add(string title, Action handler, string glyph = null, bool destructive = false, bool disabled = false, string subtitle = null, string shortcut = null)
    {
        entries.Add(new Item(title, handler, glyph, destructive, disabled, subtitle, shortcut));
        return this;
    }

    public Menu add(string title, Menu submenu, string glyph = null)
    {
        entries.Add(new Submenu(title, submenu, glyph));
        return this;
    }

    public Menu addSeparator()
    {
        entries.Add(new Separator());
        return this;
    }

    public bool isEmpty => entries.Count == 0;

    private void fill(IList<MenuFlyoutItemBase> items, MenuFlyout flyout)
    {
        foreach (Entry entry in entries)
        {
            switch (entry)
            {
                case Item item:
                    MenuFlyoutItem flyoutItem = new() { Text = item.subtitle == null ? item.title : $"{item.title} ({item.subtitle})" };
                    flyoutItem.IsEnabled = !item.disabled;
                    if (item.glyph != null) flyoutItem.Icon = new FontIcon { Glyph = item.glyph, FontFamily = new FontFamily("Segoe Fluent Icons") };
                    if (item.destructive) flyoutItem.Foreground = new SolidColorBrush(destructiveColor);
                    // Display-only; the keypress is handled where the item is wired.
                    if (item.shortcut != null) flyoutItem.KeyboardAcceleratorTextOverride = item.shortcut;
                    // The handler runs after the menu's Closed, once Uno has hidden any flyout still open, so a menu or
                    // action sheet the handler presents stays up.
                    flyoutItem.Click += (_, _) => flyout.Closed += (_, _) => DispatchQueue.main.async(item.handler);
                    items.Add(flyoutItem);
                    break;
                case Submenu submenu:
                    MenuFlyoutSubItem subItem = new() { Text = submenu.title };
                    if (submenu.glyph != null) subItem.Icon = new FontIcon { Glyph = submenu.glyph, FontFamily = new FontFamily("Segoe Fluent Icons") };
                    submenu.menu.fill(subItem.Items, flyout);
                    items.Add(subItem);
                    break;
                case Separator: items.Add(new MenuFlyoutSeparator()); break;
            }
        }
    }

    // With point set it flies at that point (right-click); without, off the anchor.
    public void present(UIElement anchor, Point? point = null, Action onClose = null, bool trailing = false)
    {
        if (entries.Count == 0 || anchor.XamlRoot == null) return;

        // The flyout stays inside the window.
        MenuFlyout flyout = new() { ShouldConstrainToRootBounds = true };
        if (onClose != null) flyout.Closed += (_, _) => onClose();
        fill(flyout.Items, flyout);
        // trailing is the requested edge; layoutIsRTL says which side that edge is on.
        if (point != null) flyout.ShowAt(anchor, new FlyoutShowOptions { Position = point.Value });
        else flyout.ShowAt(anchor, new FlyoutShowOptions
        {
            Placement = trailing != Screen.layoutIsRTL ? FlyoutPlacementMode.BottomEdgeAlignedRight : FlyoutPlacementMode.BottomEdgeAlignedLeft
        });
    }
}

public static class MenuAcheron
{
    // The menu is built at the moment of the right-click.
    public static void addContextMenu(this UIElement view, Func<Menu> menu)
    {
        view.RightTapped += (_, e) =>
        {
            Menu itemMenu = menu();
            if (itemMenu == null || itemMenu.isEmpty) return;
            e.Handled = true;
            itemMenu.present(view, point: e.GetPosition(view));
        };
    }
}
