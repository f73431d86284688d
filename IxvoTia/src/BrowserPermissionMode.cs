/*
 * Browser permission modes, and the browsing, sign-in and paying steps.
 */
namespace IxvoTia;

public enum BrowserPermissionMode
{
    never = 0,
    ask = 1,
    always = 2,
}

public enum BrowserPermissionStep
{
    browsing = 0,
    signIn = 1,
    paying = 2,
}
