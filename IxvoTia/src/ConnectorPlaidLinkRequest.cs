/*
 * Defines the request that starts a bank-link session, an exception that carries one of four
 * failure codes, and a static slot for the presenter that shows the link flow.
 */
using System;

namespace IxvoTia;

public sealed record ConnectorPlaidLinkRequest (string connectionId, string linkToken, ConnectorPlaidMode mode);

public sealed partial class ConnectorPlaidLinkError : Exception
{
    public readonly Code code;

    // The message is the code in snake_case, the form ConnectorErrorCopy turns into a sentence.
    public ConnectorPlaidLinkError (Code code) : base (string.Concat (code.ToString ().Select (c => char.IsUpper (c) ? "_" + char.ToLowerInvariant (c) : c.ToString ()))) => this.code = code;

    /// <summary>
    /// Each of these properties builds a new exception on every read. Their messages follow the
    /// camel-to-snake rule, so initializationFailed gives "initialization_failed".
    /// </summary>
    public static ConnectorPlaidLinkError alreadyRunning => new (Code.alreadyRunning);

    public static ConnectorPlaidLinkError cancelled => new (Code.cancelled);

    public static ConnectorPlaidLinkError initializationFailed => new (Code.initializationFailed);

    public static ConnectorPlaidLinkError linkFailed => new (Code.linkFailed);

    public enum Code
    {
        alreadyRunning,
        cancelled,
        initializationFailed,
        linkFailed
    }
}

public static class ConnectorPlaidLink
{
    public static ConnectorPlaidLinkPresenting presenter;

    public static void configure () { }
}
