// DaltaliaWhatsApp: what the C# asks of WhatsApp Web (DesktopMessaging.cs, WhatsAppCalls.cs, WhatsAppWebHost.cs),
// done through wa-js (the WPP global of wppconnect-wa.js, evaluated just before this on every load of the page).
// - status(accountId): 'ready', 'whatsapp_loading', 'whatsapp_offline', 'whatsapp_reconnect_required' or
//   'whatsapp_account_changed' (the linked account is not accountId).
// - linkCode(phone, push): a code for linking this page by phone number; cancelLinkCode() goes back to the QR code.
// - execute(request): request.action is snapshot, call_offer, call_state, call_accept, call_reject, call_end or
//   call_add; the reply is a plain object.
// - Incoming calls are posted as {type: 'incoming', callId, from, phone, isVideo, isGroup}.
(() => {
  const WPP = globalThis.WPP;
  const post = body => globalThis.webkit?.messageHandlers?.mitraWhatsAppCall?.postMessage(body);
  const calls = () => WPP.whatsapp.CallStore;
  const peers = new Map(); // call id -> the peer, so a call WhatsApp gives a new id is still found
  let showingLinkCode = false;

  // WhatsApp's call states, by name (older string states and the native VoIP stack's numbered ones).
  const ringing = ['INCOMING_RING', 'OUTGOING_RING', 'OUTGOING_CALLING', 'Calling', 'PreacceptReceived', 'ReceivedCall',
    'ReceivedCallWithoutOffer', 'PreCalling', 'CallBCallStarting'];
  const connecting = ['CONNECTING', 'CONNECTION_LOST', 'AcceptSent', 'AcceptReceived', 'Rejoining', 'Link'];
  const connected = ['ACTIVE', 'CallActive', 'ConnectedLonely'];

  function stateName(call) {
    const state = call.getState?.() ?? call.state;
    if (typeof state !== 'number') return String(state);
    const names = WPP.whatsapp.enums.CALL_STATES || {};
    return Object.keys(names).find(name => names[name] === state) ?? String(state);
  }
  const stateOf = name => ringing.includes(name) ? 'ringing' : connecting.includes(name) ? 'connecting'
    : connected.includes(name) ? 'connected' : 'ended';
  const peerOf = call => call?.peerJid?.toString?.({legacy: true}) ?? String(call?.peerJid ?? '');
  const userOf = id => String(id ?? '').split('@')[0].split(':')[0];
  const sleep = ms => new Promise(resolve => setTimeout(resolve, ms));

  function find(id) {
    const active = calls().activeCall;
    if (active && active.id === id) return active;
    return calls().get(id) ?? (active && peers.has(id) && peers.get(id) === peerOf(active) ? active : undefined);
  }
  function live() {
    const active = calls().activeCall;
    return active && stateOf(stateName(active)) !== 'ended' ? active : undefined;
  }
  function phoneOf(wid) {
    const number = wid?.server === 'lid' ? WPP.whatsapp.lidPnCache?.getPhoneNumber?.(wid) : wid;
    return number?.user ? '+' + number.user : '';
  }

  function status(accountId) {
    try {
      if (!WPP?.isReady) return 'whatsapp_loading';
      if (!WPP.conn.isAuthenticated()) return 'whatsapp_reconnect_required';
      const me = WPP.conn.getMyUserId();
      if (!me || !WPP.conn.isMainReady()) return 'whatsapp_loading';
      if (accountId && userOf(accountId) !== me.user) return 'whatsapp_account_changed';
      return WPP.conn.isOnline() ? 'ready' : 'whatsapp_offline';
    } catch (_) {
      return 'whatsapp_loading';
    }
  }

  async function linkCode(phone, push) {
    const code = await WPP.conn.genLinkDeviceCodeForPhoneNumber(String(phone), push !== false);
    showingLinkCode = true;
    return code;
  }

  // The page shows the code screen once a code was made; a reload brings the QR code back.
  function cancelLinkCode() {
    if (!showingLinkCode) return;
    showingLinkCode = false;
    location.reload();
  }

  async function offer(request) {
    if (request.expiresAt && !(Date.parse(request.expiresAt) > Date.now())) {
      throw new Error('call_request_expired: the call was asked for too long ago');
    }
    if (live()) throw new Error('whatsapp_call_busy: WhatsApp is already on a call');
    const to = String(request.recipient).replace(/^\+/, '') + '@c.us';
    let call = await WPP.call.offer(to, {isVideo: false});
    // The native VoIP stack keeps the new call only as the active call, which appears a moment later.
    for (let tries = 0; !call && tries < 50; tries++) {
      await sleep(100);
      call = live();
    }
    if (!call) throw new Error('whatsapp_call_not_started: WhatsApp did not start the call');
    peers.set(call.id, peerOf(call));
    return {callId: call.id, state: stateOf(stateName(call))};
  }

  function state(id) {
    const call = find(id);
    if (!call) return {callId: id, state: 'ended', raw: 'missing'};
    const raw = stateName(call);
    return {callId: call.id, state: stateOf(raw), raw};
  }

  async function end(id) {
    const call = find(id);
    if (call && stateOf(stateName(call)) !== 'ended') {
      // The VoIP stack ends only the active call; a call still ringing elsewhere in the store is declined.
      if (calls().activeCall?.id === call.id) await WPP.call.end(); else await WPP.call.reject(call.id);
    }
    return {callId: id, state: 'ended'};
  }

  async function execute(request) {
    switch (request.action) {
      case 'snapshot': {
        // The cursor marks where this link starts: now.
        const me = WPP.conn.getMyUserId();
        return {cursor: String(Date.now()), accountId: me ? me.toString() : ''};
      }
      case 'call_offer':
        return await offer(request);
      case 'call_state':
        return state(request.call_id);
      case 'call_accept':
        await WPP.call.accept(request.call_id);
        return {callId: request.call_id, state: 'connecting'};
      case 'call_reject':
        await WPP.call.reject(request.call_id);
        return {callId: request.call_id, state: 'ended'};
      case 'call_end':
        return await end(request.call_id);
      case 'call_add':
        throw new Error('call_add_unsupported: WhatsApp Web cannot add someone to a call');
      default:
        throw new Error('unknown_action: ' + request.action);
    }
  }

  WPP.on('call.incoming_call', call => {
    peers.set(call.id, peerOf(call));
    post({type: 'incoming', callId: call.id, from: String(call.sender ?? ''), phone: phoneOf(call.sender),
      isVideo: !!call.isVideo, isGroup: !!call.isGroup});
  });
  // WhatsApp Web rings and places calls on this browser only with its call interface on.
  const enableCalls = () => WPP.call.enableCallInterface().catch(() => {});
  if (WPP.isReady) enableCalls(); else WPP.loader.onReady(enableCalls);

  globalThis.DaltaliaWhatsApp = {status, linkCode, cancelLinkCode, execute};
})();
