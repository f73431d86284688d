/*
 * Groups two optional dismissals, one under chat and one under calls, and converts them to and
 * from nested dictionaries. toJSON omits a null side and delegates each present one to
 * UsageWarningDismissal.toJSON, while fromJSON passes each key's value to Structs.body with
 * UsageWarningDismissal.fromJSON.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Windows.Storage;
using Windows.Security.Cryptography;
using System.Numerics;
using System.Collections.Concurrent;
using Windows.UI;
namespace IxvoTia
{
    public sealed record UsageWarnings
    {
        public UsageWarningDismissal chat { get; set; }

        public UsageWarningDismissal calls { get; set; }

        public Dictionary<string, object> toJSON()
        {
            var atts = new Dictionary<string, object>();
            if (this.chat != null)
            {
                atts["chat"] = this.chat.toJSON();
            }
            if (this.calls != null)
            {
                atts["calls"] = this.calls.toJSON();
            }
            return atts;
        }

        public static UsageWarnings fromJSON(Dictionary<string, object> atts)
        {
            // Both keys are looked up with a null second name, so no snake_case form is passed for
            // either.
            return new UsageWarnings()
            {
                chat = Structs.body<UsageWarningDismissal>(Structs.field(atts, "chat", null), UsageWarningDismissal.fromJSON),
                calls = Structs.body<UsageWarningDismissal>(Structs.field(atts, "calls", null), UsageWarningDismissal.fromJSON),
            };
        }
    }
}
