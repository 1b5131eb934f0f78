/* Stand-in for lanvaria.HALClientSvc.dll, the native softphone of the client (sound cards, USB
 * handsets and the web camera are hardware that cannot be had here). It offers one sound card
 * ("Stand-in sound card") for ring, speaker and microphone and two codecs; StartClient reports the
 * account registered through the wrapper's RegSuccess callback (RegFailed without an account);
 * the soft-phone commands keep the hook state and report it through PhoneEvent. It plays and
 * records no sound and finds no camera. */
#include <stdint.h>
#include <string.h>

typedef uint16_t wchar16;
typedef void (*void_fn)(void);
typedef void (*phone_event_fn)(int hookup, int ringing);

typedef struct {
    uint32_t version;
    void *pfnReadProfile, *pfnWriteProfile, *pfnPhoneConnect, *pfnPhoneLost;
    phone_event_fn pfnPhoneEvent;
    void *pfnPhoneBusy;
    void_fn pfnRegFailed, pfnRegSuccess;
    void *pfnGetLocalString, *pfnNetFrameReady, *pfnVideoStart, *pfnVideoStop;
    char account[260];
} client_params;

enum { OK = 0, ERR_NOT_STARTED = 0x101, ERR_BAD_PARAMS = 0x102, ERR_BAD_COMMAND = 0x10C };
enum { HOOK_UP = 0, HOOK_DOWN = 1, FLASH = 2, BUTTON_PRESSED = 3, PLAY_FILE = 4 };

static client_params params;
static int started, hookup, ringing, muted, direct_sound, codec;
static wchar16 device[128], ring_device[128], ring_file[260];
static const char *codecs[] = { "G.711 A-law", "G.711 u-law" };
static const char card[] = "Stand-in sound card";

static void copy_a(wchar16 *dst, uint32_t size, const char *src)
{
    uint32_t i = 0;
    if (!dst || !size) return;
    for (; src[i] && i + 1 < size; i++) dst[i] = (wchar16)src[i];
    dst[i] = 0;
}
static void copy_w(wchar16 *dst, uint32_t size, const wchar16 *src)
{
    uint32_t i = 0;
    if (!dst || !size) return;
    for (; src && src[i] && i + 1 < size; i++) dst[i] = src[i];
    dst[i] = 0;
}
static int is_card(const wchar16 *name)
{
    uint32_t i = 0;
    if (!name || !name[0]) return 1;   /* empty: the default device */
    for (; card[i]; i++) if (name[i] != (wchar16)card[i]) return 0;
    return name[i] == 0;
}

int HAL_StartClient(client_params *p)
{
    params = *p;
    started = 1;
    hookup = ringing = 0;
    if (!device[0]) copy_a(device, 128, card);
    if (!ring_device[0]) copy_a(ring_device, 128, card);
    if (params.account[0]) { if (params.pfnRegSuccess) params.pfnRegSuccess(); }
    else if (params.pfnRegFailed) params.pfnRegFailed();
    return OK;
}
int HAL_StopClient(void) { started = 0; hookup = ringing = 0; return OK; }
int HAL_Reregister(void)
{
    if (!started) return ERR_NOT_STARTED;
    if (params.account[0] && params.pfnRegSuccess) params.pfnRegSuccess();
    return OK;
}
int HAL_GetPhoneState(int *h, int *r) { *h = hookup; *r = ringing; return started ? OK : ERR_NOT_STARTED; }

/* the param is a signal for BUTTON_PRESSED and a file path for PLAY_FILE */
int HAL_SoftPhoneCommand(int cmd, intptr_t param)
{
    if (!started) return ERR_NOT_STARTED;
    switch (cmd) {
    case HOOK_UP: hookup = 1; ringing = 0; break;
    case HOOK_DOWN: hookup = 0; ringing = 0; break;
    case FLASH: case BUTTON_PRESSED: if (!hookup) return ERR_BAD_PARAMS; return OK;
    case PLAY_FILE: return param ? OK : ERR_BAD_PARAMS;
    default: return ERR_BAD_COMMAND;
    }
    if (params.pfnPhoneEvent) params.pfnPhoneEvent(hookup, ringing);
    return OK;
}

uint32_t HAL_GetDeviceCount(void) { return 1; }
int HAL_GetDeviceName(uint32_t i, wchar16 *b, uint32_t n) { if (i) return 0; copy_a(b, n, card); return 1; }
uint32_t HAL_GetWaveOutDeviceCount(void) { return 1; }
int HAL_GetWaveOutDeviceName(uint32_t i, wchar16 *b, uint32_t n) { return HAL_GetDeviceName(i, b, n); }
uint32_t HAL_GetWaveInDeviceCount(void) { return 1; }
int HAL_GetWaveInDeviceName(uint32_t i, wchar16 *b, uint32_t n) { return HAL_GetDeviceName(i, b, n); }
int HAL_GetRingWaveOut(wchar16 *b, uint32_t n) { copy_w(b, n, ring_device); return 1; }
int HAL_SetRingWaveOut(const wchar16 *d) { if (!is_card(d)) return 0; copy_w(ring_device, 128, d); return 1; }
int HAL_GetRingFile(wchar16 *b, uint32_t n) { copy_w(b, n, ring_file); return 1; }
int HAL_SetRingFile(const wchar16 *f) { copy_w(ring_file, 260, f); return 1; }
int HAL_RingTestStart(const wchar16 *d, const wchar16 *f) { return is_card(d) && f && f[0]; }
int HAL_RingTestStop(void) { return 1; }
int HAL_GetCodecCount(void) { return 2; }
int HAL_GetCodecName(int i, wchar16 *b, uint32_t n) { if (i < 0 || i > 1) return 0; copy_a(b, n, codecs[i]); return 1; }
int HAL_SelectDevice(const wchar16 *d, const wchar16 *out, const wchar16 *in, int c, int ds)
{
    if (!is_card(d) || !is_card(out) || !is_card(in) || c < 0 || c > 1) return 0;
    copy_a(device, 128, card);
    codec = c; direct_sound = ds;
    return 1;
}
int HAL_GetCurrentDeviceName(wchar16 *b, uint32_t n) { copy_w(b, n, device); return 1; }
int HAL_GetCurrentWaveOutName(wchar16 *b, uint32_t n) { copy_w(b, n, device); return 1; }
int HAL_GetCurrentWaveInName(wchar16 *b, uint32_t n) { copy_w(b, n, device); return 1; }
int HAL_GetCurrentCodec(void) { return codec; }

static wchar16 result_text[64];
const wchar16 *HAL_GetResultText(int r)
{
    char s[64];
    int i;
    if (r == OK) strcpy(s, "Success");
    else { strcpy(s, "HAL error 0x"); for (i = 0; i < 3; i++) s[12 + i] = "0123456789ABCDEF"[(r >> (8 - 4 * i)) & 15]; s[15] = 0; }
    copy_a(result_text, 64, s);
    return result_text;
}
int HAL_GetDirectSoundFlag(void) { return direct_sound; }
void HAL_SetDirectSoundFlag(int b) { direct_sound = b; }
void HAL_Mute(int b) { muted = b; }

/* no web camera */
void HAL_StartCaptureVideo(int direct, void *cb) { }
void HAL_StopCaptureVideo(void) { }
void HAL_ShowCameraSettings(void) { }
void HAL_StartVideoSession(void) { }
void HAL_StopVideoSession(void) { }
void HAL_SendNextFrame(void *bmp, int del) { }
void HAL_ShowCodecSettings(void) { }
int HAL_InitWebCamera(void *cb) { return 0; }
void HAL_CloseWebCamera(void) { }
int HAL_IsWebCameraInited(void) { return 0; }
int HAL_IsWebCameraCapturing(void) { return 0; }
int HAL_VCapLibInit(client_params *p) { return OK; }
int HAL_VCapLibFree(void) { return OK; }
