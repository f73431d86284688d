using System.Collections.Generic;

namespace IxvoTia {
    /// <summary>
    /// Bookkeeping for an in-app credit purchase. `transactionUid` is the store
    /// transaction's own identifier; `appliedTopUpTransactionIds`
    /// lists the store transactions already credited to this user.
    /// </summary>
    public sealed record Iap {
        public string transactionUid { get; set; }
        public List<string> appliedTopUpTransactionIds { get; set; }

        /// <summary>
        /// The list is put into the dictionary as the same instance, not a copy, so later changes
        /// to it show up in the result.
        /// </summary>
        public Dictionary<string, object> toJSON() {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (transactionUid != null) obj["transactionUid"] = transactionUid;
            if (appliedTopUpTransactionIds != null) obj["appliedTopUpTransactionIds"] = appliedTopUpTransactionIds;
            return obj;
        }

        /// <summary>
        /// Each entry of the transaction id list is converted with Structs.str, matching how
        /// transactionUid is read.
        /// </summary>
        public static Iap fromJSON(Dictionary<string, object> atts) {
            Iap res = new Iap();
            res.transactionUid = Structs.str(Structs.field(atts, "transactionUid", "transaction_uid"));
            res.appliedTopUpTransactionIds = Structs.list<string>(Structs.field(atts, "appliedTopUpTransactionIds", "applied_top_up_transaction_ids"), value => Structs.str(value));
            return res;
        }
    }
}
