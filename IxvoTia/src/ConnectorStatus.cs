/*
 * Connector lifecycle states and connector surfaces. ConnectorSurface has 38 members: all 41
 * providers except googleWorkspace, microsoft365 and mcp. Any mapping from ConnectorProvider
 * therefore needs a case for those three. pending is zero, the value of a default status.
 */
namespace IxvoTia;

public enum ConnectorStatus
{
    pending = 0,
    connected = 1,
    suspended = 2,
    reauthorizationRequired = 3,
    disconnecting = 4,
    disconnected = 5,
    error = 6,
}

public enum ConnectorSurface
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
    googleHome = 10,
    outlookMail = 11,
    outlookCalendar = 12,
    microsoftTodo = 13,
    teams = 14,
    slack = 15,
    dropbox = 16,
    github = 17,
    discord = 18,
    notion = 19,
    linear = 20,
    jira = 21,
    confluence = 22,
    monday = 23,
    lovable = 24,
    granola = 25,
    plaid = 26,
    stripeLink = 27,
    withings = 28,
    calendly = 29,
    shopify = 30,
    canva = 31,
    zoom = 32,
    figma = 33,
    quickbooks = 34,
    monarch = 35,
    hubspot = 36,
    boldtrail = 37,
}
