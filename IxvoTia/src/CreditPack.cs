/*
 * Ten credit pack tiers, usage30 through usage300, in ascending order.
 */
namespace IxvoTia;

public enum CreditPack
{
    usage30 = 0,
    usage60 = 1,
    usage90 = 2,
    usage120 = 3,
    usage150 = 4,
    usage180 = 5,
    usage210 = 6,
    usage240 = 7,
    usage270 = 8,
    usage300 = 9,
}
