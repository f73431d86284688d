using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

public class DesktopMessagingAgent : TodoAgent
{
    public string type => "desktop_messaging";

    public PermissionType? permissionType => null;

    public Task<TodoResult> execute(string action, Dictionary<string, string> command)
    {
        if (DispatchQueue.main.isCurrent)
        {
            return DesktopMessaging.shared.execute(action, command);
        }
        // Off the main queue, the work is posted there and bridged through this source.
        // Asynchronous continuations keep awaiting code from running inline inside the main-queue
        // block, and failures reach the caller as task exceptions.
        var result = new TaskCompletionSource<TodoResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        DispatchQueue.main.async(async () =>
        {
            try
            {
                result.TrySetResult(await DesktopMessaging.shared.execute(action, command));
            }
            catch (Exception error)
            {
                result.TrySetException(error);
            }
        });
        return result.Task;
    }
}
