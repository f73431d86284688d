/*
 * Reports the power-saver state from the power-profiles daemon over D-Bus. The first read of
 * EnergySaverStatus, or the first subscription, starts watch once. watch asks each known daemon
 * name in order for ActiveProfile, keeps the first answer, and subscribes to that daemon's
 * property changes, which re-read the profile through refresh. Until an answer arrives, or when no
 * daemon answers, profile stays null and the status reads Disabled.
 */
using System;
using System.Threading.Tasks;
using Acheron;

namespace Windows.System.Power
{
    //
    // Power saver as the power-profiles daemon reports it over D-Bus: the daemon's
    // active profile "power-saver" is On, any other profile Off, and where no daemon
    // answers the status is Disabled.
    //
    internal static class PowerManager
    {
        /// <summary>
        /// Tried in order, and only the first one that answers is watched.
        /// </summary>
        private static readonly (string service, string path)[] daemons = new[]
        {
            ("org.freedesktop.UPower.PowerProfiles", "/org/freedesktop/UPower/PowerProfiles"),
            ("net.hadess.PowerProfiles", "/net/hadess/PowerProfiles"),
        };

        private static string? profile;
        private static Task? watching;
        private static EventHandler<object>? changed;

        public static EnergySaverStatus EnergySaverStatus
        {
            get
            {
                watching ??= watch();
                return profile switch
                {
                    "power-saver" => EnergySaverStatus.On,
                    null => EnergySaverStatus.Disabled,
                    _ => EnergySaverStatus.Off,
                };
            }
        }

        public static event EventHandler<object>? EnergySaverStatusChanged
        {
            add
            {
                changed += value;
                watching ??= watch();
            }
            remove => changed -= value;
        }

        private static async Task watch()
        {
            foreach (var (service, path) in daemons)
            {
                if (await Bus.property(service, path, service, "ActiveProfile", false) is not { } answer)
                {
                    continue;
                }
                update(answer.GetString());
                await Bus.watchProperties(service, path, () => _ = refresh(service, path));
                return;
            }
        }

        private static async Task refresh(string service, string path)
        {
            if (await Bus.property(service, path, service, "ActiveProfile", false) is { } answer)
            {
                update(answer.GetString());
            }
        }

        private static void update(string? next)
        {
            // Handlers fire only when the profile string actually changes, with a null sender and
            // the new profile name as the argument.
            if (next == profile)
            {
                return;
            }
            profile = next;
            changed?.Invoke(null, next);
        }
    }
}
