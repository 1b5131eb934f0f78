/*
 * Stand-in for lanvaria.VideoConf.Cli.HAL.dll, the client's native video channel (capture codec and
 * UDP transport; a device driver not in the repository) that lanvaria.VideoConf.Cli (009
 * Cli/HALWrapper) imports through HALVideoConfCliLib. It has no codec: a channel is a UDP socket bound
 * on the given interface with a port the OS chooses; with ping enabled it sends "PING" to its remote
 * address every half second (which tells the conference server where to send); channel_send_frame
 * sends one frame datagram, "FRAM" and the bitmap handle's value, to the remote address; a frame
 * datagram that comes to a started channel is handed to the frame callback with that value.
 * Built by build/lanvaria.VideoConf.Cli into bin/liblanvaria.VideoConf.Cli.HAL.so (Mono dllmap in
 * bin/lanvaria.VideoConf.Cli.dll.config).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <poll.h>
#include <pthread.h>
#include <time.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define MAX_CHANNELS 256

typedef void (*frame_callback)(void *channel, void *hbitmap);

typedef struct channel {
    int fd;
    struct sockaddr_in remote;
    int has_remote;
    int ping;
    int started;
    uint32_t bitrate, framerate;
} channel;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static channel *g_channels[MAX_CHANNELS];
static frame_callback g_callback = NULL;
static int g_refs = 0;
static volatile int g_running = 0;
static pthread_t g_thread;

static void send_ping(channel *ch)
{
    if (ch->ping && ch->has_remote)
        sendto(ch->fd, "PING", 4, 0, (struct sockaddr *)&ch->remote, sizeof(ch->remote));
}

static void *worker(void *arg)
{
    char buf[65536];
    struct timespec last = { 0, 0 }, now;
    (void)arg;
    while (g_running) {
        struct pollfd fds[MAX_CHANNELS];
        channel *chans[MAX_CHANNELS];
        int n = 0, i;
        clock_gettime(CLOCK_MONOTONIC, &now);
        pthread_mutex_lock(&g_lock);
        for (i = 0; i < MAX_CHANNELS; i++) {
            if (!g_channels[i])
                continue;
            if ((now.tv_sec - last.tv_sec) * 1000 + (now.tv_nsec - last.tv_nsec) / 1000000 >= 500)
                send_ping(g_channels[i]);
            fds[n].fd = g_channels[i]->fd;
            fds[n].events = POLLIN;
            chans[n++] = g_channels[i];
        }
        if ((now.tv_sec - last.tv_sec) * 1000 + (now.tv_nsec - last.tv_nsec) / 1000000 >= 500)
            last = now;
        pthread_mutex_unlock(&g_lock);
        if (n == 0) {
            usleep(20000);
            continue;
        }
        if (poll(fds, n, 50) <= 0)
            continue;
        for (i = 0; i < n; i++) {
            void *handle = NULL, *value = NULL;
            frame_callback cb;
            int j;
            if (!(fds[i].revents & POLLIN))
                continue;
            pthread_mutex_lock(&g_lock);
            /* the channel may have been destroyed while polling */
            for (j = 0; j < MAX_CHANNELS; j++) {
                if (g_channels[j] == chans[i] && chans[i]->fd == fds[i].fd) {
                    ssize_t got = recv(fds[i].fd, buf, sizeof(buf), MSG_DONTWAIT);
                    if (got >= 4 + (ssize_t)sizeof(void *) && memcmp(buf, "FRAM", 4) == 0 && chans[i]->started) {
                        handle = chans[i];
                        memcpy(&value, buf + 4, sizeof(void *));
                    }
                    break;
                }
            }
            cb = g_callback;
            pthread_mutex_unlock(&g_lock);
            if (handle && cb)
                cb(handle, value);
        }
    }
    return NULL;
}

int init_lib(const uint16_t *logPath, frame_callback callback)
{
    (void)logPath;
    pthread_mutex_lock(&g_lock);
    g_callback = callback;
    if (g_refs++ == 0) {
        g_running = 1;
        pthread_create(&g_thread, NULL, worker, NULL);
    }
    pthread_mutex_unlock(&g_lock);
    return 1;
}

void free_lib(void)
{
    int stop;
    pthread_mutex_lock(&g_lock);
    stop = g_refs > 0 && --g_refs == 0;
    if (stop) {
        g_running = 0;
        g_callback = NULL;
    }
    pthread_mutex_unlock(&g_lock);
    if (stop)
        pthread_join(g_thread, NULL);
}

void set_trace_flags(uint32_t flags, int copytohal) { (void)flags; (void)copytohal; }

void set_trace_string(const uint16_t *flags, int copytohal) { (void)flags; (void)copytohal; }

void *create_channel(uint32_t iface, uint16_t *port)
{
    struct sockaddr_in sa;
    socklen_t len = sizeof(sa);
    channel *ch = calloc(1, sizeof(channel));
    int i;
    ch->fd = socket(AF_INET, SOCK_DGRAM, 0);
    memset(&sa, 0, sizeof(sa));
    sa.sin_family = AF_INET;
    sa.sin_addr.s_addr = iface;
    if (ch->fd < 0 || bind(ch->fd, (struct sockaddr *)&sa, sizeof(sa)) != 0 || getsockname(ch->fd, (struct sockaddr *)&sa, &len) != 0) {
        if (ch->fd >= 0)
            close(ch->fd);
        free(ch);
        return NULL;
    }
    *port = ntohs(sa.sin_port);
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < MAX_CHANNELS && g_channels[i]; i++)
        ;
    if (i < MAX_CHANNELS)
        g_channels[i] = ch;
    pthread_mutex_unlock(&g_lock);
    if (i == MAX_CHANNELS) {
        close(ch->fd);
        free(ch);
        return NULL;
    }
    return ch;
}

void destroy_channel(void *handle)
{
    int i;
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < MAX_CHANNELS; i++) {
        if (g_channels[i] == handle && handle) {
            g_channels[i] = NULL;
            close(((channel *)handle)->fd);
            ((channel *)handle)->fd = -1;
            free(handle);
        }
    }
    pthread_mutex_unlock(&g_lock);
}

int channel_start(void *handle)
{
    pthread_mutex_lock(&g_lock);
    ((channel *)handle)->started = 1;
    pthread_mutex_unlock(&g_lock);
    return 1;
}

void channel_stop(void *handle)
{
    pthread_mutex_lock(&g_lock);
    ((channel *)handle)->started = 0;
    pthread_mutex_unlock(&g_lock);
}

int channel_set_remote_address(void *handle, uint32_t ip_address, uint16_t port)
{
    channel *ch = handle;
    pthread_mutex_lock(&g_lock);
    memset(&ch->remote, 0, sizeof(ch->remote));
    ch->remote.sin_family = AF_INET;
    ch->remote.sin_addr.s_addr = ip_address;
    ch->remote.sin_port = htons(port);
    ch->has_remote = 1;
    send_ping(ch);
    pthread_mutex_unlock(&g_lock);
    return 1;
}

int channel_enable_ping(void *handle, int enable)
{
    channel *ch = handle;
    pthread_mutex_lock(&g_lock);
    ch->ping = enable;
    send_ping(ch);
    pthread_mutex_unlock(&g_lock);
    return 1;
}

int channel_update_encoder_settings(void *handle, uint32_t bitrate, uint32_t framerate)
{
    channel *ch = handle;
    if (bitrate == 0 || framerate == 0)
        return 0;
    pthread_mutex_lock(&g_lock);
    ch->bitrate = bitrate;
    ch->framerate = framerate;
    pthread_mutex_unlock(&g_lock);
    return 1;
}

int channel_send_frame(void *handle, void *hbitmap)
{
    channel *ch = handle;
    char buf[4 + sizeof(void *)];
    int ok = 0;
    memcpy(buf, "FRAM", 4);
    memcpy(buf + 4, &hbitmap, sizeof(void *));
    pthread_mutex_lock(&g_lock);
    if (ch->started && ch->has_remote)
        ok = sendto(ch->fd, buf, sizeof(buf), 0, (struct sockaddr *)&ch->remote, sizeof(ch->remote)) == (ssize_t)sizeof(buf);
    pthread_mutex_unlock(&g_lock);
    return ok;
}
