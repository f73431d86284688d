/*
 * Stacks two archive list controllers on top of each other, each filling the whole view, and shows
 * one at a time. A dropdown bar button switches between them. Each call to selectArchive records
 * the chosen index and rebuilds the button's title and menu. It then hides every child except the
 * chosen one. The children stay attached, so each list keeps its state while hidden.
 * ArchiveController holds only a back-reference to the view controller.
 */
using Acheron;

namespace IxvoTia;

public class ArchiveController
{
    public ArchiveViewController? vc;
}

public class ArchiveViewController : DMViewController
{
    private readonly BarButtonItem choices = new();
    private readonly AEViewController[] archives =
    [
        new ArchivedChatsViewController(),
        new ArchivedConversationsViewController(),
    ];

    private int selectedArchive;

    /// <summary>
    /// The index must be valid for both options and archives, which line up by position: 0 is
    /// "Assistants" (chats) and 1 is "Calls" (conversations). The action is rebuilt on every call
    /// so that the checkmark follows the current index.
    /// </summary>
    private void selectArchive(int index)
    {
        selectedArchive = index;

        var options = new[]
        {
            "Assistants".localized,
            "Calls".localized,
        };

        choices.title = options[index] + "  ▾";
        choices.tintColor = Theme.textTitle;
        choices.action = () =>
        {
            var menu = new Menu();
            for (int i = 0; i < options.Length; i++)
            {
                // A C# for-loop variable is shared across iterations, so without this copy every
                // menu closure would see options.Length.
                var choice = i;
                menu.add(options[choice], () =>
                {
                    selectArchive(choice);
                }, choice == index ? Icon.value("\ue73e") : null);
            }

            BarButtonItemMenu.presentMenu(choices, menu);
        };

        navigationItem.rightBarButtonItem = choices;

        for (int i = 0; i < archives.Length; i++)
        {
            archives[i].view.isHidden = i != index;
        }
    }

    public override void setupSubviews()
    {
        base.setupSubviews();

        title = "Archive".localized;

        foreach (var archive in archives)
        {
            addChild(archive);
            view.addSubview(archive.view);
        }

        // The first archive is shown by default.
        selectArchive(0);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();

        foreach (var archive in archives)
        {
            // Every child gets the same full frame, so visibility alone decides which one shows.
            archive.view.topLeft(0, 0, view.width, view.height);
        }
    }
}
