/* Stand-in for ylusbtel.dll, the Yealink USB handset driver: one handset attached to this machine.
 * Opening it keeps the driver callback and reports the model and serial number through it, as the
 * driver does; it answers the version, serial number, speaker and microphone names, keeps the
 * volumes and ring settings, and takes the display, LED, speaker and call-state commands. Key presses
 * and hook changes come from the hardware, which is not here, so it sends none. */
#include <stdint.h>

typedef uint16_t wchar16;
typedef void (*yl_callback)(int event, intptr_t param, uint32_t app);

enum { OPENDEVICE = 0x0000, CLOSEDEVICE = 0xFFFF, GEN_SET_RING = 0x1008, GEN_GET_RING = 0x1009,
       GETVERSION = 0x2001, GETSERIALNUMBER = 0x2002, GETSPEAKERNAME = 0x2003, GETMICROPHONENAME = 0x2004,
       GETSPEAKERVOLUME = 0x2005, GETMICROPHONEVOLUME = 0x2006, SETSPEAKERVOLUME = 0x2007,
       SETMICROPHONEVOLUME = 0x2008 };
enum { MSG_USBPHONE_VERSION = 0, MSG_USBPHONE_SERIALNO = 1 };

#define VERSION 0x235   /* a P4K handset */
static const char serial[] = "YL0000000001";
static const char speaker[] = "USB Phone Speaker";
static const char microphone[] = "USB Phone Microphone";

static yl_callback callback;
static uint32_t app;
static int opened, speaker_volume = 80, microphone_volume = 80, ring = 1;
static wchar16 serial_w[32];

static void copy_a(wchar16 *dst, int size, const char *src)
{
    int i = 0;
    if (!dst || size <= 0) return;
    for (; src[i] && i + 1 < size; i++) dst[i] = (wchar16)src[i];
    dst[i] = 0;
}

int YL_DeviceIoControl(uint32_t code, intptr_t p1, intptr_t p2, intptr_t p3, intptr_t p4, intptr_t returned)
{
    if (code == OPENDEVICE) {
        callback = (yl_callback)p1;
        app = (uint32_t)p2;
        opened = 1;
        copy_a(serial_w, 32, serial);
        if (callback) {
            callback(MSG_USBPHONE_VERSION, VERSION, app);
            callback(MSG_USBPHONE_SERIALNO, (intptr_t)serial_w, app);
        }
        return 1;
    }
    if (!opened) return 0;
    switch (code) {
    case CLOSEDEVICE: opened = 0; callback = 0; return 1;
    case GETVERSION: *(uint32_t *)p1 = VERSION; return 1;
    case GETSERIALNUMBER: copy_a((wchar16 *)p1, (int)p2, serial); return 1;
    case GETSPEAKERNAME: copy_a((wchar16 *)p1, (int)p2, speaker); return 1;
    case GETMICROPHONENAME: copy_a((wchar16 *)p1, (int)p2, microphone); return 1;
    case GETSPEAKERVOLUME: *(int *)p1 = speaker_volume; return 1;
    case GETMICROPHONEVOLUME: *(int *)p1 = microphone_volume; return 1;
    case SETSPEAKERVOLUME: speaker_volume = (int)p1; return 1;
    case SETMICROPHONEVOLUME: microphone_volume = (int)p1; return 1;
    case GEN_SET_RING: ring = *(int *)p1; return 1;
    case GEN_GET_RING: *(int *)p1 = ring; return 1;
    default: return 1;
    }
}
