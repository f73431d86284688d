/*
 * Immutable data for one forwarding dial prompt; code defaults to empty.
 */
#nullable disable

namespace IxvoTia;

public sealed record ForwardingDialPrompt(
    string step, string title, string description, string imageAssetName, bool showsNevermind)
{
    public string code { get; init; } = "";
}
