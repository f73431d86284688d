/*
 * Connector authentication flows, connector categories, and a personal-or-workspace key scope for
 * one provider.
 */
namespace IxvoTia;

public enum ConnectorAuthFlow
{
    desktop = 0,
    oauthRedirect = 1,
    plaidLink = 2,
    apiKey = 3,
    mcp = 4,
}

public enum ConnectorCategory
{
    essentials = 0,
    messaging = 1,
    emailCalendar = 2,
    docs = 3,
    work = 4,
    health = 5,
    money = 6,
    custom = 7,
}

public enum ConnectorGranolaKeyScope
{
    personal = 0,
    workspace = 1,
}
