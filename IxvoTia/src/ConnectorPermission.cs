/*
 * Connector permission levels, a link presenter that reports a string or an exception through its
 * completion, and connect or update modes.
 */
using Acheron;
using System;
using System.Linq;

namespace IxvoTia;

public enum ConnectorPermission
{
    never = 0,
    ask = 1,
    always = 2,
}

public interface ConnectorPlaidLinkPresenting
{
    void present(ConnectorPlaidLinkRequest request, AEViewController from, Action<String, Exception> completion);
}

public enum ConnectorPlaidMode
{
    connect = 0,
    update = 1,
}
