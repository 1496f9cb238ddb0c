/* TSIL_CLIENT_API.c: stand-in for TSIL_CLIENT_API.dll (wrapper: CLIENT.cs), written for this
 * project. It reads what the other stand-ins publish: the CVT table (local namespace) in
 * "/TSIL_CVTSHM_API.Local.<name>", the LRFM device in "/TSIL_LRFM_API.device" and the message log
 * queue in "/TSIL_MSGLOG_API.queue". Its configuration file: "table NAME" names the CVT table, and
 * each "long name = TSIL_TAG" line a tag; blank lines and # lines skipped. */
#include "tsil_common.h"

#include <poll.h>
#include <stdio.h>
#include <string.h>

#define MAX_TAGS 256
typedef struct { char long_name[128]; char tsil_name[64]; int channel; } tag;

static char config_file[TSIL_TEXT];
static char table_name[TSIL_NAME];
static tag configured[MAX_TAGS], tags[MAX_TAGS];
static int num_configured, num_tags, initialized;
static float values[MAX_TAGS];
static tsil_cvt_head *table;
static int table_size;
static void *rfm;
static int rfm_size;
static tsil_svc_api messages = { { TSIL_MSGLOG_QUEUE, "TSIL_CLIENT_API" } };
static int log_debug, debug_level;

static void trace(const char *what, const char *name)
{
    char line[TSIL_TEXT];
    if (!log_debug) return;
    snprintf(line, sizeof line, "%s %.3000s", what, name);
    tsil_log("TSIL_CLIENT_API", "DEBUG", line);
}

/* a null file name is refused, and forgets the one set before */
int tsil_api_set_startup_url(const char *url)
{
    tsil_cstr(config_file, sizeof config_file, url, -1);
    return url ? TSIL_SUCCESS : TSIL_ERROR;
}

static void trim(char *s)
{
    int n = (int)strlen(s), i = 0;
    while (n > 0 && (s[n - 1] == ' ' || s[n - 1] == '\t' || s[n - 1] == '\r' || s[n - 1] == '\n')) s[--n] = 0;
    while (s[i] == ' ' || s[i] == '\t') i++;
    memmove(s, s + i, n - i + 1);
}

int tsil_api_initialize(void)
{
    char line[512], *eq;
    FILE *f;
    initialized = num_configured = num_tags = 0;
    table_name[0] = 0;
    if (!config_file[0] || !(f = fopen(config_file, "r"))) return TSIL_ERROR;
    while (fgets(line, sizeof line, f) && num_configured < MAX_TAGS) {
        trim(line);
        if (!line[0] || line[0] == '#') continue;
        if ((eq = strchr(line, '='))) {
            *eq = 0;
            trim(line);
            trim(eq + 1);
            tsil_cstr(configured[num_configured].long_name, 128, line, -1);
            tsil_cstr(configured[num_configured++].tsil_name, 64, eq + 1, -1);
        } else if (strncmp(line, "table ", 6) == 0) {
            tsil_cstr(table_name, sizeof table_name, line + 6, -1);
            trim(table_name);
        }
    }
    fclose(f);
    trace("configured from", config_file);
    initialized = table_name[0] != 0;
    return initialized ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsil_api_open_shared_memory(void)
{
    char n[TSIL_NAME + 32];
    tsil_cvt_head *h;
    int size;
    if (!initialized) return TSIL_ERROR;
    snprintf(n, sizeof n, TSIL_CVT_SHM, "Local", table_name);
    if (!(h = tsil_shm_open(n, 1, sizeof *table, &size))) return TSIL_ERROR;
    tsil_shm_close(table, table_size);
    table = h;
    table_size = size;
    trace("opened", n);
    return TSIL_SUCCESS;
}

int tsil_api_open_local_rfm(void)
{
    int size;
    void *p = tsil_shm_open(TSIL_LRFM_SHM, 0, 1, &size);
    if (!p) return TSIL_ERROR;
    tsil_shm_close(rfm, rfm_size);
    rfm = p;
    rfm_size = size;
    return TSIL_SUCCESS;
}

int tsil_api_close_local_rfm(void)
{
    if (!rfm) return TSIL_ERROR;
    tsil_shm_close(rfm, rfm_size);
    rfm = NULL;
    return TSIL_SUCCESS;
}

int tsil_api_open_message_queue(void)
{
    if (tsil_reader_open(&messages) != TSIL_SUCCESS) return TSIL_ERROR;
    return tsil_reader_start(&messages, 1);
}

int tsil_api_close_tsil_resources(void)
{
    tsil_shm_close(table, table_size);
    table = NULL;
    tsil_api_close_local_rfm();
    tsil_shm_close(messages.reader, sizeof(tsil_queue));
    messages.reader = NULL;
    return TSIL_SUCCESS;
}

int tsil_api_startup(void)
{
    if (tsil_api_initialize() || tsil_api_open_shared_memory() || tsil_api_open_local_rfm() || tsil_api_open_message_queue())
        return TSIL_ERROR;
    return TSIL_SUCCESS;
}

int tsil_api_shutdown(void)
{
    tsil_api_close_tsil_resources();
    initialized = num_tags = 0;
    return TSIL_SUCCESS;
}

void tsil_api_set_log_debug(int b) { log_debug = b; }
int tsil_api_get_log_debug(void) { return log_debug; }
int tsil_api_set_debug_level(int level) { debug_level = level; return TSIL_SUCCESS; }
int tsil_api_debug_level(void) { return debug_level; }
int tsil_api_super_alive_counter(void) { return table ? table->alive_cntr : TSIL_ERROR; }

/* the configured tags that the table has, in the order configured */
int tsil_api_build_tag_list(void)
{
    int i, c;
    if (!table) return TSIL_ERROR;
    num_tags = 0;
    for (i = 0; i < num_configured; i++)
        for (c = 0; c < table->max_channels; c++)
            if (TSIL_CVT_CHAN(table)[c].used && strcmp(TSIL_CVT_CHAN(table)[c].name, configured[i].tsil_name) == 0) {
                tags[num_tags] = configured[i];
                tags[num_tags++].channel = c;
                break;
            }
    return num_tags;
}

int tsil_api_tag_list_length(void) { return num_tags; }

int tsil_api_get_long_tag_name(int i, char *out) { return i >= 0 && i < num_tags ? tsil_copy_out(out, TSIL_TEXT, tags[i].long_name) : TSIL_ERROR; }
int tsil_api_get_tsil_tag_name(int i, char *out) { return i >= 0 && i < num_tags ? tsil_copy_out(out, TSIL_TEXT, tags[i].tsil_name) : TSIL_ERROR; }

static int read_values(void)
{
    int i;
    if (!table) return TSIL_ERROR;
    for (i = 0; i < num_tags; i++) values[i] = TSIL_CVT_VALUES(table)[tags[i].channel];
    return TSIL_SUCCESS;
}

int tsil_api_get_real_time_values(int max, float *out)
{
    if (!out || max < 0 || read_values() != TSIL_SUCCESS) return TSIL_ERROR;
    if (max > num_tags) max = num_tags;
    memcpy(out, values, max * sizeof(float));
    return max;
}

int tsil_api_first_time_cycle(void) { return tsil_api_build_tag_list() < 0 ? TSIL_ERROR : read_values(); }
int tsil_api_every_time_cycle(void) { return read_values(); }
int tsil_api_normal_cycle(void) { return read_values(); }
int tsil_api_shutdown_cycle(void) { return tsil_api_shutdown(); }

int tsil_api_debug_cycle(int level)
{
    char line[256];
    int i;
    if (level > debug_level) return TSIL_SUCCESS;
    for (i = 0; i < num_tags; i++) {
        snprintf(line, sizeof line, "%.127s (%.63s) = %g", tags[i].long_name, tags[i].tsil_name, values[i]);
        tsil_log("TSIL_CLIENT_API", "DEBUG", line);
    }
    return TSIL_SUCCESS;
}

/* takes the waiting messages (with wait, after waiting up to two seconds for one) */
int tsil_api_process_messages(int wait)
{
    char buf[TSIL_SLOTSIZE + 1];
    tsil_msg m;
    int n = 0, tries = 0;
    if (!messages.reader) return TSIL_ERROR;
    while (wait && tsil_reader_available(&messages) < 1 && tries++ < 200) poll(NULL, 0, 10);
    while (tsil_reader_take(&messages, buf) >= 0) {
        n++;
        if (tsil_msg_decode(buf, &m) == TSIL_SUCCESS) trace(m.source, m.text);
    }
    return n;
}
