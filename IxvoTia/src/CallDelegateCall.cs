/*
 * Adds display helpers to any CallDelegate, branching on the concrete type. Schedules take their
 * call type from the config channel and Calls from body flags. Transcript and recording checks
 * report false for anything that is not a Call.
 */
namespace IxvoTia;

public static class CallDelegateCall
{
    extension(CallDelegate call)
    {
        public CallType callType
        {
            get
            {
                switch (call)
                {
                    case Schedule schedule:
                        return CallTypeCall.from(schedule.raw.body.config?.channel);
                }
                // Delegates that are neither Schedule nor Call fall through to carrier.
                var body = (call as Call)?.raw.body;
                if (body == null)
                {
                    return CallType.carrier;
                }
                // The WhatsApp check comes first; isInAppVoip already excludes desktop calls, so
                // the two never both apply.
                if (body.isDesktopCall)
                {
                    return CallType.whatsApp;
                }
                if (body.isInAppVoip)
                {
                    return CallType.app;
                }
                return CallType.carrier;
            }
        }

        public string resolvedTitle
        {
            get
            {
                var selfTitle = call.title?.Trim() ?? "";
                if (selfTitle.Length != 0)
                {
                    return selfTitle;
                }
                return call.resolvedName;
            }
        }

        public string resolvedName
        {
            get
            {
                var raw = call.contact_name;
                if (raw is null || raw.Length == 0)
                {
                    return "Unknown".localized;
                }
                // A label that doesn't convert to E.164 is shown as a name. A phone number shows
                // the matching contact's non-empty name, otherwise the formatted number.
                var e164 = raw.toE164();
                if (e164 == null)
                {
                    return raw.nameCased;
                }

                var matchingContact = Observers.contacts.contact(e164);
                if (matchingContact is not null && matchingContact.name.Length > 0)
                {
                    return matchingContact.name.nameCased;
                }
                return Daltalia.formatPhoneNumber(raw);
            }
        }

        // Strings outside the Status case names map to unknown instead of null.
        public Call.Status status => CallStatusCall.from(call.call_status) ?? Call.Status.unknown;

        public bool hasTranscript => (call as Call)?.hasTranscript ?? false;

        public bool hasRecording => (call as Call)?.hasRecording ?? false;
    }
}
