/*
 * Turns an optional recording into the rows of its section: no recording gives one record row, and
 * otherwise a transcript row, when there is text, comes before the player row.
 */
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public abstract record IntroductionRecordingRow
{
    /// <summary>
    /// One shared instance, since `Record` carries no data.
    /// </summary>
    public static readonly IntroductionRecordingRow record = new Record();

    public sealed record Transcript(string text) : IntroductionRecordingRow;

    public sealed record Player(IntroductionRecordingValue recording) : IntroductionRecordingRow;

    public sealed record Record : IntroductionRecordingRow;

    public static IntroductionRecordingRow transcript(string text)
    {
        return new Transcript(text);
    }

    public static IntroductionRecordingRow player(IntroductionRecordingValue recording)
    {
        return new Player(recording);
    }

    public static List<IntroductionRecordingRow> rows(IntroductionRecordingValue? recording)
    {
        if (recording is null)
            return [record];

        List<IntroductionRecordingRow> rows = [];

        // An empty transcript gets no row, so no empty quoted cell is shown.
        if (recording.transcript.Length > 0)
            rows.Add(transcript(recording.transcript));

        rows.Add(player(recording));

        return rows;
    }
}
