/*
 * Builds an editable snapshot from a connection: account label, tool read and write raw values,
 * and a state that keeps suspended or disconnected and reports every other status as "on".
 */
namespace IxvoTia;

/// <summary>The editable facts about an existing connection.</summary>
public sealed record ConnectorUserSetting(string? accountLabel, string? reads, string? writes, string? state)
{
	public ConnectorUserSetting(ConnectorConnection connection) : this(
		connection.accountLabel, connection.toolReads.rawValue, connection.toolWrites.rawValue,
		connection.status is ConnectorStatus.suspended or ConnectorStatus.disconnected ? connection.status.rawValue : "on") { }
}
