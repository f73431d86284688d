/*
 * Defines TextRange, a location/length pair with a computed end. It also defines
 * MessageAnnotationObserver, which holds per-message range lists behind a lock and exposes an
 * updates subject keyed by message id. annotate returns early unless the message has an id, is not
 * from the user, has status "completed" and has a non-empty call_id.
 */
using Acheron;
using System;
using System.Collections.Generic;
using Google.Protobuf.WellKnownTypes;

namespace IxvoTia;

public readonly record struct TextRange : IEquatable<TextRange>
{
    public int location { get =>
        field; init;
    }

    public int length { get =>
        field; init;
    }

    /// <summary>
    /// The end is exclusive: location 4 with length 3 gives 7.
    /// </summary>
    public int end => location + length;

    public TextRange(int location, int length)
    {
        this.location = location;
        this.length = length;
    }

    public void Deconstruct(out int location, out int length)
    {
        location = this.location;
        length = this.length;
    }
}

public sealed class MessageAnnotationObserver
{
    public readonly PassthroughSubject<long> updates = new();

    private readonly object rangesLock = new();

    private readonly Dictionary<long, List<TextRange>> rangesByMessageId = [];

    public void annotate(Message message, List<Message> context)
    {
        if (message.id is not { } messageId ||
            message.isUser ||
            message.status != "completed" ||
            string.IsNullOrEmpty(message.call_id))
        {
            return;
        }
    }

    public List<TextRange> ranges(long messageId)
    {
        lock (rangesLock)
        {
            // An unknown id yields a new empty list rather than null.
            return rangesByMessageId.GetValueOrDefault(messageId) ?? [];
        }
    }
}
