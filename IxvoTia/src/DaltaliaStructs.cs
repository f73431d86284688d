/*
 * Extension helpers over conversation data: a name-based parser for collaboration states and
 * direction-aware user and contact numbers. Channel checks decide whether a call is WhatsApp or
 * in-app VoIP and which identifier audioKey returns.
 */
namespace IxvoTia;

public static class AssistantCollaborationStateAssistantCollaboration
{
    extension(AssistantCollaboration.State state)
    {
        public string rawValue => state.ToString();
    }
    
    public static AssistantCollaboration.State? from(string rawValue)
    {
        var states = System.Enum.GetValues<AssistantCollaboration.State>();
        var state = states.Cast<AssistantCollaboration.State?>()
                          .FirstOrDefault(state => state.Value.rawValue == rawValue);
        return state;
    }
}

public static class ConversationStructCall
{
    extension(ConversationStruct raw)
    {
        // Inbound calls put the user on toPhoneNo and the contact on fromPhoneNo; any other
        // direction, including null, swaps them.
        public string userNumber => raw.direction == "inbound" ? raw.toPhoneNo : raw.fromPhoneNo;

        public string contactNumber => raw.direction == "inbound" ? raw.fromPhoneNo : raw.toPhoneNo;
    }

    extension(ConversationBody body)
    {
        public bool isDesktopCall =>
            body.channel == "whatsapp" || (body.provider?.roomName?.StartsWith("room-whatsapp-", System.StringComparison.Ordinal) == true);

        public bool isInAppVoip
        {
            get
            {
                var flags = body.flags;
                var isVoip = flags?.isVoip ?? false;
                return isVoip && !body.isDesktopCall;
            }
        }

        public string audioKey
        {
            get
            {
                // Prefers a non-empty provider callSid. Without one, WhatsApp calls fall back to
                // the room name and all other calls get an empty string.
                var callSid = body.provider?.callSid;
                if (callSid is not null && callSid.Length > 0)
                {
                    return callSid;
                }
                return body.isDesktopCall ? (body.provider?.roomName ?? "") : "";
            }
        }
    }
}
