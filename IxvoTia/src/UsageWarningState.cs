/*
 * Holds the warning and chat-out flag that the billing server reports, read from its JSON reply.
 */
using System.Collections.Generic;

namespace IxvoTia;

public record UsageWarningState
{
    public UsageWarning warning { get; init; }
    public bool chatOut { get; init; }

    public UsageWarningState(UsageWarning warning, bool chatOut)
    {
        this.warning = warning;
        this.chatOut = chatOut;
    }

    /// <summary>
    /// chatOut is true only for a boolean true, so a missing key, or a string "true", gives false.
    /// </summary>
    public static UsageWarningState from(Dictionary<string, object> json)
        => new(
            UsageWarning.from(json.GetValueOrDefault("warning") as Dictionary<string, object>),
            json.GetValueOrDefault("chatOut") is true);
}
