using Windows.System;

namespace Acheron;

public static class Permission
{
    /// <summary>
    /// Keep notDetermined first: it is zero, so default(Status) and unset fields read as
    /// notDetermined.
    /// </summary>
    public enum Status
    {
        notDetermined, // Such as when it wasn't needed yet, so no request was made
        denied,
        granted,
    }
}
