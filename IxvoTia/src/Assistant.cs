/*
 * Wraps a cached server record as read-only properties, turning null values into empty strings or
 * false, and keeps the last message and its time as client-only state beside it.
 */
using Acheron;

namespace IxvoTia;

// client-side state that shouldn't be sent to server.
public class Assistant : Observed  {
    // cache for server data
    public AssistantStruct raw;
    
    // local data for the client (not on the server)
    public string? lastMessage;
    public Date? lastMessageAt;
    
    /// <summary>
    /// Both local fields default to null when only server data is given.
    /// </summary>
    public Assistant(AssistantStruct raw, string? lastMessage = null, Date? lastMessageAt = null) {
        this.raw = raw;
        this.lastMessage = lastMessage;
        this.lastMessageAt = lastMessageAt;
    }
    
    public string id => raw.id;
    public string name => raw.name ?? "";
    public string avatar => raw.body.avatar ?? "";
    public string instructions => raw.body.instructions ?? "";
    public string topic => raw.body.topic ?? "";
    
    public bool isPinned => raw.body.isPinned ?? false;
    public bool isHidden => raw.body.isHidden ?? false;
    public bool isMarkedUnread => raw.body.isMarkedUnread ?? false;
    /// <summary>
    /// Unlike the fields above, folderId is returned with no empty-string default.
    /// </summary>
    public string folderId => raw.body.folderId;

    public string voiceId => raw.voiceId ?? "";

    /// <summary>
    /// Computed again by DaltaliaAPI.memoryString on every read.
    /// </summary>
    public string memoryLongTerm => DaltaliaAPI.memoryString(raw.body.memory);

    public bool archived => raw.archived ?? false;
    public bool deleted => raw.deleted;
    
    public Date? lastReadAt => raw.lastReadAt;
    
    public override string iden => raw.id;
    public override Date updatedAt => raw.updatedAt;
}
