using Acheron;

namespace IxvoTia;

/// <summary>
/// One photo, video, audio clip, document or link found in an assistant's messages, as listed on
/// the assistant's detail page. The id is unique per message, kind and identity; subtitle is the
/// file extension for media and the link's identity for links.
/// </summary>
public sealed record AssistantSharedItem(string id, string messageId, AssistantSharedItem.Kind kind, Uri url, string title, string subtitle, Date? createdAt)
{
    public enum Kind { photo, video, audio, document, link }
}
