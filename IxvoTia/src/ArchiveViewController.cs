/*
 * Shows one of two archived lists in the same area. Both child controllers are added and sized to
 * the full view, and selectArchive hides all but the chosen one. The right bar button names the
 * current choice and opens a menu whose entries call selectArchive again.
 */
namespace IxvoTia;

using Acheron;
using Microsoft.UI.Xaml;

#nullable enable

public
class ArchiveViewController : DMViewController
{
    private readonly BarButtonItem choices = new BarButtonItem();
    private readonly AEViewController[] archives = [new ArchivedChatsViewController(), new ArchivedConversationsViewController()];
    private int selectedArchive;

    private
    void selectArchive(int index)
    {
        selectedArchive = index;
        var options = new[]
        {
            StringAcheron.localized("Assistants"), StringAcheron.localized("Calls")
        };
        choices.title = options[index] + @"  ▾";
        choices.tintColor = Theme.textTitle;
        // The action is rebuilt on each selection so the menu marks the current index. The order
        // of the options must match the order of the archives array.
        choices.action = () => {
            var menu = new Menu();
            for (var choice = 0; choice < options.Length; choice++) {
                // Copied on each iteration so every menu closure keeps its own index rather than
                // the loop variable's final value.
                var selected = choice;
                menu.add(options[choice], () => selectArchive(selected), choice == index ? "\uE73E" : null);
            }

            BarButtonItemMenu.presentMenu(choices, menu);
        };
        navigationItem.rightBarButtonItem = choices;
        for (var a = 0; a < archives.Length; a++) {
            archives[a].view.isHidden = a != index;
        }
    }

    public override
    void setupSubviews()
    {
        base.setupSubviews();
        title = StringAcheron.localized("Archive");
        foreach (var archive in archives) {
            addChild(archive);
            view.addSubview(archive.view);
        }
        // Runs after the children are added, because it toggles their views' visibility.
        selectArchive(0);
    }

    public override
    void layoutSubviews()
    {
        base.layoutSubviews();
        foreach (var archive in archives) {
            archive.view.topLeft(0, 0, view.width, view.height);
        }
    }
}
