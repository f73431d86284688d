/*
 * Formats a partial digit string as a phone number for a fixed region by feeding each character to
 * an as-you-type formatter.
 */
using PhoneNumbers;

namespace IxvoTia;

public class PartialFormatter
{
    private readonly string defaultRegion;
    public PartialFormatter(string defaultRegion)
    {
        this.defaultRegion = defaultRegion;
    }

    public string formatPartial(string digits)
    {
        // A new formatter per call, so no earlier input carries over.
        var formatter = Daltalia.phoneNumberKit.GetAsYouTypeFormatter(defaultRegion);
        var result = "";
        foreach (char c in digits)
        {
            result = formatter.InputDigit(c);
        }
        // Empty input gives an empty string.
        return result;
    }
}
