/*
 * Stand-in for lanvaria.VideoConf.Srv.HAL.dll, the native video conference mixer (a device driver not
 * in the repository) that lanvaria.VideoConf.Srv (009 Srv/HALWrapper) imports through
 * HALVideoConfSrvLib. It has no codec and mixes nothing: each member gets a UDP input channel and one
 * UDP output channel per other member, bound on the member's interface with a port the OS chooses. A
 * datagram that comes to an output channel (the client's ping) tells where that channel sends; a frame
 * datagram ("FRAM"...) that comes to a member's input channel is sent on, as it is, from every other
 * member's output channel for that member, unless that member has hidden it (set_visible).
 * Built by build/lanvaria.VideoConf.Srv into bin/liblanvaria.VideoConf.Srv.HAL.so (Mono dllmap in
 * bin/lanvaria.VideoConf.Srv.dll.config).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <poll.h>
#include <pthread.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define MAX_MEMBERS 64
#define MAX_CONFS 256

struct member;

typedef struct channel {
    int fd;
    uint32_t addr;              /* s_addr, network order */
    uint16_t port;              /* host order */
    struct sockaddr_in peer;
    int has_peer;
    struct member *carries;     /* output channels: the member whose frames go out here */
} channel;

typedef struct member {
    struct conference *conf;
    channel input;
    channel *outs[MAX_MEMBERS];
    int nout;
    struct member *hidden[MAX_MEMBERS];
    int nhidden;
} member;

typedef struct conference {
    member *members[MAX_MEMBERS];
    int count;
} conference;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static conference *g_confs[MAX_CONFS];
static int g_refs = 0;
static volatile int g_running = 0;
static unsigned g_gen = 0;     /* bumped on every change of members or channels */
static pthread_t g_thread;

static int open_channel(channel *ch, uint32_t iface)
{
    struct sockaddr_in sa;
    socklen_t len = sizeof(sa);
    memset(ch, 0, sizeof(*ch));
    ch->fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (ch->fd < 0)
        return 0;
    memset(&sa, 0, sizeof(sa));
    sa.sin_family = AF_INET;
    sa.sin_addr.s_addr = iface;
    if (bind(ch->fd, (struct sockaddr *)&sa, sizeof(sa)) != 0 || getsockname(ch->fd, (struct sockaddr *)&sa, &len) != 0) {
        close(ch->fd);
        ch->fd = -1;
        return 0;
    }
    ch->addr = sa.sin_addr.s_addr;
    ch->port = ntohs(sa.sin_port);
    return 1;
}

static channel *new_output(member *m, member *carries)
{
    channel *ch;
    if (m->nout >= MAX_MEMBERS)
        return NULL;
    ch = malloc(sizeof(channel));
    if (!open_channel(ch, m->input.addr)) {
        free(ch);
        return NULL;
    }
    ch->carries = carries;
    m->outs[m->nout++] = ch;
    return ch;
}

static int is_hidden(member *viewer, member *other)
{
    int i;
    for (i = 0; i < viewer->nhidden; i++)
        if (viewer->hidden[i] == other)
            return 1;
    return 0;
}

static void relay(member *from, const char *buf, ssize_t n)
{
    conference *c = from->conf;
    int i, j;
    for (i = 0; i < c->count; i++) {
        member *m = c->members[i];
        if (m == from || is_hidden(m, from))
            continue;
        for (j = 0; j < m->nout; j++) {
            channel *o = m->outs[j];
            if (o->carries == from && o->has_peer)
                sendto(o->fd, buf, n, 0, (struct sockaddr *)&o->peer, sizeof(o->peer));
        }
    }
}

static void *worker(void *arg)
{
    struct pollfd fds[MAX_CONFS];
    channel *chans[MAX_CONFS];
    member *owners[MAX_CONFS];
    char buf[65536];
    (void)arg;
    while (g_running) {
        int n = 0, i, j, k;
        unsigned gen;
        pthread_mutex_lock(&g_lock);
        gen = g_gen;
        for (i = 0; i < MAX_CONFS; i++) {
            conference *c = g_confs[i];
            if (!c)
                continue;
            for (j = 0; j < c->count; j++) {
                member *m = c->members[j];
                if (n < MAX_CONFS) { fds[n].fd = m->input.fd; fds[n].events = POLLIN; chans[n] = &m->input; owners[n++] = m; }
                for (k = 0; k < m->nout && n < MAX_CONFS; k++) { fds[n].fd = m->outs[k]->fd; fds[n].events = POLLIN; chans[n] = m->outs[k]; owners[n++] = m; }
            }
        }
        pthread_mutex_unlock(&g_lock);
        if (n == 0) {
            usleep(20000);
            continue;
        }
        if (poll(fds, n, 50) <= 0)
            continue;
        pthread_mutex_lock(&g_lock);
        /* channels changed while polling: the datagrams wait in their sockets for the next round */
        for (i = 0; i < n && gen == g_gen; i++) {
            struct sockaddr_in from;
            socklen_t len = sizeof(from);
            ssize_t got;
            if (!(fds[i].revents & POLLIN))
                continue;
            got = recvfrom(fds[i].fd, buf, sizeof(buf), MSG_DONTWAIT, (struct sockaddr *)&from, &len);
            if (got <= 0)
                continue;
            if (chans[i] == &owners[i]->input) {
                if (got >= 4 && memcmp(buf, "FRAM", 4) == 0)
                    relay(owners[i], buf, got);
            } else {
                chans[i]->peer = from;
                chans[i]->has_peer = 1;
            }
        }
        pthread_mutex_unlock(&g_lock);
    }
    return NULL;
}

int init_lib(const uint16_t *logPath)
{
    (void)logPath;
    pthread_mutex_lock(&g_lock);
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
    if (stop)
        g_running = 0;
    pthread_mutex_unlock(&g_lock);
    if (stop)
        pthread_join(g_thread, NULL);
}

void set_trace_flags(uint32_t flags, int copytohal) { (void)flags; (void)copytohal; }

void set_trace_string(const uint16_t *flags, int copytohal) { (void)flags; (void)copytohal; }

void *create_conference(void)
{
    int i;
    conference *c = NULL;
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < MAX_CONFS; i++) {
        if (!g_confs[i]) {
            c = calloc(1, sizeof(conference));
            g_confs[i] = c;
            break;
        }
    }
    pthread_mutex_unlock(&g_lock);
    return c;
}

static void free_member(member *m)
{
    int i;
    close(m->input.fd);
    for (i = 0; i < m->nout; i++) {
        close(m->outs[i]->fd);
        free(m->outs[i]);
    }
    free(m);
}

void destroy_conference(void *handle)
{
    conference *c = handle;
    int i;
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < MAX_CONFS; i++)
        if (g_confs[i] == c)
            g_confs[i] = NULL;
    g_gen++;
    for (i = 0; i < c->count; i++)
        free_member(c->members[i]);
    free(c);
    pthread_mutex_unlock(&g_lock);
}

void *add_member(void *conf_handle, uint32_t local_address)
{
    conference *c = conf_handle;
    member *m;
    int i, n;
    pthread_mutex_lock(&g_lock);
    if (c->count >= MAX_MEMBERS) {
        pthread_mutex_unlock(&g_lock);
        return NULL;
    }
    m = calloc(1, sizeof(member));
    m->conf = c;
    if (!open_channel(&m->input, local_address)) {
        free(m);
        pthread_mutex_unlock(&g_lock);
        return NULL;
    }
    /* one output for each member already there, in their order; each of them gets one for the newcomer */
    n = c->count;
    for (i = 0; i < n; i++) {
        if (!new_output(m, c->members[i]) || !new_output(c->members[i], m)) {
            int j;
            for (j = 0; j < n; j++) {
                member *o = c->members[j];
                if (o->nout > 0 && o->outs[o->nout - 1]->carries == m) {
                    close(o->outs[--o->nout]->fd);
                    free(o->outs[o->nout]);
                }
            }
            free_member(m);
            g_gen++;
            pthread_mutex_unlock(&g_lock);
            return NULL;
        }
    }
    c->members[c->count++] = m;
    g_gen++;
    pthread_mutex_unlock(&g_lock);
    return m;
}

void remove_member(void *conf_handle, void *member_handle)
{
    conference *c = conf_handle;
    member *m = member_handle;
    int i, j, k;
    pthread_mutex_lock(&g_lock);
    g_gen++;
    for (i = 0; i < c->count; i++) {
        member *o = c->members[i];
        if (o == m) {
            memmove(&c->members[i], &c->members[i + 1], (c->count - i - 1) * sizeof(member *));
            c->count--;
            i--;
            continue;
        }
        for (j = 0; j < o->nout; j++) {
            if (o->outs[j]->carries == m) {
                close(o->outs[j]->fd);
                free(o->outs[j]);
                memmove(&o->outs[j], &o->outs[j + 1], (o->nout - j - 1) * sizeof(channel *));
                o->nout--;
                j--;
            }
        }
        for (k = 0; k < o->nhidden; k++)
            if (o->hidden[k] == m)
                o->hidden[k--] = o->hidden[--o->nhidden];
    }
    free_member(m);
    pthread_mutex_unlock(&g_lock);
}

void set_visible(void *conf_handle, void *member1, void *member2, int visible)
{
    member *viewer = member1, *other = member2;
    int k;
    (void)conf_handle;
    pthread_mutex_lock(&g_lock);
    for (k = 0; k < viewer->nhidden; k++)
        if (viewer->hidden[k] == other)
            viewer->hidden[k--] = viewer->hidden[--viewer->nhidden];
    if (!visible && viewer->nhidden < MAX_MEMBERS)
        viewer->hidden[viewer->nhidden++] = other;
    pthread_mutex_unlock(&g_lock);
}

int get_input_channel_address(void *member_handle, uint32_t *addr, uint16_t *port)
{
    member *m = member_handle;
    pthread_mutex_lock(&g_lock);
    *addr = m->input.addr;
    *port = m->input.port;
    pthread_mutex_unlock(&g_lock);
    return 1;
}

uint32_t get_output_channel_count(void *member_handle)
{
    member *m = member_handle;
    uint32_t n;
    pthread_mutex_lock(&g_lock);
    n = m->nout;
    pthread_mutex_unlock(&g_lock);
    return n;
}

int get_output_channel_address(void *member_handle, uint32_t index, uint32_t *addr, uint16_t *port)
{
    member *m = member_handle;
    int ok = 0;
    pthread_mutex_lock(&g_lock);
    if (index < (uint32_t)m->nout) {
        *addr = m->outs[index]->addr;
        *port = m->outs[index]->port;
        ok = 1;
    }
    pthread_mutex_unlock(&g_lock);
    return ok;
}
