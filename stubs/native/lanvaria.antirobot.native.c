/*
 * Stand-in for lanvaria.antirobot.native.dll, the native voice library of the anti-robot service
 * (042 AntiRobotNativeLib), which is not in the repository. WAV files are 8 kHz 16-bit mono PCM
 * (16000 bytes a second, as the managed side counts). The analysis is a spectrum per frame: for each
 * frame of frame_size ms, the energy of featureCount equal bands from 0 to 4 kHz (DFT), as
 * in dB, 10 log10(1 + energy), so silence is near 0. An antirobot stream is an RTP stream of the media engine stand-in
 * (stubs/native/lanvaria.native.engine.c, whose rtp_stream begins as declared below): collecting
 * reads its data socket and decodes PCMU/PCMA payloads into the collect buffers.
 * Built by build/Lanvaria.AntiRobot into bin/liblanvaria.antirobot.native.so (Mono dllmap in
 * bin/Lanvaria.AntiRobot.dll.config).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <math.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define SAMPLE_RATE 8000
#define MAX_COLLECTS 16

/* The head of the media engine stand-in's rtp_stream. */
typedef struct engine_stream_head {
    char name[128];
    void *service;
    int data_sock, ctrl_sock;
} engine_stream_head;

typedef struct collect_slot {
    unsigned char *buf;
    unsigned int size, used;
    int active;
} collect_slot;

typedef struct ar_stream {
    engine_stream_head *engine;
    collect_slot slots[MAX_COLLECTS];
    int slot_count, reading;
    pthread_t reader;
    pthread_mutex_t lock;
    unsigned short seq;
    struct ar_stream *next;
} ar_stream;

static ar_stream *g_streams;
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

void memory_free(void *ptr) { free(ptr); }

/* ---------------------------------------------------------------- WAV files */

static int read_wav(const char *filename, unsigned char **data, unsigned int *size)
{
    FILE *f = fopen(filename, "rb");
    unsigned char hdr[12], chunk[8], fmt[16];
    int result = 4, have_fmt = 0;
    if (!f) return 1;
    if (fread(hdr, 1, 12, f) != 12 || memcmp(hdr, "RIFF", 4) || memcmp(hdr + 8, "WAVE", 4)) { fclose(f); return 4; }
    while (fread(chunk, 1, 8, f) == 8) {
        unsigned int len = chunk[4] | chunk[5] << 8 | chunk[6] << 16 | (unsigned int)chunk[7] << 24;
        if (!memcmp(chunk, "fmt ", 4) && len >= 16) {
            if (fread(fmt, 1, 16, f) != 16) break;
            fseek(f, len - 16 + (len & 1), SEEK_CUR);
            if ((fmt[0] | fmt[1] << 8) != 1) { result = 4; break; }
            if ((fmt[2] | fmt[3] << 8) != 1) { result = 3; break; }
            if ((fmt[4] | fmt[5] << 8 | fmt[6] << 16 | fmt[7] << 24) != SAMPLE_RATE) { result = 5; break; }
            if ((fmt[14] | fmt[15] << 8) != 16) { result = 2; break; }
            have_fmt = 1;
        } else if (!memcmp(chunk, "data", 4) && have_fmt) {
            result = len == 0 ? 1 : 0;
            if (result == 0 && data) {
                *data = malloc(len);
                *size = (unsigned int)fread(*data, 1, len, f);
            }
            break;
        } else {
            fseek(f, len + (len & 1), SEEK_CUR);
        }
    }
    fclose(f);
    return result;
}

int check_wav_file(const char *filename) { return read_wav(filename, NULL, NULL); }

void *load_wav_file_to_mem(const char *filename, unsigned int *size)
{
    unsigned char *data = NULL;
    *size = 0;
    if (read_wav(filename, &data, size) != 0) { free(data); return NULL; }
    return data;
}

static void put_le(unsigned char *p, unsigned int v, int n) { int i; for (i = 0; i < n; i++) p[i] = (unsigned char)(v >> (8 * i)); }

int save_memory_to_wav(const void *buf, unsigned int buflen, const char *filename)
{
    unsigned char h[44];
    FILE *f = fopen(filename, "wb");
    if (!f) return 0;
    memcpy(h, "RIFF", 4); put_le(h + 4, 36 + buflen, 4); memcpy(h + 8, "WAVEfmt ", 8);
    put_le(h + 16, 16, 4); put_le(h + 20, 1, 2); put_le(h + 22, 1, 2); put_le(h + 24, SAMPLE_RATE, 4);
    put_le(h + 28, SAMPLE_RATE * 2, 4); put_le(h + 32, 2, 2); put_le(h + 34, 16, 2);
    memcpy(h + 36, "data", 4); put_le(h + 40, buflen, 4);
    fwrite(h, 1, 44, f);
    fwrite(buf, 1, buflen, f);
    fclose(f);
    return 1;
}

/* ---------------------------------------------------------------- analysis */

int analyze_mem_to_mem(const void *in, unsigned int in_len, unsigned int feature_count, unsigned int frame_size,
                       double *out, unsigned int *out_count)
{
    const short *pcm = in;
    unsigned int n = frame_size * SAMPLE_RATE / 1000, frames, fr, k, b;
    *out_count = 0;
    if (!in || !out || n == 0 || feature_count == 0) return 0;
    frames = in_len / 2 / n;
    for (fr = 0; fr < frames; fr++) {
        const short *x = pcm + fr * n;
        double *bands = out + fr * feature_count;
        memset(bands, 0, feature_count * sizeof(double));
        for (k = 0; k < n / 2; k++) {
            double re = 0, im = 0, w = 2 * M_PI * k / n;
            unsigned int t;
            for (t = 0; t < n; t++) { re += x[t] * cos(w * t); im -= x[t] * sin(w * t); }
            b = k * feature_count / (n / 2);
            bands[b] += (re * re + im * im) / ((double)n * n);
        }
        for (b = 0; b < feature_count; b++) bands[b] = 10 * log10(1 + bands[b]);
    }
    *out_count = frames * feature_count;
    return 1;
}

/* ---------------------------------------------------------------- antirobot streams */

static ar_stream *find_stream(void *stream)
{
    ar_stream *s;
    for (s = g_streams; s; s = s->next)
        if (s->engine == stream) return s;
    return NULL;
}

void *create_antirobot_stream(const char *name, void *io_svc)
{
    typedef void *(*create_fn)(const char *, void *);
    Dl_info self;
    char path[4096];
    char *slash;
    void *engine_lib, *engine;
    create_fn create;
    ar_stream *s;

    /* The engine library Mono already loaded from the same folder. */
    if (!dladdr((void *)create_antirobot_stream, &self) || strlen(self.dli_fname) >= sizeof(path) - 40) return NULL;
    strcpy(path, self.dli_fname);
    slash = strrchr(path, '/');
    strcpy(slash ? slash + 1 : path, "liblanvaria.native.engine.so");
    engine_lib = dlopen(path, RTLD_LAZY);
    create = engine_lib ? (create_fn)dlsym(engine_lib, "create_rtp_stream") : NULL;
    engine = create ? create(name, io_svc) : NULL;
    if (!engine) return NULL;

    s = calloc(1, sizeof(ar_stream));
    s->engine = engine;
    pthread_mutex_init(&s->lock, NULL);
    pthread_mutex_lock(&g_lock);
    s->next = g_streams;
    g_streams = s;
    pthread_mutex_unlock(&g_lock);
    return engine;
}

static int decode_sample(unsigned char c, int alaw)
{
    int t, seg;
    if (alaw) {
        c ^= 0x55;
        t = (c & 0x0F) << 4;
        seg = (c & 0x70) >> 4;
        t = seg == 0 ? t + 8 : seg == 1 ? t + 0x108 : (t + 0x108) << (seg - 1);
        return (c & 0x80) ? t : -t;
    }
    c = ~c;
    t = (((c & 0x0F) << 3) + 0x84) << ((c & 0x70) >> 4);
    return (c & 0x80) ? 0x84 - t : t - 0x84;
}

static int any_active(ar_stream *s)
{
    int i;
    for (i = 0; i < s->slot_count; i++)
        if (s->slots[i].active) return 1;
    return 0;
}

static void *reader_proc(void *arg)
{
    ar_stream *s = arg;
    int fd = s->engine->data_sock;
    unsigned char pkt[2048];
    for (;;) {
        struct pollfd p = { fd, POLLIN, 0 };
        int ready = poll(&p, 1, 100), len, hdr, i, j;
        pthread_mutex_lock(&s->lock);
        if (!any_active(s)) { s->reading = 0; pthread_mutex_unlock(&s->lock); return NULL; }
        pthread_mutex_unlock(&s->lock);
        if (ready <= 0 || !(p.revents & POLLIN)) continue;
        len = (int)recv(fd, pkt, sizeof(pkt), 0);
        if (len < 12 || (pkt[0] >> 6) != 2) continue;
        hdr = 12 + 4 * (pkt[0] & 0x0F);
        if ((pkt[0] & 0x10) && len >= hdr + 4) hdr += 4 + 4 * (pkt[hdr + 2] << 8 | pkt[hdr + 3]);
        if ((pkt[1] & 0x7F) != 0 && (pkt[1] & 0x7F) != 8) continue;
        pthread_mutex_lock(&s->lock);
        for (i = 0; i < s->slot_count; i++) {
            collect_slot *c = &s->slots[i];
            for (j = hdr; c->active && j < len && c->used + 2 <= c->size; j++) {
                int v = decode_sample(pkt[j], (pkt[1] & 0x7F) == 8);
                c->buf[c->used++] = (unsigned char)(v & 0xFF);
                c->buf[c->used++] = (unsigned char)((v >> 8) & 0xFF);
            }
        }
        pthread_mutex_unlock(&s->lock);
    }
}

static int add_collect(void *stream, void *buffer, unsigned int bufsize, int first)
{
    ar_stream *s;
    int ok = 0;
    pthread_mutex_lock(&g_lock);
    s = find_stream(stream);
    pthread_mutex_unlock(&g_lock);
    if (!s || !buffer || s->engine->data_sock < 0) return 0;
    pthread_mutex_lock(&s->lock);
    if (first) s->slot_count = 0;
    if (s->slot_count < MAX_COLLECTS) {
        collect_slot *c = &s->slots[s->slot_count++];
        c->buf = buffer; c->size = bufsize; c->used = 0; c->active = 1;
        ok = 1;
        if (!s->reading && pthread_create(&s->reader, NULL, reader_proc, s) == 0) {
            pthread_detach(s->reader);
            s->reading = 1;
        }
    }
    pthread_mutex_unlock(&s->lock);
    return ok;
}

int antirobot_stream_start_collect(void *stream, void *buffer, unsigned int bufsize) { return add_collect(stream, buffer, bufsize, 1); }
int antirobot_stream_add_collect(void *stream, void *buffer, unsigned int bufsize) { return add_collect(stream, buffer, bufsize, 0); }

int antirobot_stream_stop_collect(void *stream, unsigned int index)
{
    ar_stream *s;
    pthread_mutex_lock(&g_lock);
    s = find_stream(stream);
    pthread_mutex_unlock(&g_lock);
    if (!s || index >= (unsigned int)s->slot_count) return 0;
    pthread_mutex_lock(&s->lock);
    s->slots[index].active = 0;
    pthread_mutex_unlock(&s->lock);
    return 1;
}

unsigned int antirobot_stream_get_collected(void *stream, unsigned int index)
{
    ar_stream *s;
    unsigned int used;
    pthread_mutex_lock(&g_lock);
    s = find_stream(stream);
    pthread_mutex_unlock(&g_lock);
    if (!s || index >= (unsigned int)s->slot_count) return 0;
    pthread_mutex_lock(&s->lock);
    used = s->slots[index].used;
    pthread_mutex_unlock(&s->lock);
    return used;
}

/* Sends count RTP packets of PCMU silence from the stream's data port, sleep ms apart. */
int antirobot_stream_ping_remote(void *stream, const char *ipaddress, unsigned short port, unsigned int count, unsigned int sleep_ms)
{
    ar_stream *s;
    struct sockaddr_in to;
    unsigned char pkt[12 + 160];
    unsigned int i;
    pthread_mutex_lock(&g_lock);
    s = find_stream(stream);
    pthread_mutex_unlock(&g_lock);
    if (!s || s->engine->data_sock < 0) return 0;
    memset(&to, 0, sizeof(to));
    to.sin_family = AF_INET;
    to.sin_port = htons(port);
    if (inet_pton(AF_INET, ipaddress, &to.sin_addr) != 1) return 0;
    memset(pkt, 0xFF, sizeof(pkt));
    pkt[0] = 0x80; pkt[1] = 0;
    for (i = 0; i < count; i++) {
        unsigned short seq = s->seq++;
        pkt[2] = (unsigned char)(seq >> 8); pkt[3] = (unsigned char)seq;
        put_le(pkt + 4, 0, 4); put_le(pkt + 8, 0x41524F42, 4);
        if (sendto(s->engine->data_sock, pkt, sizeof(pkt), 0, (struct sockaddr *)&to, sizeof(to)) < 0) return 0;
        if (sleep_ms && i + 1 < count) usleep(sleep_ms * 1000);
    }
    return 1;
}
