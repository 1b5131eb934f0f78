/* Stand-in for lanvaria.HALServerSvc.dll, the native telephony HAL (telephony boards and SIP
 * trunks are hardware and servers that cannot be had here), with the Kernel32 memory and tick calls
 * the wrapper makes and lanvaria.HALSectionSrv.dll. It plays one board of four analog channels
 * (0-1 inner, 2-3 outer) on point 1 of this host: BeginWork registers each channel through the
 * wrapper's Register callback; hook, play, record, flash and commutation keep their state per
 * channel and report their events through the Event callback, as the driver does. It carries no
 * audio; the calls it does not export are not on any path tried here. Mixing: hal-mixer.c. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <time.h>

typedef uint16_t wchar16;

enum { OK = 0, ALREADY_EXIST = 1, CHANNEL_ALREADY_COMMUTATED = 3,
       ERR_NOT_STARTED = 0x101, ERR_BAD_PARAMS = 0x102, ERR_IO = 0x103, ERR_BAD_HANDLE = 0x106,
       ERR_FILE_NOT_FOUND = 0x107, ERR_NOT_READY = 0x10D };
enum { EV_HOOKUP = 1, EV_HOOKDOWN = 2, EV_PLAYSTART = 3, EV_PLAYSTOP = 4, EV_RECSTART = 5,
       EV_RECSTOP = 6, EV_FLASH = 10 };
enum { INNER_ANALOG = 0x2001, OUTER_ANALOG = 0x1001 };
#define CHANNELS 4
#define POINT 1

typedef struct { uintptr_t point; uint32_t index; } channel_id;
typedef struct { uint32_t index; uintptr_t id; const wchar16 *host; int type; } point_info;
typedef struct { channel_id address; int type; } channel_description;

typedef int  (*register_fn)(point_info *);
typedef void (*logoff_fn)(channel_id *, int);
typedef void (*event_fn)(channel_id *, uint32_t, const wchar16 *);

typedef struct {
    uint32_t version;
    register_fn pfnRegister;
    logoff_fn pfnLogoff;
    event_fn pfnEvent;
    void *pfnWriteProfile, *pfnReadProfile, *pfnGetLocalString, *pfnSystemEvent, *pfnStreamDetect,
         *pfnStreamLost, *pfnStreamIncomingCall, *pfnStreamSubscribeEvent, *pfnConferenceEvent,
         *pfnDataEvent, *pfnTransportError;
    const wchar16 *config;
    const wchar16 *ipconfig;
} start_params;

static struct {
    int hookup, playing, recording, commutated_to;
    wchar16 callerid[64], userid[64], dialed[64];
} ch[CHANNELS];

static int started, working;
static start_params params;
static wchar16 *config, *mapconfig;
static const wchar16 host[] = { '1','2','7','.','0','.','0','.','1',0 };

static size_t wlen(const wchar16 *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }
static wchar16 *wdup(const wchar16 *s)
{
    size_t n = wlen(s);
    wchar16 *d = malloc((n + 1) * 2);
    if (s) memcpy(d, s, n * 2);
    d[n] = 0;
    return d;
}
static void wcopy(wchar16 *dst, uint32_t size, const wchar16 *src)
{
    uint32_t i = 0;
    if (!dst || size == 0) return;
    for (; src && src[i] && i + 1 < size; i++) dst[i] = src[i];
    dst[i] = 0;
}

static int lookup(const channel_id *a)
{
    if (!started) return -ERR_NOT_STARTED;
    if (!a || a->point != POINT || a->index >= CHANNELS) return -ERR_BAD_HANDLE;
    return (int)a->index;
}
#define CHANNEL(a) int c = lookup(a); if (c < 0) return -c;

static void event(int c, uint32_t ev)
{
    channel_id id = { POINT, (uint32_t)c };
    if (params.pfnEvent) params.pfnEvent(&id, ev, NULL);
}
static int type_of(int c) { return c < 2 ? INNER_ANALOG : OUTER_ANALOG; }

/* ---- Kernel32: GlobalAlloc'ed memory is plain heap memory here ---- */
void *GlobalLock(void *h) { return h; }
int GlobalUnlock(void *h) { return 1; }
void *GlobalFree(void *h) { free(h); return NULL; }
uint32_t GetTickCount(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint32_t)(t.tv_sec * 1000 + t.tv_nsec / 1000000);
}

/* ---- service ---- */
int HAL_StartService(start_params *p)
{
    if (started) return ALREADY_EXIST;
    params = *p;
    params.config = NULL; params.ipconfig = NULL;
    free(config);
    config = wdup(p->config);
    memset(ch, 0, sizeof ch);
    for (int c = 0; c < CHANNELS; c++) ch[c].commutated_to = -1;
    started = 1;
    return OK;
}

int HAL_BeginWork(void)
{
    if (!started) return ERR_NOT_STARTED;
    working = 1;
    for (int c = 0; c < CHANNELS; c++) {
        point_info pi = { (uint32_t)c, POINT, host, type_of(c) };
        if (params.pfnRegister) params.pfnRegister(&pi);
    }
    return OK;
}

int HAL_EndWork(void) { working = 0; return OK; }

int HAL_StopService(void)
{
    if (!started) return ERR_NOT_STARTED;
    for (int c = 0; c < CHANNELS && working; c++) {
        channel_id id = { POINT, (uint32_t)c };
        if (params.pfnLogoff) params.pfnLogoff(&id, 1 /* ServerShutdown */);
    }
    started = working = 0;
    return OK;
}

int HAL_RestartCTIServers(void) { return started ? OK : ERR_NOT_STARTED; }
int HAL_StopCTIServers(void) { return OK; }
int HAL_SetThreadAffinity(void) { return OK; }
int64_t HAL_GetMemoryUsage(void) { return 0; }
void HAL_PrintMemoryMap(char *buf, int size) { if (buf && size > 0) snprintf(buf, size, "channels %d", CHANNELS); }
void HAL_BanAddress(const char *address, int ban) { }
void WriteLog(channel_id *a, const wchar16 *s) { }

int HAL_GetChannelCount(uint32_t *count) { if (!started) return ERR_NOT_STARTED; *count = CHANNELS; return OK; }
int HAL_GetChannelDescription(uint32_t i, channel_description *d)
{
    if (!started) return ERR_NOT_STARTED;
    if (i >= CHANNELS) return ERR_BAD_PARAMS;
    d->address.point = POINT; d->address.index = i; d->type = type_of((int)i);
    return OK;
}
int HAL_GetChannelDescriptionByHandle(uintptr_t h, channel_description *d)
{
    if (h != POINT) return ERR_BAD_HANDLE;
    return HAL_GetChannelDescription(0, d);
}

int HAL_SetConfiguration(const wchar16 *c) { free(config); config = wdup(c); return OK; }
static void *global_copy(const wchar16 *s) { return wdup(s ? s : (const wchar16 *)L"\0\0"); }
int HAL_GetConfiguration(void **h) { *h = global_copy(config); return OK; }
int HAL_SetMapConfig(const wchar16 *c) { free(mapconfig); mapconfig = wdup(c); return OK; }
int HAL_GetMapConfig(void **h) { *h = global_copy(mapconfig); return OK; }
int HAL_UpdateMapConfig(const wchar16 *ipconfig, void **h) { HAL_SetMapConfig(ipconfig); *h = global_copy(mapconfig); return OK; }
void HAL_StartChannel(channel_id *a, const wchar16 *name) { }
void HAL_StopChannel(channel_id *a) { }
void HAL_CheckChannels(const wchar16 **keys, int nk, const wchar16 **values, int nv) { }

static const char *codecs[] = { "G.711 A-law", "G.711 u-law" };
static const int codec_codes[] = { 8, 0 };
int HAL_GetCodecCount(void) { return 2; }
int HAL_GetCodecInfo(int i, int *code, wchar16 *buf, uint32_t size)
{
    uint32_t k = 0;
    if (i < 0 || i > 1) return 0;
    *code = codec_codes[i];
    for (; codecs[i][k] && k + 1 < size; k++) buf[k] = (wchar16)codecs[i][k];
    if (size) buf[k] = 0;
    return 1;
}

/* ---- channels ---- */
int HAL_GetChannelType(channel_id *a, int *t) { CHANNEL(a); *t = type_of(c); return OK; }
int HAL_IsE1Channel(channel_id *a, int *e1, int *mode) { CHANNEL(a); *e1 = 0; *mode = 0; return OK; }
int HAL_IsSynchronized(channel_id *a, int *r) { CHANNEL(a); *r = 1; return OK; }
int HAL_IsHookUp(channel_id *a, int *r) { CHANNEL(a); *r = ch[c].hookup; return OK; }
int HAL_GetCallerId(channel_id *a, wchar16 *buf, uint32_t size) { CHANNEL(a); wcopy(buf, size, ch[c].callerid); return OK; }
int HAL_GetUserId(channel_id *a, wchar16 *buf, uint32_t size) { CHANNEL(a); wcopy(buf, size, ch[c].userid); return OK; }
int HAL_SetUserId(channel_id *a, const wchar16 *n) { CHANNEL(a); wcopy(ch[c].userid, 64, n); return OK; }
int HAL_GetDTMFData(channel_id *a, wchar16 *buf, uint32_t size) { CHANNEL(a); wcopy(buf, size, NULL); return OK; }
int HAL_StartTest(channel_id *a) { CHANNEL(a); return OK; }
int HAL_StopTest(channel_id *a) { CHANNEL(a); return OK; }

int HAL_HookUp(channel_id *a)
{
    CHANNEL(a);
    if (!ch[c].hookup) { ch[c].hookup = 1; event(c, EV_HOOKUP); }
    return OK;
}

int HAL_HookDown(channel_id *a)
{
    CHANNEL(a);
    if (ch[c].playing) { ch[c].playing = 0; event(c, EV_PLAYSTOP); }
    if (ch[c].recording) { ch[c].recording = 0; event(c, EV_RECSTOP); }
    if (ch[c].hookup) { ch[c].hookup = 0; event(c, EV_HOOKDOWN); }
    return OK;
}

int HAL_Abort(channel_id *a, int hookdown)
{
    CHANNEL(a);
    if (hookdown) return HAL_HookDown(a);
    if (ch[c].playing) { ch[c].playing = 0; event(c, EV_PLAYSTOP); }
    if (ch[c].recording) { ch[c].recording = 0; event(c, EV_RECSTOP); }
    return OK;
}
int HAL_ResetChannel(channel_id *a) { return HAL_Abort(a, 1); }

int HAL_Flash(channel_id *a, uint32_t duration)
{
    CHANNEL(a);
    if (!ch[c].hookup) return ERR_NOT_READY;
    event(c, EV_FLASH);
    return OK;
}

int HAL_Dial(channel_id *a, const wchar16 *number, const wchar16 *callerid, int tone)
{
    CHANNEL(a);
    if (!number) return ERR_BAD_PARAMS;
    if (!ch[c].hookup) { ch[c].hookup = 1; event(c, EV_HOOKUP); }
    wcopy(ch[c].dialed, 64, number);
    return OK;
}

int HAL_GenerateSignal(channel_id *a, int signal) { CHANNEL(a); return OK; }
int HAL_Ring(channel_id *a) { CHANNEL(a); return type_of(c) == INNER_ANALOG ? OK : ERR_NOT_READY; }

static int exists(const wchar16 *w)
{
    char path[1024];
    size_t i, n = wlen(w);
    FILE *f;
    if (n == 0 || n >= sizeof path) return 0;
    for (i = 0; i < n; i++) path[i] = (char)(w[i] < 128 ? w[i] : '_');
    path[n] = 0;
    f = fopen(path, "rb");
    if (f) fclose(f);
    return f != NULL;
}

int HAL_StartPlayFromFile(channel_id *a, const wchar16 *file, int mode)
{
    CHANNEL(a);
    if (!exists(file)) return ERR_FILE_NOT_FOUND;
    if (ch[c].playing) event(c, EV_PLAYSTOP);
    ch[c].playing = 1;
    event(c, EV_PLAYSTART);
    return OK;
}

int HAL_StartPlayFromFiles(channel_id *a, const wchar16 **files, uint32_t n)
{
    CHANNEL(a);
    if (n == 0) return ERR_BAD_PARAMS;
    for (uint32_t i = 0; i < n; i++) if (!exists(files[i])) return ERR_FILE_NOT_FOUND;
    return HAL_StartPlayFromFile(a, files[0], 0);
}
int HAL_PlayQueueInfo(channel_id *a, const wchar16 **files, uint32_t n) { CHANNEL(a); return OK; }

int HAL_StopPlayFile(channel_id *a)
{
    CHANNEL(a);
    if (ch[c].playing) { ch[c].playing = 0; event(c, EV_PLAYSTOP); }
    return OK;
}

int HAL_StartRecToFile(channel_id *a, const wchar16 *file)
{
    char path[1024];
    size_t i, n = wlen(file);
    FILE *f;
    CHANNEL(a);
    if (n == 0 || n >= sizeof path) return ERR_BAD_PARAMS;
    for (i = 0; i < n; i++) path[i] = (char)(file[i] < 128 ? file[i] : '_');
    path[n] = 0;
    if (!(f = fopen(path, "wb"))) return ERR_IO;
    fclose(f);
    ch[c].recording = 1;
    event(c, EV_RECSTART);
    return OK;
}

int HAL_StopRecFile(channel_id *a)
{
    CHANNEL(a);
    if (ch[c].recording) { ch[c].recording = 0; event(c, EV_RECSTOP); }
    return OK;
}
int HAL_StartRecSilence(channel_id *a, const wchar16 *p) { CHANNEL(a); return OK; }
int HAL_StopRecSilence(channel_id *a) { CHANNEL(a); return OK; }
int HAL_InitVADDetector(channel_id *a, const wchar16 *p) { CHANNEL(a); return OK; }
int HAL_StartVADDetector(channel_id *a, const wchar16 *p) { CHANNEL(a); return OK; }
int HAL_StopVADDetector(channel_id *a) { CHANNEL(a); return OK; }

/* ---- commutation: a channel hears the one it is commutated to ---- */
int HAL_CommutateChannelTo(channel_id *dst, channel_id *src, int spy)
{
    int d = lookup(dst), s = lookup(src);
    if (d < 0) return -d;
    if (s < 0) return -s;
    if (ch[d].commutated_to == s) return CHANNEL_ALREADY_COMMUTATED;
    ch[d].commutated_to = s;
    return OK;
}
int HAL_BreakChannelFrom(channel_id *dst, channel_id *src)
{
    int d = lookup(dst), s = lookup(src);
    if (d < 0) return -d;
    if (s < 0) return -s;
    if (ch[d].commutated_to == s) ch[d].commutated_to = -1;
    return OK;
}
int HAL_CommutateChannels(channel_id *a, channel_id *b)
{
    int r = HAL_CommutateChannelTo(a, b, 0);
    if (r >= 0x100) return r;
    HAL_CommutateChannelTo(b, a, 0);
    return r;
}
int HAL_BreakChannels(channel_id *a, channel_id *b)
{
    int r = HAL_BreakChannelFrom(a, b);
    if (r >= 0x100) return r;
    return HAL_BreakChannelFrom(b, a);
}
int HAL_IsCommutated(channel_id *a, int *r) { CHANNEL(a); *r = ch[c].commutated_to >= 0; return OK; }
int HAL_IsCommutatedTo(channel_id *dst, channel_id *src, int *r)
{
    int d = lookup(dst), s = lookup(src);
    if (d < 0) return -d;
    if (s < 0) return -s;
    *r = ch[d].commutated_to == s;
    return OK;
}

/* ---- lanvaria.HALSectionSrv.dll ---- */
int HAL_InitSectionEngine(void) { return 1; }
void HAL_FreeSectionEngine(void) { }
int HAL_RunSectionEngine(const char *g, const void *b1, uint32_t s1, const void *b2, uint32_t s2,
                         const void *b3, uint32_t s3, const char *g2, const char *g3) { return 1; }
