/*
 * Converts job records between typed objects and dictionary rows keyed like the jobs table.
 * JobStruct.toRow writes snake_case column keys and nests the body as the dictionary built by
 * JobBody.toJSON. JobStruct.fromRow reads each column under its snake_case name and, where it
 * differs, a camelCase alias, decodes the body through JobBody.fromJSON, and returns null when a
 * required column comes back null. JobBody repeats this pattern one level down and hands nested
 * objects such as usage, provider, voiceAction and mcpRequest to their own toJSON and fromJSON
 * pairs. The Structs helpers do all value decoding, so both types share their rules for strings,
 * numbers, booleans and dates.
 */
namespace IxvoTia
{
    //
    // JobStruct — a long-running artifact generation. Mirrors the
    // server `jobs` table. The `body` container carries kind /
    // status / progress / result / provider fields, and a
    // per-kind discriminator (`voiceAction`, `mcpRequest`).
    //

    public sealed record JobStruct
    {
        /// <summary>
        /// Required members must be set in every object initializer, which is why fromRow has to
        /// have id, userId, body and both timestamps before it can build a JobStruct.
        /// </summary>
        public required string id { get; set; }
        public required string userId { get; set; }
        public string? assistantId { get; set; }
        public string? kind { get; set; }
        public string? engine { get; set; }
        public string? status { get; set; }
        public bool? isProcessing { get; set; }
        public Acheron.Date? processingStartedAt { get; set; }
        public Acheron.Date? nextPollAt { get; set; }
        public int? attemptCount { get; set; }
        public string? lastError { get; set; }
        public Acheron.Date? completedAt { get; set; }
        public Acheron.Date? expiresAt { get; set; }
        /// <summary>
        /// Record equality compares body through JobBody's own record equality, but the
        /// artifactLinks list inside it is compared by reference, so two bodies holding equal but
        /// separate lists are not equal.
        /// </summary>
        public required JobBody body { get; set; }
        public required Acheron.Date createdAt { get; set; }
        public required Acheron.Date updatedAt { get; set; }

        /// <summary>
        /// Every column is written even when its value is null, unlike JobBody.toJSON, which drops
        /// null fields. Scalar and date values go in unchanged; only body is turned into a nested
        /// dictionary.
        /// </summary>
        public Dictionary<string, object?> toRow()
        {
            return new Dictionary<string, object?>
            {
                { "id", this.id },
                { "user_id", this.userId },
                { "assistant_id", this.assistantId },
                { "kind", this.kind },
                { "engine", this.engine },
                { "status", this.status },
                { "is_processing", this.isProcessing },
                { "processing_started_at", this.processingStartedAt },
                { "next_poll_at", this.nextPollAt },
                { "attempt_count", this.attemptCount },
                { "last_error", this.lastError },
                { "completed_at", this.completedAt },
                { "expires_at", this.expiresAt },
                { "body", this.body.toJSON() },
                { "created_at", this.createdAt },
                { "updated_at", this.updatedAt },
            };
        }

        /// <summary>
        /// Because aliases are passed alongside the snake_case names, this accepts both the output
        /// of toRow and dictionaries that use camelCase keys.
        /// </summary>
        public static JobStruct? fromRow(Dictionary<string, object?> atts)
        {
            // id, userId and timestamps are required. Drop the
            // row when any of them fails to decode; a missing body
            // decodes as an empty one.
            var id = Structs.str(Structs.field(atts, "id"));
            if (id is null) return null;
            var userId = Structs.str(Structs.field(atts, "user_id", "userId"));
            if (userId is null) return null;
            // The as cast yields null when the body value is missing or is not a
            // Dictionary<string, object?>, for example a raw JSON string. The fallback then
            // decodes an empty dictionary, so a bad body gives an empty JobBody and never rejects
            // the row.
            var body = JobBody.fromJSON(Structs.field(atts, "body") as Dictionary<string, object?> ?? new Dictionary<string, object?>());
            var createdAt = Structs.date(Structs.field(atts, "created_at", "createdAt"));
            // The timestamps are checked only after the body has been decoded, so a row rejected
            // for a bad date has still had its body decoded.
            if (createdAt is null) return null;
            var updatedAt = Structs.date(Structs.field(atts, "updated_at", "updatedAt"));
            if (updatedAt is null) return null;

            // Optional columns take whatever the Structs helpers return, with no further check;
            // only the four null checks above can reject the row.
            return new JobStruct
            {
                id = id,
                userId = userId,
                assistantId = Structs.str(Structs.field(atts, "assistant_id", "assistantId")),
                kind = Structs.str(Structs.field(atts, "kind")),
                engine = Structs.str(Structs.field(atts, "engine")),
                status = Structs.str(Structs.field(atts, "status")),
                isProcessing = Structs.boolean(Structs.field(atts, "is_processing", "isProcessing")),
                processingStartedAt = Structs.date(Structs.field(atts, "processing_started_at", "processingStartedAt")),
                nextPollAt = Structs.date(Structs.field(atts, "next_poll_at", "nextPollAt")),
                attemptCount = Structs.integer(Structs.field(atts, "attempt_count", "attemptCount")),
                lastError = Structs.str(Structs.field(atts, "last_error", "lastError")),
                completedAt = Structs.date(Structs.field(atts, "completed_at", "completedAt")),
                expiresAt = Structs.date(Structs.field(atts, "expires_at", "expiresAt")),
                body = body,
                createdAt = createdAt.Value,
                updatedAt = updatedAt.Value,
            };
        }
    }

    //
    // JobBody — the per-engine result body. Every kind shares the
    // shared fields (prompt, resultSummary, previewUrl, usage,
    // credits, last-update) plus a per-kind discriminator for the
    // engine-specific bag (voiceAction, mcpRequest).
    //

    public sealed record JobBody
    {
        /// <summary>
        /// Every field is optional so one shape serves every kind. Nothing here checks that
        /// voiceAction and mcpRequest are not both set, or that either one matches the job's kind.
        /// </summary>
        public string? prompt { get; set; }
        public string? resultSummary { get; set; }
        public string? previewUrl { get; set; }
        public List<JobArtifact>? artifactLinks { get; set; }
        public JobUsage? usage { get; set; }
        public double? creditsConsumed { get; set; }
        public bool? creditsSettled { get; set; }
        public string? lastUpdateText { get; set; }
        public Acheron.Date? lastUpdateAt { get; set; }
        public string? lastSeenEventId { get; set; }
        public string? projectSlug { get; set; }
        public JobProvider? provider { get; set; }
        public JobVoiceAction? voiceAction { get; set; }
        public JobMcpRequest? mcpRequest { get; set; }

        /// <summary>
        /// Emits camelCase keys and leaves out every null field, so a JobBody with no fields set
        /// serializes to an empty dictionary. A reader cannot tell an absent field from a null one.
        /// </summary>
        public Dictionary<string, object?> toJSON()
        {
            var result = new Dictionary<string, object?>();
            if (this.prompt is not null)
                result["prompt"] = this.prompt;
            if (this.resultSummary is not null)
                result["resultSummary"] = this.resultSummary;
            if (this.previewUrl is not null)
                result["previewUrl"] = this.previewUrl;
            if (this.artifactLinks is not null)
                result["artifactLinks"] = this.artifactLinks.Select(static value => (object?)value.toJSON()).ToList();
            if (this.usage is not null)
                result["usage"] = this.usage.toJSON();
            if (this.creditsConsumed is not null)
                result["creditsConsumed"] = this.creditsConsumed;
            if (this.creditsSettled is not null)
                result["creditsSettled"] = this.creditsSettled;
            if (this.lastUpdateText is not null)
                result["lastUpdateText"] = this.lastUpdateText;
            if (this.lastUpdateAt is not null)
                result["lastUpdateAt"] = this.lastUpdateAt;
            if (this.lastSeenEventId is not null)
                result["lastSeenEventId"] = this.lastSeenEventId;
            if (this.projectSlug is not null)
                result["projectSlug"] = this.projectSlug;
            if (this.provider is not null)
                result["provider"] = this.provider.toJSON();
            if (this.voiceAction is not null)
                result["voiceAction"] = this.voiceAction.toJSON();
            if (this.mcpRequest is not null)
                result["mcpRequest"] = this.mcpRequest.toJSON();
            return result;
        }

        /// <summary>
        /// Mirrors toJSON: each field is looked up under the camelCase key that toJSON writes plus
        /// a snake_case alias. Keys that no field reads are ignored, and the method always returns
        /// a new JobBody, never null.
        /// </summary>
        public static JobBody fromJSON(Dictionary<string, object?> atts)
        {
            return new JobBody
            {
                prompt = Structs.str(Structs.field(atts, "prompt")),
                resultSummary = Structs.str(Structs.field(atts, "resultSummary", "result_summary")),
                previewUrl = Structs.str(Structs.field(atts, "previewUrl", "preview_url")),
                artifactLinks = Structs.list(Structs.field(atts, "artifactLinks", "artifact_links"), value => Structs.body(value, JobArtifact.fromJSON)),
                usage = Structs.body(Structs.field(atts, "usage"), JobUsage.fromJSON),
                creditsConsumed = Structs.number(Structs.field(atts, "creditsConsumed", "credits_consumed")),
                creditsSettled = Structs.boolean(Structs.field(atts, "creditsSettled", "credits_settled")),
                lastUpdateText = Structs.str(Structs.field(atts, "lastUpdateText", "last_update_text")),
                lastUpdateAt = Structs.date(Structs.field(atts, "lastUpdateAt", "last_update_at")),
                lastSeenEventId = Structs.str(Structs.field(atts, "lastSeenEventId", "last_seen_event_id")),
                projectSlug = Structs.str(Structs.field(atts, "projectSlug", "project_slug")),
                provider = Structs.body(Structs.field(atts, "provider"), JobProvider.fromJSON),
                voiceAction = Structs.body(Structs.field(atts, "voiceAction", "voice_action"), JobVoiceAction.fromJSON),
                mcpRequest = Structs.body(Structs.field(atts, "mcpRequest", "mcp_request"), JobMcpRequest.fromJSON),
            };
        }
    }
}
