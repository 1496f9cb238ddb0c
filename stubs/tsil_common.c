/* tsil_common.c: code that the native stand-ins in stubs/ share (see tsil_common.h). It is a
 * stand-in written for this project and is built into each stand-in library. */
#include "tsil_common.h"

#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <unistd.h>

void tsil_cstr(char *dst, int dstsize, const void *src, int maxlen)
{
    int n = 0;
    const char *s = src;
    if (maxlen < 0 || maxlen > dstsize - 1) maxlen = dstsize - 1;
    while (s && n < maxlen && s[n]) { dst[n] = s[n]; n++; }
    dst[n] = 0;
}

int tsil_copy_out(void *dst, int dstsize, const char *src)
{
    int n = src ? (int)strlen(src) : 0;
    if (!dst || n < 1) return TSIL_ERROR;
    if (n > dstsize - 1) n = dstsize - 1;
    memcpy(dst, src, n);
    ((char *)dst)[n] = 0;
    return n;
}

void tsil_log(const char *tag, const char *severity, const char *text)
{
    printf("[%s] %s: %s\n", tag, severity, text);
    fflush(stdout);
}

int tsil_log_message(const char *tag, const char *severity, const void *message)
{
    char text[TSIL_TEXT];
    tsil_cstr(text, sizeof text, message, -1);
    tsil_log(tag, severity, text);
    return TSIL_SUCCESS;
}

void *tsil_shm_create(const char *name, int size)
{
    void *p;
    int fd;
    if (size < 1) { errno = EINVAL; return NULL; }
    shm_unlink(name);
    fd = shm_open(name, O_RDWR | O_CREAT | O_EXCL, 0666);
    if (fd < 0) return NULL;
    if (ftruncate(fd, size) != 0) { close(fd); return NULL; }
    p = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    return p == MAP_FAILED ? NULL : p;
}

void *tsil_shm_open(const char *name, int readonly, int need, int *size)
{
    struct stat st;
    void *p;
    int fd = shm_open(name, readonly ? O_RDONLY : O_RDWR, 0);
    if (fd < 0) return NULL;
    if (fstat(fd, &st) != 0 || st.st_size < 1) { close(fd); errno = ENOENT; return NULL; }
    if (st.st_size < need) { close(fd); errno = ERANGE; return NULL; }
    p = mmap(NULL, st.st_size, readonly ? PROT_READ : PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    if (p == MAP_FAILED) return NULL;
    *size = (int)st.st_size;
    return p;
}

void tsil_shm_close(void *p, int size)
{
    if (p) munmap(p, size);
}

int tsil_shm_remove(const char *name)
{
    return shm_unlink(name) == 0 ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsil_loopback(const char *host, int port, struct sockaddr_in *sa)
{
    memset(sa, 0, sizeof *sa);
    sa->sin_family = AF_INET;
    sa->sin_port = htons((unsigned short)port);
    if (!host || port < 1 || port > 65535) return TSIL_ERROR;
    if (strcmp(host, "localhost") == 0) host = "127.0.0.1";
    if (inet_pton(AF_INET, host, &sa->sin_addr) != 1) return TSIL_ERROR;
    return (ntohl(sa->sin_addr.s_addr) >> 24) == 127 ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsil_udp_send(const struct sockaddr_in *sa, const char *buf, int len)
{
    int fd = socket(AF_INET, SOCK_DGRAM, 0), n;
    if (fd < 0) return TSIL_ERROR;
    n = (int)sendto(fd, buf, len, 0, (const struct sockaddr *)sa, sizeof *sa);
    close(fd);
    return n == len ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsil_queue_push(tsil_queue *q, const char *buf, int len)
{
    int slot;
    if (len > TSIL_SLOTSIZE) len = TSIL_SLOTSIZE;
    pthread_mutex_lock(&q->lock);
    if (q->count == TSIL_SLOTS) { q->head = (q->head + 1) % TSIL_SLOTS; q->count--; }   /* drop the oldest */
    slot = (q->head + q->count) % TSIL_SLOTS;
    memcpy(q->data[slot], buf, len);
    q->len[slot] = len;
    q->count++;
    pthread_mutex_unlock(&q->lock);
    return TSIL_SUCCESS;
}

int tsil_queue_pop(tsil_queue *q, char *buf)
{
    int len = TSIL_ERROR;
    pthread_mutex_lock(&q->lock);
    if (q->count > 0) {
        len = q->len[q->head];
        memcpy(buf, q->data[q->head], len);
        buf[len] = 0;
        q->head = (q->head + 1) % TSIL_SLOTS;
        q->count--;
    }
    pthread_mutex_unlock(&q->lock);
    return len;
}

int tsil_queue_available(tsil_queue *q)
{
    int n;
    pthread_mutex_lock(&q->lock);
    n = q->count;
    pthread_mutex_unlock(&q->lock);
    return n;
}

void tsil_queue_clear(tsil_queue *q)
{
    pthread_mutex_lock(&q->lock);
    q->head = q->count = 0;
    pthread_mutex_unlock(&q->lock);
}

static void *tsil_service_loop(void *arg)
{
    tsil_service *s = arg;
    static char buf[TSIL_SLOTSIZE + 1];
    while (s->running) {
        int n = (int)recv(s->fd, buf, TSIL_SLOTSIZE, 0);
        if (n < 0) continue;                    /* the receive time-out lets stop be seen */
        buf[n] = 0;
        if (s->on_queued) s->on_queued(buf, n);     /* it queues the datagram itself */
        else tsil_queue_push(s->q, buf, n);
    }
    return NULL;
}

int tsil_service_start(tsil_service *s)
{
    struct sockaddr_in sa;
    struct timeval tv = { 0, 100000 };
    pthread_mutexattr_t attr;
    if (s->running || tsil_loopback("127.0.0.1", s->port, &sa) != TSIL_SUCCESS) return TSIL_ERROR;
    s->fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (s->fd < 0) return TSIL_ERROR;
    setsockopt(s->fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    if (bind(s->fd, (struct sockaddr *)&sa, sizeof sa) != 0
        || !(s->q = tsil_shm_create(s->qname, sizeof(tsil_queue)))) {
        close(s->fd);
        return TSIL_ERROR;
    }
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_setpshared(&attr, PTHREAD_PROCESS_SHARED);
    pthread_mutex_init(&s->q->lock, &attr);
    s->running = 1;
    pthread_create(&s->thread, NULL, tsil_service_loop, s);
    return TSIL_SUCCESS;
}

int tsil_service_stop(tsil_service *s)
{
    if (!s->running) return TSIL_ERROR;
    s->running = 0;
    pthread_join(s->thread, NULL);
    close(s->fd);
    tsil_shm_close(s->q, sizeof(tsil_queue));
    s->q = NULL;
    return tsil_shm_remove(s->qname);
}

void tsil_trace(tsil_svc_api *a, int deep, const char *what, int n)
{
    char line[TSIL_TEXT];
    if (!(deep ? a->deep_debug : a->log_debug)) return;
    snprintf(line, sizeof line, "%s %d", what, n);
    tsil_log(a->svc.tag, "DEBUG", line);
}

void tsil_keep(tsil_svc_api *a, const char *line)
{
    char path[TSIL_TEXT];
    const char *tmp = getenv("TMPDIR");
    FILE *f;
    if (a->console_debug) tsil_log(a->svc.tag, "QUEUED", line);
    snprintf(path, sizeof path, "%s/tsil%d", tmp && tmp[0] ? tmp : "/tmp", a->bits == 32 ? 32 : 64);
    mkdir(path, 0777);
    snprintf(path + strlen(path), sizeof path - strlen(path), "/%s.log", a->svc.tag);
    if ((f = fopen(path, "a"))) { fprintf(f, "%s\n", line); fclose(f); }
}

/* the service's port (not while it runs), or the writer's */
int tsil_set_port(tsil_svc_api *a, int writer, int port)
{
    if (port < 1 || port > 65535 || (!writer && a->svc.running)) return TSIL_ERROR;
    *(writer ? &a->writer_port : &a->svc.port) = port;
    return TSIL_SUCCESS;
}

int tsil_run_service(tsil_svc_api *a, int start)
{
    tsil_trace(a, 0, start ? "service start on port" : "service stop on port", a->svc.port);
    return start ? tsil_service_start(&a->svc) : tsil_service_stop(&a->svc);
}

int tsil_writer_open(tsil_svc_api *a, const void *host)
{
    char h[TSIL_NAME];
    tsil_cstr(h, sizeof h, host, -1);
    a->writer_open = tsil_loopback(h, a->writer_port, &a->writer_addr) == TSIL_SUCCESS;
    tsil_trace(a, 0, "writer open to port", a->writer_port);
    return a->writer_open ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsil_writer_close(tsil_svc_api *a)
{
    if (!a->writer_open) return TSIL_ERROR;
    a->writer_open = 0;
    return TSIL_SUCCESS;
}

int tsil_writer_send(tsil_svc_api *a, const char *buf, int len)
{
    if (!a->writer_open) return TSIL_ERROR;
    tsil_trace(a, 1, "send bytes", len);
    return tsil_udp_send(&a->writer_addr, buf, len);
}

int tsil_heartbeat(tsil_svc_api *a, int bump)
{
    tsil_queue *q = a->svc.q;
    if (!q) return TSIL_ERROR;
    if (bump) return ++q->heartbeat;
    q->heartbeat = 0;
    return TSIL_SUCCESS;
}

int tsil_reader_open(tsil_svc_api *a)
{
    int size;
    tsil_queue *q = tsil_shm_open(a->svc.qname, 0, sizeof(tsil_queue), &size);
    if (!q) return TSIL_ERROR;
    if (a->reader) tsil_shm_close(a->reader, sizeof(tsil_queue));
    a->reader = q;
    a->started = 0;
    return TSIL_SUCCESS;
}

int tsil_reader_clear(tsil_svc_api *a)
{
    if (!a->reader) return TSIL_ERROR;
    tsil_queue_clear(a->reader);
    return TSIL_SUCCESS;
}

int tsil_reader_start(tsil_svc_api *a, int start)
{
    if (!a->reader) return TSIL_ERROR;
    a->started = start;
    return TSIL_SUCCESS;
}

int tsil_reader_available(tsil_svc_api *a) { return a->reader ? tsil_queue_available(a->reader) : TSIL_ERROR; }
int tsil_reader_heartbeat(tsil_svc_api *a) { return a->reader ? a->reader->heartbeat : TSIL_ERROR; }

int tsil_reader_take(tsil_svc_api *a, char *buf)
{
    int n = a->reader && a->started ? tsil_queue_pop(a->reader, buf) : TSIL_ERROR;
    tsil_trace(a, 1, "took bytes", n);
    return n;
}

int tsil_msg_encode(char *buf, const char *node, const char *source, int severity, int code, const char *text)
{
    return snprintf(buf, TSIL_SLOTSIZE, "%s\n%s\n%d\n%d\n%s", node, source, severity, code, text);
}

int tsil_msg_decode(const char *buf, tsil_msg *m)
{
    const char *p = buf, *e;
    char num[32];
    char *fields[2] = { m->node, m->source };
    int i;
    memset(m, 0, sizeof *m);
    for (i = 0; i < 4; i++) {
        if (!(e = strchr(p, '\n'))) return TSIL_ERROR;
        if (i < 2) tsil_cstr(fields[i], TSIL_NAME, p, (int)(e - p));
        else { tsil_cstr(num, sizeof num, p, (int)(e - p)); *(i == 2 ? &m->severity : &m->code) = atoi(num); }
        p = e + 1;
    }
    tsil_cstr(m->text, TSIL_TEXT, p, -1);
    return TSIL_SUCCESS;
}
