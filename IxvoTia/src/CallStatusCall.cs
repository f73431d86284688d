/*
 * Converts Call.Status to and from its raw string, which is the case name itself.
 */
namespace IxvoTia;

public static class CallStatusCall
{
    extension(Call.Status status)
    {
        public string rawValue => status.ToString();
    }
    
    /// <summary>
    /// Matching is exact and case-sensitive; an unmatched or null string returns null.
    /// </summary>
    public static Call.Status? from(string rawValue)
    {
        var statuses = System.Enum.GetValues<Call.Status>();
        var status = statuses.Cast<Call.Status?>()
                             .FirstOrDefault(status => status.Value.rawValue == rawValue);
        return status;
    }
}
