/*
 * Describes a memory source by its url, file type and upload time, all plain strings, and converts
 * it to and from a dictionary.
 */
using System.Collections.Generic;

namespace IxvoTia;

public sealed record MemorySourceStruct
{
    public string? url { get; set; }        = null;
    public string? fileType { get; set; }   = null;
    public string? uploadedAt { get; set; } = null;

    public Dictionary<string, object> toJSON()
    {
        Dictionary<string, object> atts = new Dictionary<string, object>();
        if (url != null)         atts["url"]         = url;
        if (fileType != null)    atts["fileType"]   = fileType;
        if (uploadedAt != null)  atts["uploadedAt"] = uploadedAt;
        return atts;
    }

    /// <summary>
    /// url has no snake_case alternative, unlike fileType and uploadedAt, which also offer
    /// file_type and uploaded_at to Structs.field.
    /// </summary>
    public static MemorySourceStruct fromJSON(Dictionary<string, object> atts) => new MemorySourceStruct
    {
        url       = Structs.str(Structs.field(atts, "url", null)),
        fileType  = Structs.str(Structs.field(atts, "fileType", "file_type")),
        uploadedAt= Structs.str(Structs.field(atts, "uploadedAt", "uploaded_at"))
    };
}
