/*
 * Desktop answering modes, a call app enum with a single member, and kinds of desktop issue.
 */
namespace IxvoTia;

public enum DesktopAnsweringMode
{
    never = 0,
    missed = 1,
    always = 2,
}

public enum DesktopCallApp
{
    whatsApp = 0,
}

public enum DesktopIssue
{
    fullDiskAccess = 0,
    whatsappReconnect = 1,
    whatsappOffline = 2,
    telegramReconnect = 3,
}
