namespace IxvoTia;

/// <summary>
/// Write policies of a connection's tools. With drafts the assistant only prepares a write and the
/// person approves each one, which is the ask permission.
/// </summary>
public static class ConnectorToolWrites
{
    public const ConnectorPermission drafts = ConnectorPermission.ask;
}
