// DaltaliaCallSeat: the WhatsApp call's seat in its LiveKit room (WhatsAppCalls.cs), in the host's room page after
// MitraCallAudio.js and livekit-client.js (the LivekitClient global).
// - join(url, token) connects and publishes the distant side's voice, which the C# pushes in with push(pcm, rate).
// - Everything the room plays is posted as {type: 'roomAudio', pcm, rate} for WhatsApp; setMonitor(on) plays it
//   on this computer too. A room that closes by itself is posted as {type: 'roomClosed'}.
// - leave() disconnects.
(() => {
  const {Room, RoomEvent, Track} = globalThis.LivekitClient;
  const audio = globalThis.MitraCallAudio;
  const post = body => globalThis.webkit?.messageHandlers?.mitraWhatsAppCall?.postMessage(body);
  let room = null;
  let seat = null; // {voice, mix, monitor, tap} while joined
  let monitoring = false;

  function open() {
    const ctx = audio.context();
    const voice = audio.source();
    const mix = ctx.createGain();
    const monitor = ctx.createGain();
    monitor.gain.value = monitoring ? 1 : 0;
    mix.connect(monitor);
    monitor.connect(ctx.destination);
    const tap = audio.tap(mix, (pcm, rate) => post({type: 'roomAudio', pcm, rate}));
    return {voice, mix, monitor, tap};
  }

  function close() {
    if (!seat) return;
    seat.tap.stop();
    seat.voice.close();
    seat.mix.disconnect();
    seat.monitor.disconnect();
    seat = null;
  }

  async function join(url, token) {
    await leave();
    const next = new Room();
    const opened = seat = open();
    next.on(RoomEvent.TrackSubscribed, track => {
      if (track.kind === Track.Kind.Audio && seat === opened) audio.input(track.mediaStreamTrack).connect(opened.mix);
    });
    next.on(RoomEvent.Disconnected, () => {
      if (room !== next) return;
      room = null;
      close();
      post({type: 'roomClosed'});
    });
    try {
      await next.connect(url, token);
      await next.localParticipant.publishTrack(opened.voice.track, {name: 'whatsapp', source: Track.Source.Microphone});
    } catch (error) {
      if (seat === opened) close();
      await next.disconnect();
      throw error;
    }
    room = next;
    return true;
  }

  async function leave() {
    const current = room;
    room = null;
    close();
    if (current) await current.disconnect();
    return true;
  }

  globalThis.DaltaliaCallSeat = {
    join,
    leave,
    push(pcm, rate) { seat?.voice.push(pcm, rate); },
    setMonitor(on) {
      monitoring = !!on;
      if (seat) seat.monitor.gain.value = monitoring ? 1 : 0;
      return monitoring;
    },
  };
})();
