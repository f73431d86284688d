/*
 * Agent contract: a type, an optional permission, and an async execute of an action with string
 * arguments.
 */
using Microsoft.UI.Windowing;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvoTia;

public interface TodoAgent
{
    string type { get; }
    PermissionType? permissionType { get; }
    Task<TodoResult> execute(string action, Dictionary<string, string> command);
}
