/* tsil_common.h: what the native stand-ins in stubs/ share. These are stand-ins written for
 * this project, not the system's own libraries: named shared memory, text in and out, log lines,
 * loopback UDP, the service queue that the message log and the proxy keep, and the layouts that
 * one stand-in writes and another reads (the CVT table, the TSEND import table, the LRFM device). */
#ifndef TSIL_COMMON_H
#define TSIL_COMMON_H

#include <pthread.h>
#include <netinet/in.h>

#define TSIL_SUCCESS 0
#define TSIL_ERROR (-1)
#define TSIL_TEXT 4096                  /* text buffers of the wrappers */
#define TSIL_NAME 256                   /* CVT, TSEND and TSEND_IMPORT name buffers */

/* text: strings arrive as C strings, read no further than a call's length or the buffer;
 * copies go out bounded by the caller's buffer */
void tsil_cstr(char *dst, int dstsize, const void *src, int maxlen);
int tsil_copy_out(void *dst, int dstsize, const char *src);
void tsil_log(const char *tag, const char *severity, const char *text);
int tsil_log_message(const char *tag, const char *severity, const void *message);  /* as it arrives */

/* named shared memory: create replaces what was there; open maps what exists, when it holds at
 * least need bytes (its size back in *size) */
void *tsil_shm_create(const char *name, int size);
void *tsil_shm_open(const char *name, int readonly, int need, int *size);
void tsil_shm_close(void *p, int size);
int tsil_shm_remove(const char *name);

/* loopback only: "localhost" or an address in 127.0.0.0/8 */
int tsil_loopback(const char *host, int port, struct sockaddr_in *sa);
int tsil_udp_send(const struct sockaddr_in *sa, const char *buf, int len);

/* the service queue: datagrams kept oldest first in named shared memory, with the heartbeat */
#define TSIL_SLOTS 64
#define TSIL_SLOTSIZE 8192
typedef struct {
    pthread_mutex_t lock;
    int heartbeat;
    int head, count;
    int len[TSIL_SLOTS];
    char data[TSIL_SLOTS][TSIL_SLOTSIZE];
} tsil_queue;
int tsil_queue_push(tsil_queue *q, const char *buf, int len);
int tsil_queue_pop(tsil_queue *q, char *buf);        /* buf: TSIL_SLOTSIZE + 1 bytes */
int tsil_queue_available(tsil_queue *q);
void tsil_queue_clear(tsil_queue *q);

/* a service: listens for UDP on 127.0.0.1:port and queues what arrives, or hands it to on_queued */
typedef struct {
    const char *qname;
    const char *tag;
    int port;
    int fd;
    volatile int running;
    pthread_t thread;
    tsil_queue *q;
    void (*on_queued)(const char *buf, int len);
} tsil_service;
int tsil_service_start(tsil_service *s);
int tsil_service_stop(tsil_service *s);

/* what the message log and the proxy share: their service, trace switches, log file folder
 * (use_tsil32_paths/use_tsil64_paths: $TMPDIR or /tmp, then tsil32 or tsil64) and reader */
typedef struct {
    tsil_service svc;
    int log_debug, deep_debug, console_debug, bits;
    tsil_queue *reader;
    int started;
    int writer_port, writer_open;
    struct sockaddr_in writer_addr;
} tsil_svc_api;
int tsil_set_port(tsil_svc_api *a, int writer, int port);
int tsil_run_service(tsil_svc_api *a, int start);
int tsil_writer_open(tsil_svc_api *a, const void *host);
int tsil_writer_close(tsil_svc_api *a);
int tsil_writer_send(tsil_svc_api *a, const char *buf, int len);
void tsil_trace(tsil_svc_api *a, int deep, const char *what, int n);
void tsil_keep(tsil_svc_api *a, const char *line);
int tsil_heartbeat(tsil_svc_api *a, int bump);
int tsil_reader_open(tsil_svc_api *a);
int tsil_reader_clear(tsil_svc_api *a);
int tsil_reader_start(tsil_svc_api *a, int start);
int tsil_reader_available(tsil_svc_api *a);
int tsil_reader_heartbeat(tsil_svc_api *a);
int tsil_reader_take(tsil_svc_api *a, char *buf);     /* buf: TSIL_SLOTSIZE + 1 bytes */

/* the message log's wire and queue: node, source, severity, code and text, one per line */
#define TSIL_MSGLOG_QUEUE "/TSIL_MSGLOG_API.queue"
#define TSIL_MSGLOG_PORT 47100
enum { TSIL_SEV_DEBUG = 1, TSIL_SEV_INFO, TSIL_SEV_WARNING, TSIL_SEV_ERROR };
typedef struct { char node[TSIL_NAME]; char source[TSIL_NAME]; int severity; int code; char text[TSIL_TEXT]; } tsil_msg;
int tsil_msg_encode(char *buf, const char *node, const char *source, int severity, int code, const char *text);
int tsil_msg_decode(const char *buf, tsil_msg *m);

/* the CVT table: head, its header items (int32), then the channels, then their values */
#define TSIL_CVT_SHM "/TSIL_CVTSHM_API.%s.%s"   /* namespace, table name */
typedef struct { int max_channels; int header_items; int buffer_id; int alive_cntr; } tsil_cvt_head;
typedef struct { int used; char name[64]; char units[32]; } tsil_cvt_chan;
#define TSIL_CVT_SIZE(n, items) ((int)(sizeof(tsil_cvt_head) + (items) * sizeof(int) + (n) * (sizeof(tsil_cvt_chan) + sizeof(float))))
#define TSIL_CVT_CHAN(h) ((tsil_cvt_chan *)((int *)((h) + 1) + (h)->header_items))
#define TSIL_CVT_VALUES(h) ((float *)(TSIL_CVT_CHAN(h) + (h)->max_channels))

/* the TSEND import service table */
#define TSIL_IMPORT_SHM "/TSEND_IMPORT_API.service"
#define TSIL_IMPORT_MAX 256
typedef struct {
    int version, sequence, status, count;
    char tag[TSIL_IMPORT_MAX][64];
    float value[TSIL_IMPORT_MAX];
} tsil_import_table;

/* the LRFM device's memory */
#define TSIL_LRFM_SHM "/TSIL_LRFM_API.device"

#endif
