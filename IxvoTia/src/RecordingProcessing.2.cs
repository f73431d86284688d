using System.Collections.Generic;

namespace IxvoTia;

// Client-side struct for the Recording entity's processing sub-object, with
// JSON round-trip helpers.

public sealed record RecordingProcessing
{
    // Current processing state.
    public string? status { get; set; }

    // When the processing state was last updated.
    public string? updatedAt { get; set; }

    // Processing error, if any.
    public string? error { get; set; }

    /// <summary>
    /// Only non-null fields are written, so a cleared value is omitted from the JSON rather than
    /// sent as null.
    /// </summary>
    public Dictionary<string, object?> toJSON()
    {
        var atts = new Dictionary<string, object?>();
        if (this.status is not null) atts["status"] = this.status;
        if (this.updatedAt is not null) atts["updatedAt"] = this.updatedAt;
        if (this.error is not null) atts["error"] = this.error;

        return atts;
    }

    public static RecordingProcessing fromJSON(Dictionary<string, object?> atts)
    {
        var obj = new RecordingProcessing();
        obj.status = Structs.str(Structs.field(atts, "status", null));
        // Accepts both the camelCase key and the snake_case column name.
        obj.updatedAt = Structs.str(Structs.field(atts, "updatedAt", "updated_at"));
        obj.error = Structs.str(Structs.field(atts, "error", null));

        return obj;
    }
}
