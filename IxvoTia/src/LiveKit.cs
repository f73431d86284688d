/*
 * Wraps the livekit_ffi native library for two rooms: a primary room, which can publish the
 * microphone and deliver user data packets, and a monitoring room, whose subscribed audio is
 * played locally. Each request is serialised to protobuf and sent synchronously through
 * Ffi.request. Asynchronous results arrive on the FFI's background thread in Ffi.received, which
 * does one of three things: it completes the task registered under the result's asyncId, forwards
 * a room event to the Room found by its handle, or hands an audio frame to the Playback found by
 * its stream handle. Room keeps its handles and participant maps under one lock and reports status
 * changes through changed, which posts the public callbacks to the main queue. A room must be
 * connected before setMicrophone(true), which needs the platform audio and local participant
 * handles that connect stores.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Acheron;
using Google.Protobuf;
using LiveKit.Proto;
using NAudio.Wave;

namespace IxvoTia;

/// LiveKit rooms over livekit_ffi's C ABI (`livekit_ffi_*`): the microphone is published from a
/// PlatformAudio source whose recording is started and stopped here, and the audio received in the
/// monitoring room is played back in C# (NAudio).
public static class LiveKit
{
    /// <summary>
    /// convert maps the FFI's connection states onto these four; any state other than connected or
    /// reconnecting becomes disconnected.
    /// </summary>
    public enum Status { connecting, connected, reconnecting, disconnected }

    /// <summary>
    /// Invoked on the main queue, and only when the status actually differs from the previous one.
    /// </summary>
    public static Action<Status, Status>? onStatusChange;           // (previous, current)
    public static Action<Status, Status>? onMonitorStatusChange;

    /// <summary>
    /// Both rooms live for the whole process, and every connect and disconnect reuses the same Room
    /// object, so releaseAudio has to clear one call's handles and maps before the next call.
    /// </summary>
    private static readonly Room primaryRoom = new(RoomRole.primary);
    private static readonly Room monitorRoom = new(RoomRole.monitor);
    public static Status status => primaryRoom.status;
    public static Status monitorStatus => monitorRoom.status;

    /// loudness of the agent's audio in the primary room, 0...1, null when unknown.
    public static float? agentAudioLevel => primaryRoom.agentAudioLevel();

    /// <summary>
    /// Raised on the main queue; the topic is an empty string when the packet carried none.
    /// </summary>
    public static Action<byte[], string>? onDataReceived;           // payload, topic (primary room only)
    /// <summary>
    /// Gain that every Playback applies to each frame; the default of 0.3 plays samples at 30% of
    /// their amplitude.
    /// </summary>
    private static double monitorVolume = 0.3;

    /// One call's room. There is a primary call plus a silent monitoring participant, so there are
    /// exactly two of these; the role picks the status callback, whether data packets are delivered
    /// and whether received audio is played.
    private enum RoomRole { primary, monitor }

    public static Task connect(string url, string token) =>
        connectPrimary(url, token);

    public static Task connectPrimary(string url, string token) =>
        primaryRoom.connect(url, token);

    public static Task disconnect() => disconnectPrimary();

    /// <summary>
    /// The microphone is turned off first so recording stops. A failure there is swallowed so the
    /// room is still disconnected.
    /// </summary>
    public static async Task disconnectPrimary()
    {
        try { await setMicrophone(false); } catch { }
        await primaryRoom.disconnect();
    }

    /// <summary>
    /// The volume is stored before connecting, so the first frames played already use it.
    /// </summary>
    public static async Task connectMonitor(string url, string token, double volume = 0.3)
    {
        monitorVolume = volume;
        await monitorRoom.connect(url, token);
    }

    public static Task disconnectMonitor() => monitorRoom.disconnect();

    /// <summary>
    /// Only an in-flight connect is affected: it finishes its FFI connect, sees the changed
    /// generation, disconnects and throws TaskCanceledException. An already connected room stays
    /// connected.
    /// </summary>
    public static void cancelConnect()
    {
        primaryRoom.cancelConnect();
        monitorRoom.cancelConnect();
    }

    public static Task setMicrophone(bool enabled) => primaryRoom.setMicrophone(enabled);

    /// <summary>
    /// For example, 1.5 becomes 1.0 and -0.2 becomes 0.0.
    /// </summary>
    public static void setMonitorVolume(double volume) =>
        monitorVolume = Math.Clamp(volume, 0.0, 1.0);

    private sealed class Room
    {
        private readonly RoomRole role;

        public Room(RoomRole role) => this.role = role;

        private readonly object gate = new();
        private Status _status = Status.disconnected;
        /// <summary>
        /// Read under the lock because set runs both on callers' threads and on the FFI event
        /// thread.
        /// </summary>
        public Status status { get { lock (gate) return _status; } }

        /// <summary>
        /// The status is swapped under the lock and reported outside it. changed ignores
        /// same-to-same transitions, so a Reconnected event while already connected raises no
        /// callback.
        /// </summary>
        private void set(Status next)
        {
            Status previous;
            lock (gate) { previous = _status; _status = next; }
            changed(role, previous, next);
        }

        /// <summary>
        /// connect compares its snapshot of this counter after the FFI connect completes; any later
        /// increment means the attempt was abandoned.
        /// </summary>
        private int generation;                         // bumped on each connect and on cancelConnect
        /// <summary>
        /// 0 means no handle. disconnect and releaseAudio reset these to 0, and releaseAudio skips
        /// 0 when dropping.
        /// </summary>
        private ulong roomHandle, localParticipantHandle, platformAudioHandle;
        private ulong microphoneSourceHandle, microphoneTrackHandle;
        /// <summary>
        /// Once true, enabling the microphone only unmutes the existing track instead of creating
        /// and publishing a new one.
        /// </summary>
        private bool microphonePublished;
        /// <summary>
        /// Filled from connect's participant list and from ParticipantConnected events;
        /// agentAudioLevel searches it for the participant whose kind is Agent.
        /// </summary>
        private readonly Dictionary<string, ParticipantKind> kinds = new();   // identity, under gate
        /// <summary>
        /// One track handle per identity; a newer subscription for the same identity replaces the
        /// older handle and drops it.
        /// </summary>
        private readonly Dictionary<string, ulong> audioTracks = new();       // identity, under gate
        /// <summary>
        /// Filled only in the monitoring room, where subscribed audio is played.
        /// </summary>
        private readonly Dictionary<ulong, Playback> playbacks = new();       // stream handle, under gate

        /// The loudness of the agent's audio: the agent is the participant whose kind is Agent, and
        /// only their subscribed audio track is sampled. null until it is known.
        private float? lastAgentLevel;
        /// <summary>
        /// Keeps at most one GetStats request outstanding; calls made meanwhile get the cached
        /// level.
        /// </summary>
        private bool statsInFlight;

        /// <summary>
        /// Never waits for statistics. It starts a refresh and returns the cached level, so a
        /// caller normally sees the result of the previous completed refresh, or null on the first
        /// call.
        /// </summary>
        public float? agentAudioLevel()
        {
            string agent;
            ulong track;
            lock (gate)
            {
                // On a dictionary, FirstOrDefault yields a pair with a null Key when no
                // participant is an Agent.
                var found = kinds.FirstOrDefault(entry => entry.Value == ParticipantKind.Agent);
                agent = found.Key;
                // With no agent, or an agent without a subscribed audio track, null is returned
                // and no request is sent.
                if (agent == null || !audioTracks.TryGetValue(agent, out track)) return null;
                if (statsInFlight) return lastAgentLevel;
                statsInFlight = true;
            }
            refresh(track);
            lock (gate) return lastAgentLevel;
        }

        /// <summary>
        /// async void, so every exception is caught here. A failure, or stats with no inbound RTP
        /// entry, stores null, and statsInFlight is cleared in every case.
        /// </summary>
        private async void refresh(ulong track)
        {
            float? level = null;
            try
            {
                var eventId = Ffi.nextAsyncId();
                var finished = Ffi.awaiting(eventId);
                Ffi.request(new FfiRequest { GetStats = new GetStatsRequest
                    { TrackHandle = track, RequestAsyncId = eventId } });

                var stats = (await finished.ConfigureAwait(false)).GetStats.Stats;
                var inbound = stats.FirstOrDefault(stat => stat.StatsCase == RtcStats.StatsOneofCase.InboundRtp);
                if (inbound != null) level = (float)inbound.InboundRtp.Inbound.AudioLevel;
            }
            catch { }
            lock (gate) { lastAgentLevel = level; statsInFlight = false; }
        }

        /// <summary>
        /// Bumps the generation, sets connecting, and (in the primary room only) creates platform
        /// audio. It then awaits the FFI connect callback, records the handles and participant
        /// kinds, registers the room for events, and re-checks the generation before reporting
        /// connected.
        /// </summary>
        public async Task connect(string url, string token)
        {
            Ffi.initialize();
            int attempt;
            // This attempt's number; cancelConnect or a newer connect makes it stale.
            lock (gate) attempt = ++generation;
            set(Status.connecting);

            // Only the primary room creates platform audio, so setMicrophone in the monitoring
            // room finds platformAudioHandle at 0.
            if (role == RoomRole.primary)
            {
                var created = Ffi.request(new FfiRequest { NewPlatformAudio = new NewPlatformAudioRequest() })
                    .NewPlatformAudio;
                // Status is reset to disconnected before throwing, so callers don't see connecting
                // forever.
                if (created.MessageCase == NewPlatformAudioResponse.MessageOneofCase.Error)
                {
                    set(Status.disconnected);
                    throw new InvalidOperationException("LiveKit platform audio: " + created.Error);
                }
                platformAudioHandle = created.PlatformAudio.Handle.Id;
                // Recording is stopped until setMicrophone starts it.
                Ffi.request(new FfiRequest { StopRecording =
                    new StopRecordingRequest { PlatformAudioHandle = platformAudioHandle } });
            }

            // The task is registered before the request is sent, so the callback cannot arrive
            // before there is anyone waiting for it.
            var eventId = Ffi.nextAsyncId();
            var finished = Ffi.awaiting(eventId);
            // With AutoSubscribe, remote tracks arrive as TrackSubscribed events without a
            // subscribe request from this code.
            Ffi.request(new FfiRequest { Connect = new ConnectRequest {
                Url = url, Token = token, RequestAsyncId = eventId,
                Options = new RoomOptions { AutoSubscribe = true, AdaptiveStream = true, Dynacast = true }
            } });

            var callback = (await finished.ConfigureAwait(false)).Connect;
            if (callback.MessageCase == ConnectCallback.MessageOneofCase.Error)
            {
                // Drops the platform audio handle created above and clears any state left from an
                // earlier call.
                releaseAudio();
                set(Status.disconnected);
                throw new InvalidOperationException("LiveKit connect: " + callback.Error);
            }
            lock (gate)
            {
                roomHandle = callback.Result.Room.Handle.Id;
                localParticipantHandle = callback.Result.LocalParticipant.Handle.Id;
                // Participant and publication handles are dropped at once; only the
                // identity-to-kind mapping is kept.
                foreach (var participant in callback.Result.Participants)
                {
                    kinds[participant.Participant.Info.Identity] = participant.Participant.Info.Kind;
                    Ffi.drop(participant.Participant.Handle.Id);
                    foreach (var publication in participant.Publications) Ffi.drop(publication.Handle.Id);
                }
            }

            // Registered before ReadyForRoomEvent so that Ffi.received can route the first events
            // to this room.
            Ffi.rooms[roomHandle] = this;
            // The participants that were already there are read from the callback above; room events
            // are asked for only now.
            Ffi.request(new FfiRequest { ReadyForRoomEvent = new ReadyForRoomEventRequest { RoomHandle = roomHandle } });
            // A stale attempt is torn down through disconnect, which also clears the handles
            // stored above, and the caller gets TaskCanceledException instead of a connected room.
            if (attempt != generation)
            {
                await disconnect();
                throw new TaskCanceledException("LiveKit connect cancelled");
            }
            set(Status.connected);
        }

        /// Abandons the in-flight connecting attempt only (see LiveKit.cancelConnect).
        public void cancelConnect() { lock (gate) ++generation; }

        /// <summary>
        /// The room handle is taken and zeroed under the lock, so a second call skips the FFI
        /// request. releaseAudio and the disconnected status run on every call, so disconnecting a
        /// room that never connected only clears state.
        /// </summary>
        public async Task disconnect()
        {
            ulong room;
            lock (gate) { room = roomHandle; roomHandle = 0; }
            if (room != 0)
            {
                var eventId = Ffi.nextAsyncId();
                var finished = Ffi.awaiting(eventId);
                Ffi.request(new FfiRequest { Disconnect = new DisconnectRequest {
                    RoomHandle = room, RequestAsyncId = eventId } });
                // Bounded wait: the room's handle is dropped once the disconnect has completed or
                // five seconds have passed.
                await Task.WhenAny(finished, Task.Delay(5000)).ConfigureAwait(false);
                // Unregistered before the handle is dropped, so later events carrying this handle
                // are ignored by Ffi.received.
                Ffi.rooms.TryRemove(room, out _);
                Ffi.drop(room);
            }
            releaseAudio();
            set(Status.disconnected);
        }

        /// <summary>
        /// Collects every handle under the lock and drops them after it is released. Each playback
        /// is removed from Ffi.streams before it is stopped, so later frames find no playback.
        /// </summary>
        private void releaseAudio()
        {
            var disposed = new List<ulong>();
            lock (gate)
            {
                foreach (var (stream, playback) in playbacks)
                {
                    Ffi.streams.TryRemove(stream, out _);
                    playback.stop();
                }
                disposed.AddRange(playbacks.Keys);
                disposed.AddRange(audioTracks.Values);
                // Any of these may be 0; the loop below skips zeros.
                disposed.AddRange(new[] {
                    microphoneTrackHandle, microphoneSourceHandle, localParticipantHandle, platformAudioHandle });
                playbacks.Clear();
                audioTracks.Clear();
                kinds.Clear();
                microphoneTrackHandle = microphoneSourceHandle = 0;
                microphonePublished = false;
                localParticipantHandle = platformAudioHandle = 0;
                lastAgentLevel = null;
            }
            foreach (var handle in disposed)
                if (handle != 0) Ffi.drop(handle);
        }

        /// <summary>
        /// Disabling mutes the track and stops recording but leaves the track published. Enabling
        /// starts recording and either unmutes the published track or, the first time, creates a
        /// source and track and publishes them.
        /// </summary>
        public async Task setMicrophone(bool enabled)
        {
            // With no platform audio or local participant (the monitoring room, or no connected
            // primary), enabling throws and disabling does nothing.
            if (platformAudioHandle == 0 || localParticipantHandle == 0)
            {
                if (enabled) throw new InvalidOperationException("LiveKit: no room to publish the microphone into");
                return;
            }
            // Muting keeps the publication, so re-enabling only needs StartRecording and an
            // unmute.
            if (!enabled)
            {
                if (microphoneTrackHandle != 0)
                    Ffi.request(new FfiRequest { LocalTrackMute = new LocalTrackMuteRequest {
                        TrackHandle = microphoneTrackHandle, Mute = true } });
                Ffi.request(new FfiRequest { StopRecording = new StopRecordingRequest {
                    PlatformAudioHandle = platformAudioHandle } });
                return;
            }
            // While Microphone.blocked is true, enabling does nothing and recording stays stopped.
            if (Microphone.blocked) return;

            Ffi.request(new FfiRequest { StartRecording = new StartRecordingRequest {
                PlatformAudioHandle = platformAudioHandle } });
            // Already published: unmuting the existing track avoids publishing a second microphone
            // track.
            if (microphonePublished)
            {
                Ffi.request(new FfiRequest { LocalTrackMute = new LocalTrackMuteRequest {
                    TrackHandle = microphoneTrackHandle, Mute = false } });
                return;
            }
            // The source reads from the platform audio created in connect, with echo cancellation,
            // noise suppression and automatic gain control enabled.
            var sourceInfo = Ffi.request(new FfiRequest { NewAudioSource = new NewAudioSourceRequest {
                Type = AudioSourceType.AudioSourcePlatform, PlatformAudioHandle = platformAudioHandle,
                Options = new AudioSourceOptions { EchoCancellation = true, NoiseSuppression = true,
                    AutoGainControl = true }
            } }).NewAudioSource.Source;
            microphoneSourceHandle = sourceInfo.Handle.Id;
            var track = Ffi.request(new FfiRequest { CreateAudioTrack = new CreateAudioTrackRequest {
                Name = "microphone", SourceHandle = sourceInfo.Handle.Id
            } }).CreateAudioTrack.Track;
            microphoneTrackHandle = track.Handle.Id;
            var eventId = Ffi.nextAsyncId();
            var finished = Ffi.awaiting(eventId);
            Ffi.request(new FfiRequest { PublishTrack = new PublishTrackRequest {
                LocalParticipantHandle = localParticipantHandle, TrackHandle = microphoneTrackHandle,
                RequestAsyncId = eventId,
                Options = new TrackPublishOptions { Source = TrackSource.SourceMicrophone }
            } });
            var published = await finished.ConfigureAwait(false);
            var publish = published.PublishTrack;
            // On a publish error microphonePublished stays false; the source and track handles
            // stay stored until releaseAudio drops them.
            if (publish.MessageCase == PublishTrackCallback.MessageOneofCase.Error)
                throw new InvalidOperationException("LiveKit publish: " + publish.Error);
            // Only the track handle is needed later (for muting), so the publication handle is
            // dropped.
            Ffi.drop(publish.Publication.Handle.Id);
            microphonePublished = true;
        }

        /// A RoomEvent pushed by the background FFI thread.
        public void receive(RoomEvent room)
        {
            // Runs on the FFI event thread; event kinds not listed here are ignored.
            switch (room.MessageCase)
            {
                case RoomEvent.MessageOneofCase.ConnectionStateChanged:
                    set(convert(room.ConnectionStateChanged.State));
                    break;
                case RoomEvent.MessageOneofCase.Reconnecting:
                    set(Status.reconnecting);
                    break;
                case RoomEvent.MessageOneofCase.Reconnected:
                    set(Status.connected);
                    break;
                case RoomEvent.MessageOneofCase.Disconnected:
                    set(Status.disconnected);
                    break;
                // Only the kind is kept; the participant handle is dropped at once.
                case RoomEvent.MessageOneofCase.ParticipantConnected:
                    lock (gate) kinds[room.ParticipantConnected.Info.Info.Identity] =
                        room.ParticipantConnected.Info.Info.Kind;
                    Ffi.drop(room.ParticipantConnected.Info.Handle.Id);
                    break;
                case RoomEvent.MessageOneofCase.ParticipantDisconnected:
                    // Only the kind is removed; the participant's audio track stays until its
                    // TrackUnsubscribed event.
                    lock (gate) kinds.Remove(room.ParticipantDisconnected.ParticipantIdentity);
                    break;
                case RoomEvent.MessageOneofCase.TrackSubscribed:
                    // Non-audio tracks are not kept, so their handles are dropped immediately.
                    if (room.TrackSubscribed.Track.Info.Kind == TrackKind.KindAudio)
                        subscribed(room.TrackSubscribed.ParticipantIdentity,
                                   room.TrackSubscribed.Track.Handle.Id);
                    else
                        Ffi.drop(room.TrackSubscribed.Track.Handle.Id);
                    break;
                case RoomEvent.MessageOneofCase.TrackUnsubscribed:
                    unsubscribed(room.TrackUnsubscribed.ParticipantIdentity);
                    break;
                case RoomEvent.MessageOneofCase.DataPacketReceived:
                    // The monitoring room ignores data packets, and only User packets are
                    // delivered.
                    if (role == RoomRole.primary &&
                        room.DataPacketReceived.ValueCase == DataPacketReceived.ValueOneofCase.User)
                    {
                        var user = room.DataPacketReceived.User;
                        // The payload is copied into managed memory before the buffer's handle is
                        // dropped below.
                        var payload = new byte[(int)user.Data.Data.DataLen];
                        Marshal.Copy((nint)user.Data.Data.DataPtr, payload, 0, payload.Length);
                        Ffi.drop(user.Data.Handle.Id);
                        var topic = user.HasTopic ? user.Topic : "";
                        // payload and topic are captured locals, so the handler on the main queue
                        // does not touch FFI memory.
                        DispatchQueue.main.async(() => onDataReceived?.Invoke(payload, topic));
                    }
                    break;
            }
        }

        /// <summary>
        /// Records the identity's audio track. In the monitoring room it also opens a native audio
        /// stream at Playback.sampleRate, mono, so its frames match the Playback buffer format, and
        /// plays it.
        /// </summary>
        private void subscribed(string identity, ulong track)
        {
            Playback? playback = null;
            ulong stream = 0;
            if (role == RoomRole.monitor)
            {
                // Only the monitoring room plays the audio it receives.
                stream = Ffi.request(new FfiRequest { NewAudioStream = new NewAudioStreamRequest {
                    TrackHandle = track, Type = AudioStreamType.AudioStreamNative,
                    SampleRate = Playback.sampleRate, NumChannels = 1 } })
                    .NewAudioStream.Stream.Handle.Id;
                playback = new Playback();
                // Registered in Ffi.streams before the stream can deliver frames that need a
                // playback.
                Ffi.streams[stream] = playback;
            }
            ulong? replaced;
            lock (gate)
            {
                // Any earlier track for this identity is replaced here and dropped outside the
                // lock.
                replaced = audioTracks.TryGetValue(identity, out var previous) ? previous : null;
                audioTracks[identity] = track;
                if (playback != null) playbacks[stream] = playback;
            }
            if (replaced is { } old) Ffi.drop(old);
        }

        /// <summary>
        /// An identity with no recorded track is ignored; otherwise its track handle is removed and
        /// dropped.
        /// </summary>
        private void unsubscribed(string identity)
        {
            ulong track;
            lock (gate)
                if (!audioTracks.Remove(identity, out track)) return;
            Ffi.drop(track);
        }
    }

    /// Called from background threads: the callbacks are dispatched to the main queue in one place.
    private static void changed(RoomRole role, Status from, Status to)
    {
        // Same-to-same transitions raise no callback.
        if (from == to) return;
        DispatchQueue.main.async(() =>
            (role == RoomRole.primary ? onStatusChange : onMonitorStatusChange)?.Invoke(from, to));
    }

    /// <summary>
    /// For example, ConnReconnecting becomes reconnecting; any unlisted state becomes disconnected.
    /// </summary>
    private static Status convert(ConnectionState state) => state switch
    {
        ConnectionState.ConnConnected => Status.connected,
        ConnectionState.ConnReconnecting => Status.reconnecting,
        _ => Status.disconnected
    };

    /// livekit_ffi_* over the C ABI, with protobuf requests, responses and events.
    private static class Ffi
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void EventCallback(nint data, nuint len);

        /// <summary>
        /// Log capture is turned off (captureLogs is false).
        /// </summary>
        [DllImport("livekit_ffi", CallingConvention = CallingConvention.Cdecl)]
        private static extern void livekit_ffi_initialize(EventCallback callback,
                                                          [MarshalAs(UnmanagedType.U1)] bool captureLogs,
                                                          string sdk, string sdkVersion);

        /// <summary>
        /// Returns a handle that owns the response bytes at resPtr; 0 means the request was
        /// refused.
        /// </summary>
        [DllImport("livekit_ffi", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe ulong livekit_ffi_request(byte* data, UIntPtr len,
                                                               out nint resPtr, out UIntPtr resLen);

        [DllImport("livekit_ffi", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool livekit_ffi_drop_handle(ulong handle);

        /// <summary>
        /// Held in a static field so the delegate passed to native code stays reachable and is not
        /// garbage-collected. Being non-null also marks the library as initialized.
        /// </summary>
        private static EventCallback? callback;
        private static readonly object initializing = new();

        /// <summary>
        /// Runs at most once; connect calls it on every attempt.
        /// </summary>
        public static void initialize()
        {
            lock (initializing)
            {
                if (callback != null) return;
                callback = received;
                livekit_ffi_initialize(callback, false, "daltalia-windows", Daltalia.version);
            }
        }

        public static void drop(ulong handle) => livekit_ffi_drop_handle(handle);

        /// <summary>
        /// Serialises the request and pins it for the native call. It then copies the response out
        /// before dropping the handle that owns it, and parses the copy.
        /// </summary>
        public static unsafe FfiResponse request(FfiRequest request)
        {
            var bytes = request.ToByteArray();
            fixed (byte* data = bytes)
            {
                var response = livekit_ffi_request(data, (UIntPtr)bytes.Length, out var resPtr, out var resLen);
                // A zero handle means there is no response to read, so the request's case is
                // reported instead.
                if (response == 0) throw new InvalidOperationException($"LiveKit refused {request.MessageCase}");
                var body = new byte[(int)resLen];
                Marshal.Copy(resPtr, body, 0, body.Length);
                livekit_ffi_drop_handle(response);
                return FfiResponse.Parser.ParseFrom(body);
            }
        }

        /// <summary>
        /// Starts at 0, so the first id handed out is 1.
        /// </summary>
        private static long lastAsyncId;
        /// asyncIds come from one counter shared by every request of both rooms: the routing is
        /// `pending[asyncId]` alone.
        public static ulong nextAsyncId() => (ulong)Interlocked.Increment(ref lastAsyncId);

        /// <summary>
        /// Each task is removed when its callback arrives, so an id completes at most one task.
        /// </summary>
        private static readonly ConcurrentDictionary<ulong, TaskCompletionSource<FfiEvent>> pending = new();
        public static readonly ConcurrentDictionary<ulong, Room> rooms = new();
        public static readonly ConcurrentDictionary<ulong, Playback> streams = new();

        /// Registered before the request it awaits is sent, so its callback always finds it in
        /// `pending`.
        public static Task<FfiEvent> awaiting(ulong asyncId)
        {
            // RunContinuationsAsynchronously keeps the awaiting code from running on the FFI
            // thread inside received.
            var source = new TaskCompletionSource<FfiEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[asyncId] = source;
            return source.Task;
        }

        /// On the FFI's background thread: callbacks complete their awaiting task, room events go to
        /// their room and audio frames to their playback.
        private static void received(nint data, nuint len)
        {
            // The event bytes are copied before parsing because they live in native memory.
            var bytes = new byte[(int)len];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            var ffiEvent = FfiEvent.Parser.ParseFrom(bytes);
            // Only these four callback kinds carry an asyncId; everything else is a room or audio
            // stream event.
            ulong? asyncId = ffiEvent.MessageCase switch
            {
                FfiEvent.MessageOneofCase.Connect => ffiEvent.Connect.AsyncId,
                FfiEvent.MessageOneofCase.Disconnect => ffiEvent.Disconnect.AsyncId,
                FfiEvent.MessageOneofCase.PublishTrack => ffiEvent.PublishTrack.AsyncId,
                FfiEvent.MessageOneofCase.GetStats => ffiEvent.GetStats.AsyncId,
                _ => null
            };
            // Ids with no waiting task (for example, a disconnect that outlived its five-second
            // wait) are discarded.
            if (asyncId is { } id)
            {
                // An unmatched result is simply discarded.
                if (pending.TryRemove(id, out var source)) source.TrySetResult(ffiEvent);
                return;
            }
            switch (ffiEvent.MessageCase)
            {
                case FfiEvent.MessageOneofCase.RoomEvent:
                    // Events for rooms not registered in rooms (before connect registers them, or
                    // after disconnect) are dropped.
                    if (rooms.TryGetValue(ffiEvent.RoomEvent.RoomHandle, out var room))
                        room.receive(ffiEvent.RoomEvent);
                    break;
                case FfiEvent.MessageOneofCase.AudioStreamEvent:
                    if (ffiEvent.AudioStreamEvent.MessageCase == AudioStreamEvent.MessageOneofCase.FrameReceived)
                    {
                        var buffer = ffiEvent.AudioStreamEvent.FrameReceived.Frame;
                        // The count is samples per channel times channels; for example, 480
                        // samples on one channel give 480 shorts, 10 ms at 48 kHz.
                        var samples = new short[(int)(buffer.Info.SamplesPerChannel * buffer.Info.NumChannels)];
                        Marshal.Copy((nint)buffer.Info.DataPtr, samples, 0, samples.Length);
                        // The frame handle is dropped right after the copy, whether or not a
                        // playback still exists for the stream.
                        drop(buffer.Handle.Id);
                        if (streams.TryGetValue(ffiEvent.AudioStreamEvent.StreamHandle, out var playback))
                            playback.play(samples);
                    }
                    else
                        // Any other stream event ends the stream.
                        streams.TryRemove(ffiEvent.AudioStreamEvent.StreamHandle, out _);
                    break;
            }
        }
    }

    /// PCM played through its own BufferedWaveProvider/WaveOutEvent, at the monitor's volume.
    private sealed class Playback
    {
        /// The rate the audio stream is created with, so the buffer's format never has to change.
        public const int sampleRate = 48000;

        /// <summary>
        /// One second at 48 kHz, 16-bit mono is 96,000 bytes; once the buffer is full, new samples
        /// are discarded instead of raising an error.
        /// </summary>
        private readonly BufferedWaveProvider buffer = new(new WaveFormat(sampleRate, 16, 1))
        {
            DiscardOnBufferOverflow = true,
            BufferDuration = TimeSpan.FromSeconds(1)
        };
        /// <summary>
        /// DesiredLatency is in milliseconds, so output lags incoming frames by about 120 ms.
        /// </summary>
        private readonly WaveOutEvent output = new() { DesiredLatency = 120 };

        /// <summary>
        /// Playback starts at construction; until frames arrive, the empty buffered provider
        /// outputs silence.
        /// </summary>
        public Playback()
        {
            output.Init(buffer);
            output.Play();
        }

        /// <summary>
        /// Scales each sample by the gain, clamps it to the short range and writes it as two
        /// little-endian bytes. For example, 20000 at gain 0.3 becomes 6000 (0x1770), written as
        /// 0x70, 0x17.
        /// </summary>
        public void play(short[] samples)
        {
            // The volume is read for each frame, so a change applies to every live stream.
            var gain = monitorVolume;
            var bytes = new byte[samples.Length * 2];
            for (var i = 0; i < samples.Length; i++)
            {
                var sample = (short)Math.Clamp(samples[i] * gain, short.MinValue, short.MaxValue);
                bytes[2 * i] = (byte)sample;
                bytes[2 * i + 1] = (byte)(sample >> 8);
            }
            buffer.AddSamples(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Stops and disposes the output device; this object cannot play again afterwards.
        /// </summary>
        public void stop()
        {
            output.Stop();
            output.Dispose();
        }
    }
}
