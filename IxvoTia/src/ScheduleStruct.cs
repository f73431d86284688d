/*
 * Maps a scheduled item, meant to be claimed and processed by a worker, to and from a flat
 * dictionary keyed by snake_case column names. Its optional details are nested under a body entry
 * handled by ScheduleBody. toRow writes all seventeen columns, nulls included, and turns the body
 * into a dictionary. fromRow rejects rows that lack an id, user id, assistant id or either
 * timestamp, and reads every other column as optional.
 */
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public sealed record ScheduleStruct {
    public required string id { get; set; }
    public required string userId { get; set; }
    public required string assistantId { get; set; }
    public string? projectId { get; set; }
    public string? taskId { get; set; }
    public string? contactId { get; set; }
    public string? kind { get; set; }
    public Date? dueAt { get; set; }
    /// <summary>
    /// The processing flag, its start time and the attempt count are nullable, so a row can leave
    /// them unset.
    /// </summary>
    public bool? isProcessing { get; set; }
    public Date? processingStartedAt { get; set; }
    public int? attemptCount { get; set; }
    public string? lastError { get; set; }
    public string? message { get; set; }
    public string? schedule { get; set; }
    public required ScheduleBody body { get; set; }
    public required Date createdAt { get; set; }
    public required Date updatedAt { get; set; }

    /// <summary>
    /// The nullable scheduling and processing fields are written even when null, so the row always
    /// has the same seventeen keys.
    /// </summary>
    public Dictionary<string, object?> toRow() {
        return new Dictionary<string, object?> {
            ["id"] = id,
            ["user_id"] = userId,
            ["assistant_id"] = assistantId,
            ["project_id"] = projectId,
            ["task_id"] = taskId,
            ["contact_id"] = contactId,
            ["kind"] = kind,
            ["due_at"] = dueAt,
            ["is_processing"] = isProcessing,
            ["processing_started_at"] = processingStartedAt,
            ["attempt_count"] = attemptCount,
            ["last_error"] = lastError,
            ["message"] = message,
            ["schedule"] = schedule,
            ["body"] = body.toJSON(),
            ["created_at"] = createdAt,
            ["updated_at"] = updatedAt,
        };
    }

    /// <summary>
    /// Unlike a project, a schedule also needs an assistant id, and a null from that lookup rejects
    /// the whole row. Each lookup is given the snake_case column name and, where it differs, the
    /// camelCase property name.
    /// </summary>
    public static ScheduleStruct? fromRow(Dictionary<string, object?> atts) {
        var id = Structs.str(Structs.field(atts, "id"));
        if (id == null) return null;
        var userId = Structs.str(Structs.field(atts, "user_id", "userId"));
        if (userId == null) return null;
        var assistantId = Structs.str(Structs.field(atts, "assistant_id", "assistantId"));
        if (assistantId == null) return null;
        // A body that is absent or is not a dictionary falls back to an empty dictionary, so body
        // is never null.
        var body = ScheduleBody.fromJSON(Structs.field(atts, "body") as Dictionary<string, object?> ?? new());
        if (Structs.date(Structs.field(atts, "created_at", "createdAt")) is not Date createdAt) return null;
        if (Structs.date(Structs.field(atts, "updated_at", "updatedAt")) is not Date updatedAt) return null;
        // The optional columns go through the typed helpers: date for due and processing start
        // times, boolean for the processing flag and integer for the attempt count. A null from
        // any of them just leaves that property null.
        return new ScheduleStruct {
            id = id,
            userId = userId,
            assistantId = assistantId,
            projectId = Structs.str(Structs.field(atts, "project_id", "projectId")),
            taskId = Structs.str(Structs.field(atts, "task_id", "taskId")),
            contactId = Structs.str(Structs.field(atts, "contact_id", "contactId")),
            kind = Structs.str(Structs.field(atts, "kind")),
            dueAt = Structs.date(Structs.field(atts, "due_at", "dueAt")),
            isProcessing = Structs.boolean(Structs.field(atts, "is_processing", "isProcessing")),
            processingStartedAt = Structs.date(Structs.field(atts, "processing_started_at", "processingStartedAt")),
            attemptCount = Structs.integer(Structs.field(atts, "attempt_count", "attemptCount")),
            lastError = Structs.str(Structs.field(atts, "last_error", "lastError")),
            message = Structs.str(Structs.field(atts, "message")),
            schedule = Structs.str(Structs.field(atts, "schedule")),
            body = body,
            createdAt = createdAt,
            updatedAt = updatedAt,
        };
    }
}
