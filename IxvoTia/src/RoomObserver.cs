/*
 * Tracks which calls carry audio over a primary and a monitor connection, and reacts to their
 * connection status. The constructor wires LiveKit callbacks and an app-activation subscription.
 * Status changes hop to the main queue, and a drop while the app isn't active is held as a pending
 * flag until appDidBecomeActive checks the status again. audioConnectedCalls records per call SID
 * whether either connection carries it. The set methods keep that map in step with the two
 * current-SID fields and stop one call from being both primary and monitor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Acheron;

namespace IxvoTia;

public class RoomObserver {
	public readonly Published<string> self_call_sidFlow = new("");
	public readonly Published<Dictionary<string, bool>> audioConnectedCallsFlow = new(new());
	public readonly Published<string?> currentAudioConnectedCallSIDFlow = new(null);
	public readonly Published<string?> monitorAudioConnectedCallSIDFlow = new(null);

	public string self_call_sid {
		get => self_call_sidFlow.value;
		set => self_call_sidFlow.value = value;
	}
	public Dictionary<string, bool> audioConnectedCalls {
		get => audioConnectedCallsFlow.value;
		set => audioConnectedCallsFlow.value = value;
	}
	public string? currentAudioConnectedCallSID {
		get => currentAudioConnectedCallSIDFlow.value;
		set => currentAudioConnectedCallSIDFlow.value = value;
	}
	public string? monitorAudioConnectedCallSID {
		get => monitorAudioConnectedCallSIDFlow.value;
		set => monitorAudioConnectedCallSIDFlow.value = value;
	}

	/// <summary>
	/// Set when a connection drops while the app is not active; appDidBecomeActive acts on it
	/// later.
	/// </summary>
	bool pendingUnexpectedDisconnect = false;
	bool pendingMonitorDisconnect = false;

	/// <summary>
	/// Owns the didBecomeActive subscription; teardown cancels it through this scope.
	/// </summary>
	readonly Scope scope = new();

	public RoomObserver() {
		// These are plain assignments, so a later RoomObserver replaces the handlers set here.
		LiveKit.onStatusChange = (from, to) => handlePrimaryStatusChange(from, to);
		LiveKit.onMonitorStatusChange = (from, to) => handleMonitorStatusChange(from, to);
		LiveKit.onDataReceived = (data, topic) => handleData(data, topic);
		NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive)
			.sink(scope, (_) => appDidBecomeActive());
	}

	public void teardown() {
		scope.cancel();
	}

	/// <summary>
	/// Builds and assigns a new copy so the change goes through the Published setter; editing the
	/// dictionary in place would not assign.
	/// </summary>
	void setConnected(string callSID, bool connected) {
		audioConnectedCalls = new Dictionary<string, bool>(audioConnectedCalls) {
			[callSID] = connected,
		};
	}

	public void setAudioConnected(string callSID, bool isConnected) => setPrimaryAudioConnected(callSID, isConnected);

	/// <summary>
	/// Example: with primary "A", connecting "B" marks A false, drops B from the monitor slot if it
	/// was there, makes B primary and marks it true.
	/// </summary>
	public void setPrimaryAudioConnected(string callSID, bool isConnected) {
		if (isConnected) {
			if (currentAudioConnectedCallSID is string prior && prior != callSID) {
				setConnected(prior, false);
			}
			if (monitorAudioConnectedCallSID == callSID) {
				monitorAudioConnectedCallSID = null;
			}
			currentAudioConnectedCallSID = callSID;
		} else if (currentAudioConnectedCallSID == callSID) {
			currentAudioConnectedCallSID = null;
		}
		// On disconnect the entry stays true when the monitor connection still carries the same
		// call.
		setConnected(callSID, isConnected || (monitorAudioConnectedCallSID == callSID));
	}

	/// <summary>
	/// Example: with monitor "A" and primary "B", monitoring "B" marks A false, leaves the monitor
	/// slot null because B is already primary, and keeps B true.
	/// </summary>
	public void setMonitorAudioConnected(string callSID, bool isConnected) {
		if (isConnected) {
			if (monitorAudioConnectedCallSID is string prior && prior != callSID) {
				// The previous monitor call stays marked connected only if it is also the primary
				// call.
				setConnected(prior, currentAudioConnectedCallSID == prior);
			}
			if (currentAudioConnectedCallSID == callSID) {
				monitorAudioConnectedCallSID = null;
			} else {
				monitorAudioConnectedCallSID = callSID;
			}
		} else if (monitorAudioConnectedCallSID == callSID) {
			monitorAudioConnectedCallSID = null;
		}
		setConnected(callSID, isConnected || (currentAudioConnectedCallSID == callSID));
	}

	/// <summary>
	/// SIDs never recorded read as false.
	/// </summary>
	public bool isAudioConnected(string callSID) => audioConnectedCalls.GetValueOrDefault(callSID, false);
	public bool isPrimaryAudioConnected(string callSID) => currentAudioConnectedCallSID == callSID;
	public bool isMonitorAudioConnected(string callSID) => monitorAudioConnectedCallSID == callSID;

	/// <summary>
	/// Removes the entry outright instead of setting it false, and empties whichever slot held the
	/// call.
	/// </summary>
	public void cleanupCall(string callSID) {
		audioConnectedCalls = audioConnectedCalls
			.Where(entry => entry.Key != callSID)
			.ToDictionary(entry => entry.Key, entry => entry.Value);
		if (currentAudioConnectedCallSID == callSID) currentAudioConnectedCallSID = null;
		if (monitorAudioConnectedCallSID == callSID) monitorAudioConnectedCallSID = null;
	}

	/// <summary>
	/// Each flag is cleared before the status check, so a drop is handled at most once, and only if
	/// the connection is still down.
	/// </summary>
	void appDidBecomeActive() {
		if (pendingUnexpectedDisconnect) {
			pendingUnexpectedDisconnect = false;
			if (LiveKit.status == LiveKit.Status.disconnected) {
				clearPrimaryDisconnect();
				Observers.voip.handleUnexpectedDisconnect();
			}
		}
		if (pendingMonitorDisconnect) {
			pendingMonitorDisconnect = false;
			if (LiveKit.monitorStatus == LiveKit.Status.disconnected) {
				clearMonitorDisconnect();
			}
		}
	}

	/// <summary>
	/// Expects a UTF-8 JSON object with a "type" string and ignores anything else; voip_merge_join
	/// is the only type acted on, and topic is not read.
	/// </summary>
	void handleData(byte[] data, string topic) {
		if (JSON.parse(Encoding.UTF8.GetString(data)) is not Dictionary<string, object> dict) return;
		if (AttributesAcheron.@string(dict, "type") is not string type) return;
		switch (type) {
		case "voip_merge_join":
			var targetRoom = AttributesAcheron.@string(dict, "target_room") ?? "";
			var targetCallSID = AttributesAcheron.@string(dict, "target_call_sid") ?? "";
			var targetCallId = AttributesAcheron.@string(dict, "target_call_id") ?? "";
			// A message without a target room is dropped; a missing SID or call id is passed on as
			// an empty string.
			if (targetRoom.Length == 0) break;
			DispatchQueue.main.async(() => Observers.voip.handleMergeJoin(targetRoom, targetCallSID, targetCallId));
			break;
		}
	}

	void handlePrimaryStatusChange(LiveKit.Status from, LiveKit.Status to) {
		// Only a transition into disconnected counts, so repeated disconnected reports do nothing.
		if (to == LiveKit.Status.disconnected && from != LiveKit.Status.disconnected) {
			DispatchQueue.main.async(() => {
				// In the background the call's live activity ends now, while the audio state is
				// left for appDidBecomeActive.
				if (ApplicationLifecycle.applicationState != ApplicationState.active) {
					pendingUnexpectedDisconnect = true;
					if (currentAudioConnectedCallSID is string active) Observers.dynamicIsland.endActivity(active);
					return;
				}
				clearPrimaryDisconnect();
				Observers.voip.handleUnexpectedDisconnect();
			});
		} else if (to == LiveKit.Status.connected && from != LiveKit.Status.connected) {
			// Reconnecting before the app returns cancels the deferred handling.
			DispatchQueue.main.async(() => pendingUnexpectedDisconnect = false);
		}
	}

	/// <summary>
	/// Follows the same flow as the primary handler, but a monitor drop only clears monitor state
	/// and doesn't notify the voip observer.
	/// </summary>
	void handleMonitorStatusChange(LiveKit.Status from, LiveKit.Status to) {
		if (to == LiveKit.Status.disconnected && from != LiveKit.Status.disconnected) {
			DispatchQueue.main.async(() => {
				if (ApplicationLifecycle.applicationState != ApplicationState.active) {
					pendingMonitorDisconnect = true;
					if (monitorAudioConnectedCallSID is string active) Observers.dynamicIsland.endActivity(active);
					return;
				}
				clearMonitorDisconnect();
			});
		} else if (to == LiveKit.Status.connected && from != LiveKit.Status.connected) {
			DispatchQueue.main.async(() => pendingMonitorDisconnect = false);
		}
	}

	/// <summary>
	/// Marks the call off unless the monitor connection still carries it, then empties the primary
	/// slot.
	/// </summary>
	void clearPrimaryDisconnect() {
		if (currentAudioConnectedCallSID is not string active) return;
		setConnected(active, monitorAudioConnectedCallSID == active);
		currentAudioConnectedCallSID = null;
	}

	void clearMonitorDisconnect() {
		if (monitorAudioConnectedCallSID is not string active) return;
		setConnected(active, currentAudioConnectedCallSID == active);
		monitorAudioConnectedCallSID = null;
	}
}
