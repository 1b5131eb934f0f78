/* Stand-in for lanvaria.auxlib.dll, the client's sound library (sound cards are hardware that
 * cannot be had here): one sound card ("Stand-in sound card") for ring, speaker and microphone;
 * it keeps the chosen devices, volumes and ring file. Playing a file checks that it exists; it
 * produces no sound, so a play (not looped) ends at once and Abort ends a looped one, each reported
 * through the PlayStopped callback as the library does. */
#include <stdint.h>
#include <stdio.h>

typedef uint16_t wchar16;
typedef struct { void (*PlayStopped)(void); } callbacks;

static callbacks cb;
static const char card[] = "Stand-in sound card";
static wchar16 ring[128], speaker[128], microphone[128], ring_file[260];
static int direct_sound, ring_volume = 80, speaker_volume = 80, microphone_volume = 80, playing;

static void copy_a(wchar16 *d, int size, const char *s)
{
    int i = 0;
    if (!d || size <= 0) return;
    for (; s[i] && i + 1 < size; i++) d[i] = (wchar16)s[i];
    d[i] = 0;
}
static void copy_w(wchar16 *d, int size, const wchar16 *s)
{
    int i = 0;
    if (!d || size <= 0) return;
    for (; s && s[i] && i + 1 < size; i++) d[i] = s[i];
    d[i] = 0;
}
static void stopped(void) { playing = 0; if (cb.PlayStopped) cb.PlayStopped(); }

int MM_InitLib(callbacks *c)
{
    cb = *c;
    copy_a(ring, 128, card); copy_a(speaker, 128, card); copy_a(microphone, 128, card);
    return 1;
}
void MM_FreeLib(void) { cb.PlayStopped = 0; }

int MM_AudioGetOutputCount(void) { return 1; }
int MM_AudioGetOutputName(int i, wchar16 *b, int n) { if (i) return 0; copy_a(b, n, card); return 1; }
int MM_AudioGetInputCount(void) { return 1; }
int MM_AudioGetInputName(int i, wchar16 *b, int n) { if (i) return 0; copy_a(b, n, card); return 1; }
void MM_AudioSetRingDevice(const wchar16 *d) { copy_w(ring, 128, d); }
void MM_AudioGetRingDevice(wchar16 *b, int n) { copy_w(b, n, ring); }
void MM_AudioSetSpeakerDevice(const wchar16 *d) { copy_w(speaker, 128, d); }
void MM_AudioGetSpeakerDevice(wchar16 *b, int n) { copy_w(b, n, speaker); }
void MM_AudioSetMicrophoneDevice(const wchar16 *d) { copy_w(microphone, 128, d); }
void MM_AudioGetMicrophoneDevice(wchar16 *b, int n) { copy_w(b, n, microphone); }
void MM_AudioSetDevices(const wchar16 *r, const wchar16 *s, const wchar16 *m, int ds)
{
    copy_w(ring, 128, r); copy_w(speaker, 128, s); copy_w(microphone, 128, m); direct_sound = ds;
}
int MM_AudioGetDirectSoundFlag(void) { return direct_sound; }
void MM_AudioSetDirectSoundFlag(int e) { direct_sound = e; }
int MM_AudioGetRingVolume(void) { return ring_volume; }
void MM_AudioSetRingVolume(int v) { ring_volume = v; }
int MM_AudioGetSpeakerVolume(void) { return speaker_volume; }
void MM_AudioSetSpeakerVolume(int v) { speaker_volume = v; }
int MM_AudioGetMicrophoneVolume(void) { return microphone_volume; }
void MM_AudioSetMicrophoneVolume(int v) { microphone_volume = v; }

int MM_AudioStartPlayFile(const wchar16 *path, int cycled)
{
    char p[1024];
    int i = 0;
    FILE *f;
    for (; path && path[i] && i < 1023; i++) p[i] = (char)(path[i] < 128 ? path[i] : '_');
    p[i] = 0;
    if (!(f = fopen(p, "rb"))) return 0;
    fclose(f);
    playing = 1;
    if (!cycled) stopped();
    return 1;
}
void MM_AudioGenerateSignal(int tone) { }
void MM_AudioSetRingFile(const wchar16 *p) { copy_w(ring_file, 260, p); }
void MM_AudioGetRingFile(wchar16 *b, int n) { copy_w(b, n, ring_file); }
void MM_AudioRing(void) { playing = 1; }
void MM_AudioAbort(void) { if (playing) stopped(); }
