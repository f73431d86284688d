/*
 * Access levels, from never through asking each time to always or foreground only.
 */
namespace IxvoTia;

public enum AccessLevel
{
    never = 0,
    askEachTime = 1,
    always = 2,
    alwaysForeground = 3,
}
