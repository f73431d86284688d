/*
 * A bubble's place in a run: alone, first, middle or last.
 */
namespace IxvoTia;

public enum BubblePosition
{
    single = 0,
    first = 1,
    middle = 2,
    last = 3,
}
