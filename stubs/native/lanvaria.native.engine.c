/*
 * Stand-in for lanvaria.native.engine.dll, the native RTP media engine (a device driver not in the
 * repository) that Lanvaria.MediaEngine (073) imports through MediaEngineLib. It is no media engine:
 * it keeps the objects the managed code asks for (socket IO services, RTP streams), binds each stream's
 * data and control UDP sockets on the given interface and ports (so a busy port fails as it would),
 * and records the links, formats, remote address and start/stop state. It sends and mixes no media.
 * Built by build/Lanvaria.MediaEngine into bin/liblanvaria.native.engine.so (Mono dllmap in
 * bin/Lanvaria.MediaEngine.dll.config).
 */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

typedef struct media_format {
    unsigned int payload;
    const char *name;
    int media_type;
    unsigned int channels;
    unsigned int clockrate;
    const char *encoding_params;
    const char *specific_params;
    unsigned int packet_length;
} media_format;

typedef struct io_service { unsigned int threads; } io_service;

typedef struct rtp_stream {
    char name[128];
    io_service *service;
    int data_sock, ctrl_sock;
    int started;
    struct rtp_stream *bound;
    unsigned int out_payload, in_format_count;
    unsigned char rfc2833_payload;
    struct sockaddr_in remote;
    int use_actual_remote;
} rtp_stream;

static unsigned int g_log_flags;
static int g_loaded;

unsigned int get_log_flags(void) { return g_log_flags; }
void set_log_flags(unsigned int flags) { g_log_flags = flags; }
int init_lib(const char *log_directory) { (void)log_directory; g_loaded = 1; return 1; }
void free_lib(void) { g_loaded = 0; }

void *create_socket_io_service(unsigned int thread_count)
{
    io_service *svc;
    if (!g_loaded || thread_count == 0) return NULL;
    svc = calloc(1, sizeof(io_service));
    if (svc) svc->threads = thread_count;
    return svc;
}

int destroy_socket_io_service(void *handle) { free(handle); return handle != NULL; }

void *create_rtp_stream(const char *name, void *service)
{
    rtp_stream *s;
    if (!g_loaded || name == NULL || service == NULL) return NULL;
    s = calloc(1, sizeof(rtp_stream));
    if (!s) return NULL;
    strncpy(s->name, name, sizeof(s->name) - 1);
    s->service = service;
    s->data_sock = s->ctrl_sock = -1;
    s->rfc2833_payload = 0xFF;
    return s;
}

static void close_sockets(rtp_stream *s)
{
    if (s->data_sock >= 0) close(s->data_sock);
    if (s->ctrl_sock >= 0) close(s->ctrl_sock);
    s->data_sock = s->ctrl_sock = -1;
}

static int bind_udp(const char *iface, unsigned short port)
{
    struct sockaddr_in a;
    int fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (fd < 0) return -1;
    memset(&a, 0, sizeof(a));
    a.sin_family = AF_INET;
    a.sin_port = htons(port);
    if (inet_pton(AF_INET, iface, &a.sin_addr) != 1 || bind(fd, (struct sockaddr *)&a, sizeof(a)) != 0) {
        close(fd);
        return -1;
    }
    return fd;
}

int rtp_stream_bind_sockets(rtp_stream *s, const char *iface, unsigned short data_port, unsigned short ctrl_port)
{
    int data, ctrl;
    if (s == NULL || iface == NULL) return 0;
    data = bind_udp(iface, data_port);
    if (data < 0) return 0;
    ctrl = bind_udp(iface, ctrl_port);
    if (ctrl < 0) { close(data); return 0; }
    close_sockets(s);
    s->data_sock = data;
    s->ctrl_sock = ctrl;
    return 1;
}

int destroy_rtp_stream(rtp_stream *s)
{
    if (s == NULL) return 0;
    close_sockets(s);
    free(s);
    return 1;
}

int stream_start(rtp_stream *s)
{
    if (s == NULL || s->data_sock < 0) return 0;
    s->started = 1;
    return 1;
}

int stream_stop(rtp_stream *s)
{
    if (s == NULL) return 0;
    s->started = 0;
    return 1;
}

int stream_bind(rtp_stream *s1, rtp_stream *s2)
{
    if (s1 == NULL || s2 == NULL || s1 == s2) return 0;
    s1->bound = s2;
    return 1;
}

int stream_unbind(rtp_stream *s)
{
    if (s == NULL) return 0;
    s->bound = NULL;
    return 1;
}

int stream_set_out_media_format(rtp_stream *s, const media_format *format)
{
    if (s == NULL) return 0;
    s->out_payload = format ? format->payload : 0xFFFFFFFFu;
    return 1;
}

int stream_set_out_rfc2833_payload(rtp_stream *s, unsigned char payload)
{
    if (s == NULL) return 0;
    s->rfc2833_payload = payload;
    return 1;
}

int rtp_stream_set_in_media_formats(rtp_stream *s, const media_format *formats, unsigned int count)
{
    if (s == NULL || (formats == NULL && count != 0)) return 0;
    s->in_format_count = count;
    return 1;
}

int rtp_stream_set_remote_address(rtp_stream *s, const char *ipaddr, unsigned short port)
{
    if (s == NULL || ipaddr == NULL) return 0;
    memset(&s->remote, 0, sizeof(s->remote));
    s->remote.sin_family = AF_INET;
    s->remote.sin_port = htons(port);
    return inet_pton(AF_INET, ipaddr, &s->remote.sin_addr) == 1;
}

int rtp_stream_set_use_actual_remote_address(rtp_stream *s, int enabled)
{
    if (s == NULL) return 0;
    s->use_actual_remote = enabled;
    return 1;
}
