/* Stand-in for LiveKit's native livekit_ffi library (the C ABI of LiveKit's Rust client SDK, a WebRTC engine),
 * which can't be had here. It keeps the three entry points IxvoTia/src/LiveKit.cs imports and speaks the
 * protobuf messages of the stand-in .proto files in stubs/LiveKit (ffi.proto gives the field numbers used below).
 * There is no media engine and no LiveKit server: a room is joined from what the access token says (identity,
 * name, room), the local participant is alone in it, a published track goes nowhere, and no audio is received.
 * Requests are answered at once; callbacks and room events come on a background thread, as the real library does.
 * Build: stubs/LiveKit/ffi/build.sh (makes stubs/LiveKit/ffi/build/liblivekit_ffi.so). */
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*ffi_callback)(const uint8_t *data, size_t len);

/* ---- protobuf wire format: writing ---- */

typedef struct { uint8_t *p; size_t len, cap; } buf;

static void put(buf *b, const void *data, size_t n) {
    if (b->len + n > b->cap) {
        b->cap = (b->len + n) * 2 + 16;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->len, data, n);
    b->len += n;
}
static void varint(buf *b, uint64_t v) {
    uint8_t out[10]; int n = 0;
    do { out[n] = v & 0x7f; v >>= 7; if (v) out[n] |= 0x80; n++; } while (v);
    put(b, out, n);
}
static void f_varint(buf *b, int field, uint64_t v) { varint(b, (uint64_t)field << 3); varint(b, v); }
static void f_bytes(buf *b, int field, const void *data, size_t n) {
    varint(b, (uint64_t)field << 3 | 2); varint(b, n); if (n) put(b, data, n);
}
static void f_str(buf *b, int field, const char *s) { f_bytes(b, field, s, strlen(s)); }
/* writes sub as a length-delimited field and frees it */
static void f_msg(buf *b, int field, buf *sub) { f_bytes(b, field, sub->p, sub->len); free(sub->p); *sub = (buf){0}; }

/* ---- protobuf wire format: reading ---- */

/* Finds the last occurrence of `field` in a message (protobuf: the last one wins). Returns its varint value
 * or, for a length-delimited field, its bytes. */
static bool field_at(const uint8_t *p, size_t len, int field, uint64_t *value, const uint8_t **data, size_t *n) {
    const uint8_t *end = p + len;
    bool found = false;
    while (p < end) {
        uint64_t key = 0, v = 0; int shift = 0;
        while (p < end) { key |= (uint64_t)(*p & 0x7f) << shift; shift += 7; if (!(*p++ & 0x80)) break; }
        int type = key & 7;
        if (type == 0) {
            shift = 0;
            while (p < end) { v |= (uint64_t)(*p & 0x7f) << shift; shift += 7; if (!(*p++ & 0x80)) break; }
            if ((int)(key >> 3) == field) { if (value) *value = v; found = true; }
        } else if (type == 2) {
            shift = 0;
            while (p < end) { v |= (uint64_t)(*p & 0x7f) << shift; shift += 7; if (!(*p++ & 0x80)) break; }
            if (v > (uint64_t)(end - p)) return false;
            if ((int)(key >> 3) == field) { if (data) *data = p; if (n) *n = v; found = true; }
            p += v;
        } else if (type == 1) p += 8;
        else if (type == 5) p += 4;
        else return false;
    }
    return found;
}
static uint64_t get_u64(const uint8_t *p, size_t len, int field) {
    uint64_t v = 0; field_at(p, len, field, &v, NULL, NULL); return v;
}
/* a string field copied into out (empty when absent) */
static void get_str(const uint8_t *p, size_t len, int field, char *out, size_t size) {
    const uint8_t *d = NULL; size_t n = 0;
    out[0] = 0;
    if (!field_at(p, len, field, NULL, &d, &n)) return;
    if (n >= size) n = size - 1;
    memcpy(out, d, n); out[n] = 0;
}

/* ---- handles ---- */

enum kind { H_RESPONSE = 1, H_ROOM, H_PARTICIPANT, H_PUBLICATION, H_TRACK, H_SOURCE, H_PLATFORM_AUDIO, H_STREAM };

typedef struct {
    uint64_t id;
    int kind;
    uint8_t *data; size_t len;  /* H_RESPONSE: the encoded FfiResponse */
    uint64_t room;               /* H_ROOM: itself; H_PARTICIPANT: its room */
    bool ready, connected;       /* H_ROOM */
    bool recording, muted, published;
    char name[256];              /* room name, participant identity, track name */
} handle;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static handle *handles; static size_t count, capacity;
static uint64_t last_id;

static handle *find(uint64_t id, int kind) {
    for (size_t i = 0; i < count; i++)
        if (handles[i].id == id && (kind == 0 || handles[i].kind == kind)) return &handles[i];
    return NULL;
}
static handle *add(int kind) {
    if (count == capacity) { capacity = capacity * 2 + 16; handles = realloc(handles, capacity * sizeof *handles); }
    handle *h = &handles[count++];
    memset(h, 0, sizeof *h);
    h->id = ++last_id; h->kind = kind;
    return h;
}

/* ---- events, delivered on one background thread ---- */

typedef struct event { struct event *next; buf body; } event;
static event *head, *tail;
static pthread_cond_t queued = PTHREAD_COND_INITIALIZER;
static ffi_callback callback;

static void *deliver(void *unused) {
    (void)unused;
    for (;;) {
        pthread_mutex_lock(&lock);
        while (!head) pthread_cond_wait(&queued, &lock);
        event *e = head; head = e->next; if (!head) tail = NULL;
        ffi_callback cb = callback;
        pthread_mutex_unlock(&lock);
        cb(e->body.p, e->body.len);
        free(e->body.p); free(e);
    }
    return NULL;
}
/* queues FfiEvent{field: message}; called with the lock held */
static void emit(int field, buf *message) {
    event *e = calloc(1, sizeof *e);
    f_msg(&e->body, field, message);
    if (tail) tail->next = e; else head = e;
    tail = e;
    pthread_cond_signal(&queued);
}
static void room_event(handle *room, int field, buf *message) {
    if (!room->ready) { free(message->p); return; }   /* events start with ReadyForRoomEvent */
    buf ev = {0};
    f_varint(&ev, 1, room->id);
    f_msg(&ev, field, message);
    emit(1, &ev);
}
static void connection_state(handle *room, int state) {
    buf changed = {0};
    f_varint(&changed, 1, state);
    room_event(room, 6, &changed);
}

/* FfiOwnedHandle{id} */
static void owned(buf *b, int field, uint64_t id) { buf h = {0}; f_varint(&h, 1, id); f_msg(b, field, &h); }

/* ---- access token (a JWT): identity, name and room from its payload ---- */

static size_t base64url(const char *in, size_t n, char *out, size_t size) {
    static const char *digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
    uint32_t acc = 0; int bits = 0; size_t len = 0;
    for (size_t i = 0; i < n; i++) {
        const char *d = strchr(digits, in[i]);
        if (!d || !in[i]) { if (in[i] == '=') break; return 0; }
        acc = acc << 6 | (uint32_t)(d - digits); bits += 6;
        if (bits >= 8) { bits -= 8; if (len + 1 < size) out[len++] = (char)(acc >> bits & 0xff); }
    }
    out[len] = 0;
    return len;
}
/* the string value of "key" in a JSON text (no escapes beyond \" are undone) */
static bool json_string(const char *json, const char *key, char *out, size_t size) {
    char pattern[64];
    snprintf(pattern, sizeof pattern, "\"%s\"", key);
    const char *p = strstr(json, pattern);
    if (!p) return false;
    p += strlen(pattern);
    while (*p == ' ' || *p == ':') p++;
    if (*p++ != '"') return false;
    size_t n = 0;
    while (*p && *p != '"' && n + 1 < size) { if (*p == '\\' && p[1]) p++; out[n++] = *p++; }
    out[n] = 0;
    return true;
}

/* ---- requests ---- */

static int device_count(const char *direction) {
    /* ALSA's list of PCM devices, one line each: "00-00: name : name : playback 1 : capture 1" */
    FILE *f = fopen("/proc/asound/pcm", "r");
    if (!f) return 0;
    char line[512]; int n = 0;
    while (fgets(line, sizeof line, f)) if (strstr(line, direction)) n++;
    fclose(f);
    return n;
}

static void connect_room(const uint8_t *p, size_t len) {
    char url[1024], token[4096], payload[4096], identity[256], name[256], room_name[256], error[256] = "";
    uint64_t async_id = get_u64(p, len, 4);
    get_str(p, len, 1, url, sizeof url);
    get_str(p, len, 2, token, sizeof token);

    const char *dot1 = strchr(token, '.'), *dot2 = dot1 ? strchr(dot1 + 1, '.') : NULL;
    if (strncmp(url, "ws://", 5) != 0 && strncmp(url, "wss://", 6) != 0)
        snprintf(error, sizeof error, "invalid url: %.200s", url);
    else if (!dot2 || !base64url(dot1 + 1, (size_t)(dot2 - dot1 - 1), payload, sizeof payload))
        snprintf(error, sizeof error, "invalid access token");
    else if (!json_string(payload, "sub", identity, sizeof identity) || !identity[0])
        snprintf(error, sizeof error, "access token has no identity");
    if (!error[0]) {
        if (!json_string(payload, "name", name, sizeof name)) strcpy(name, identity);
        if (!json_string(payload, "room", room_name, sizeof room_name)) room_name[0] = 0;
    }

    buf callback_msg = {0};
    f_varint(&callback_msg, 1, async_id);
    if (error[0]) {
        f_str(&callback_msg, 2, error);
    } else {
        handle *room = add(H_ROOM);
        room->room = room->id; room->connected = true;
        snprintf(room->name, sizeof room->name, "%s", room_name);
        uint64_t room_id = room->id;
        handle *local = add(H_PARTICIPANT);
        local->room = room_id;
        snprintf(local->name, sizeof local->name, "%s", identity);

        char sid[32];
        buf result = {0}, owned_room = {0}, room_info = {0}, participant = {0}, info = {0};
        owned(&owned_room, 1, room_id);
        snprintf(sid, sizeof sid, "RM_%llu", (unsigned long long)room_id);
        f_str(&room_info, 1, sid); f_str(&room_info, 2, room_name);
        f_msg(&owned_room, 2, &room_info);
        f_msg(&result, 1, &owned_room);
        owned(&participant, 1, local->id);
        snprintf(sid, sizeof sid, "PA_%llu", (unsigned long long)local->id);
        f_str(&info, 1, sid); f_str(&info, 2, name); f_str(&info, 3, identity); f_varint(&info, 4, 0);
        f_msg(&participant, 2, &info);
        f_msg(&result, 2, &participant);
        /* nobody else is in a room here, so no ParticipantWithTracks (field 3) */
        f_msg(&callback_msg, 3, &result);
    }
    emit(2, &callback_msg);
}

static void publish_track(const uint8_t *p, size_t len) {
    uint64_t async_id = get_u64(p, len, 4);
    handle *local = find(get_u64(p, len, 1), H_PARTICIPANT);
    handle *track = find(get_u64(p, len, 2), H_TRACK);
    handle *room = local ? find(local->room, H_ROOM) : NULL;
    const uint8_t *options = NULL; size_t options_len = 0;
    field_at(p, len, 3, NULL, &options, &options_len);
    uint64_t source = options ? get_u64(options, options_len, 1) : 0;

    buf callback_msg = {0};
    f_varint(&callback_msg, 1, async_id);
    if (!room || !room->connected) f_str(&callback_msg, 2, "local participant is not in a connected room");
    else if (!track) f_str(&callback_msg, 2, "no such track");
    else if (track->published) f_str(&callback_msg, 2, "track already published");
    else {
        track->published = true;
        char track_name[256], sid[32];
        snprintf(track_name, sizeof track_name, "%s", track->name);
        snprintf(sid, sizeof sid, "TR_%llu", (unsigned long long)track->id);   /* a publication has its track's sid */
        handle *publication = add(H_PUBLICATION);
        buf pub = {0}, info = {0};
        owned(&pub, 1, publication->id);
        f_str(&info, 1, sid); f_str(&info, 2, track_name); f_varint(&info, 3, 1 /* KIND_AUDIO */);
        f_varint(&info, 4, source);
        f_msg(&pub, 2, &info);
        f_msg(&callback_msg, 3, &pub);
    }
    emit(4, &callback_msg);
}

/* Builds the FfiResponse for one FfiRequest; false when the request is refused. Called with the lock held. */
static bool answer(const uint8_t *data, size_t len, buf *response) {
    for (int field = 1; field <= 12; field++) {
        const uint8_t *p; size_t n;
        if (!field_at(data, len, field, NULL, &p, &n)) continue;
        buf body = {0};
        switch (field) {
        case 1: /* connect */
            f_varint(&body, 1, get_u64(p, n, 4));
            connect_room(p, n);
            break;
        case 2: { /* disconnect */
            uint64_t async_id = get_u64(p, n, 2);
            handle *room = find(get_u64(p, n, 1), H_ROOM);
            f_varint(&body, 1, async_id);
            if (room && room->connected) { room->connected = false; connection_state(room, 0 /* CONN_DISCONNECTED */); }
            buf done = {0};
            f_varint(&done, 1, async_id);
            emit(3, &done);
            break;
        }
        case 3: /* publish_track */
            f_varint(&body, 1, get_u64(p, n, 4));
            publish_track(p, n);
            break;
        case 4: { /* ready_for_room_event */
            handle *room = find(get_u64(p, n, 1), H_ROOM);
            if (!room) return false;
            room->ready = true;
            if (room->connected) connection_state(room, 1 /* CONN_CONNECTED */);
            break;
        }
        case 5: { /* create_audio_track */
            char name[256], sid[32];
            get_str(p, n, 1, name, sizeof name);
            if (!find(get_u64(p, n, 2), H_SOURCE)) return false;
            handle *track = add(H_TRACK);
            snprintf(track->name, sizeof track->name, "%s", name);
            buf t = {0}, info = {0};
            owned(&t, 1, track->id);
            snprintf(sid, sizeof sid, "TR_%llu", (unsigned long long)track->id);
            f_str(&info, 1, sid); f_str(&info, 2, name); f_varint(&info, 3, 1 /* KIND_AUDIO */); f_varint(&info, 4, 0);
            f_msg(&t, 2, &info);
            f_msg(&body, 1, &t);
            break;
        }
        case 6: { /* local_track_mute */
            handle *track = find(get_u64(p, n, 1), H_TRACK);
            if (!track) return false;
            track->muted = get_u64(p, n, 2) != 0;
            f_varint(&body, 1, track->muted);
            break;
        }
        case 7: { /* get_stats: no RTP session runs here, so the list is empty */
            uint64_t async_id = get_u64(p, n, 2);
            f_varint(&body, 1, async_id);
            buf stats = {0};
            f_varint(&stats, 1, async_id);
            if (!find(get_u64(p, n, 1), H_TRACK)) f_str(&stats, 2, "no such track");
            emit(5, &stats);
            break;
        }
        case 8: { /* new_audio_stream: no remote media arrives here, so it never yields a frame */
            if (!find(get_u64(p, n, 1), H_TRACK)) return false;
            handle *stream = add(H_STREAM);
            buf s = {0}, info = {0};
            owned(&s, 1, stream->id);
            f_varint(&info, 1, get_u64(p, n, 2));
            f_msg(&s, 2, &info);
            f_msg(&body, 1, &s);
            break;
        }
        case 9: { /* new_audio_source */
            uint64_t type = get_u64(p, n, 1);
            if (type == 1 /* AUDIO_SOURCE_PLATFORM */ && !find(get_u64(p, n, 6), H_PLATFORM_AUDIO)) return false;
            handle *source = add(H_SOURCE);
            buf s = {0}, info = {0};
            owned(&s, 1, source->id);
            f_varint(&info, 2, type);
            f_msg(&s, 2, &info);
            f_msg(&body, 1, &s);
            break;
        }
        case 10: { /* new_platform_audio */
            handle *platform = add(H_PLATFORM_AUDIO);
            buf a = {0}, info = {0};
            owned(&a, 1, platform->id);
            f_varint(&info, 1, (uint64_t)device_count("capture"));
            f_varint(&info, 2, (uint64_t)device_count("playback"));
            f_msg(&a, 2, &info);
            f_msg(&body, 1, &a);
            break;
        }
        case 11: case 12: { /* start_recording, stop_recording */
            handle *platform = find(get_u64(p, n, 1), H_PLATFORM_AUDIO);
            if (platform) platform->recording = field == 11;
            else f_str(&body, 1, "no such platform audio");
            break;
        }
        }
        f_msg(response, field, &body);
        return true;
    }
    return false;
}

/* ---- the C ABI ---- */

void livekit_ffi_initialize(ffi_callback cb, bool capture_logs, const char *sdk, const char *sdk_version) {
    (void)capture_logs; (void)sdk; (void)sdk_version;
    pthread_mutex_lock(&lock);
    bool first = callback == NULL;
    callback = cb;
    pthread_mutex_unlock(&lock);
    if (first) {
        pthread_t thread;
        pthread_create(&thread, NULL, deliver, NULL);
        pthread_detach(thread);
    }
}

/* Returns the handle owning the response (0 when refused); the response stays valid until that handle is dropped. */
uint64_t livekit_ffi_request(const uint8_t *data, size_t len, const uint8_t **res_ptr, size_t *res_len) {
    buf response = {0};
    pthread_mutex_lock(&lock);
    uint64_t id = 0;
    if (callback && answer(data, len, &response)) {
        handle *h = add(H_RESPONSE);
        h->data = response.p; h->len = response.len;
        *res_ptr = h->data; *res_len = h->len;
        id = h->id;
    } else {
        free(response.p);
        *res_ptr = NULL; *res_len = 0;
    }
    pthread_mutex_unlock(&lock);
    return id;
}

bool livekit_ffi_drop_handle(uint64_t id) {
    pthread_mutex_lock(&lock);
    handle *h = find(id, 0);
    if (h) {
        free(h->data);
        *h = handles[--count];
    }
    pthread_mutex_unlock(&lock);
    return h != NULL;
}
