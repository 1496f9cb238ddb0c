/* TSIL_PROXY_API.c: stand-in for TSIL_PROXY_API.dll (wrapper: PROXY_API.cs), written for this
 * project; the proxy service is not rebuilt beyond this. A writer sends its tag list ("name=value"
 * lines) over UDP to the service at 127.0.0.1 and its port (47101 unless set); the running service
 * queues each list in POSIX shared memory "/TSIL_PROXY_API.queue", with its heartbeat, appends it
 * to TSIL_PROXY_API.log in the tsil32 or tsil64 folder and raises the named event (a POSIX
 * semaphore "/TSIL_PROXY_API.event") when one was created; readers take the lists from the queue. */
#include "tsil_common.h"

#include <fcntl.h>
#include <semaphore.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define EVENT "/TSIL_PROXY_API.event"
#define MAX_TAGS 256
typedef struct { char name[64]; float value; int has_value; } tag;

static void on_queued(const char *buf, int len);
static tsil_svc_api api = { .svc = { "/TSIL_PROXY_API.queue", "TSIL_PROXY_API", 47101, .on_queued = on_queued },
                            .writer_port = 47101 };
static tag writer_tags[MAX_TAGS], reader_tags[MAX_TAGS];
static int writer_count, reader_count;

void tsil_proxy_set_log_debug(int b) { api.log_debug = b; }
void tsil_proxy_set_deep_debug(int b) { api.deep_debug = b; }
void tsil_proxy_set_console_debug(int b) { api.console_debug = b; }
int tsil_proxy_get_process_id(void) { return (int)getpid(); }
void tsil_proxy_use_tsil32_paths(void) { api.bits = 32; }
void tsil_proxy_use_tsil64_paths(void) { api.bits = 64; }

/* prints and logs a list, queues it, then raises the event */
static void on_queued(const char *buf, int len)
{
    char line[TSIL_SLOTSIZE + 1];
    sem_t *event = sem_open(EVENT, 0);
    int i;
    for (i = 0; i < len; i++) line[i] = buf[i] == '\n' ? ' ' : buf[i];
    line[len] = 0;
    tsil_keep(&api, line);
    tsil_queue_push(api.svc.q, buf, len);
    if (event != SEM_FAILED) { sem_post(event); sem_close(event); }
}

int tsil_proxy_service_set_port(int port) { return tsil_set_port(&api, 0, port); }
int tsil_proxy_service_start(void) { return tsil_run_service(&api, 1); }

/* the service's queue and event go with it */
int tsil_proxy_service_stop(void)
{
    sem_unlink(EVENT);
    return tsil_run_service(&api, 0);
}

int tsil_proxy_service_clear_heartbeat(void) { return tsil_heartbeat(&api, 0); }
int tsil_proxy_service_bump_heartbeat(void) { return tsil_heartbeat(&api, 1); }

int tsil_proxy_create_event(void)
{
    sem_t *event;
    sem_unlink(EVENT);
    if ((event = sem_open(EVENT, O_CREAT | O_EXCL, 0666, 0)) == SEM_FAILED) return TSIL_ERROR;
    sem_close(event);
    return TSIL_SUCCESS;
}

int tsil_proxy_open_event(void)
{
    sem_t *event = sem_open(EVENT, 0);
    if (event == SEM_FAILED) return TSIL_ERROR;
    sem_close(event);
    return TSIL_SUCCESS;
}

int tsil_proxy_writer_set_port(int port) { return tsil_set_port(&api, 1, port); }
int tsil_proxy_writer_open(const char *host) { return tsil_writer_open(&api, host); }
int tsil_proxy_writer_close(void) { return tsil_writer_close(&api); }

int tsil_proxy_writer_clear_tag_list(void) { writer_count = 0; return TSIL_SUCCESS; }

static int add_tag(const char *name, float value, int has_value)
{
    if (writer_count == MAX_TAGS) return TSIL_ERROR;
    tsil_cstr(writer_tags[writer_count].name, 64, name, -1);
    writer_tags[writer_count].value = value;
    writer_tags[writer_count++].has_value = has_value;
    return TSIL_SUCCESS;
}

int tsil_proxy_writer_add_tag_name(const char *name) { return add_tag(name, 0, 0); }
int tsil_proxy_writer_add_tag(const char *name, float value) { return add_tag(name, value, 1); }

/* gives the values, in order, to the names that have none yet */
int tsil_proxy_writer_add_tag_values(int count, const float *values)
{
    int i, n = 0;
    if (count < 0 || (count && !values)) return TSIL_ERROR;
    for (i = 0; i < writer_count && n < count; i++)
        if (!writer_tags[i].has_value) { writer_tags[i].value = values[n++]; writer_tags[i].has_value = 1; }
    return n == count ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsil_proxy_writer_send_message(void)
{
    char buf[TSIL_SLOTSIZE];
    int i, n = 0;
    for (i = 0; i < writer_count && n < TSIL_SLOTSIZE - 100; i++)
        n += snprintf(buf + n, sizeof buf - n, "%s=%.9g\n", writer_tags[i].name, writer_tags[i].value);
    return tsil_writer_send(&api, buf, n);
}

int tsil_proxy_reader_open(void) { return tsil_reader_open(&api); }
int tsil_proxy_reader_clear(void) { return tsil_reader_clear(&api); }
int tsil_proxy_reader_get_heartbeat(void) { return tsil_reader_heartbeat(&api); }
int tsil_proxy_reader_start(void) { return tsil_reader_start(&api, 1); }
int tsil_proxy_reader_stop(void) { return tsil_reader_start(&api, 0); }
int tsil_proxy_reader_available(void) { return tsil_reader_available(&api); }

int tsil_proxy_reader_get_message(void)
{
    char buf[TSIL_SLOTSIZE + 1], *line, *eq, *save;
    if (tsil_reader_take(&api, buf) < 0) return TSIL_ERROR;
    reader_count = 0;
    for (line = strtok_r(buf, "\n", &save); line && reader_count < MAX_TAGS; line = strtok_r(NULL, "\n", &save)) {
        if (!(eq = strrchr(line, '='))) continue;
        *eq = 0;
        tsil_cstr(reader_tags[reader_count].name, 64, line, -1);
        reader_tags[reader_count++].value = strtof(eq + 1, NULL);
    }
    return TSIL_SUCCESS;
}

int tsil_proxy_reader_tag_list_length(void) { return reader_count; }

int tsil_proxy_reader_get_tag_name(int index, char *out)
{
    if (index < 0 || index >= reader_count) return TSIL_ERROR;
    return tsil_copy_out(out, TSIL_TEXT, reader_tags[index].name);
}

int tsil_proxy_reader_get_tag_value(int index, float *out)
{
    if (!out || index < 0 || index >= reader_count) return TSIL_ERROR;
    out[0] = reader_tags[index].value;
    return TSIL_SUCCESS;
}
