/*
 * Adds derived views over a conversation: an archived copy, the assistant currently in charge, the
 * ordered list of assistants that took part, and one flat line per transcript entry. The two
 * assistant walks classify entries the same way, as transfers, human turns or other speakers.
 */
using System.Collections.Generic;

namespace IxvoTia;

public static class ConversationStructExtensions
{
  public static ConversationStruct withArchived(this ConversationStruct conversation, bool archived)
  {
    // Each level is copied with a with-expression before flags change, so only the copies are
    // written to; a conversation without flags gets a new ConversationFlags.
    var result = conversation with { };
    var body = conversation.body with { };
    var flags = (conversation.body.flags ?? new ConversationFlags()) with { };
    flags.archived = archived;
    body.flags = flags;
    result.body = body;
    return result;
  }

  extension(ConversationStruct conversation)
  {
    public string? resolvedActiveAssistantId
    {
      get
      {
        // An explicit activeAssistantId wins; otherwise the last speaker change in the transcript
        // decides. Example: assistantId a with entries [assistant a, transfer to b, user] resolves
        // to b. A transfer without toAssistantId falls back to its assistantId, then to the value
        // so far.
        if (conversation.body.activeAssistantId is { } active) return active;
        var resolved = conversation.assistantId;
        foreach (var entry in conversation.body.transcript ?? new())
        {
          if (entry.isAssistantTransfer) resolved = entry.toAssistantId ?? entry.assistantId ?? resolved;
          else if (!entry.isHumanSpeaker && entry.assistantId is { } speaker) resolved = speaker;
        }
        return resolved;
      }
    }

    public List<string> historicalAssistantIds
    {
      get
      {
        // Ids come out in order of first appearance, with no duplicates or nulls. The order is the
        // conversation's assistant, then each transfer's source and target and each non-human
        // speaker, then activeAssistantId.
        var result = new List<string>();
        var seen = new HashSet<string>();
        void add(string? id) { if (id != null && seen.Add(id)) result.Add(id); }
        add(conversation.assistantId);
        foreach (var entry in conversation.body.transcript ?? new())
        {
          if (entry.isAssistantTransfer) { add(entry.assistantId); add(entry.toAssistantId); }
          else if (!entry.isHumanSpeaker) add(entry.assistantId);
        }
        add(conversation.body.activeAssistantId);
        return result;
      }
    }
  }

  extension(TranscriptEntry entry)
  {
    // Matches an announcementType of transfer in any case; a null type is never a transfer.
    private bool isAssistantTransfer =>
      entry.announcementType?.ToLowerInvariant() == "transfer";

    private bool isHumanSpeaker
    {
      get
      {
        // The comparison ignores case, and a missing role counts as not human, so such entries are
        // treated as assistant turns when they carry an assistantId.
        var role = entry.role?.ToLowerInvariant() ?? "";
        return role is "human" or "user";
      }
    }

    /// One dispatch for every conversation consumer: the chat UI, file export,
    /// log formatting, and the AI context window all ask the transcript "what did
    /// this speaker say" without independently re-listing its fields.
    public DaltaliaLine asDaltaliaLine =>
      new(entry.role ?? "", entry.text ?? "", entry.timestamp, entry.timeRange, entry.announcementType,
          entry.phoneNumber, entry.speakerId, entry.speakerLabel,
          entry.toolName, entry.participantPhone, entry.modelTier, entry.currentModel, entry.assistantId,
          entry.toAssistantId, entry.transcriptId, entry.translatedText, entry.sourceLanguage, entry.translationLanguage,
          entry.translationState, entry.isFinal);
  }
}
