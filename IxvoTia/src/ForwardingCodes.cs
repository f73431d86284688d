/*
 * Holds three code lists and picks one by answering mode, or by a turn-off label that may use an
 * override list.
 */
using System.Collections.Generic;

namespace IxvoTia;

public sealed record ForwardingCodes(
    List<string> allOn,
    List<string> busyOn,
    List<string> allOff)
{
    /// <summary>
    /// Any mode other than missed or off, including unnamed enum values, gets allOn.
    /// </summary>
    public List<string> codes(AnsweringMode option) => option switch
    {
        AnsweringMode.missed => busyOn,
        AnsweringMode.off => allOff,
        _ => allOn,
    };

    /// <summary>
    /// Unknown labels, or a null override for "all" or "missed", fall back to allOff.
    /// </summary>
    public List<string> offCodes(string turningOff) => turningOff switch
    {
        "all" => offForAll ?? allOff,
        "missed" => offForMissed ?? allOff,
        _ => allOff
    };

    // overrides when operator uses a different scheme for turning off for both variants
    public List<string>? offForAll { get; init; }
    public List<string>? offForMissed { get; init; }
}
