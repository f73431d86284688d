/*
 * Root shell contract exposing the chat, activity and settings controllers, the active section,
 * section switching and live call presentation.
 */
namespace IxvoTia;

public interface DaltaliaRootShell
{
    ChatViewController chatViewController { get; }
    ActivityViewController activityViewController { get; }
    SettingsViewController settingsViewController { get; }
    ShellSection activeSection { get; }
    bool isChatVisible { get; }
    void activate(ShellSection section);
    void presentLiveCall(LiveCallContext context);
}
