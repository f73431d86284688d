/*
 * Enums for call answering modes, app settings targets, assistant detail tabs and assistant
 * proactivity, plus a localized title for each tab.
 */
namespace IxvoTia;

public enum AnsweringMode
{
    missed = 0,
    off = 1,
    all = 2,
}

public enum AppSettingsTarget
{
    app = 0,
    microphone = 1,
    camera = 2,
    contacts = 3,
    notifications = 4,
    speechRecognition = 5,
    location = 6,
}

public enum AssistantDetailTab
{
    info =  0,
    media = 1,
    files = 2,
    tasks = 3,
}

public static class AssistantDetailTabDaltalia
{
    /// <summary>
    /// Adds a title property to every tab; the discard arm covers tasks and also any out-of-range
    /// integer cast to the enum, so those read as "Tasks" too.
    /// </summary>
    extension(AssistantDetailTab tab)
    {
        // The tab's label in the assistant detail header.
        public string title => tab switch
        {
            AssistantDetailTab.info => "Info".localized,
            AssistantDetailTab.media => "Media".localized,
            AssistantDetailTab.files => "Files".localized,
            _ => "Tasks".localized,
        };
    }
}

public enum AssistantProactivity
{
    off = 0,
    chill = 1,
    standard = 2,
    high = 3,
}
