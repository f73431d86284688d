// DaltaliaWhatsAppAudio: the call's audio leg inside WhatsApp Web (WhatsAppCalls.cs). Loaded before the page's
// own scripts (a start script of WhatsAppWebHost), after MitraCallAudio.js.
// - WhatsApp's microphone is the room's audio, which the C# pushes in with push(pcm, rate).
// - What WhatsApp plays (the distant side) is posted as {type: 'audio', pcm, rate} between start() and stop(),
//   and goes on to the room; setMonitor(on) lets this computer's speakers play what WhatsApp renders through
//   Web Audio, which is silent otherwise.
(() => {
  const audio = globalThis.MitraCallAudio;
  const post = body => globalThis.webkit?.messageHandlers?.mitraWhatsAppCall?.postMessage(body);
  let sending = false;
  let monitoring = false;
  let mic = null;
  const microphone = () => mic ??= audio.source();
  const send = (pcm, rate) => { if (sending) post({type: 'audio', pcm, rate}); };

  // Every microphone WhatsApp opens is a copy of the room's audio; a camera, if asked for, stays real.
  const media = navigator.mediaDevices;
  if (media) {
    const getUserMedia = media.getUserMedia.bind(media);
    media.getUserMedia = async (constraints = {}) => {
      if (!constraints.audio) return getUserMedia(constraints);
      const stream = constraints.video ? await getUserMedia({video: constraints.video}) : new MediaStream();
      stream.addTrack(microphone().track.clone());
      return stream;
    };
    // A computer without a microphone still lists one, so WhatsApp offers calls.
    const enumerateDevices = media.enumerateDevices.bind(media);
    media.enumerateDevices = async () => {
      const devices = await enumerateDevices();
      if (devices.some(device => device.kind === 'audioinput')) return devices;
      return [...devices, {deviceId: 'default', groupId: 'mitra', kind: 'audioinput', label: 'Mitra'}];
    };
  }

  // What WhatsApp sends to its speakers goes through a monitor gain (0 unless monitoring) and to a tap.
  const routes = new Map();
  const connect = AudioNode.prototype.connect;
  const disconnect = AudioNode.prototype.disconnect;
  function route(ctx) {
    let found = routes.get(ctx);
    if (!found) {
      const monitor = ctx.createGain();
      monitor.gain.value = monitoring ? 1 : 0;
      connect.call(monitor, ctx.destination);
      const sink = ctx.createMediaStreamDestination();
      audio.tap(audio.context().createMediaStreamSource(sink.stream), send);
      routes.set(ctx, found = {monitor, sink});
    }
    return found;
  }
  AudioNode.prototype.connect = function (target, output = 0) {
    if (!(target instanceof AudioDestinationNode) || !(this.context instanceof AudioContext) || audio.owns(this.context)) {
      return connect.apply(this, arguments);
    }
    const {monitor, sink} = route(this.context);
    connect.call(this, sink, output);
    connect.call(this, monitor, output);
    return target;
  };
  AudioNode.prototype.disconnect = function (target, ...rest) {
    const found = target instanceof AudioDestinationNode && routes.get(this.context);
    if (!found) return disconnect.apply(this, arguments);
    disconnect.call(this, found.sink, ...rest);
    disconnect.call(this, found.monitor, ...rest);
  };

  // Audio WhatsApp receives over WebRTC is tapped as well (its playback stays with the page).
  const Peer = globalThis.RTCPeerConnection;
  if (Peer) {
    globalThis.RTCPeerConnection = class RTCPeerConnection extends Peer {
      constructor(...args) {
        super(...args);
        this.addEventListener('track', ({track}) => {
          if (track.kind !== 'audio') return;
          const tapped = audio.tap(audio.input(track), send);
          track.addEventListener('ended', () => tapped.stop());
        });
      }
    };
  }

  globalThis.DaltaliaWhatsAppAudio = {
    start() { sending = true; audio.context(); return true; },
    stop() { sending = false; mic?.clear(); return true; },
    setMonitor(on) {
      monitoring = !!on;
      for (const {monitor} of routes.values()) monitor.gain.value = monitoring ? 1 : 0;
      return monitoring;
    },
    push(pcm, rate) { microphone().push(pcm, rate); },
  };
})();
