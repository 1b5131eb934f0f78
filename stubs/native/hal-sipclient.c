/* Stand-in for lanvaria.sipclientsvc.dll, the client's SIP user agent, together with the PBX it
 * registers on (a server that cannot be had here): accounts of this process register on a PBX
 * held in memory. A call to the user name of a registered account rings that account (an incoming
 * call on its side); answering connects both trunks, hanging up or rejecting ends both, and a call
 * to anyone else is rejected 404; a call referred with replaces joins the far ends of both calls; a
 * video session starts and stops on both sides of a call (without frames). Every step is reported through the engine's callbacks, as the
 * user agent does. It carries no audio or video; one sound card and the G.711 and H.264 codecs are
 * listed. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;
typedef void *id;

typedef struct {
    void (*AccountRegistered)(id acc);
    void (*AccountUnregistered)(id acc, int by_user);
    void (*AccountIncomingCall)(id acc, id trunk, const wchar16 *called_id, const wchar16 *called_name,
                                const wchar16 *caller_id, const wchar16 *caller_name);
    void (*AccountNamedEvent)(id acc, const wchar16 *name, const wchar16 *param);
    void (*CallRinging)(id trunk, uint16_t code, const wchar16 *reason, int with_media);
    void (*CallAnswered)(id trunk);
    void (*CallRejected)(id trunk, uint16_t code, const wchar16 *reason);
    void (*CallConnected)(id trunk);
    void (*CallDisconnected)(id trunk, int reason);
    void *CallReferNotify, *CallPlayStopped;
    void (*CallVideoSessionStarted)(id trunk, int from_remote);
    void (*CallVideoSessionStopped)(id trunk, int from_remote);
    void *CallVideoNextFrameReceived, *ReadConfigValue;
} callbacks;

enum { SEND_BYE, RECV_BYE, SEND_CANCEL, RECV_CANCEL, SEND_REJECT, RECV_REJECT };

#define NAME 64
typedef struct account { wchar16 user[NAME], domain[NAME]; int registered; struct account *next; } account;
typedef struct trunk {
    account *acc;
    struct trunk *peer;
    int connected;
    wchar16 called[NAME], caller_id[NAME], caller_name[NAME];
    struct trunk *next;
} trunk;

static callbacks cb;
static account *accounts;
static trunk *trunks;
static const wchar16 RINGING[] = { 'R','i','n','g','i','n','g',0 };
static const wchar16 NOT_FOUND[] = { 'N','o','t',' ','F','o','u','n','d',0 };
static const wchar16 EMPTY[] = { 0 };

static void wcopy(wchar16 *d, int size, const wchar16 *s)
{
    int i = 0;
    for (; s && s[i] && i + 1 < size; i++) d[i] = s[i];
    d[i] = 0;
}
static int weq(const wchar16 *a, const wchar16 *b)
{
    while (*a && *a == *b) { a++; b++; }
    return *a == *b;
}
static void copy_a(wchar16 *d, int size, const char *s)
{
    int i = 0;
    if (!d || size <= 0) return;
    for (; s[i] && i + 1 < size; i++) d[i] = (wchar16)s[i];
    d[i] = 0;
}

int SIP_InitLib(callbacks *c) { cb = *c; return 1; }
void SIP_FreeLib(void) { memset(&cb, 0, sizeof cb); }

id SIP_AccountCreate(const wchar16 *user, const wchar16 *domain)
{
    account *a = calloc(1, sizeof *a);
    wcopy(a->user, NAME, user);
    wcopy(a->domain, NAME, domain);
    a->next = accounts;
    accounts = a;
    return a;
}

void SIP_AccountDestroy(id acc)
{
    for (account **p = &accounts; *p; p = &(*p)->next)
        if (*p == acc) { *p = ((account *)acc)->next; free(acc); return; }
}

void SIP_AccountSetProxy(id acc, const wchar16 *address, uint16_t port, int type) { }
void SIP_AccountSetLocalPort(id acc, uint16_t port) { }
void SIP_AccountSetAuthentication(id acc, const wchar16 *auth, const wchar16 *password) { }
void SIP_AccountSetExpires(id acc, int expires) { }
void SIP_AccountSetCodecSet(id acc, const wchar16 **set, int n) { }
void SIP_AccountSetVideoCodecSet(id acc, const wchar16 **set, int n) { }
void SIP_AccountSetKeepAlive(id acc, int use, int interval) { }
void SIP_AccountTest(id acc) { }

void SIP_AccountRegister(id acc)
{
    ((account *)acc)->registered = 1;
    if (cb.AccountRegistered) cb.AccountRegistered(acc);
}

void SIP_AccountUnregister(id acc)
{
    ((account *)acc)->registered = 0;
    if (cb.AccountUnregistered) cb.AccountUnregistered(acc, 1);
}

void SIP_AccountSendTextMessage(id acc, const wchar16 *to, const wchar16 *display, const wchar16 *type, const wchar16 *text) { }

static trunk *new_trunk(account *a)
{
    trunk *t = calloc(1, sizeof *t);
    t->acc = a;
    t->next = trunks;
    trunks = t;
    return t;
}

id SIP_AccountCreateCall(id acc) { return new_trunk(acc); }

void SIP_AccountDestroyCall(id tr)
{
    trunk *t = tr;
    if (t->peer) t->peer->peer = NULL;
    for (trunk **p = &trunks; *p; p = &(*p)->next)
        if (*p == t) { *p = t->next; free(t); return; }
}

int SIP_CallTo(id tr, const wchar16 *number, const wchar16 *caller_id, const wchar16 *caller_name)
{
    trunk *t = tr;
    account *a;
    if (!number) return 0;
    wcopy(t->called, NAME, number);
    wcopy(t->caller_id, NAME, caller_id);
    wcopy(t->caller_name, NAME, caller_name);
    for (a = accounts; a; a = a->next)
        if (a->registered && weq(a->user, number)) break;
    if (!a) {
        if (cb.CallRejected) cb.CallRejected(t, 404, NOT_FOUND);
        if (cb.CallDisconnected) cb.CallDisconnected(t, RECV_REJECT);
        return 1;
    }
    trunk *in = new_trunk(a);
    wcopy(in->called, NAME, number);
    /* the PBX presents the calling account when the caller gives no caller id */
    wcopy(in->caller_id, NAME, caller_id && caller_id[0] ? caller_id : t->acc->user);
    wcopy(in->caller_name, NAME, caller_name);
    in->peer = t;
    t->peer = in;
    if (cb.AccountIncomingCall) cb.AccountIncomingCall(a, in, in->called, a->user, in->caller_id, in->caller_name);
    return 1;
}

/* ringing: 180 to the caller; otherwise 200: both sides connected */
int SIP_CallAnswer(id tr, int ringing)
{
    trunk *t = tr;
    if (!t->peer) return 0;
    if (ringing) {
        if (cb.CallRinging) cb.CallRinging(t->peer, 180, RINGING, 0);
        return 1;
    }
    t->connected = t->peer->connected = 1;
    if (cb.CallAnswered) cb.CallAnswered(t->peer);
    if (cb.CallConnected) { cb.CallConnected(t->peer); cb.CallConnected(t); }
    return 1;
}

void SIP_CallReject(id tr, uint16_t code, const wchar16 *reason)
{
    trunk *t = tr, *p = t->peer;
    static wchar16 text[NAME];
    wcopy(text, NAME, reason ? reason : EMPTY);
    t->peer = NULL;
    if (p) {
        p->peer = NULL;
        if (cb.CallRejected) cb.CallRejected(p, code, text);
        if (cb.CallDisconnected) cb.CallDisconnected(p, RECV_REJECT);
    }
    if (cb.CallDisconnected) cb.CallDisconnected(t, SEND_REJECT);
}

void SIP_CallDisconnect(id tr)
{
    trunk *t = tr, *p = t->peer;
    int was_connected = t->connected;
    t->peer = NULL;
    t->connected = 0;
    if (p) {
        p->peer = NULL;
        p->connected = 0;
        if (cb.CallDisconnected) cb.CallDisconnected(p, was_connected ? RECV_BYE : RECV_CANCEL);
    }
    if (cb.CallDisconnected) cb.CallDisconnected(t, was_connected ? SEND_BYE : SEND_CANCEL);
}

void SIP_CallGetHeader(id tr, const wchar16 *name, int index, wchar16 *buf, int size) { if (buf && size > 0) buf[0] = 0; }
void SIP_CallHold(id tr) { }
void SIP_CallUnhold(id tr) { }
/* the attended transfer (refer with replaces): the far ends of both calls are joined, this side's two calls end */
void SIP_ReferTo(id tr, const wchar16 *number, id replace)
{
    trunk *t = tr, *r = replace;
    if (!r || !t->peer || !r->peer) return;
    t->peer->peer = r->peer;
    r->peer->peer = t->peer;
    t->peer = r->peer = NULL;
    t->connected = r->connected = 0;
    if (cb.CallDisconnected) { cb.CallDisconnected(t, RECV_BYE); cb.CallDisconnected(r, RECV_BYE); }
}
void SIP_CallMute(id tr) { }
void SIP_CallUnmute(id tr) { }
void SIP_AudioMuteInput(int mute) { }
void SIP_CallSentDtmf(id tr, wchar16 tone) { }
/* a video session of a connected call starts (stops) on both sides; no frames are carried */
void SIP_CallStartVideoSession(id tr, int w, int h)
{
    trunk *t = tr;
    if (t->connected && t->peer && cb.CallVideoSessionStarted) { cb.CallVideoSessionStarted(t, 0); cb.CallVideoSessionStarted(t->peer, 1); }
}
void SIP_CallStopVideoSession(id tr)
{
    trunk *t = tr;
    if (t->connected && t->peer && cb.CallVideoSessionStopped) { cb.CallVideoSessionStopped(t, 0); cb.CallVideoSessionStopped(t->peer, 1); }
}
void SIP_CallSendVideoFrame(id tr, void *bmp) { }
void SIP_CallStartPlaying(id tr, const wchar16 *file, int cycle) { }
void SIP_CallStopPlaying(id tr) { }

static const char card[] = "Stand-in sound card";
static int direct_sound;
void SIP_AudioSetDevices(const wchar16 *out, const wchar16 *in, int dx) { direct_sound = dx; }
void SIP_AudioGetOutput(wchar16 *buf, int size) { copy_a(buf, size, card); }
void SIP_AudioSetOutput(const wchar16 *name) { }
void SIP_AudioGetInput(wchar16 *buf, int size) { copy_a(buf, size, card); }
void SIP_AudioSetInput(const wchar16 *name) { }
int SIP_AudioGetDirectSoundFlag(void) { return direct_sound; }
void SIP_AudioSetDirectSoundFlag(int enable) { direct_sound = enable; }

static const char *audio[][2] = { { "PCMA", "G.711 A-law" }, { "PCMU", "G.711 u-law" } };
int SIP_AudioGetCodecCount(void) { return 2; }
int SIP_AudioGetCodecInfo(int i, wchar16 *name, wchar16 *description)
{
    if (i < 0 || i > 1) return 0;
    copy_a(name, 32, audio[i][0]);       /* the caller's buffers hold 32 and 64 characters */
    copy_a(description, 64, audio[i][1]);
    return 1;
}
int SIP_VideoGetCodecCount(void) { return 1; }
int SIP_VideoGetCodecInfo(int i, wchar16 *name, wchar16 *description)
{
    if (i != 0) return 0;
    copy_a(name, 32, "H264");
    copy_a(description, 64, "H.264");
    return 1;
}
void SIP_VideoSetupEncoder(int w, int h, int fr, int br, int q, int mt) { }
