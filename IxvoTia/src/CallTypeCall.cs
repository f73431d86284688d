namespace IxvoTia;

public static class CallTypeCall
{
    /// <summary>
    /// Only the exact lowercase string whatsapp maps to WhatsApp; anything else, including null, is
    /// carrier.
    /// </summary>
    public static CallType from(string channel)
    {
        return channel switch
        {
            "whatsapp" => CallType.whatsApp,
            _ => CallType.carrier
        };
    }
    
    extension(CallType type)
    {
        public string title => type switch
        {
            CallType.carrier => "Carrier".localized,
            CallType.whatsApp => "WhatsApp",
            _ => "App".localized
        };
    }
}
