/*
 * Glass styles, and the sending and receiving steps of a link.
 */
namespace IxvoTia;

public enum DaltaliaGlassStyle
{
    regular = 0,
    clear = 1,
}

public enum DaltaliaLinkStep
{
    sending = 0,
    receiving = 1,
}
