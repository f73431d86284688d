/*
 * Introduction modes: inherit, custom or off, with inherit as zero.
 */
namespace IxvoTia;

public enum IntroductionMode
{
    inherit = 0,
    custom = 1,
    off = 2,
}
