/*
 * Maps two connector state records to and from loosely typed string-keyed dictionaries. Each
 * toJSON writes only the properties that are not null, under camelCase keys. Nested records and
 * record lists are turned into dictionaries through their own toJSON, so the result holds only
 * strings, lists and dictionaries. Each static fromJSON reads every property through Structs.field
 * and converts the raw value with Structs.str, Structs.list or Structs.body, passing nested values
 * to the child type's fromJSON. ConnectorBody depends on ConnectorCredentialRefresh,
 * ConnectorCredentialEnvelope, JiraPrivacySubject and ThreadOwner for its nested parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
    /// <summary>
    /// The properties are settable, so an instance can change after it is built. The synthesized
    /// record equality compares both string values, and null counts as a value.
    /// </summary>
    public sealed record ConnectorCredentialRefresh : IEquatable<ConnectorCredentialRefresh>
    {
        public string? leaseId { get; set; }

        public string? startedAt { get; set; }

        /// <summary>
        /// Builds a new dictionary on every call and leaves out null properties rather than storing
        /// null values. For example, leaseId "a" with startedAt null gives one entry, leaseId =
        /// "a", and both null gives an empty dictionary.
        /// </summary>
        public Dictionary<string, object?> toJSON()
        {
            Dictionary<string, object?> atts = new Dictionary<string, object?>();
            if (leaseId != null)
            {
                atts["leaseId"] = leaseId;
            }
            if (startedAt != null)
            {
                atts["startedAt"] = startedAt;
            }
            return atts;
        }

        /// <summary>
        /// Reverses toJSON by looking up each key under its camelCase spelling, which toJSON
        /// writes, and also under a snake_case alternate. Input in either naming style can
        /// therefore be read.
        /// </summary>
        public static ConnectorCredentialRefresh fromJSON(Dictionary<string, object?> atts)
        {
            return new ConnectorCredentialRefresh
            {
                leaseId = Structs.str(Structs.field(atts, "leaseId", "lease_id")),
                startedAt = Structs.str(Structs.field(atts, "startedAt", "started_at"))
            };
        }
    }

    /// <summary>
    /// The synthesized Equals compares scopes, jiraPrivacySubjects and threadOwners with the
    /// default List comparer, which checks references, not contents. Two bodies that hold distinct
    /// lists with the same items therefore compare unequal.
    /// </summary>
    public sealed record ConnectorBody : IEquatable<ConnectorBody>
    {
        public string? accountLabel { get; set; }

        public List<string>? scopes { get; set; }

        public string? errorCode { get; set; }

        /// <summary>
        /// Serialized through the envelope's own toJSON and read back through
        /// ConnectorCredentialEnvelope.fromJSON. encryptedPendingAuthorization uses the same type
        /// and path.
        /// </summary>
        public ConnectorCredentialEnvelope? encryptedCredentials { get; set; }

        public ConnectorCredentialRefresh? credentialRefresh { get; set; }

        public string? lastWebhookAt { get; set; }

        public string? suspendedAt { get; set; }

        public string? suspensionReason { get; set; }

        public string? statusBeforeSuspension { get; set; }

        public string? disconnectedAt { get; set; }

        public string? authorizationStartedAt { get; set; }

        public string? authorizationCompletionVerifierHash { get; set; }

        public string? authorizationCompletionVerifierExpiresAt { get; set; }

        public ConnectorCredentialEnvelope? encryptedPendingAuthorization { get; set; }

        public string? pendingAuthorizationNonceHash { get; set; }

        public string? pendingAuthorizationExpiresAt { get; set; }

        public string? syncGeneration { get; set; }

        public string? actionLeaseId { get; set; }

        public string? actionLeaseGeneration { get; set; }

        public string? actionLeaseExpiresAt { get; set; }

        public List<JiraPrivacySubject>? jiraPrivacySubjects { get; set; }

        public List<ThreadOwner>? threadOwners { get; set; }

        /// <summary>
        /// Follows the null-skipping pattern of ConnectorCredentialRefresh.toJSON, in declaration
        /// order. A body with every property null yields an empty dictionary.
        /// </summary>
        public Dictionary<string, object?> toJSON()
        {
            Dictionary<string, object?> atts = new Dictionary<string, object?>();
            if (accountLabel != null)
            {
                atts["accountLabel"] = accountLabel;
            }
            if (scopes != null)
            {
                // Stores the record's own list instance, not a copy. Changes made to this list
                // through the returned dictionary show up in scopes, and changes to scopes show up
                // in the dictionary.
                atts["scopes"] = scopes;
            }
            if (errorCode != null)
            {
                atts["errorCode"] = errorCode;
            }
            if (encryptedCredentials != null)
            {
                // Nested records become dictionaries at this point, so callers of toJSON never
                // receive typed record objects for these properties.
                atts["encryptedCredentials"] = encryptedCredentials.toJSON();
            }
            if (credentialRefresh != null)
            {
                atts["credentialRefresh"] = credentialRefresh.toJSON();
            }
            if (lastWebhookAt != null)
            {
                atts["lastWebhookAt"] = lastWebhookAt;
            }
            if (suspendedAt != null)
            {
                atts["suspendedAt"] = suspendedAt;
            }
            if (suspensionReason != null)
            {
                atts["suspensionReason"] = suspensionReason;
            }
            if (statusBeforeSuspension != null)
            {
                atts["statusBeforeSuspension"] = statusBeforeSuspension;
            }
            if (disconnectedAt != null)
            {
                atts["disconnectedAt"] = disconnectedAt;
            }
            if (authorizationStartedAt != null)
            {
                atts["authorizationStartedAt"] = authorizationStartedAt;
            }
            if (authorizationCompletionVerifierHash != null)
            {
                atts["authorizationCompletionVerifierHash"] = authorizationCompletionVerifierHash;
            }
            if (authorizationCompletionVerifierExpiresAt != null)
            {
                atts["authorizationCompletionVerifierExpiresAt"] = authorizationCompletionVerifierExpiresAt;
            }
            if (encryptedPendingAuthorization != null)
            {
                atts["encryptedPendingAuthorization"] = encryptedPendingAuthorization.toJSON();
            }
            if (pendingAuthorizationNonceHash != null)
            {
                atts["pendingAuthorizationNonceHash"] = pendingAuthorizationNonceHash;
            }
            if (pendingAuthorizationExpiresAt != null)
            {
                atts["pendingAuthorizationExpiresAt"] = pendingAuthorizationExpiresAt;
            }
            if (syncGeneration != null)
            {
                atts["syncGeneration"] = syncGeneration;
            }
            if (actionLeaseId != null)
            {
                atts["actionLeaseId"] = actionLeaseId;
            }
            if (actionLeaseGeneration != null)
            {
                atts["actionLeaseGeneration"] = actionLeaseGeneration;
            }
            if (actionLeaseExpiresAt != null)
            {
                atts["actionLeaseExpiresAt"] = actionLeaseExpiresAt;
            }
            if (jiraPrivacySubjects != null)
            {
                // Each element becomes its toJSON dictionary, collected in a new List<object?> in
                // the original order. An empty list is still written as an empty list, because
                // only a null list is skipped. Each element must be non-null, since value.toJSON()
                // is called on every entry.
                atts["jiraPrivacySubjects"] = jiraPrivacySubjects.Select((JiraPrivacySubject value) => (object?)value.toJSON()).ToList();
            }
            if (threadOwners != null)
            {
                // Converted the same way as jiraPrivacySubjects: a new list of dictionaries in
                // element order, with the record's own list left unchanged.
                atts["threadOwners"] = threadOwners.Select((ThreadOwner value) => (object?)value.toJSON()).ToList();
            }
            return atts;
        }

        /// <summary>
        /// Every property is looked up with its camelCase key plus a snake_case alternate, except
        /// scopes. For scopes the alternate is null, because the word has the same spelling in both
        /// styles.
        /// </summary>
        public static ConnectorBody fromJSON(Dictionary<string, object?> atts)
        {
            // List properties read each element through Structs.body with the child's fromJSON.
            // Each element is therefore expected in the dictionary form that the child's toJSON
            // produces.
            return new ConnectorBody
            {
                accountLabel = Structs.str(Structs.field(atts, "accountLabel", "account_label")),
                scopes = Structs.list<string>(Structs.field(atts, "scopes", null), Structs.str),
                errorCode = Structs.str(Structs.field(atts, "errorCode", "error_code")),
                encryptedCredentials = Structs.body(Structs.field(atts, "encryptedCredentials", "encrypted_credentials"), ConnectorCredentialEnvelope.fromJSON),
                credentialRefresh = Structs.body(Structs.field(atts, "credentialRefresh", "credential_refresh"), ConnectorCredentialRefresh.fromJSON),
                lastWebhookAt = Structs.str(Structs.field(atts, "lastWebhookAt", "last_webhook_at")),
                suspendedAt = Structs.str(Structs.field(atts, "suspendedAt", "suspended_at")),
                suspensionReason = Structs.str(Structs.field(atts, "suspensionReason", "suspension_reason")),
                statusBeforeSuspension = Structs.str(Structs.field(atts, "statusBeforeSuspension", "status_before_suspension")),
                disconnectedAt = Structs.str(Structs.field(atts, "disconnectedAt", "disconnected_at")),
                authorizationStartedAt = Structs.str(Structs.field(atts, "authorizationStartedAt", "authorization_started_at")),
                authorizationCompletionVerifierHash = Structs.str(Structs.field(atts, "authorizationCompletionVerifierHash", "authorization_completion_verifier_hash")),
                authorizationCompletionVerifierExpiresAt = Structs.str(Structs.field(atts, "authorizationCompletionVerifierExpiresAt", "authorization_completion_verifier_expires_at")),
                encryptedPendingAuthorization = Structs.body(Structs.field(atts, "encryptedPendingAuthorization", "encrypted_pending_authorization"), ConnectorCredentialEnvelope.fromJSON),
                pendingAuthorizationNonceHash = Structs.str(Structs.field(atts, "pendingAuthorizationNonceHash", "pending_authorization_nonce_hash")),
                pendingAuthorizationExpiresAt = Structs.str(Structs.field(atts, "pendingAuthorizationExpiresAt", "pending_authorization_expires_at")),
                syncGeneration = Structs.str(Structs.field(atts, "syncGeneration", "sync_generation")),
                actionLeaseId = Structs.str(Structs.field(atts, "actionLeaseId", "action_lease_id")),
                actionLeaseGeneration = Structs.str(Structs.field(atts, "actionLeaseGeneration", "action_lease_generation")),
                actionLeaseExpiresAt = Structs.str(Structs.field(atts, "actionLeaseExpiresAt", "action_lease_expires_at")),
                jiraPrivacySubjects = Structs.list<JiraPrivacySubject>(Structs.field(atts, "jiraPrivacySubjects", "jira_privacy_subjects"), (object? value) => Structs.body<JiraPrivacySubject>(value, JiraPrivacySubject.fromJSON)),
                threadOwners = Structs.list<ThreadOwner>(Structs.field(atts, "threadOwners", "thread_owners"), (object? value) => Structs.body<ThreadOwner>(value, ThreadOwner.fromJSON))
            };
        }
    }
}
