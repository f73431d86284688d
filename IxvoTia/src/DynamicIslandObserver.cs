using System.Collections.Generic;
using Acheron;
using IxvoTia;

namespace IxvoTia
{
    /// <summary>
    /// Observer for a persistent call-in-progress indicator.
    /// On this platform every operation is a no-op.
    /// </summary>
    public class DynamicIslandObserver
    {
        /// <summary>
        /// Never assigned in this class, so it stays 0.
        /// </summary>
        public int lastParticipantCount { get; private set; }

        /// <summary>Always false on this platform.</summary>
        public bool isActive => false;

        /// <summary>Always false on this platform.</summary>
        public bool isNativeCallActive => false;

        /// <summary>
        /// Accepts the full activity description so callers can use one API on every platform;
        /// nothing is shown or stored.
        /// </summary>
        public void startActivity(
            string callerName,
            Acheron.Image avatarImage,
            Date startDate,
            bool isJoined,
            bool isListening,
            string? callSid = null,
            int participantCount = 1)
        {
        }

        public void updateActivity(bool isJoined, bool isListening)
        {
        }

        /// <summary>
        /// Calls are ignored; no indicator state follows from them.
        /// </summary>
        public void syncFromDelta(List<Call> calls)
        {
        }

        /// <summary>
        /// Both overloads are no-ops, so ending an activity that was never started is harmless.
        /// </summary>
        public void endActivity(bool keepPolling = false)
        {
        }

        public void endActivity(string ifTracking)
        {
        }
    }
}
