/* Stand-in for the mixing engine of the native HAL (a device library): the HALC_* exports of
 * lanvaria.HAL.dll and the HAL_Mix/Join/ComputeVoices/CreateVoiceMap exports of
 * lanvaria.HALServerSvc.dll. It works on 16-bit PCM (a WAV file's 44-byte header is kept from
 * the first source, raw files are read as samples); it encodes no GSM, G.711 or MP3: every codec
 * is written as PCM. Voice activity is a plain mean-amplitude threshold per 20 ms of 8 kHz audio. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define HDR 44
#define FRAME 160          /* samples in 20 ms at 8 kHz */
#define VOICE_LEVEL 500

typedef uint16_t wchar16;

static char *narrow(const wchar16 *w)
{
    size_t n = 0, i;
    char *s;
    if (!w) return NULL;
    while (w[n]) n++;
    s = malloc(n + 1);
    for (i = 0; i < n; i++) s[i] = (char)(w[i] < 128 ? w[i] : '_');
    s[n] = 0;
    return s;
}

/* reads a file; *hdr gets its WAV header (or zeros), returns the samples */
static int16_t *read_pcm(const wchar16 *wpath, long *count, unsigned char *hdr)
{
    char *path = narrow(wpath);
    FILE *f = path ? fopen(path, "rb") : NULL;
    long size, skip = 0;
    unsigned char h[HDR];
    int16_t *data;
    free(path);
    if (!f) return NULL;
    fseek(f, 0, SEEK_END); size = ftell(f); fseek(f, 0, SEEK_SET);
    memset(h, 0, HDR);
    if (size >= HDR && fread(h, 1, HDR, f) == HDR && memcmp(h, "RIFF", 4) == 0) skip = HDR;
    else { memset(h, 0, HDR); fseek(f, 0, SEEK_SET); }
    if (hdr) memcpy(hdr, h, HDR);
    *count = (size - skip) / 2;
    data = malloc(*count * 2 + 2);
    *count = (long)fread(data, 2, *count, f);
    fclose(f);
    return data;
}

static void put32(unsigned char *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

static int write_pcm(const wchar16 *wpath, const int16_t *data, long count, unsigned char *hdr)
{
    char *path = narrow(wpath);
    FILE *f = path ? fopen(path, "wb") : NULL;
    free(path);
    if (!f) return 0;
    if (memcmp(hdr, "RIFF", 4) == 0) {
        put32(hdr + 4, (uint32_t)(36 + count * 2));
        put32(hdr + 40, (uint32_t)(count * 2));
        fwrite(hdr, 1, HDR, f);
    }
    fwrite(data, 2, count, f);
    fclose(f);
    return 1;
}

/* mixMode 0 mixes the sources sample by sample, 1 joins them one after another */
static int mix(const wchar16 *target, const wchar16 **sources, int n, int mixMode)
{
    unsigned char hdr[HDR], h2[HDR];
    long total = 0, len = 0, i, c;
    int k;
    int16_t *out = NULL, *src;
    if (!target || n <= 0) return 0;
    for (k = 0; k < n; k++) {
        src = read_pcm(sources[k], &c, k == 0 ? hdr : h2);
        if (!src) { free(out); return 0; }
        if (mixMode == 1) {
            out = realloc(out, (total + c) * 2 + 2);
            memcpy(out + total, src, c * 2);
            total += c;
        } else {
            if (c > len) { out = realloc(out, c * 2 + 2); memset(out + len, 0, (c - len) * 2); len = c; }
            for (i = 0; i < c; i++) {
                int v = out[i] + src[i];
                out[i] = (int16_t)(v > 32767 ? 32767 : v < -32768 ? -32768 : v);
            }
            total = len;
        }
        free(src);
    }
    k = write_pcm(target, out, total, hdr);
    free(out);
    return k;
}

static int voice_frame(const int16_t *s, long n)
{
    long i, sum = 0;
    for (i = 0; i < n; i++) sum += s[i] < 0 ? -s[i] : s[i];
    return n > 0 && sum / n > VOICE_LEVEL;
}

static int voice_ms(const wchar16 *source, int *ms)
{
    long c, i;
    int16_t *s = read_pcm(source, &c, NULL);
    *ms = 0;
    if (!s) return 0;
    for (i = 0; i < c; i += FRAME) if (voice_frame(s + i, c - i < FRAME ? c - i : FRAME)) *ms += 20;
    free(s);
    return 1;
}

static int compute(const wchar16 **sources, int n, int *avms, int *bvms)
{
    *avms = *bvms = 0;
    if (n < 1 || !voice_ms(sources[0], avms)) return 0;
    return n < 2 || voice_ms(sources[1], bvms);
}

/* one '0'/'1' character per 20 ms of each source, written to the matching target */
static int voice_map(const wchar16 **sources, int n, const wchar16 **targets)
{
    int k;
    for (k = 0; k < n; k++) {
        long c, i;
        int16_t *s = read_pcm(sources[k], &c, NULL);
        char *path = narrow(targets[k]);
        FILE *f = path ? fopen(path, "wb") : NULL;
        free(path);
        if (!s || !f) { free(s); if (f) fclose(f); return 0; }
        for (i = 0; i < c; i += FRAME) fputc(voice_frame(s + i, c - i < FRAME ? c - i : FRAME) ? '1' : '0', f);
        fclose(f);
        free(s);
    }
    return 1;
}

#define OK 0
#define ERR_IO 0x103

int HALC_MixFiles2(const wchar16 *target, const wchar16 **sources, int n, int mixMode, int rtpMode, int codec, int align)
{ return mix(target, sources, n, mixMode); }
int HALC_ComputeVoices(const wchar16 **sources, int n, int *avms, int *bvms) { return compute(sources, n, avms, bvms); }
int HALC_CreateVoiceMap(const wchar16 **sources, int n, const wchar16 **targets) { return voice_map(sources, n, targets); }

int HAL_MixFiles(const wchar16 *target, const wchar16 **sources, int n) { return mix(target, sources, n, 0) ? OK : ERR_IO; }
int HAL_MixFiles2(const wchar16 *target, const wchar16 **sources, int n, int rtpMode, int codec, int align)
{ return mix(target, sources, n, 0) ? OK : ERR_IO; }
/* HAL_JoinFiles2 is declared twice by the wrapper: (first, second) joined in place, and (target,
 * sources, count, ...). An array's first slot is a user-space pointer; a path's first four UTF-16
 * characters read as one 64-bit value lie far above that range. The units are read no further
 * than a path's end: a path shorter than three characters is no pointer. */
static int is_pointer_slot(const wchar16 *s)
{
    uint64_t v = 0;
    for (int i = 0; i < 4; i++) {
        if (s[i] == 0 && i < 3)
            return 0;
        v |= (uint64_t)s[i] << (16 * i);
    }
    return v < 0x800000000000ULL;
}

int HAL_JoinFiles2(const wchar16 *target, const void *second, int n, int rtpMode, int codec, int align)
{
    if (n > 0 && n < 5000 && is_pointer_slot((const wchar16 *)second))
        return mix(target, (const wchar16 **)second, n, 1) ? OK : ERR_IO;
    {
        const wchar16 *src[2] = { target, (const wchar16 *)second };
        return mix(target, src, 2, 1) ? OK : ERR_IO;
    }
}
int HAL_JoinFiles3(const wchar16 *target, const wchar16 *first, const wchar16 *second)
{
    const wchar16 *src[2] = { first, second };
    return mix(target, src, 2, 1) ? OK : ERR_IO;
}
int HAL_ComputeVoices(const wchar16 **sources, int n, int *avms, int *bvms) { return compute(sources, n, avms, bvms) ? OK : ERR_IO; }
int HAL_CreateVoiceMap(const wchar16 **sources, int n, const wchar16 **targets) { return voice_map(sources, n, targets) ? OK : ERR_IO; }
