/* TSIL_CVTSHM_API.c: stand-in for TSIL_CVTSHM_API.dll (wrapper: CVT.cs), written for this project.
 * The current value table lives in POSIX shared memory "/TSIL_CVTSHM_API.<namespace>.<name>"
 * (namespace Local or Global), laid out as tsil_common.h says; one table is open at a time. The DAS
 * message calls send to the message log service on this machine (TSIL_MSGLOG_API.c). */
#include "tsil_common.h"

#include <errno.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

static char log_tag[TSIL_NAME] = "TSIL_CVTSHM_API";
static int debug;
static int error_code;
static int last_error;
static int global_ns;
static tsil_cvt_head *table;
static int table_size;
static int read_only;
static char das_source[TSIL_NAME];
static int das_open;

static int fail(int code) { last_error = code; return TSIL_ERROR; }

static void trace(const char *what, const char *name)
{
    char line[TSIL_TEXT];
    if (!debug) return;
    snprintf(line, sizeof line, "%s %s", what, name);
    tsil_log(log_tag, "DEBUG", line);
}

static void shm_name(char *out, const char *name)
{
    char n[TSIL_NAME];
    tsil_cstr(n, sizeof n, name ? name : "TSIL_CVT", -1);
    snprintf(out, TSIL_NAME + 32, TSIL_CVT_SHM, global_ns ? "Global" : "Local", n);
}

int tsil_cvt_shmem_get_last_error(void) { return last_error; }

void tsil_cvt_shmem_define_evt_log(const char *lpLOGTag) { tsil_cstr(log_tag, sizeof log_tag, lpLOGTag, -1); }

int tsil_cvt_shmem_log_it(const char *m) { return tsil_log_message(log_tag, "INFO", m); }
int tsil_cvt_shmem_log_error(const char *m) { return tsil_log_message(log_tag, "ERROR", m); }
int tsil_cvt_shmem_log_warning(const char *m) { return tsil_log_message(log_tag, "WARNING", m); }
void tsil_cvt_shmem_log_debug(int b) { debug = b; }

int tsil_cvt_shmem_set_error_code(int code) { error_code = code; return TSIL_SUCCESS; }
int tsil_cvt_shmem_last_error(void) { return error_code; }

void tsil_cvt_shmem_use_global_namespace(void) { global_ns = 1; }
void tsil_cvt_shmem_use_local_namespace(void) { global_ns = 0; }

int tsil_cvt_shmem_is_open(void) { return table != NULL; }

int tsil_cvt_shmem_close(void)
{
    if (!table) return fail(EBADF);
    tsil_shm_close(table, table_size);
    table = NULL;
    return TSIL_SUCCESS;
}

int tsil_cvt_shmem_initialize(const char *name, int maxCHANNELcount, int numHEADERitems)
{
    char n[TSIL_NAME + 32];
    if (maxCHANNELcount < 1 || numHEADERitems < 0) return fail(EINVAL);
    if (table) tsil_cvt_shmem_close();
    shm_name(n, name);
    table_size = TSIL_CVT_SIZE(maxCHANNELcount, numHEADERitems);
    if (!(table = tsil_shm_create(n, table_size))) return fail(errno);
    table->max_channels = maxCHANNELcount;
    table->header_items = numHEADERitems;
    read_only = 0;
    trace("created", n);
    return TSIL_SUCCESS;
}

static int open_table(const char *name, int ro)
{
    char n[TSIL_NAME + 32];
    tsil_cvt_head *h;
    int size;
    shm_name(n, name);
    if (!(h = tsil_shm_open(n, ro, sizeof *table, &size))) return fail(errno);
    if (table) tsil_cvt_shmem_close();
    table = h;
    table_size = size;
    read_only = ro;
    trace("opened", n);
    return TSIL_SUCCESS;
}

int tsil_cvt_shmem_open(const char *name) { return open_table(name, 0); }
int tsil_cvt_shmem_open_read_only(const char *name) { return open_table(name, 1); }

static int writable(void)
{
    if (!table || read_only) { fail(table ? EACCES : EBADF); return 0; }
    return 1;
}

int tsil_cvt_shmem_size(void) { return table ? table_size : fail(EBADF); }
int tsil_cvt_shmem_max_channel_count(void) { return table ? table->max_channels : fail(EBADF); }

int tsil_cvt_shmem_clear(void)
{
    if (!writable()) return TSIL_ERROR;
    memset(TSIL_CVT_VALUES(table), 0, table->max_channels * sizeof(float));
    return TSIL_SUCCESS;
}

/* tag id 0 ("kickoff") takes the first free channel, another id that channel */
int tsil_cvt_shmem_add_channel(int theTAGid, const char *name, const char *units)
{
    tsil_cvt_chan *c;
    int i = theTAGid;
    if (!writable()) return TSIL_ERROR;
    c = TSIL_CVT_CHAN(table);
    if (i == 0)
        while (i < table->max_channels && c[i].used) i++;
    if (i < 0 || i >= table->max_channels) return fail(ENOSPC);
    c[i].used = 1;
    tsil_cstr(c[i].name, sizeof c[i].name, name, -1);
    tsil_cstr(c[i].units, sizeof c[i].units, units, -1);
    trace("channel", c[i].name);
    return i;
}

int tsil_cvt_shmem_write_data_buffer(const float *data, int items)
{
    if (!writable()) return TSIL_ERROR;
    if (!data || items < 0 || items > table->max_channels) return fail(EINVAL);
    memcpy(TSIL_CVT_VALUES(table), data, items * sizeof(float));
    return TSIL_SUCCESS;
}

int tsil_cvt_shmem_bump_buffer_id_value(void) { return writable() ? ++table->buffer_id : TSIL_ERROR; }
int tsil_cvt_shmem_bump_alive_cntr(void) { return writable() ? ++table->alive_cntr : TSIL_ERROR; }
int tsil_cvt_shmem_buffer_id(void) { return table ? table->buffer_id : fail(EBADF); }
int tsil_cvt_shmem_alive_cntr(void) { return table ? table->alive_cntr : fail(EBADF); }

/* the channels up to the last one used */
int tsil_cvt_shmem_tag_list_length(void)
{
    int n;
    if (!table) return fail(EBADF);
    for (n = table->max_channels; n > 0 && !TSIL_CVT_CHAN(table)[n - 1].used; n--) ;
    return n;
}

int tsil_cvt_shmem_get_tag_name(int index, char *out)
{
    if (!table) return fail(EBADF);
    if (index < 0 || index >= table->max_channels || !TSIL_CVT_CHAN(table)[index].used) return fail(ERANGE);
    return tsil_copy_out(out, TSIL_NAME, TSIL_CVT_CHAN(table)[index].name);
}

int tsil_cvt_shmem_real_time_buffer(float *out, int items)
{
    if (!table) return fail(EBADF);
    if (!out || items < 0) return fail(EINVAL);
    if (items > table->max_channels) items = table->max_channels;
    memcpy(out, TSIL_CVT_VALUES(table), items * sizeof(float));
    return items;
}

int tsil_cvt_das_message_open(const char *source)
{
    tsil_cstr(das_source, sizeof das_source, source, -1);
    if (!das_source[0]) return fail(EINVAL);
    das_open = 1;
    return TSIL_SUCCESS;
}

int tsil_cvt_das_message_close(void)
{
    if (!das_open) return fail(EBADF);
    das_open = 0;
    return TSIL_SUCCESS;
}

static int das_send(int severity, const char *message, int code)
{
    char node[TSIL_NAME] = "", text[TSIL_TEXT], buf[TSIL_SLOTSIZE];
    struct sockaddr_in sa;
    if (!das_open) return fail(EBADF);
    gethostname(node, sizeof node - 1);
    tsil_cstr(text, sizeof text, message, -1);
    tsil_loopback("127.0.0.1", TSIL_MSGLOG_PORT, &sa);
    if (tsil_udp_send(&sa, buf, tsil_msg_encode(buf, node, das_source, severity, code, text)) != TSIL_SUCCESS)
        return fail(errno);
    return TSIL_SUCCESS;
}

int tsil_cvt_das_message_log_info_to_Das(const char *m, int code) { return das_send(TSIL_SEV_INFO, m, code); }
int tsil_cvt_das_message_log_warning_to_Das(const char *m, int code) { return das_send(TSIL_SEV_WARNING, m, code); }
int tsil_cvt_das_message_log_error_to_Das(const char *m, int code) { return das_send(TSIL_SEV_ERROR, m, code); }
int tsil_cvt_das_message_log_debug_to_Das(const char *m, int code) { return das_send(TSIL_SEV_DEBUG, m, code); }
