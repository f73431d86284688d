/*
 * Builds a shareable MP4 by looping a theme-specific background clip, laying timed PNG overlays on
 * it (title, date, a watermark line and the transcript bubbles with their avatars and names), and
 * optionally adding the call audio as a trimmed background track. Control goes from export into
 * run, which parses the transcript and takes the video length from the audio or from the
 * transcript. It then gives each kept line an on-screen window with computeTimings, stacks
 * opposite-speaker bubbles that share screen time with detectOverlaps, and turns the results into
 * Overlay records with addTranscriptBubbles. Each overlay becomes a temporary PNG and a delayed
 * image clip, and the composition is rendered to a temp file. The outcome goes to the completion
 * callback, and the static exporter field holds the render operation while it runs.
 */
using Acheron;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Windows.Foundation;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.UI;

namespace IxvoTia;

/// <summary>
/// Renders a call's transcript over a per-theme background template
/// (assets/videos/{WaveDark,WaveLight}.mp4) into an MP4 file that can be shared.
/// The call audio is added when an audio file is given, optionally trimmed to a time range.
/// </summary>
public static class ShareVideoExporter
{
    /// <summary>
    /// The render operation in progress. It is set just before rendering starts and cleared after
    /// its task completes without throwing, but only if no later export has replaced it. It is null
    /// before any export runs.
    /// </summary>
    public static IAsyncOperationWithProgress<TranscodeFailureReason, double>? exporter;

    /// <summary>
    /// Outcome passed to the completion callback: Success carries the output file's URI and Failure
    /// the exception. The static factories only wrap these constructors.
    /// </summary>
    public abstract record Result
    {
        public static Result success(Uri url) => new Success(url);
        public static Result failure(Exception error) => new Failure(error);

        public sealed record Success(Uri url) : Result;
        public sealed record Failure(Exception error) : Result;
    }

    /// <summary>
    /// One timed element of the video. frame gives its position and size in video pixels, appearAt
    /// and disappearAt are seconds from the video start, and draw paints into a surface of frame's
    /// size whose origin is frame's top-left.
    /// </summary>
    private sealed record Overlay(
        Rect frame,
        double appearAt,
        double disappearAt,
        Action<ImageContext> draw);

    /// <summary>
    /// Layout state for one kept line. filteredIndex indexes the parallel lists lineAvatars,
    /// lineNames and lineRedactions. disappearAt, isOverlapping, overlapSlot and
    /// partnerBubbleHeight are set or adjusted later by detectOverlaps.
    /// </summary>
    private sealed class LineTiming
    {
        public LineTiming(int filteredIndex, TranscriptLine line, double appearAt, double disappearAt, Size bubbleSize)
        {
            this.filteredIndex = filteredIndex;
            this.line = line;
            this.appearAt = appearAt;
            this.disappearAt = disappearAt;
            this.bubbleSize = bubbleSize;
        }

        public readonly int filteredIndex;
        public readonly TranscriptLine line;
        public readonly double appearAt;
        /// <summary>
        /// Not readonly because detectOverlaps raises it to at least appearAt and may cut it short.
        /// </summary>
        public double disappearAt;
        public readonly Size bubbleSize;
        public bool isOverlapping;
        public int overlapSlot;
        /// <summary>
        /// Height of the tallest opposite-speaker bubble this one was paired with; used to centre
        /// the stacked pair vertically.
        /// </summary>
        public double partnerBubbleHeight;
    }

    /// <summary>
    /// Reasons carried by ExportException; the enum name also becomes the exception message.
    /// </summary>
    public enum ExportError
    {
        templateNotFound,
        cannotCreateExporter,
        exportFailed,
        invalidTimeRange,
        noTranscript,
    }

    public sealed class ExportException : Exception
    {
        public readonly ExportError error;
        public ExportException(ExportError error) : base(error.ToString()) => this.error = error;
    }

    #region avatar/naming helpers

    /// <summary>
    /// Seconds from the call's start to the first line's time, comparing minutes and seconds only
    /// (wraps around within an hour).
    /// </summary>
    private static double secondsToEndOfFirstLine( ConversationStruct call, TranscriptLine line )
    {
        // Returns 0 when the call has no start timestamp or the line has no time. start_timestamp
        // is in milliseconds, hence the division by 1000.
        if ( new Call( call ).start_timestamp is not { } conferenceStartMs || line.time is not { } firstTime ) return 0;
        DateTimeOffset conferenceStart = new Date( conferenceStartMs / 1000.0 ).instant.ToLocalTime();
        DateTimeOffset lineNow = firstTime.instant.ToLocalTime();
        // Example: a call starting at 10:59:50 and a line at 11:00:05 give initial 3590 and
        // current 5. That makes diff -3585, and adding 3600 gives 15 seconds.
        int initial = conferenceStart.Minute * 60 + conferenceStart.Second;
        int current = lineNow.Minute * 60 + lineNow.Second;
        int diff = current - initial;
        if ( diff < 0 ) diff += 3600;
        return diff;
    }

    /// <summary>
    /// Range mode is used as soon as any one non-announcement line has both a start and an end.
    /// </summary>
    private static bool hasTimeRanges( List<TranscriptLine> lines )
        => lines.Any( line => !line.isAnnouncement && line.timeRange.Count >= 2 );

    /// <summary>
    /// Announcements are always dropped. In range mode, lines without a two-element range are
    /// dropped; otherwise lines without a time are dropped. run repeats this filter inline so it
    /// can keep each line's original index.
    /// </summary>
    private static List<TranscriptLine> filteredLines( List<TranscriptLine> transcript, bool useTimeRange )
        => transcript.Where( line => !line.isAnnouncement && ( useTimeRange ? line.timeRange.Count >= 2 : line.time != null ) ).ToList();

    /// <summary>
    /// Estimated video length when there is no audio: never under 10 seconds, and 30 when no usable
    /// lines exist.
    /// </summary>
    private static double durationFromTranscript( ConversationStruct call, List<TranscriptLine> transcript, double startTime = 0 )
    {
        bool hasRanges = hasTimeRanges( transcript );
        List<TranscriptLine> filtered = filteredLines( transcript, hasRanges );
        if ( hasRanges ) {
            // Range mode uses the last kept line's end minus startTime. An end of 42 with
            // startTime 5 gives 37; an end of 12 gives 7, which is raised to 10.
            if ( filtered.LastOrDefault() is { } last ) return Math.Max( 10, last.timeRange[ 1 ] - startTime );
        }
        // Time mode needs the first and last kept lines to carry times; otherwise the 30-second
        // default applies.
        if ( filtered.FirstOrDefault() is not { } first || first.time is not { } firstTime || filtered.Last().time is not { } lastTime ) return 30;
        double firstLineOffset = secondsToEndOfFirstLine( call, first );
        // Example: the first line at 11:00:05, the last at 11:02:05, an offset of 15 and startTime
        // 0 give 120 + 15 = 135 seconds.
        double duration = lastTime.timeIntervalSince( firstTime ) + firstLineOffset - startTime;
        return Math.Max( 10, duration );
    }

    /// <summary>
    /// Uses the matching contact's picture when the number converts to E.164 and a contact matches
    /// it; otherwise it generates an image from the raw number.
    /// </summary>
    private static Image avatarForPhoneNumber( string phoneNumber )
    {
        if ( StringDaltalia.toE164( phoneNumber ) is { } e164 && Observers.contacts.contact( e164 ) is { } contact )
            return Contact.profileImage( contact );
        return ProfileImages.generateProfileImage( phoneNumber );
    }

    /// <summary>
    /// Same contact lookup as avatarForPhoneNumber; without a match, the number is shown formatted.
    /// </summary>
    private static string nameForPhoneNumber( string phoneNumber )
    {
        if ( StringDaltalia.toE164( phoneNumber ) is { } e164 && Observers.contacts.contact( e164 ) is { } contact )
            return contact.displayName;
        return Daltalia.formatPhoneNumber( phoneNumber );
    }

    /// <summary>
    /// Order of choice: the line's own number, then every active participant joined by commas, then
    /// the call's resolved name.
    /// </summary>
    private static string lineSpeakerName( TranscriptLine line, ConversationStruct call )
    {
        if ( line.phoneNumber is { } phoneNumber ) return nameForPhoneNumber( phoneNumber );
        if ( line.activeParticipants.Count > 0 ) return string.Join( ", ", line.activeParticipants.Select( nameForPhoneNumber ) );
        return new Call( call ).resolvedName;
    }

    /// <summary>
    /// Falls back to the app icon when the line yields no assistant for the call's assistantId.
    /// </summary>
    private static Image assistantAvatarImage( TranscriptLine line, ConversationStruct call, double renderSize )
    {
        if ( line.assistant( call.assistantId ) is not { } assistant ) return Daltalia.appIconImage;
        return AssistantAvatar.image( assistant.avatar, assistant.name, renderSize );
    }

    /// <summary>
    /// Both a missing assistant and the receptionist assistant are shown under the fixed name
    /// "Daltalia".
    /// </summary>
    private static string assistantName( TranscriptLine line, ConversationStruct call )
    {
        if ( line.assistant( call.assistantId ) is not { } assistant ) return "Daltalia";
        if ( assistant.id == Observers.assistants.receptionistId ) return "Daltalia";
        return assistant.name;
    }

    /// <summary>
    /// Follows the same order as lineSpeakerName, so a line's avatars and name refer to the same
    /// people.
    /// </summary>
    private static List<Image> lineAvatarImages( TranscriptLine line, ConversationStruct call )
    {
        if ( line.phoneNumber is { } phoneNumber ) return [ avatarForPhoneNumber( phoneNumber ) ];
        if ( line.activeParticipants.Count > 0 ) return line.activeParticipants.Select( avatarForPhoneNumber ).ToList();
        return [ Contact.profileImage( new Call( call ) ) ];
    }

    #endregion

    #region drawing helpers

    /// <summary>
    /// Lays the images out as a row of circles, each covering a quarter of the previous one,
    /// centred in square. An empty list draws nothing.
    /// </summary>
    private static void drawAvatar( ImageContext context, List<Image> images, Rect square )
    {
        if ( images.Count == 0 ) return;
        int count = images.Count;
        const double overlapRatio = 0.25;
        const double spacingFactor = 1 - overlapRatio;

        // Diameter chosen so the row spans exactly square.Width. With 3 images in a 256 square:
        // 256 / 2.5 = 102.4, step 76.8, total 102.4 + 2 × 76.8 = 256.
        double width = square.Width / (1 + ( count - 1 ) * spacingFactor);
        double overlap = width * overlapRatio;
        double totalWidth = width + ( count - 1 ) * ( width - overlap );

        double originX = square.X + ( square.Width - totalWidth ) / 2;
        // The row is centred vertically; in the example above, originY = square.Y + 76.8.
        double originY = square.Y + ( square.Height - width ) / 2;

        for ( int i = 0; i < count; i++ ) {
            drawCircle( context, images[ i ], new Rect( originX + i * ( width - overlap ), originY, width, width ) );
        }
    }

    /// <summary>
    /// Aspect-fill: scales by the larger ratio so the image covers the circle, centres it, and
    /// clips it to the ellipse. Max(1, …) avoids dividing by a zero image size.
    /// </summary>
    private static void drawCircle( ImageContext context, Image image, Rect rect )
    {
        double scale = Math.Max( rect.Width / Math.Max( 1, image.size.Width ), rect.Height / Math.Max( 1, image.size.Height ) );
        // Example: a 400×200 image in a 100×100 circle scales by max(0.25, 0.5) = 0.5 to 200×100.
        // It is drawn at x − 50, and the layer cuts off the overflow.
        Size drawSize = new( image.size.Width * scale, image.size.Height * scale );
        float cx = ( float )( rect.X + rect.Width / 2 );
        float cy = ( float )( rect.Y + rect.Height / 2 );
        using CanvasGeometry circle = Win2DUno.CreateEllipse( context.session,
            cx, cy,
            ( float )( rect.Width / 2 ), ( float )( rect.Height / 2 ) );

        // Drawing is clipped to the circle geometry until the layer is disposed at the end of this
        // block.
        using ( context.session.CreateLayer( 1.0f, circle ) ) {
            context.draw( image, new Rect( rect.X + ( rect.Width - drawSize.Width ) / 2,
                        rect.Y + ( rect.Height - drawSize.Height ) / 2,
                        drawSize.Width, drawSize.Height ) );
        }
    }

    #endregion

    /// <summary>
    /// Each access calls FontDaltalia.regular(32). The same font is used to measure bubbles and to
    /// draw their text and redaction bars, so these layouts agree.
    /// </summary>
    private static Font bubbleFont => FontDaltalia.regular( 32 );

    /// <summary>
    /// Returns windows in seconds from the video start for the lines that land inside the video,
    /// each keeping its index in filtered. Lines outside the video are left out.
    /// </summary>
    private static List<LineTiming> computeTimings(
        List<TranscriptLine> filtered,
        bool useTimeRange,
        double startTime,
        double videoDuration,
        double videoWidth,
        Date? firstTime,
        double offset )
    {
        List<LineTiming> timings = [];
        for ( int i = 0; i < filtered.Count; i++ ) {
            TranscriptLine line = filtered[ i ];
            // Text wraps at videoWidth − 144, and the bubble adds 20 pixels of padding on each
            // side. This matches the text inset used in addTranscriptBubbles. For a 1080-wide
            // video, text wraps at 936 and a bubble is at most 976 wide.
            Size textSize = RedactionLayout.size( line.text, bubbleFont, videoWidth - 144 );
            Size bubbleSize = new Size( textSize.Width + 40, textSize.Height + 40 );

            double appear;
            double disappear;
            if ( useTimeRange ) {
                // Range mode shows a line from its own start to its own end, shifted by startTime
                // and clamped at 0; the first line starts at 0.
                appear = i == 0 ? 0 : Math.Max( 0, line.timeRange[ 0 ] - startTime );
                disappear = Math.Max( 0, line.timeRange[ 1 ] - startTime );
            } else {
                if ( line.time is not { } lineTime || firstTime is not { } anchor ) continue;
                disappear = lineTime.timeIntervalSince( anchor ) + offset - startTime;
                if ( i == 0 ) appear = 0;
                else if ( filtered[ i - 1 ].time is { } prev ) appear = prev.timeIntervalSince( anchor ) + offset - startTime;
                else appear = Math.Max( 0, disappear );
            }

            // Drops lines that start at or after the video end or end at or before its start, for
            // example lines before a trimmed start. The kept index i stays valid for the parallel
            // lists.
            if ( appear >= videoDuration || disappear <= 0 ) continue;
            timings.Add( new LineTiming( i, line, appear, disappear, bubbleSize ) );
        }
        return timings;
    }

    /// <summary>
    /// Pairs bubbles from different speakers that share screen time and stacks them in two vertical
    /// slots. It then trims each stacked bubble so that no slot shows two bubbles at once. Every
    /// pair is compared, so the cost grows with the square of the count.
    /// </summary>
    private static void detectOverlaps( List<LineTiming> timings )
    {
        // Clamps first so that a line whose end precedes its start becomes zero-length and cannot
        // produce a negative overlap.
        foreach ( LineTiming timing in timings )
            timing.disappearAt = Math.Max( timing.disappearAt, timing.appearAt );

        const double overlapTolerance = 0.5;
        for ( int i = 0; i < timings.Count; i++ ) {
            for ( int j = i + 1; j < timings.Count; j++ ) {
                if ( timings[ i ].line.isUser == timings[ j ].line.isUser ) continue;
                // Example: i at 2–6 and j at 5.8–9 overlap by 0.2 seconds, below the 0.5
                // tolerance, so they are not paired. A j at 3–3.2 would be paired despite its
                // 0.2-second overlap, because it lies inside i.
                double overlapDuration = Math.Min( timings[ i ].disappearAt, timings[ j ].disappearAt ) - Math.Max( timings[ i ].appearAt, timings[ j ].appearAt );
                if ( overlapDuration <= 0 ) continue;
                bool iInsideJ = timings[ i ].appearAt >= timings[ j ].appearAt && timings[ i ].disappearAt <= timings[ j ].disappearAt;
                bool jInsideI = timings[ j ].appearAt >= timings[ i ].appearAt && timings[ j ].disappearAt <= timings[ i ].disappearAt;
                if ( !( overlapDuration >= overlapTolerance || iInsideJ || jInsideI ) ) continue;

                // A bubble already placed keeps its slot and the later one takes the other slot.
                // Otherwise the earlier bubble takes the upper slot 0 and the later one the lower slot 1.
                if ( !timings[ i ].isOverlapping ) {
                    timings[ i ].isOverlapping = true;
                    timings[ i ].overlapSlot = 0;
                }
                timings[ j ].isOverlapping = true;
                // j always takes the slot opposite i, overwriting any slot it got from an earlier
                // pairing.
                timings[ j ].overlapSlot = 1 - timings[ i ].overlapSlot;

                // Keeps the maximum, so a bubble paired several times makes room for its tallest
                // partner.
                timings[ i ].partnerBubbleHeight = Math.Max( timings[ i ].partnerBubbleHeight, timings[ j ].bubbleSize.Height );
                timings[ j ].partnerBubbleHeight = Math.Max( timings[ j ].partnerBubbleHeight, timings[ i ].bubbleSize.Height );
            }
        }

        for ( int i = 0; i < timings.Count; i++ ) {
            // Each stacked bubble is cut short when the next bubble in the same slot appears, so
            // the same slot never shows two bubbles at once.
            double nextSameSlotAppear = double.PositiveInfinity;
            for ( int j = i + 1; j < timings.Count; j++ ) {
                // Only later stacked bubbles are compared, and non-stacked bubbles are never
                // trimmed. Example: a slot-0 bubble at 2–10 followed by a slot-0 bubble appearing
                // at 7 becomes 2–7.
                if ( timings[ i ].isOverlapping && timings[ j ].isOverlapping && timings[ i ].overlapSlot == timings[ j ].overlapSlot )
                    nextSameSlotAppear = Math.Min( nextSameSlotAppear, timings[ j ].appearAt );
            }
            if ( nextSameSlotAppear < timings[ i ].disappearAt )
                timings[ i ].disappearAt = Math.Max( timings[ i ].appearAt, nextSameSlotAppear );
        }
    }

    /// <summary>
    /// Sorts the ranges by start and joins those that overlap, touch, or are separated only by
    /// whitespace, so one bar covers several words. Example: in "call John Smith now", (5,9) and
    /// (10,15) have the gap " " between them and merge to (5,15).
    /// </summary>
    private static List<( int, int )> mergeAdjacent( List<Redaction> redactions, string text )
    {
        List<( int start, int end )> sorted = redactions.Select( redaction => ( redaction.start, redaction.end ) ).OrderBy( range => range.start ).ToList();
        if ( sorted.Count == 0 ) return [];
        List<( int start, int end )> merged = [ sorted[ 0 ] ];
        foreach ( var current in sorted.Skip( 1 ) ) {
            var last = merged[ merged.Count - 1 ];
            int start = last.end;
            int end = Math.Min( current.start, text.Length );
            // The start > end test keeps the gap slice non-empty. Touching ranges are already
            // caught by current.start <= last.end, and the slice end is clamped to the text
            // length.
            bool whitespaceBetween = current.start > last.end && string.IsNullOrWhiteSpace( text[ start..end ] );
            if ( current.start <= last.end || whitespaceBetween )
                merged[ merged.Count - 1 ] = ( last.start, Math.Max( last.end, current.end ) );
            else
                merged.Add( current );
        }
        return merged;
    }

    /// <summary>
    /// Black bars over each redaction of an already-drawn line.
    /// </summary>
    private static void drawRedactionBars( ImageContext context, Rect textRect, TranscriptLine line, List<Redaction> redactions )
    {
        // Each bar is placed from the text's measured layout, widened by 2 pixels on each side,
        // with corner radius 4, and offset into textRect.
        if ( redactions.Count == 0 ) return;
        List<(int start, int end)> ranges = mergeAdjacent( redactions, line.text );
        foreach ( Rect box in RedactionLayout.rects( line.text, bubbleFont, new Size( textRect.Width, textRect.Height ), ranges ) )
            context.fill( new Rect( textRect.X + box.X - 2, textRect.Y + box.Y, box.Width + 4, box.Height ), ColorAcheron.black, 4 );
    }

    /// <summary>
    /// For each timing, adds a bubble overlay. Non-stacked lines also get a large avatar and a name
    /// overlay, and all overlays of a line share its appear and disappear times.
    /// </summary>
    private static void addTranscriptBubbles(
        List<Overlay> overlays,
        List<LineTiming> timings,
        List<List<Image>> lineAvatars,
        List<string> lineNames,
        List<List<Redaction>> lineRedactions,
        bool redactCallerName,
        Size videoSize,
        Color textTitle,
        double videoDuration )
    {
        const double miniAvatarDiameter = 48;
        const double overlapSpacing = 40;
        const double centreY = 100;

        for ( int i = 0; i < timings.Count; i++ ) {
            LineTiming timing = timings[ i ];
            TranscriptLine line = timing.line;
            Size bubbleSize = timing.bubbleSize;
            // The first bubble starts at 0 and the last runs to the end of the video, so the first
            // covers the video's opening and the last its end.
            double appear = i == 0 ? 0 : timing.appearAt;
            double disappear = i == timings.Count - 1 ? videoDuration : timing.disappearAt;

            // User and assistant bubbles use different colours at half opacity, each with its own
            // text colour.
            Color bubbleColor = line.isUser
                ? ColorMitra.mitraPear.alpha( 0.5 )
                : ColorMitra.mitraPlum.alpha( 0.5 );
            Color textColor = line.isUser ? ColorMitra.mitraBlack : ColorMitra.mitraBeige;
            List<Redaction> redactions = lineRedactions[ timing.filteredIndex ];

            double centreYOffset;
            if ( timing.isOverlapping ) {
                // Centres the stacked pair on centreY with a 40-pixel gap, putting slot 0 above
                // and slot 1 below. Example: own 100 and partner 140 give a total of 280, so slot
                // 0's offset is 100 − 140 + 50 = 10. Its partner (own 140) gets 100 + 140 − 70 =
                // 170, placing their edges 40 apart.
                double totalHeight = bubbleSize.Height + overlapSpacing + timing.partnerBubbleHeight;
                centreYOffset = timing.overlapSlot == 0
                    ? centreY - totalHeight / 2 + bubbleSize.Height / 2
                    : centreY + totalHeight / 2 - bubbleSize.Height / 2;
            } else
                centreYOffset = centreY;

            Rect bubbleFrame = new Rect(
                ( videoSize.Width - bubbleSize.Width ) / 2,
                ( videoSize.Height - bubbleSize.Height ) / 2 + centreYOffset,
                bubbleSize.Width,
                bubbleSize.Height );
            // Stacked bubbles get a 12-pixel margin on the left and top, so the 48-pixel mini
            // avatar drawn at the surface origin overhangs the bubble's corner. The frame grows by
            // the margin once, which exactly fits the bubble drawn at (margin, margin).
            double margin = timing.isOverlapping ? 12 : 0;
            overlays.Add( new Overlay( new Rect( bubbleFrame.X - margin, bubbleFrame.Y - margin, bubbleFrame.Width + margin, bubbleFrame.Height + margin ), appear, disappear, context => {
                Rect frame = new Rect( margin, margin, bubbleSize.Width, bubbleSize.Height );
                context.fill( frame, bubbleColor, 20 );
                Rect textRect = new Rect( frame.X + 20, frame.Y + 20, frame.Width - 40, frame.Height - 40 );
                // The merged redaction ranges go to the text draw call, and bars are then painted
                // over the same ranges.
                context.draw( line.text, textRect,
                    new Pen( bubbleFont, textColor, Alignment.left ),
                    mergeAdjacent( redactions, line.text ) );
                drawRedactionBars( context, textRect, line, redactions );
                if ( timing.isOverlapping )
                    drawAvatar( context, lineAvatars[ timing.filteredIndex ], new Rect( 0, 0, miniAvatarDiameter, miniAvatarDiameter ) );
            } ) );

            // Stacked bubbles skip the large avatar and name and show only the mini avatar.
            if ( timing.isOverlapping ) continue;

            const double avatarSize = 256;
            const double nameGap = 12;
            // The 256-pixel avatar is centred horizontally at y = 360; the name sits 12 pixels
            // below it in an 80-pixel row inset 40 pixels at each side.
            Rect avatarRect = new Rect( ( videoSize.Width - avatarSize ) / 2, 360, avatarSize, avatarSize );
            overlays.Add( new Overlay( avatarRect, appear, disappear, context =>
                drawAvatar( context, lineAvatars[ timing.filteredIndex ], new Rect( 0, 0, avatarSize, avatarSize ) ) ) );

            string fullName = lineNames[ timing.filteredIndex ];
            // When the caller name is redacted, user lines show a run of block characters as long
            // as the name, at least one.
            string nameString = redactCallerName && line.isUser ? new string( '█', Math.Max( 1, fullName.Length ) ) : fullName;
            Rect nameFrame = new Rect( 40, avatarRect.Bottom + nameGap, videoSize.Width - 80, 80 );
            overlays.Add( new Overlay( nameFrame, appear, disappear, context =>
                context.draw( nameString, new Rect( 0, 0, nameFrame.Width, nameFrame.Height ),
                    new Pen( bubbleFont, textTitle, Alignment.center ) ) ) );
        }
    }

    /// <summary>
    /// Public entry point. The Task from run is discarded, so results arrive only through
    /// completion and progressHandler. Null redactions become an empty list.
    /// </summary>
    public static void export(
        ConversationStruct call,
        Action<Result> completion,
        Uri? audioURL = null,
        double startTime = 0,
        double? endTime = null,
        List<Redaction>? redactions = null,
        string? titleOverride = null,
        Action<double>? progressHandler = null )
        => run( call, completion, audioURL, startTime, endTime, redactions ?? [], titleOverride, progressHandler );

    private static async Task run(
        ConversationStruct call,
        Action<Result> completion,
        Uri? audioURL,
        double startTime,
        double? endTime,
        List<Redaction> redactions,
        string? titleOverride,
        Action<double>? progressHandler )
    {
        // The theme is read once, which fixes the template and text colours for the whole export.
        bool isDark = Theme.isDark;
        string templateName = isDark ? "WaveDark" : "WaveLight";
        Color textBold = isDark ? ColorMitra.mitraBeige : ColorMitra.mitra7F6A5F;
        Color textTitle = isDark ? ColorMitra.mitraWhite : ColorMitra.mitra1A0500;

        // The title is the call title, else a localized string with the resolved name. A non-blank
        // override, trimmed, replaces either.
        string titleString = call.title ?? StringAcheron.format( "Daltalia & %@".localized, new Call( call ).resolvedName );
        if ( titleOverride?.Trim() is { Length: > 0 } trimmedOverride )
            titleString = trimmedOverride;
        // Any redaction aimed at the name line index turns on caller-name redaction; it is passed
        // on as redactCallerName.
        bool wholeVideo = redactions.Any( redaction => redaction.lineIndex == Redaction.nameLineIndex );

        Call callObject = new Call( call );
        List<TranscriptLine> transcript;
        // Transcript source order: transcript_stream, then live_transcription. With neither and no
        // audio, the export fails with noTranscript before any file work; with audio, it proceeds
        // without bubbles.
        if ( callObject.transcript_stream is { Count: > 0 } stream )
            transcript = DaltaliaLine.parse( stream, call.assistantId );
        else if ( callObject.live_transcription is { Count: > 0 } liveTranscription )
            transcript = TranscriptParse.parse( liveTranscription );
        else if ( audioURL == null ) {
            completion( Result.failure( new ExportException( ExportError.noTranscript ) ) );
            return;
        } else
            transcript = [];

        // Overlay PNG paths are collected so the finally block can delete them after success or
        // failure.
        List<string> tempFiles = [];
        try {
            string templatePath = Path.Combine( AppContext.BaseDirectory, "assets", "videos", $"{templateName}.mp4" );
            // The template is expected under assets/videos in the app's base directory.
            if ( !File.Exists( templatePath ) ) throw new ExportException( ExportError.templateNotFound );
            StorageFile template = await StorageFile.GetFileFromPathAsync( templatePath );
            MediaClip baseClip = await MediaClip.CreateFromFileAsync( template );

            // Source asset durations (UAP MediaClip.OriginalDuration).
            double baseDuration = baseClip.OriginalDuration.TotalSeconds;
            Size videoSize = new Size( baseClip.GetVideoEncodingProperties().Width, baseClip.GetVideoEncodingProperties().Height );
            // A template with zero duration or zero width cannot be composed, so the export fails
            // with cannotCreateExporter.
            if ( baseDuration <= 0 || videoSize.Width <= 0 )
                throw new ExportException( ExportError.cannotCreateExporter );

            MediaComposition composition = new MediaComposition();

            double videoDuration;
            if ( audioURL != null ) {
                StorageFile audioFile = await StorageFile.GetFileFromPathAsync( audioURL.LocalPath );
                BackgroundAudioTrack audioTrack = await BackgroundAudioTrack.CreateFromFileAsync( audioFile );

                double total = audioTrack.OriginalDuration.TotalSeconds;
                double trimStart = 0;
                double trimEnd = total;
                // Trimming applies only when a range is asked for, with both bounds clamped to the
                // audio length. Example: 120-second audio with start 30 and end 90 trims 30
                // seconds at each end, giving 60 seconds. A start of 130 clamps to 120 = trimEnd
                // and fails with invalidTimeRange.
                if ( startTime > 0 || endTime != null ) {
                    trimStart = Math.Min( startTime, total );
                    trimEnd = Math.Min( endTime ?? total, total );
                    if ( trimStart >= trimEnd ) throw new ExportException( ExportError.invalidTimeRange );
                    audioTrack.TrimTimeFromStart = TimeSpan.FromSeconds( trimStart );
                    audioTrack.TrimTimeFromEnd = TimeSpan.FromSeconds( total - trimEnd );
                }
                composition.BackgroundAudioTracks.Add( audioTrack );
                videoDuration = trimEnd - trimStart;
            } else {
                // Without audio, the length is the transcript estimate, capped to endTime −
                // startTime when an end is given, and never under 10 seconds.
                double measured = durationFromTranscript( call, transcript, startTime );
                if ( endTime != null ) measured = Math.Min( measured, endTime.Value - startTime );
                videoDuration = Math.Max( 10, measured );
            }

            // Loop the muted template clip, trimming the last copy, to cover the whole duration.
            double filled = 0;
            // Example: an 8-second template and a 20-second video add clips of 8, 8 and 4 seconds;
            // the last is trimmed by 4, and filled reaches 24, ending the loop.
            while ( filled < videoDuration ) {
                MediaClip backgroundClip = await MediaClip.CreateFromFileAsync( template );
                // Muted so that only the call audio track is heard.
                backgroundClip.Volume = 0;
                double remaining = Math.Min( videoDuration - filled, baseDuration );
                backgroundClip.TrimTimeFromEnd = TimeSpan.FromSeconds( baseDuration - remaining );
                composition.Clips.Add( backgroundClip );
                filled += baseDuration;
            }

            List<Overlay> timedOverlays = [];

            Rect titleFrame = new Rect( 40, 200, videoSize.Width - 80, 240 );
            // Title, date and watermark overlays span the whole video.
            timedOverlays.Add( new Overlay( titleFrame, 0, videoDuration,
                context => context.draw( titleString, new Rect( 0, 0, titleFrame.Width, titleFrame.Height ),
                    new Pen( FontDaltalia.book( 48 ), textBold, Alignment.center ) ) ) );

            // Without a start timestamp, the date overlay draws an empty string.
            string dateString = callObject.start_timestamp is { } ms ? new Date( ms / 1000.0 ).format( "MMM d, yyyy" ) : "";
            Rect dateFrame = new Rect( 40, 120, videoSize.Width - 80, 50 );
            timedOverlays.Add( new Overlay( dateFrame, 0, videoDuration,
                context => context.draw( dateString, new Rect( 0, 0, dateFrame.Width, dateFrame.Height ),
                    new Pen( FontDaltalia.regular( 36 ), textBold, Alignment.center ) ) ) );

            Rect watermarkFrame = new Rect( 40, videoSize.Height - 120, videoSize.Width - 80, 100 );
            timedOverlays.Add( new Overlay( watermarkFrame, 0, videoDuration,
                context => context.draw( "getmitra.example", new Rect( 0, 0, watermarkFrame.Width, watermarkFrame.Height ),
                    new Pen( FontDaltalia.medium( 36 ), textBold, Alignment.center ) ) ) );

            bool useTimeRange = hasTimeRanges( transcript );
            // Pairs each kept line with its index in the full transcript, because redaction line
            // indices refer to the full transcript.
            var filteredEntries = transcript
                .Select( ( line, offset ) => ( offset, line ) )
                .Where( entry => !entry.line.isAnnouncement && ( useTimeRange ? entry.line.timeRange.Count >= 2 : entry.line.time != null ) )
                .ToList();
            List<TranscriptLine> filtered = filteredEntries.Select( entry => entry.line ).ToList();
            // Redactions of each kept line, matched by its index in the full transcript.
            List<List<Redaction>> lineRedactions = filteredEntries.Select( entry =>
                 redactions.Where( redaction => redaction.lineIndex == entry.offset ).ToList() ).ToList();
            if ( filtered.Count > 0 ) {
                Date? firstTime = filtered[ 0 ].time;
                // The offset from the call start applies only in time mode; range mode already
                // holds absolute seconds.
                double firstLineOffset = useTimeRange || firstTime == null ? 0 : secondsToEndOfFirstLine( call, filtered[ 0 ] );
                // User lines use participant avatars and names; assistant lines use a single
                // assistant avatar rendered at 256 and the assistant's name.
                List<List<Image>> lineAvatars = filtered.Select( line => line.isUser
                    ? lineAvatarImages( line, call )
                    : [ assistantAvatarImage( line, call, 256 ) ] ).ToList();
                List<string> lineNames = filtered.Select( line => line.isUser
                    ? lineSpeakerName( line, call )
                    : assistantName( line, call ) ).ToList();
                // The order matters: detectOverlaps mutates the timings that addTranscriptBubbles
                // then reads for slots and trimmed ends.
                List<LineTiming> timings = computeTimings( filtered, useTimeRange, startTime, videoDuration, videoSize.Width, firstTime, firstLineOffset );
                detectOverlaps( timings );
                addTranscriptBubbles( timedOverlays, timings, lineAvatars, lineNames, lineRedactions, wholeVideo, videoSize, textTitle, videoDuration );
            }

            MediaOverlayLayer overlayLayer = new MediaOverlayLayer();
            foreach ( Overlay overlay in timedOverlays ) {
                // Overlays are cut at the video end, and those left with no duration, such as
                // bubbles trimmed to nothing, are skipped.
                double clipDuration = Math.Min( overlay.disappearAt, videoDuration ) - overlay.appearAt;
                if ( clipDuration <= 0 ) continue;
                string overlayPath = Path.Combine( Path.GetTempPath(), $"daltalia_overlay_{StringAcheron.uuid()}.png" );
                // Each overlay is rendered at its frame size to a uniquely named temp PNG. It
                // becomes a still clip lasting clipDuration, placed at frame and delayed until
                // appearAt.
                using ( CanvasRenderTarget surface = ImageRendererSurface.renderSurface( new Size( overlay.frame.Width, overlay.frame.Height ), overlay.draw ) )
                    await surface.SaveAsync( overlayPath, CanvasBitmapFileFormat.Png );
                tempFiles.Add( overlayPath );
                StorageFile overlayFile = await StorageFile.GetFileFromPathAsync( overlayPath );
                MediaClip overlayClip = await MediaClip.CreateFromImageFileAsync( overlayFile, TimeSpan.FromSeconds( clipDuration ) );
                overlayLayer.Overlays.Add( new MediaOverlay( overlayClip, overlay.frame, 1.0 )
                    { Delay = TimeSpan.FromSeconds( overlay.appearAt ) } );
            }
            composition.OverlayLayers.Add( overlayLayer );

            StorageFolder tempFolder = await StorageFolder.GetFolderFromPathAsync( Path.GetTempPath() );
            // The output goes to the temp folder under a unique name. It is not among tempFiles,
            // so it survives for the caller.
            StorageFile outputFile = await tempFolder.CreateFileAsync( $"DaltaliaClip_{StringAcheron.uuid()}.mp4", CreationCollisionOption.ReplaceExisting );

            // Starts from an HD1080p MP4 profile, then sets the size to the template's dimensions
            // and the frame rate to 30 per second.
            MediaEncodingProfile mediaEncodingProfile = MediaEncodingProfile.CreateMp4( VideoEncodingQuality.HD1080p );
            mediaEncodingProfile.Video.Width = ( uint )videoSize.Width;
            mediaEncodingProfile.Video.Height = ( uint )videoSize.Height;
            mediaEncodingProfile.Video.FrameRate.Numerator = 30;
            mediaEncodingProfile.Video.FrameRate.Denominator = 1;

            IAsyncOperationWithProgress<TranscodeFailureReason, double> operation = composition.RenderToFileAsync( outputFile, MediaTrimmingPreference.Precise, mediaEncodingProfile );
            exporter = operation;
            // Progress arrives in percent; it is scaled to 0–1 and posted to the main queue.
            operation.Progress = ( _, percent )
                => DispatchQueue.main.async( () => progressHandler?.Invoke( percent / 100 ) );
            // Uno awaits only its own async operations, so the render's task is awaited directly.
            TranscodeFailureReason failure = await ( ( ProgressOperation<TranscodeFailureReason, double> )operation ).task;
            // Clears the field only if it still holds this operation, so a newer export's
            // operation is not dropped.
            if ( exporter == operation ) exporter = null;
            // Any failure reason other than None becomes an exportFailed exception, which the
            // catch block reports.
            if ( failure != TranscodeFailureReason.None ) throw new ExportException( ExportError.exportFailed );

            // The final progress value of 1 is reported directly, without going through the main
            // queue.
            progressHandler?.Invoke( 1 );
            completion( Result.success( new Uri( outputFile.Path ) ) );
        } catch ( Exception error ) {
            completion( Result.failure( error ) );
        } finally {
            foreach ( string file in tempFiles ) {
                // IOExceptions while deleting temp PNGs are ignored, so cleanup does not hide the
                // export's own result.
                try { File.Delete( file ); } catch ( IOException ) { }
            }
        }
    }
}
