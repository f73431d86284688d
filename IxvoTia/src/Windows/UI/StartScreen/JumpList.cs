/*
 * Collects jump list entries in Items, then SaveAsync passes each entry's display name and
 * arguments, in list order, to publishActions on a thread-pool thread; GroupName and
 * SystemGroupKind are not passed along.
 */
namespace Windows.UI.StartScreen;

sealed class JumpList
{
    public JumpListSystemGroupKind SystemGroupKind { get; set; }

    public static bool IsSupported() => true;

    /// <summary>
    /// Always returns a fresh, empty list; previously saved items are not read back.
    /// </summary>
    public static Task<JumpList> LoadCurrentAsync() => Task.FromResult(new JumpList());

    public Task SaveAsync() => Task.Run(() =>
    {
        Microsoft.Windows.AppLifecycle.ActivationRegistrationManager.publishActions(
            Items.Select(item => (item.DisplayName, item.Arguments)).ToList());
    });

    public List<JumpListItem> Items { get; } = new();
}

sealed class JumpListItem
{
    string argument;
    string caption;

    public JumpListItem(string arguments, string displayName)
    {
        argument = arguments;
        caption = displayName;
        GroupName = "";
    }

    public string Arguments => argument;
    public string DisplayName => caption;
    public string GroupName { get; set; }

    public static JumpListItem CreateWithArguments(string arguments, string displayName) => new(arguments, displayName);
}
