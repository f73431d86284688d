/*
 * Holds a validation code with a carrier name and type, compared by value.
 */
namespace IxvoTia;

public sealed record PhoneSwitchStart(string validationCode, string carrierName, string carrierType);
