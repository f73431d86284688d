/*
 * Two data records that turn to and from string-keyed dictionaries, one holding the fields of an
 * Apple subscription notification and one a pair of context-compaction settings. Each toJSON
 * builds a new dictionary that holds only the properties that are set, under camelCase keys. Each
 * static fromJSON reads every property through Structs.field and then converts the raw value with
 * Structs.str, number, integer or boolean to match the property's type. Multi-word keys are looked
 * up under both camelCase and snake_case names, so the camelCase output of toJSON can be read back
 * by fromJSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace IxvoTia
{
/// <summary>
/// As a record, equality and hashing compare all fifteen properties by value, and because every
/// property has a public setter, an instance changed after it has been put in a hash set or used as
/// a dictionary key may no longer be found there.
/// </summary>
public sealed record AppleSubscriptionEvent: IEquatable<AppleSubscriptionEvent>
{
  public string notificationId { get; set; }

  public string notificationType { get; set; }

  public string subtype { get; set; }

  public string environment { get; set; }

  /// <summary>
  /// The date properties are nullable doubles while receivedAt is a string, and toJSON writes each
  /// one out in the type it already has.
  /// </summary>
  public double? signedDate { get; set; }

  public string receivedAt { get; set; }

  public string transactionId { get; set; }

  public string originalTransactionId { get; set; }

  public string productId { get; set; }

  public double? expiresDate { get; set; }

  public int? expirationIntent { get; set; }

  public int? autoRenewStatus { get; set; }

  public bool? isInBillingRetryPeriod { get; set; }

  public double? gracePeriodExpiresDate { get; set; }

  public string reason { get; set; }

  /// <summary>
  /// A property that is null gets no key at all, so a new empty instance yields an empty
  /// dictionary; a nullable that holds a value is boxed as its plain value type, for example a
  /// boxed double.
  /// </summary>
  public Dictionary<String, object> toJSON() {
    var atts = new Dictionary<String, object>();
    if (this.notificationId != null) { atts["notificationId"] = this.notificationId; }
    if (this.notificationType != null) { atts["notificationType"] = this.notificationType; }
    if (this.subtype != null) { atts["subtype"] = this.subtype; }
    if (this.environment != null) { atts["environment"] = this.environment; }
    if (this.signedDate != null) { atts["signedDate"] = this.signedDate; }
    if (this.receivedAt != null) { atts["receivedAt"] = this.receivedAt; }
    if (this.transactionId != null) { atts["transactionId"] = this.transactionId; }
    if (this.originalTransactionId != null) { atts["originalTransactionId"] = this.originalTransactionId; }
    if (this.productId != null) { atts["productId"] = this.productId; }
    if (this.expiresDate != null) { atts["expiresDate"] = this.expiresDate; }
    if (this.expirationIntent != null) { atts["expirationIntent"] = this.expirationIntent; }
    if (this.autoRenewStatus != null) { atts["autoRenewStatus"] = this.autoRenewStatus; }
    if (this.isInBillingRetryPeriod != null) { atts["isInBillingRetryPeriod"] = this.isInBillingRetryPeriod; }
    if (this.gracePeriodExpiresDate != null) { atts["gracePeriodExpiresDate"] = this.gracePeriodExpiresDate; }
    if (this.reason != null) { atts["reason"] = this.reason; }
    return atts;
  }
  /// <summary>
  /// Only subtype, environment and reason are looked up under a single key name, since their names
  /// are one word and read the same in both casings.
  /// </summary>
  public static AppleSubscriptionEvent fromJSON(Dictionary<String, object> atts) {
    return new AppleSubscriptionEvent() {
      notificationId = Structs.str(Structs.field(atts, "notificationId", "notification_id")), notificationType = Structs.str(Structs.field(atts, "notificationType", "notification_type")), subtype = Structs.str(Structs.field(atts, "subtype")), environment = Structs.str(Structs.field(atts, "environment")), signedDate = Structs.number(Structs.field(atts, "signedDate", "signed_date")), receivedAt = Structs.str(Structs.field(atts, "receivedAt", "received_at")), transactionId = Structs.str(Structs.field(atts, "transactionId", "transaction_id")), originalTransactionId = Structs.str(Structs.field(atts, "originalTransactionId", "original_transaction_id")), productId = Structs.str(Structs.field(atts, "productId", "product_id")), expiresDate = Structs.number(Structs.field(atts, "expiresDate", "expires_date")), expirationIntent = Structs.integer(Structs.field(atts, "expirationIntent", "expiration_intent")), autoRenewStatus = Structs.integer(Structs.field(atts, "autoRenewStatus", "auto_renew_status")), isInBillingRetryPeriod = Structs.boolean(Structs.field(atts, "isInBillingRetryPeriod", "is_in_billing_retry_period")), gracePeriodExpiresDate = Structs.number(Structs.field(atts, "gracePeriodExpiresDate", "grace_period_expires_date")), reason = Structs.str(Structs.field(atts, "reason"))
    };
  }
}
/// <summary>
/// Uses the same pattern as the record above, with two settable nullable properties.
/// </summary>
public sealed record ContextCompaction: IEquatable<ContextCompaction>
{
  public bool? on { get; set; }

  public int? target { get; set; }

  public Dictionary<String, object> toJSON() {
    var atts = new Dictionary<String, object>();
    if (this.on != null) { atts["on"] = this.on; }
    if (this.target != null) { atts["target"] = this.target; }
    return atts;
  }
  /// <summary>
  /// Both keys are single words, so each lookup passes only one name.
  /// </summary>
  public static ContextCompaction fromJSON(Dictionary<String, object> atts) {
    return new ContextCompaction() {
      on = Structs.boolean(Structs.field(atts, "on")), target = Structs.integer(Structs.field(atts, "target"))
    };
  }
}
}
