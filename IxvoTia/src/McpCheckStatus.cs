/*
 * MCP check outcomes: ok, warning, skipped or not needed.
 */
namespace IxvoTia;

public enum McpCheckStatus
{
    ok = 0,
    warning = 1,
    skipped = 2,
    notNeeded = 3,
}
