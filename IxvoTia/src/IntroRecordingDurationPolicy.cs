/*
 * Sets the length window an intro recording must fall in, and recognises and words the server's
 * too-long error.
 */
namespace IxvoTia;

using System;
using Acheron;

public static class IntroRecordingDurationPolicy {
    public const double advertisedMaximum = 30;
    public const double encodingGrace = 0.5;
    /// <summary>
    /// The limit is 30 + 0.5 = 30.5 seconds, so a 30.4 s recording passes and a 30.6 s one fails.
    /// </summary>
    public const double maximumAccepted = advertisedMaximum + encodingGrace;

    /// <summary>
    /// NaN, infinity, zero and negative durations are all rejected.
    /// </summary>
    public static bool accepts(double duration) =>
        double.IsFinite(duration) && duration > 0 && duration <= maximumAccepted;

    public static bool identifiesTooLongError(string reason) =>
        reason.Contains("30 seconds or shorter", StringComparison.CurrentCultureIgnoreCase)
        || reason.Contains("recording is too long", StringComparison.CurrentCultureIgnoreCase);
    public static string tooLongMessage => "Your recording is too long – please keep it to 30 seconds.".localized;
}
