using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia
{
    public class ToDoObserver
    {
        /// <summary>
        /// One lock guards both collections below, so marking, deferring and draining never
        /// interleave.
        /// </summary>
        private readonly object stateLock = new object();
        /// <summary>
        /// Holds the ids that execute has handed to dispatch; nothing in this class removes them,
        /// so execute dispatches each id at most once per instance, even if a later batch lists it
        /// as pending again.
        /// </summary>
        private readonly HashSet<string> processed = new HashSet<string>();
        private readonly List<DirectiveStruct> deferred = new List<DirectiveStruct>();

        public async Task execute(List<DirectiveStruct> todos)
        {
            var tasks = new List<Task>();
            foreach (var todo in todos)
            {
                // A null deviceId means any device; a set one must equal this device's id.
                if (todo.deviceId != null && todo.deviceId != DaltaliaAPI.deviceId)
                {
                    continue;
                }
                if (todo.status != "pending" || markProcessing(todo.id) == false)
                {
                    continue;
                }

                tasks.Add(dispatch(todo));
            }
            await Task.WhenAll(tasks);
        }

        //! re-prompt every foreground-pending directive once the app returns to
        //! the foreground, in parallel (sequential would time the later ones out)
        public async Task retryDeferred()
        {
            if (ApplicationLifecycle.applicationState != ApplicationState.active)
            {
                return;
            }

            var pending = drainDeferred();
            if (pending.Count == 0)
            {
                return;
            }
            // This path skips markProcessing, because these ids were already marked when execute
            // first saw them.
            await Task.WhenAll(pending.Select(dispatch));
        }

        private async Task dispatch(DirectiveStruct todo)
        {
            if (todo.body.command?.GetValueOrDefault("type") is not {} type
                || todo.body.command?.GetValueOrDefault("action") is not {} action)
            {
                await DaltaliaAPI.updateTodoStatus(todo.id, "failed", new Dictionary<string, string>()
                {
                    ["error"] = "Missing type or action"
                });
                return;
            }

            var command = new Dictionary<string, string>(todo.body.command)
            {
                ["directive_id"] = todo.id,
            };

            var agent = agents.FirstOrDefault(a => a.type == type);
            if (agent == null)
            {
                return;
            }

            // Every action other than "read" counts as a write and goes through the claim and
            // completed-record steps.
            var isWrite = action != "read";
            // A refused claim returns before the try, so this call never releases a claim it did
            // not get.
            if (isWrite && SharedConstants.claimTodo(todo.id) == false)
            {
                return;
            }

            try
            {
                // A write already recorded as completed reports the stored status and response
                // instead of running the agent again.
                if (isWrite && SharedConstants.completedTodo(todo.id) is {} stored)
                {
                    await DaltaliaAPI.updateTodoStatus(todo.id, stored.status, stored.response);
                    return;
                }

                if (agent.permissionType is {} permType)
                {
                    if (await checkPermission(permType, action, todo, command) == false)
                    {
                        return;
                    }
                }

                var result = await agent.execute(action, command);
                if (result.status == TodoResult.unclaimed.status)
                {
                    return;
                }

                // Only completed writes are recorded, so a failed or denied write can run again on
                // a later dispatch.
                if (isWrite && result.status == "completed")
                {
                    SharedConstants.recordCompletedTodo(todo.id, result.status, result.response);
                }
                await DaltaliaAPI.updateTodoStatus(todo.id, result.status, result.response);
            }
            finally
            {
                // This runs on every exit from the try, including early returns and exceptions, so
                // a deferred write can be claimed again by retryDeferred.
                if (isWrite)
                {
                    SharedConstants.releaseTodoClaim(todo.id);
                }
            }
        }

        private bool markProcessing(string id)
        {
            lock (stateLock)
            {
                return processed.Add(id); //! false when already claimed
            }
        }

        private void deferTodo(DirectiveStruct todo)
        {
            lock (stateLock)
            {
                if (deferred.Any(pending => pending.id == todo.id) == false)
                {
                    deferred.Add(todo);
                }
            }
        }

        private List<DirectiveStruct> drainDeferred()
        {
            lock (stateLock)
            {
                var pending = deferred.ToList();
                deferred.Clear();
                return pending;
            }
        }

        private async Task<bool> checkPermission(PermissionType permType, string action, DirectiveStruct todo, Dictionary<string, string> command)
        {
            var isWrite = action != "read";
            // This is the OS gate: without osGranted only "add" can pass, and only when
            // osWriteGranted is set. For example, osGranted false with action "add" and
            // osWriteGranted true passes, while "update" is denied.
            if (permType.osGranted == false && (action != "add" || permType.osWriteGranted == false))
            {
                await DaltaliaAPI.updateTodoStatus(todo.id, "denied", new Dictionary<string, string>()
                {
                    ["error"] = $"{permType.title} permission not granted by OS"
                });
                return false;
            }

            // Split read and write settings are chosen by isWrite; otherwise one level covers
            // both.
            var access = permType.hasReadWrite
                ? (isWrite ? permType.effectiveWriteAccess : permType.effectiveReadAccess)
                : permType.effectiveAccessLevel;

            switch (access)
            {
                case AccessLevel.never:
                    await DaltaliaAPI.updateTodoStatus(todo.id, "denied", new Dictionary<string, string>()
                    {
                        ["error"] = $"{permType.title} access set to Never"
                    });
                    return false;
                case AccessLevel.always:
                    return true;
                case AccessLevel.alwaysForeground:
                    if (ApplicationLifecycle.applicationState == ApplicationState.active)
                    {
                        return true;
                    }
                    deferTodo(todo); //! re-prompted when the app returns to the foreground
                    return false;
                default: //! askEveryTime
                    if (new Date().timeIntervalSince(todo.updatedAt) >= 30)
                    {
                        await DaltaliaAPI.updateTodoStatus(todo.id, "denied", new Dictionary<string, string>()
                        {
                            ["error"] = "Permission prompt timed out"
                        });
                        return false;
                    }
                    if (ApplicationLifecycle.applicationState != ApplicationState.active)
                    {
                        deferTodo(todo); //! retried when the app returns to the foreground
                        return false;
                    }
                    var allowed = await promptUser(permType, action, command, todo.body.notification?.title, todo.body.notification?.body);
                    if (allowed == false)
                    {
                        await DaltaliaAPI.updateTodoStatus(todo.id, "denied", new Dictionary<string, string>()
                        {
                            ["error"] = $"{permType.title} permission denied by user"
                        });
                    }
                    return allowed;
            }
        }

        private Task<bool> promptUser(PermissionType permType, string action, Dictionary<string, string> command, string notificationTitle, string notificationBody)
        {
            // The prompt's callback completes this from the main queue, which lets checkPermission
            // await the user's answer.
            var result = new TaskCompletionSource<bool>();
            DispatchQueue.main.async(() =>
            {
                if (topViewController() is not { } presenting)
                {
                    // With no view controller to present on, the result is false, and
                    // checkPermission records it as denied by the user.
                    result.TrySetResult(false);
                    return;
                }

                //! the assistant behind the current chat names the permission
                //! prompt; falls back to the generic "Daltalia" outside one
                var label = MitraWebPresenter.assistantName(
                                command.GetValueOrDefault("assistant_id") is {} hinted
                                && Guid.TryParse(hinted, out _)
                                    ? hinted.ToLowerInvariant()
                                    : Daltalia.currentAssistantId)
                            ?? "Daltalia".localized;

                var prompt = new PermissionPromptViewController(permType, action, command, label, notificationTitle, notificationBody);
                prompt.modalPresentationStyle = ModalPresentationStyle.overFullScreen;
                prompt.isModalInPresentation = true;
                prompt.sheetDetents = new[] { SheetDetent.@fixed(PermissionPromptViewController.preferredHeight(permType, action, command, label, notificationTitle, notificationBody)) };
                // TrySetResult ignores any result after the first.
                prompt.onResult = allowed => result.TrySetResult(allowed);
                presenting.present(prompt, animated: true);
            });
            return result.Task;
        }

        private static AEViewController? topViewController()
        {
            if (Daltalia.window?.rootViewController is not {} root)
            {
                return null;
            }

            AEViewController topViewController = root;
            // The loop follows presentedViewController links until it reaches one with none, so
            // the prompt appears above whatever is already shown.
            while (true)
            {
                if (topViewController.presentedViewController is {} presented)
                {
                    topViewController = presented;
                    continue;
                }
                break;
            }
            return topViewController;
        }

        /// <summary>
        /// Order matters, because dispatch uses the first agent whose type matches.
        /// </summary>
        readonly List<TodoAgent> agents = new()
        {
            new LocationAgent(),
            new DesktopMessagingAgent(),
        };
    }
}
