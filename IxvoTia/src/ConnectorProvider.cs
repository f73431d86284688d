/*
 * Connector providers, numbered 0 to 40, and a write-access state for each. The same name has a
 * different number in ConnectorSurface; for example, googleHome is 36 here and 10 there. Convert
 * between the two by name, never by casting the integer.
 */
namespace IxvoTia;

public enum ConnectorProvider
{
    imessage = 0,
    whatsapp = 1,
    telegram = 2,
    appleMail = 3,
    gmail = 4,
    googleCalendar = 5,
    googleDrive = 6,
    googleDocs = 7,
    googleSheets = 8,
    googleSlides = 9,
    outlookMail = 10,
    outlookCalendar = 11,
    teams = 12,
    microsoftTodo = 13,
    googleWorkspace = 14,
    microsoft365 = 15,
    slack = 16,
    discord = 17,
    notion = 18,
    linear = 19,
    github = 20,
    granola = 21,
    withings = 22,
    calendly = 23,
    dropbox = 24,
    monday = 25,
    lovable = 26,
    jira = 27,
    confluence = 28,
    shopify = 29,
    canva = 30,
    zoom = 31,
    figma = 32,
    quickbooks = 33,
    hubspot = 34,
    boldtrail = 35,
    googleHome = 36,
    plaid = 37,
    monarch = 38,
    stripeLink = 39,
    mcp = 40,
}

public enum ConnectorProviderWriteAccess
{
    notSupported = 0,
    unavailable = 1,
    needsAuthorization = 2,
    granted = 3,
}
