/* TSIL_MSGLOG_API.c: stand-in for TSIL_MSGLOG_API.dll (wrapper: MSGLOG_API.cs), written for this
 * project; the message log service is not rebuilt beyond this. A writer sends each message over
 * UDP to the service at 127.0.0.1 and its port (47100 unless set); the running service queues what
 * arrives in POSIX shared memory "/TSIL_MSGLOG_API.queue", with its heartbeat, and appends it to
 * TSIL_MSGLOG_API.log in the tsil32 or tsil64 folder; readers take messages from that queue. */
#include "tsil_common.h"

#include <stdio.h>
#include <unistd.h>

static void on_queued(const char *buf, int len);
static tsil_svc_api api = { .svc = { TSIL_MSGLOG_QUEUE, "TSIL_MSGLOG_API", TSIL_MSGLOG_PORT, .on_queued = on_queued },
                            .writer_port = TSIL_MSGLOG_PORT };
static char writer_node[TSIL_NAME], writer_source[TSIL_NAME];
static int return_mode, return_code;
static tsil_msg current;

void tsil_msglog_set_log_debug(int b) { api.log_debug = b; }
void tsil_msglog_set_deep_debug(int b) { api.deep_debug = b; }
void tsil_msglog_set_console_debug(int b) { api.console_debug = b; }
int tsil_msglog_get_process_id(void) { return (int)getpid(); }
void tsil_msglog_use_tsil32_paths(void) { api.bits = 32; }
void tsil_msglog_use_tsil64_paths(void) { api.bits = 64; }

/* prints and logs a message, then queues it */
static void on_queued(const char *buf, int len)
{
    tsil_msg m;
    char line[TSIL_SLOTSIZE];
    if (tsil_msg_decode(buf, &m) != TSIL_SUCCESS) return;
    snprintf(line, sizeof line, "%s %s severity %d code %d: %.4000s", m.node, m.source, m.severity, m.code, m.text);
    tsil_keep(&api, line);
    tsil_queue_push(api.svc.q, buf, len);
}

int tsil_msglog_service_set_port(int port) { return tsil_set_port(&api, 0, port); }
int tsil_msglog_service_start(void) { return tsil_run_service(&api, 1); }
int tsil_msglog_service_stop(void) { return tsil_run_service(&api, 0); }
int tsil_msglog_service_clear_heartbeat(void) { return tsil_heartbeat(&api, 0); }
int tsil_msglog_service_bump_heartbeat(void) { return tsil_heartbeat(&api, 1); }

int tsil_msglog_writer_set_port(int port) { return tsil_set_port(&api, 1, port); }

int tsil_msglog_writer_set_node(const char *node) { tsil_cstr(writer_node, sizeof writer_node, node, -1); return TSIL_SUCCESS; }
int tsil_msglog_writer_set_source(const char *source) { tsil_cstr(writer_source, sizeof writer_source, source, -1); return TSIL_SUCCESS; }

/* return mode 0: a send answers Success; another mode: it answers the return code */
int tsil_msglog_writer_set_return_mode(int mode) { return_mode = mode; return TSIL_SUCCESS; }
int tsil_msglog_writer_set_return_code(int code) { return_code = code; return TSIL_SUCCESS; }

int tsil_msglog_writer_open(const char *host, const char *node, const char *source)
{
    tsil_msglog_writer_set_node(node);
    tsil_msglog_writer_set_source(source);
    return tsil_writer_open(&api, host);
}

int tsil_msglog_writer_close(void) { return tsil_writer_close(&api); }

int tsil_msglog_writer_severity_DEBUG(void) { return TSIL_SEV_DEBUG; }
int tsil_msglog_writer_severity_INFO(void) { return TSIL_SEV_INFO; }
int tsil_msglog_writer_severity_WARNING(void) { return TSIL_SEV_WARNING; }
int tsil_msglog_writer_severity_ERROR(void) { return TSIL_SEV_ERROR; }

int tsil_msglog_writer_send_message(int severity, int code, const char *message)
{
    char text[TSIL_TEXT], buf[TSIL_SLOTSIZE];
    tsil_cstr(text, sizeof text, message, -1);
    if (tsil_writer_send(&api, buf, tsil_msg_encode(buf, writer_node, writer_source, severity, code, text)) != TSIL_SUCCESS)
        return TSIL_ERROR;
    return return_mode ? return_code : TSIL_SUCCESS;
}

int tsil_msglog_reader_open(void) { return tsil_reader_open(&api); }
int tsil_msglog_reader_clear(void) { return tsil_reader_clear(&api); }
int tsil_msglog_reader_get_heartbeat(void) { return tsil_reader_heartbeat(&api); }
int tsil_msglog_reader_start(void) { return tsil_reader_start(&api, 1); }
int tsil_msglog_reader_stop(void) { return tsil_reader_start(&api, 0); }
int tsil_msglog_reader_available(void) { return tsil_reader_available(&api); }

int tsil_msglog_reader_get_message(void)
{
    char buf[TSIL_SLOTSIZE + 1];
    if (tsil_reader_take(&api, buf) < 0) return TSIL_ERROR;
    return tsil_msg_decode(buf, &current);
}

int tsil_msglog_reader_node(char *out) { return tsil_copy_out(out, TSIL_TEXT, current.node); }
int tsil_msglog_reader_source(char *out) { return tsil_copy_out(out, TSIL_TEXT, current.source); }
int tsil_msglog_reader_text(char *out) { return tsil_copy_out(out, TSIL_TEXT, current.text); }
int tsil_msglog_reader_severity(void) { return current.severity; }
int tsil_msglog_reader_code(void) { return current.code; }
