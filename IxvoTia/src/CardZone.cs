/*
 * Card zones; pinned onward take the implicit values 7 through 11.
 */
namespace IxvoTia;

public enum CardZone
{
    assistant = 0,
    server = 1,
    setup = 2,
    desktop = 3,
    referral = 4,
    review = 5,
    permanent = 6,
    pinned,
    undated,
    scheduledPast,
    scheduledNow,
    scheduledFuture,
}
