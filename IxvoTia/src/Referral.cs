/*
 * Carries a referral code, its status and a capture time as strings, and converts them to and from
 * a string-keyed dictionary whose keys match the property names.
 */
using System.Collections.Generic;

namespace IxvoTia {
    /// <summary>
    /// Bookkeeping for a referral or promo code: the `code`, its `status`,
    /// and `referredAt`, when the code was captured.
    /// </summary>
    public sealed record Referral {
        public string code { get; set; }
        public string status { get; set; }
        public string referredAt { get; set; }

        /// <summary>
        /// Null properties are left out rather than written as null, so a Referral with only code
        /// set becomes a one-entry dictionary.
        /// </summary>
        public Dictionary<string, object> toJSON() {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (code != null) obj["code"] = code;
            if (status != null) obj["status"] = status;
            if (referredAt != null) obj["referredAt"] = referredAt;
            return obj;
        }

        public static Referral fromJSON(Dictionary<string, object> atts) {
            Referral res = new Referral();
            res.code = Structs.str(Structs.field(atts, "code", null));
            res.status = Structs.str(Structs.field(atts, "status", null));
            // Only referredAt is given a snake_case second key; code and status pass null there.
            res.referredAt = Structs.str(Structs.field(atts, "referredAt", "referred_at"));
            return res;
        }
    }
}
