// MitraCallAudio: the PCM plumbing shared by the WhatsApp page (WhatsAppCallAudio.js) and the call room
// (MitraCallSeat.js). Audio crosses between the two pages through the C# (WhatsAppCalls.whatsAppMessage) as
// {pcm, rate}: pcm is base64 of 16-bit little-endian mono samples, rate their sample rate.
(() => {
  if (globalThis.MitraCallAudio) return;
  const chunk = 2048; // samples per message, about 43 ms at 48 kHz
  let shared = null;

  // This page's own AudioContext; WhatsAppCallAudio.js tells it from WhatsApp's by owns().
  function context() {
    shared ??= new AudioContext();
    if (shared.state === 'suspended') shared.resume().catch(() => {});
    return shared;
  }

  function encode(samples) {
    const ints = new Int16Array(samples.length);
    for (let i = 0; i < samples.length; i++) ints[i] = Math.max(-1, Math.min(1, samples[i])) * 0x7fff;
    const bytes = new Uint8Array(ints.buffer);
    let text = '';
    for (let i = 0; i < bytes.length; i += 0x8000) text += String.fromCharCode.apply(null, bytes.subarray(i, i + 0x8000));
    return btoa(text);
  }

  function decode(pcm) {
    const text = atob(pcm || '');
    const bytes = new Uint8Array(text.length & ~1);
    for (let i = 0; i < bytes.length; i++) bytes[i] = text.charCodeAt(i);
    const ints = new Int16Array(bytes.buffer);
    const samples = new Float32Array(ints.length);
    for (let i = 0; i < ints.length; i++) samples[i] = ints[i] / 0x8000;
    return samples;
  }

  // Linear resampling, enough for speech.
  function resample(samples, from, to) {
    if (!from || from === to || samples.length === 0) return samples;
    const out = new Float32Array(Math.round(samples.length * to / from));
    const last = samples.length - 1;
    for (let i = 0; i < out.length; i++) {
      const x = Math.min(i * from / to, last), j = Math.floor(x), f = x - j;
      out[i] = samples[j] * (1 - f) + samples[Math.min(j + 1, last)] * f;
    }
    return out;
  }

  // A live audio track fed by push(pcm, rate). At most half a second is queued; older audio is dropped.
  function source() {
    const ctx = context();
    const queue = [];
    let queued = 0;
    const node = ctx.createScriptProcessor(chunk, 1, 1);
    node.onaudioprocess = ({outputBuffer}) => {
      const out = outputBuffer.getChannelData(0);
      let i = 0;
      while (i < out.length && queue.length) {
        const head = queue[0], n = Math.min(head.length, out.length - i);
        out.set(head.subarray(0, n), i);
        i += n;
        queued -= n;
        if (n === head.length) queue.shift(); else queue[0] = head.subarray(n);
      }
      out.fill(0, i);
    };
    const sink = ctx.createMediaStreamDestination();
    node.connect(sink);
    // A script processor only runs while it reaches the destination; this path is silent.
    const quiet = ctx.createGain();
    quiet.gain.value = 0;
    node.connect(quiet);
    quiet.connect(ctx.destination);
    return {
      stream: sink.stream,
      track: sink.stream.getAudioTracks()[0],
      push(pcm, rate) {
        const samples = resample(decode(pcm), Number(rate) || ctx.sampleRate, ctx.sampleRate);
        queue.push(samples);
        queued += samples.length;
        while (queued > ctx.sampleRate / 2 && queue.length > 1) queued -= queue.shift().length;
      },
      clear() { queue.length = 0; queued = 0; },
      close() {
        node.disconnect();
        quiet.disconnect();
        sink.stream.getTracks().forEach(track => track.stop());
      },
    };
  }

  // Calls onChunk(pcm, rate) with every chunk that reaches `node` (an AudioNode of any context).
  function tap(node, onChunk) {
    const ctx = node.context;
    const processor = ctx.createScriptProcessor(chunk, 1, 1);
    processor.onaudioprocess = ({inputBuffer}) => onChunk(encode(inputBuffer.getChannelData(0)), ctx.sampleRate);
    node.connect(processor);
    processor.connect(ctx.destination); // its output stays silent
    return {
      stop() {
        try { node.disconnect(processor); } catch (_) {}
        processor.disconnect();
      },
    };
  }

  // A node of this page's context that carries a received WebRTC audio track. Chrome hands such a track to
  // Web Audio only while a media element plays it, so a muted one does.
  function input(track) {
    const stream = new MediaStream([track]);
    const element = new Audio();
    element.muted = true;
    element.srcObject = stream;
    element.play().catch(() => {});
    const node = context().createMediaStreamSource(stream);
    node.element = element;
    return node;
  }

  globalThis.MitraCallAudio = {context, owns: ctx => ctx === shared, encode, decode, resample, source, tap, input};
})();
