/*
 * Holds a recording's processing status, last update time and error text, and converts them to and
 * from a dictionary that leaves out null values.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace IxvoTia
{
    public sealed record RecordingProcessing
    {
        public string status { get; set; }
        public string updatedAt { get; set; }
        public string error { get; set; }

        public Dictionary<string, object> toJSON()
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            if (status != null) obj["status"] = status;
            if (updatedAt != null) obj["updatedAt"] = updatedAt;
            if (error != null) obj["error"] = error;
            return obj;
        }

        public static RecordingProcessing fromJSON(Dictionary<string, object> atts)
        {
            return new RecordingProcessing
            {
                status = Structs.str(Structs.field(atts, "status")),
                updatedAt = Structs.str(Structs.field(atts, "updatedAt", "updated_at")),
                error = Structs.str(Structs.field(atts, "error"))
            };
        }
    }
}
