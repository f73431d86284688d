/*
 * Turns memory groups, selections, folders, single rows and Knowledge sources into
 * `MemoryTransferItem` requests. A null `memories` list in an item means the whole group. The
 * Move/Copy menus hand the chosen mode and assistant back through caller callbacks. After a
 * transfer, `remove` prunes the moved memories from an in-memory list, and `refreshAfterTransfer`
 * reloads only the affected assistants or the user. A shared countdown calls completion once.
 * Success is shown as a notice and failure as an alert.
 */
using System.Collections;
using Acheron;

namespace IxvoTia;

public static class MemoryTransferSupport
{
    /// Returns the More button used as the selection popover's source; while
    /// disabled it pops nothing.
    public static BarButtonItem selectionButton(Menu menu, bool isEnabled)
    {
        var button = new BarButtonItem(null, ImageDaltalia.daltalia("arrow-share-right"), null, BarButtonItem.Style.done, null);
        button.accessibilityLabel = "More".localized;
        button.isEnabled = isEnabled;
        button.action = () => BarButtonItemMenu.presentMenu(button, menu);
        return button;
    }

    // MARK: - Request items

    public static List<MemoryTransferItem> items(IEnumerable<MemoryGroup> groups)
    {
        // Every item built here has null `memories`, so each group is requested whole.
        return groups.Select(group => new MemoryTransferItem(group.id, group.memoryTitle, null, null)).ToList();
    }

    public static List<MemoryTransferItem> items(ISet<SelectedMemory> selected, IEnumerable<MemoryGroup> groups)
    {
        return groups.Select(group =>
        {
            // Keeps only the memories whose (title, memory) pair is in `selected`. For a group of
            // 3 with 2 selected, the item lists those 2. With all 3 selected, `memories` is null
            // (the whole group). With none selected, the method returns null and `OfType` drops
            // the group.
            var member = group.memories
                .Where(memory => selected.Contains(new SelectedMemory(group.memoryTitle, memory)))
                .ToList();
            if (member.Count is 0) return null;
            return new MemoryTransferItem(group.id, group.memoryTitle, member.Count == group.memories.Count ? null : member, null);
        }).OfType<MemoryTransferItem>().ToList();
    }

    public static List<MemoryTransferItem> items(FolderItem folder, IEnumerable<MemoryGroup> groups)
    {
        // Matches the folder itself and its descendants. The trailing slash stops a folder "a/b"
        // from matching a sibling "a/bc".
        var prefix = folder.fullPath + "/";
        return items(groups.Where(group =>
            group.memoryTitle == folder.fullPath || group.memoryTitle.StartsWith(prefix, StringComparison.Ordinal)));
    }

    /// A single memory row, or a single Knowledge source identified by its
    /// title and type.
    public static MemoryTransferItem item(MemoryGroup group, string memory) =>
        new(group.id, group.memoryTitle, new[] { memory }, null);

    /// <summary>
    /// A Knowledge source has no id, so it is identified by its title and type only.
    /// </summary>
    public static MemoryTransferItem item(KnowledgeSource source) =>
        new(null, source.memoryTitle, null, source.type);

    /// Remove the transferred memories from the visible list right away
    /// instead of waiting on a refresh.
    public static void remove(IEnumerable<MemoryTransferItem> items, List<MemoryGroup> groups)
    {
        foreach (var item in items)
        {
            // Matches by id when the item carries one, and by title otherwise. Items with no
            // matching group are skipped.
            var index = groups.FindIndex(group => item.memoryId is { } id ? group.id == id : group.memoryTitle == item.memoryTitle);
            if (index < 0) continue;
            // A partial removal rebuilds the group with the remaining memories through `with`. A
            // whole-group item removes the entry outright.
            if (item.memories is { } removed)
            {
                var removedSet = removed.ToHashSet();
                groups[index] = groups[index] with { memories = groups[index].memories.Where(memory => !removedSet.Contains(memory)).ToList() };
            }
            else
            {
                groups.RemoveAt(index);
            }
        }
        // Drops groups that partial removals emptied, along with any group that was already empty.
        groups.RemoveAll(group => group.memories.Count is 0);
    }

    // MARK: - Menus

    private static Menu assistantMenu(IEnumerable<Assistant> assistants, MemoryTransferMode mode, Action<MemoryTransferMode, Assistant> perform)
    {
        var menu = new Menu();
        foreach (var assistant in assistants)
        {
            // Assistants with blank or whitespace-only names are listed under a generic localized
            // title.
            var title = assistant.name.Trim();
            menu.add(title.Length == 0 ? "Assistant".localized : title, () => perform(mode, assistant));
        }
        return menu;
    }

    /// Adds Move/Copy actions to a Global Memory request's More menu.
    public static void addGlobalMemoryMenus(Menu menu, Action<MemoryTransferMode, Assistant> perform)
    {
        var assistants = Observers.assistants.assistants;
        // Adds no Move/Copy entries when there are no assistants.
        if (assistants.Count is 0) return;
        menu.add("Move to Assistant…".localized, assistantMenu(assistants, MemoryTransferMode.move, perform), "\uE8DE");
        menu.add("Copy to Assistant…".localized, assistantMenu(assistants, MemoryTransferMode.copy, perform), "\uE8C8");
    }

    /// Adds Move/Copy-to-Global and Move/Copy-to-Assistant actions to an
    /// assistant request's More menu.
    public static void addAssistantMemoryMenus(Menu menu, string sourceAssistantId,
        Action<MemoryTransferMode> makeGlobal, Action<MemoryTransferMode, Assistant> perform)
    {
        // The Global Memory submenu is always added. The assistant submenus leave out the source
        // assistant and are skipped when no other assistant remains.
        menu.add("Global Memory".localized, new Menu()
            .add("Move to Global".localized, () => makeGlobal(MemoryTransferMode.move), "\uE8DE")
            .add("Copy to Global".localized, () => makeGlobal(MemoryTransferMode.copy), "\uE8C8"), "\uE774");
        var assistants = Observers.assistants.assistants.Where(assistant => assistant.id != sourceAssistantId).ToList();
        if (assistants.Count is 0) return;
        menu.add("Move to Assistant…".localized, assistantMenu(assistants, MemoryTransferMode.move, perform), "\uE8DE");
        menu.add("Copy to Assistant…".localized, assistantMenu(assistants, MemoryTransferMode.copy, perform), "\uE8C8");
    }

    // MARK: - Local refresh after a transfer

    /// Refreshes the assistants and Globals the transfer touched so the source
    /// and destination lists reflect the change, then calls completion once.
    public static void refresh(bool includeUser, IEnumerable<string> assistantIds, Action completion)
    {
        // `Distinct` refreshes each assistant once and counts it once. For includeUser true and
        // ids [a, a, b], `remaining` is 3.
        var ids = assistantIds.Distinct().ToList();
        var remaining = ids.Count + (includeUser ? 1 : 0);
        // When there is nothing to refresh, completion runs synchronously.
        if (remaining is 0)
        {
            completion();
            return;
        }
        void finish()
        {
            // Each finished refresh decrements the counter on the main queue. Completion fires
            // only when the last one reports.
            DispatchQueue.main.async(() =>
            {
                remaining--;
                if (remaining is 0) completion();
            });
        }
        if (includeUser) Observers.user.refreshUser(finish);
        foreach (var id in ids) Observers.assistants.refresh(id, completion: finish);
    }

    /// Refreshes only the lists the reported transfer changed: the destination
    /// always, and the source when it changed.
    public static void refreshAfterTransfer(string direction, string assistantId, string? sourceAssistantId,
        bool sourceChanged, Action completion)
    {
        // For "to_shared" the user is always refreshed, and `assistantId` is refreshed only when
        // `sourceChanged`. Otherwise `assistantId` is always refreshed, plus `sourceAssistantId`
        // when it changed. The user is refreshed in that case only if the source changed and no
        // source assistant id is given.
        if (direction is "to_shared")
        {
            refresh(true, sourceChanged ? [assistantId] : Array.Empty<string>(), completion);
        }
        else
        {
            var assistants = new List<string> { assistantId };
            if (sourceChanged && sourceAssistantId is { } sourceId) assistants.Add(sourceId);
            refresh(sourceChanged && sourceAssistantId is null, assistants, completion);
        }
    }

    // MARK: - Feedback

    public static void showSuccess(MemoryTransferMode mode, string destination, AEViewController from)
    {
        // The destination name replaces `%@` in the localized move or copy message.
        MemoryTransferNoticeView.show((mode == MemoryTransferMode.move ? "Moved to %@.".localized : "Copied to %@.".localized).format(destination), from);
    }

    public static void showFailure(string reason, AEViewController from)
    {
        var message = reason.Trim();
        // A blank or whitespace-only reason falls back to a generic localized message.
        new Alert("Couldn’t Update".localized, message.Length is 0 ? "The memories couldn’t be updated. Please try again.".localized : message)
            .addAction("OK".localized)
            .present(from);
    }

    public static void showNoChange(AEViewController from)
    {
        // Uses an info icon instead of the default checkmark.
        MemoryTransferNoticeView.show("No memory changes were needed.".localized, from, "info.circle");
    }
}
