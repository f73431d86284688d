/*
 * Converts a usage meter record to and from a string-keyed dictionary of plain values. toJSON
 * walks the properties in declaration order and adds an entry only for those that are set, always
 * under the camelCase key, and turns each ReloadCharge in reloads into its own dictionary.
 * fromJSON builds a new record by passing each property through a Structs helper with its
 * camelCase key and, for multi-word names, a snake_case key as well, so it looks up the same
 * camelCase keys that toJSON writes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using Windows.Storage;
using Windows.Security.Cryptography;
using System.Numerics;
using System.Collections.Concurrent;
using Windows.UI;
namespace IxvoTia
{
    /// <summary>
    /// Every property is nullable and settable, so null means unset and toJSON leaves it out; the
    /// generated record equality compares the List and Dictionary properties by reference, so two
    /// meters whose lists hold equal contents in separate instances are not equal.
    /// </summary>
    public sealed record UsageMeter
    {
        public string periodStart { get; set; }

        public double? spent { get; set; }

        public double? purchased { get; set; }

        public List<string> appliedPaymentIds { get; set; }

        public int? resets { get; set; }

        public bool? autoReset { get; set; }

        public string computerAwakeUntil { get; set; }

        public bool? autoReload { get; set; }

        public int? autoReloadCredits { get; set; }

        public int? reloadBelow { get; set; }

        public int? reloadMonthlyCap { get; set; }

        public string reloadPendingAt { get; set; }

        /// <summary>
        /// Each entry is written through ReloadCharge.toJSON and read back through
        /// ReloadCharge.fromJSON via Structs.body.
        /// </summary>
        public List<ReloadCharge> reloads { get; set; }

        public string reloadFailure { get; set; }

        public bool? callReload { get; set; }

        public int? callReloadHours { get; set; }

        public int? callReloadBelow { get; set; }

        public string callReloadPendingAt { get; set; }

        public int? reloadMonthlyCents { get; set; }

        public int? autoReloadCents { get; set; }

        public int? callReloadCents { get; set; }

        /// <summary>
        /// Map from a string key to a double amount; fromJSON converts each map value through
        /// Structs.number.
        /// </summary>
        public Dictionary<string, double> spentByKind { get; set; }

        public Dictionary<string, object> toJSON()
        {
            // Starts empty, so a meter with every property unset serializes to an empty dictionary
            // rather than a map of nulls.
            var atts = new Dictionary<string, object>();
            if (this.periodStart != null)
            {
                atts["periodStart"] = this.periodStart;
            }
            if (this.spent.HasValue)
            {
                // HasValue was checked first, so the stored object is a boxed double and never a
                // null.
                atts["spent"] = this.spent;
            }
            if (this.purchased.HasValue)
            {
                atts["purchased"] = this.purchased;
            }
            if (this.appliedPaymentIds != null)
            {
                // The list instance itself is stored, not a copy, so later changes to
                // appliedPaymentIds show up in the returned dictionary.
                atts["appliedPaymentIds"] = this.appliedPaymentIds;
            }
            if (this.resets.HasValue)
            {
                atts["resets"] = this.resets;
            }
            if (this.autoReset.HasValue)
            {
                atts["autoReset"] = this.autoReset;
            }
            if (this.computerAwakeUntil != null)
            {
                atts["computerAwakeUntil"] = this.computerAwakeUntil;
            }
            if (this.autoReload.HasValue)
            {
                atts["autoReload"] = this.autoReload;
            }
            if (this.autoReloadCredits.HasValue)
            {
                atts["autoReloadCredits"] = this.autoReloadCredits;
            }
            if (this.reloadBelow.HasValue)
            {
                atts["reloadBelow"] = this.reloadBelow;
            }
            if (this.reloadMonthlyCap.HasValue)
            {
                atts["reloadMonthlyCap"] = this.reloadMonthlyCap;
            }
            if (this.reloadPendingAt != null)
            {
                atts["reloadPendingAt"] = this.reloadPendingAt;
            }
            if (this.reloads != null)
            {
                // Produces a new List<object> of per-charge dictionaries; entries are expected to
                // be non-null, since value.toJSON() is called on each one.
                atts["reloads"] = this.reloads.Select(value => (object) value.toJSON()).ToList();
            }
            if (this.reloadFailure != null)
            {
                atts["reloadFailure"] = this.reloadFailure;
            }
            if (this.callReload.HasValue)
            {
                atts["callReload"] = this.callReload;
            }
            if (this.callReloadHours.HasValue)
            {
                atts["callReloadHours"] = this.callReloadHours;
            }
            if (this.callReloadBelow.HasValue)
            {
                atts["callReloadBelow"] = this.callReloadBelow;
            }
            if (this.callReloadPendingAt != null)
            {
                atts["callReloadPendingAt"] = this.callReloadPendingAt;
            }
            if (this.reloadMonthlyCents.HasValue)
            {
                atts["reloadMonthlyCents"] = this.reloadMonthlyCents;
            }
            if (this.autoReloadCents.HasValue)
            {
                atts["autoReloadCents"] = this.autoReloadCents;
            }
            if (this.callReloadCents.HasValue)
            {
                atts["callReloadCents"] = this.callReloadCents;
            }
            if (this.spentByKind != null)
            {
                // Stored by reference, like appliedPaymentIds, rather than converted entry by
                // entry.
                atts["spentByKind"] = this.spentByKind;
            }
            return atts;
        }

        /// <summary>
        /// Always returns a new meter, setting each property from the helper result for its key
        /// pair; single-word names such as spent, purchased, resets and reloads pass null as the
        /// second key, so only the camelCase name is offered for them.
        /// </summary>
        public static UsageMeter fromJSON(Dictionary<string, object> atts)
        {
            // The reloads list applies Structs.body with ReloadCharge.fromJSON to each element,
            // and spentByKind converts its map values through Structs.number, mirroring how toJSON
            // nests reloads and stores spentByKind whole.
            return new UsageMeter()
            {
                periodStart = Structs.str(Structs.field(atts, "periodStart", "period_start")),
                spent = Structs.number(Structs.field(atts, "spent", null)),
                purchased = Structs.number(Structs.field(atts, "purchased", null)),
                appliedPaymentIds = Structs.list<string>(Structs.field(atts, "appliedPaymentIds", "applied_payment_ids"), Structs.str),
                resets = Structs.integer(Structs.field(atts, "resets", null)),
                autoReset = Structs.boolean(Structs.field(atts, "autoReset", "auto_reset")),
                computerAwakeUntil = Structs.str(Structs.field(atts, "computerAwakeUntil", "computer_awake_until")),
                autoReload = Structs.boolean(Structs.field(atts, "autoReload", "auto_reload")),
                autoReloadCredits = Structs.integer(Structs.field(atts, "autoReloadCredits", "auto_reload_credits")),
                reloadBelow = Structs.integer(Structs.field(atts, "reloadBelow", "reload_below")),
                reloadMonthlyCap = Structs.integer(Structs.field(atts, "reloadMonthlyCap", "reload_monthly_cap")),
                reloadPendingAt = Structs.str(Structs.field(atts, "reloadPendingAt", "reload_pending_at")),
                reloads = Structs.list<ReloadCharge>(Structs.field(atts, "reloads", null), value => Structs.body<ReloadCharge>(value, ReloadCharge.fromJSON)),
                reloadFailure = Structs.str(Structs.field(atts, "reloadFailure", "reload_failure")),
                callReload = Structs.boolean(Structs.field(atts, "callReload", "call_reload")),
                callReloadHours = Structs.integer(Structs.field(atts, "callReloadHours", "call_reload_hours")),
                callReloadBelow = Structs.integer(Structs.field(atts, "callReloadBelow", "call_reload_below")),
                callReloadPendingAt = Structs.str(Structs.field(atts, "callReloadPendingAt", "call_reload_pending_at")),
                reloadMonthlyCents = Structs.integer(Structs.field(atts, "reloadMonthlyCents", "reload_monthly_cents")),
                autoReloadCents = Structs.integer(Structs.field(atts, "autoReloadCents", "auto_reload_cents")),
                callReloadCents = Structs.integer(Structs.field(atts, "callReloadCents", "call_reload_cents")),
                spentByKind = Structs.valueMap<double>(Structs.field(atts, "spentByKind", "spent_by_kind"), Structs.number),
            };
        }
    }
}
