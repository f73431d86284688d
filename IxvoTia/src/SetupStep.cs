/*
 * Setup steps, the shell sections that DaltaliaRootShell.activate switches between, and a status
 * filter where zero means all.
 */
namespace IxvoTia;

public enum SetupStep
{
    liveVoicemail = 0,
    silenceUnknownCallers = 1,
    spamFiltering = 2,
    focusModeSetup = 3,
    focusModeWhitelist = 4,
    callScreening = 5,
    doNotDisturbSetup = 6,
    doNotDisturbAllowlist = 7,
}

public enum ShellSection
{
    home = 0,
    chat = 1,
    activity = 2,
    settings = 3,
}

public enum StatusFilter
{
    all = 0,
    scheduled = 1,
}
