namespace IxvoTia;

/// <summary>
/// never is zero, so default(OutboundCallingMode) is never.
/// </summary>
public enum OutboundCallingMode
{
    never = 0,
    ask = 1,
    always = 2,
}

public enum PermissionType
{
    location = 0,
    calendar = 1,
    reminders = 2,
    alarms = 3,
    health = 4,
}
