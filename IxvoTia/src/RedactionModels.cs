/*
 * Builds the word-level model used to choose what to redact in a call. lines turns the call into a
 * name line followed by one line per non-announcement transcript line, each split into
 * whitespace-separated words. RedactionState holds the selected word indices keyed by line index.
 * redactions rebuilds the lines and maps each selection to character spans, so the indices stored
 * in the state must match what lines produces for the same call.
 */
using Windows.UI;

namespace IxvoTia
{
  public sealed record Redaction(int lineIndex, int start, int end)
  {
    /// <summary>
    /// Reserved index for the name line; it cannot clash with transcript offsets, which start at 0.
    /// </summary>
    public const int nameLineIndex = -2;
  }

  public static class WordTokenizer
  {
    public static List<(int start, int length)> words(string text)
    {
      var result = new List<(int, int)>();
      int index = 0;

      // For " ab  c" this yields (1,2) and (5,1); empty or all-whitespace text yields no words.
      while (index < text.Length)
      {
        while (index < text.Length && char.IsWhiteSpace(text[index])) index++;

        if (index >= text.Length) break;

        int start = index;

        while (index < text.Length && !char.IsWhiteSpace(text[index])) index++;

        result.Add((start, index - start));
      }

      return result;
    }
  }

  public sealed record RedactionLine(
    int index,
    string text,
    List<(int start, int length)> words);

  public class RedactionState
  {
    public string titleText = "";
    public Dictionary<int, HashSet<int>> selectedWords = new();

    public RedactionState copy()
    {
      return new RedactionState
      {
        titleText = titleText,
        selectedWords = selectedWords.ToDictionary(entry => entry.Key, entry => entry.Value.ToHashSet()),
      };
    }
  }

  public static class RedactionBuilder
  {
    public static List<RedactionLine> lines(ConversationStruct call)
    {
      var redactedCall = new Call(call);

      List<TranscriptLine> transcriptLines;
      // transcript_stream is preferred over live_transcription; when neither has entries, only the
      // name line is produced.
      if (redactedCall.transcript_stream is { Count: > 0 } stream)
        transcriptLines = DaltaliaLine.parse(stream, call.assistantId);
      else if (redactedCall.live_transcription is { Count: > 0 } live)
        transcriptLines = TranscriptParse.parse(live);
      else
        transcriptLines = new List<TranscriptLine>();

      // The distinct phone numbers of user speakers, formatted and joined with ", ", form the name
      // text; with none, the call's resolved name is used.
      var userNames = transcriptLines
        .Where(line => !line.isAnnouncement && line.isUser)
        .Select(line => line.phoneNumber)
        .OfType<string>()
        .Distinct()
        .Select(Daltalia.formatPhoneNumber)
        .ToList();

      var nameText = userNames.Count == 0
        ? redactedCall.resolvedName
        : string.Join(", ", userNames);

      var nameLine = new RedactionLine(
        Redaction.nameLineIndex,
        nameText,
        WordTokenizer.words(nameText));

      // offset counts every transcript line, including the announcements dropped here, so line
      // indices can skip values but stay tied to the parsed position.
      var transcriptRedactionLines = transcriptLines
        .Select((line, offset) =>
        {
          if (line.isAnnouncement) return null;

          return new RedactionLine(offset, line.text, WordTokenizer.words(line.text));
        })
        .OfType<RedactionLine>();

      var result = new List<RedactionLine> { nameLine };
      result.AddRange(transcriptRedactionLines);

      return result;
    }

    public static List<Redaction> redactions(ConversationStruct call, RedactionState state)
    {
      var result = new List<Redaction>();

      foreach (var line in lines(call))
      {
        if (!state.selectedWords.TryGetValue(line.index, out var indices)) continue;

        foreach (var wordIndex in indices.Order())
        {
          // Selected indices past the line's word count are skipped, and Order() emits each line's
          // spans in ascending word order; end is start plus length, one past the word's last
          // character.
          if (wordIndex >= line.words.Count) continue;

          var word = line.words[wordIndex];
          result.Add(new Redaction(line.index, word.start, word.start + word.length));
        }
      }

      return result;
    }
  }
}
