/*
 * holds stripe billing state, purchased credit packs and google play subscription state as records
 * that turn into a dictionary and back. Each toJSON writes only the fields that are not null,
 * under camelCase keys. Each fromJSON reads fields through the Structs helpers, and for every
 * multi-word field passes both the camelCase and the snake_case key, so stored data in either
 * spelling is read. Id lists are built by applying Structs.str to each element.
 */
using System.Collections.Generic;

namespace IxvoTia {
    // the stripe customer, subscription and plan, and when the paid period runs out.
    public sealed record StripeBillingDetails
    {
        public string customerId { get; set; }

        public string subscriptionId { get; set; }

        public string plan { get; set; }

        /// <summary>
        /// periodStart and paidThrough are ints read through Structs.integer, whereas periodCredits
        /// is a double read through Structs.number.
        /// </summary>
        public int? periodStart { get; set; }

        public int? paidThrough { get; set; }

        public double? periodCredits { get; set; }

        public string status { get; set; }

        /// <summary>
        /// record equality compares this list by reference, so two details holding the same ids in
        /// different list objects are not equal.
        /// </summary>
        public List<string> appliedPaymentIds { get; set; }

        // a pending checkout and the plan it will activate.
        public string checkoutKey { get; set; }

        public string checkoutPlan { get; set; }

        public int? checkoutExpiresAt { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (this.customerId != null) d["customerId"] = this.customerId;
            if (this.subscriptionId != null) d["subscriptionId"] = this.subscriptionId;
            if (this.plan != null) d["plan"] = this.plan;
            if (this.periodStart.HasValue) d["periodStart"] = this.periodStart;
            if (this.paidThrough.HasValue) d["paidThrough"] = this.paidThrough;
            if (this.periodCredits.HasValue) d["periodCredits"] = this.periodCredits;
            if (this.status != null) d["status"] = this.status;
            // the list object itself goes into the dictionary, not a copy, so changes to the list
            // in the result also change this record; an empty list is written, and only a null one
            // is skipped.
            if (this.appliedPaymentIds != null) d["appliedPaymentIds"] = this.appliedPaymentIds;
            if (this.checkoutKey != null) d["checkoutKey"] = this.checkoutKey;
            if (this.checkoutPlan != null) d["checkoutPlan"] = this.checkoutPlan;
            if (this.checkoutExpiresAt.HasValue) d["checkoutExpiresAt"] = this.checkoutExpiresAt;
            return d;
        }

        public static StripeBillingDetails fromJSON(Dictionary<string, object> atts)
        {
            // Structs.str is cast to Func<object, string> so the method group has a concrete
            // delegate type when it is passed to Structs.list as the element converter.
            return new StripeBillingDetails
            {
                customerId = Structs.str(Structs.field(atts, "customerId", "customer_id")),
                subscriptionId = Structs.str(Structs.field(atts, "subscriptionId", "subscription_id")),
                plan = Structs.str(Structs.field(atts, "plan")),
                periodStart = Structs.integer(Structs.field(atts, "periodStart", "period_start")),
                paidThrough = Structs.integer(Structs.field(atts, "paidThrough", "paid_through")),
                periodCredits = Structs.number(Structs.field(atts, "periodCredits", "period_credits")),
                status = Structs.str(Structs.field(atts, "status")),
                appliedPaymentIds = Structs.list(Structs.field(atts, "appliedPaymentIds", "applied_payment_ids"), (System.Func<object, string>)Structs.str),
                checkoutKey = Structs.str(Structs.field(atts, "checkoutKey", "checkout_key")),
                checkoutPlan = Structs.str(Structs.field(atts, "checkoutPlan", "checkout_plan")),
                checkoutExpiresAt = Structs.integer(Structs.field(atts, "checkoutExpiresAt", "checkout_expires_at")),
            };
        }
    }

    // one purchased credit pack: how many credits it gave, how many are left,
    // and when it was bought and expires.
    public sealed record PurchasedCreditEntry
    {
        public string id { get; set; }

        public double? credits { get; set; }

        /// <summary>
        /// toJSON leaves out only null, so a pack whose remaining is 0 still writes remaining as 0.
        /// </summary>
        public double? remaining { get; set; }

        /// <summary>
        /// the pack's times are doubles read through Structs.number, while the paidThrough fields
        /// of the subscription records are ints.
        /// </summary>
        public double? purchasedAt { get; set; }

        public double? expiresAt { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (this.id != null) d["id"] = this.id;
            if (this.credits.HasValue) d["credits"] = this.credits;
            if (this.remaining.HasValue) d["remaining"] = this.remaining;
            if (this.purchasedAt.HasValue) d["purchasedAt"] = this.purchasedAt;
            if (this.expiresAt.HasValue) d["expiresAt"] = this.expiresAt;
            return d;
        }

        public static PurchasedCreditEntry fromJSON(Dictionary<string, object> atts)
        {
            return new PurchasedCreditEntry
            {
                id = Structs.str(Structs.field(atts, "id")),
                credits = Structs.number(Structs.field(atts, "credits")),
                remaining = Structs.number(Structs.field(atts, "remaining")),
                purchasedAt = Structs.number(Structs.field(atts, "purchasedAt", "purchased_at")),
                expiresAt = Structs.number(Structs.field(atts, "expiresAt", "expires_at")),
            };
        }
    }

    // what a google play subscription grants and when it runs out.
    // appliedOrderIds holds the order ids already taken into account.
    public sealed record GoogleBillingDetails
    {
        public string purchaseToken { get; set; }

        public string productId { get; set; }

        public int? paidThrough { get; set; }

        public string status { get; set; }

        public List<string> appliedOrderIds { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (this.purchaseToken != null) d["purchaseToken"] = this.purchaseToken;
            if (this.productId != null) d["productId"] = this.productId;
            if (this.paidThrough.HasValue) d["paidThrough"] = this.paidThrough;
            if (this.status != null) d["status"] = this.status;
            // as with appliedPaymentIds, the same list object is stored, so edits made through the
            // dictionary reach this record.
            if (this.appliedOrderIds != null) d["appliedOrderIds"] = this.appliedOrderIds;
            return d;
        }

        public static GoogleBillingDetails fromJSON(Dictionary<string, object> atts)
        {
            // paidThrough is read under paidThrough or paid_through and status under status only,
            // as in StripeBillingDetails.
            return new GoogleBillingDetails
            {
                purchaseToken = Structs.str(Structs.field(atts, "purchaseToken", "purchase_token")),
                productId = Structs.str(Structs.field(atts, "productId", "product_id")),
                paidThrough = Structs.integer(Structs.field(atts, "paidThrough", "paid_through")),
                status = Structs.str(Structs.field(atts, "status")),
                appliedOrderIds = Structs.list(Structs.field(atts, "appliedOrderIds", "applied_order_ids"), (System.Func<object, string>)Structs.str),
            };
        }
    }
}
