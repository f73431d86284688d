using System.Collections.Generic;

namespace IxvoTia;

/// <summary>
/// Details of the file a stored memory came from. All three values are kept as plain strings,
/// uploadedAt included.
/// </summary>
public sealed record MemorySourceStruct
{
    public string? url { get; set; }        = null;
    public string? fileType { get; set; }   = null;
    public string? uploadedAt { get; set; } = null;

    /// <summary>
    /// Null fields are left out, so an empty source gives an empty map.
    /// </summary>
    public Dictionary<string, object> toJSON()
    {
        Dictionary<string, object> object1 = new Dictionary<string, object>();
        if (url != null)         object1["url"]         = url;
        if (fileType != null)    object1["fileType"]   = fileType;
        if (uploadedAt != null)  object1["uploadedAt"] = uploadedAt;
        return object1;
    }

    public static MemorySourceStruct fromJSON(Dictionary<string, object> atts) => new MemorySourceStruct
    {
        url       = Structs.str(Structs.field(atts, "url", null)),
        fileType  = Structs.str(Structs.field(atts, "fileType", "file_type")),
        uploadedAt= Structs.str(Structs.field(atts, "uploadedAt", "uploaded_at"))
    };
}
