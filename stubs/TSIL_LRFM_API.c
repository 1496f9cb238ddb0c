/* TSIL_LRFM_API.c: stand-in for TSIL_LRFM_API.dll (wrappers: LRFM_API.cs and USRRFM_API.cs),
 * written for this project. The reflective-memory device is not rebuilt: its memory is POSIX shared
 * memory "/TSIL_LRFM_API.device", which both sets of exports open, each with its own mapping.
 * lrfm_net_tsil_configure reads the segments from a text file: one a line, "id offset size" in
 * bytes, blank lines and # lines skipped. */
#include "tsil_common.h"

#include <stdio.h>
#include <string.h>

#define MAX_SEGMENTS 64
typedef struct { char *mem; int size; } device;
typedef struct { int id, offset, size; } segment;

static device lrfm, usr;
static segment segments[MAX_SEGMENTS];
static int num_segments;
static int log_debug, deep_debug;

static void trace(int on, const char *what, int a, int b)
{
    char line[128];
    if (!on) return;
    snprintf(line, sizeof line, "%s %d %d", what, a, b);
    tsil_log("TSIL_LRFM_API", "DEBUG", line);
}

static int dev_create(device *d, int size)
{
    if (d->mem) tsil_shm_close(d->mem, d->size);
    d->mem = tsil_shm_create(TSIL_LRFM_SHM, size);
    d->size = d->mem ? size : 0;
    return d->mem ? TSIL_SUCCESS : TSIL_ERROR;
}

static int dev_open(device *d, int need)
{
    int size;
    char *p = tsil_shm_open(TSIL_LRFM_SHM, 0, need, &size);
    if (!p) return TSIL_ERROR;
    if (d->mem) tsil_shm_close(d->mem, d->size);
    d->mem = p;
    d->size = size;
    return TSIL_SUCCESS;
}

static void dev_close(device *d)
{
    tsil_shm_close(d->mem, d->size);
    d->mem = NULL;
    d->size = 0;
}

/* copies n bytes at [base + offset] within [base, base + limit) of the device */
static int dev_io(device *d, int base, int limit, int offset, int n, void *buf, int write)
{
    if (!d->mem || !buf || offset < 0 || n < 0 || offset > limit - n || base + limit > d->size) return TSIL_ERROR;
    trace(deep_debug, write ? "write at" : "read at", base + offset, n);
    if (write) memcpy(d->mem + base + offset, buf, n);
    else memcpy(buf, d->mem + base + offset, n);
    return TSIL_SUCCESS;
}

static int dev_bump(device *d, int base, int limit, int offset)
{
    int v;
    if (dev_io(d, base, limit, offset, 4, &v, 0) != TSIL_SUCCESS) return TSIL_ERROR;
    v++;
    return dev_io(d, base, limit, offset, 4, &v, 1);
}

/* LRFM_API: the whole device */

int tsil_lrfm_api_create_device(int megabytes, int mode)
{
    trace(log_debug, "create device (megabytes, mode)", megabytes, mode);
    if (megabytes < 1 || megabytes > 1024) return TSIL_ERROR;
    return dev_create(&lrfm, megabytes << 20);
}

int tsil_lrfm_api_open_device(int mode)
{
    trace(log_debug, "open device (mode)", mode, 0);
    return dev_open(&lrfm, 1);
}

void tsil_lrfm_api_close_device(void) { dev_close(&lrfm); }
int tsil_lrfm_api_bytes_available(void) { return lrfm.mem ? lrfm.size : TSIL_ERROR; }

int tsil_lrfm_net_bump_int32(int offset) { return dev_bump(&lrfm, 0, lrfm.size, offset); }
int tsil_lrfm_net_write_int32_array(int offset, int n, int *a) { return dev_io(&lrfm, 0, lrfm.size, offset, n * 4, a, 1); }
int tsil_lrfm_net_read_int32_array(int offset, int n, int *a) { return dev_io(&lrfm, 0, lrfm.size, offset, n * 4, a, 0); }
int tsil_lrfm_net_write_real4_array(int offset, int n, float *a) { return dev_io(&lrfm, 0, lrfm.size, offset, n * 4, a, 1); }
int tsil_lrfm_net_read_real4_array(int offset, int n, float *a) { return dev_io(&lrfm, 0, lrfm.size, offset, n * 4, a, 0); }
int tsil_lrfm_net_write_real8_array(int offset, int n, double *a) { return dev_io(&lrfm, 0, lrfm.size, offset, n * 8, a, 1); }
int tsil_lrfm_net_read_real8_array(int offset, int n, double *a) { return dev_io(&lrfm, 0, lrfm.size, offset, n * 8, a, 0); }

/* USRRFM_API: the device that covers the configured segments, addressed by segment */

void tsil_lrfm_log_debug(int b) { log_debug = b; }
void tsil_lrfm_deep_debug(int b) { deep_debug = b; }

int lrfm_net_tsil_configure(const char *url)
{
    char path[TSIL_TEXT], line[256];
    segment s;
    FILE *f;
    tsil_cstr(path, sizeof path, url, -1);
    num_segments = 0;
    if (!(f = fopen(path, "r"))) return TSIL_ERROR;
    while (num_segments < MAX_SEGMENTS && fgets(line, sizeof line, f))
        if (line[0] != '#' && sscanf(line, "%d %d %d", &s.id, &s.offset, &s.size) == 3
            && s.offset >= 0 && s.size > 0)
            segments[num_segments++] = s;
    fclose(f);
    trace(log_debug, "configured segments", num_segments, 0);
    return num_segments > 0 ? TSIL_SUCCESS : TSIL_ERROR;
}

static int device_bytes(void)
{
    int i, end = 0;
    for (i = 0; i < num_segments; i++)
        if (segments[i].offset + segments[i].size > end) end = segments[i].offset + segments[i].size;
    return end;
}

int lrfm_net_tsil_create_device(void)
{
    trace(log_debug, "create device (bytes)", device_bytes(), 0);
    return num_segments ? dev_create(&usr, device_bytes()) : TSIL_ERROR;
}

int lrfm_net_tsil_open_device(void)
{
    trace(log_debug, "open device (bytes)", device_bytes(), 0);
    return num_segments ? dev_open(&usr, device_bytes()) : TSIL_ERROR;
}

void lrfm_net_tsil_close_device(void) { dev_close(&usr); }
int lrfm_net_tsil_bytes_available(void) { return usr.mem ? usr.size : TSIL_ERROR; }

static int find_segment(int id)
{
    int i;
    for (i = 0; i < num_segments; i++)
        if (segments[i].id == id) return i;
    return TSIL_ERROR;
}

static void describe(const segment *s)
{
    char line[128];
    snprintf(line, sizeof line, "segment %d: offset %d, size %d", s->id, s->offset, s->size);
    tsil_log("TSIL_LRFM_API", "INFO", line);
}

int lrfm_net_tsil_debug_offset(void)
{
    int i;
    for (i = 0; i < num_segments; i++) describe(&segments[i]);
    return num_segments ? TSIL_SUCCESS : TSIL_ERROR;
}

int lrfm_net_tsil_debug_segment_id_info(int id)
{
    int i = find_segment(id);
    if (i < 0) return TSIL_ERROR;
    describe(&segments[i]);
    return TSIL_SUCCESS;
}

/* a handle is the segment's place in the list plus one */
int lrfm_net_tsil_get_segment_handle(int id)
{
    int i = find_segment(id);
    return i < 0 ? TSIL_ERROR : i + 1;
}

static const segment *seg(int h) { return h >= 1 && h <= num_segments ? &segments[h - 1] : NULL; }

int lrfm_net_tsil_get_segment_size(int h) { return seg(h) ? seg(h)->size : TSIL_ERROR; }

static int seg_io(int h, int offset, int n, void *buf, int write)
{
    return seg(h) ? dev_io(&usr, seg(h)->offset, seg(h)->size, offset, n, buf, write) : TSIL_ERROR;
}

int lrfm_net_tsil_bump_int32(int h, int offset) { return seg(h) ? dev_bump(&usr, seg(h)->offset, seg(h)->size, offset) : TSIL_ERROR; }
int lrfm_net_tsil_write_int32_array(int h, int offset, int n, int *a) { return seg_io(h, offset, n * 4, a, 1); }
int lrfm_net_tsil_read_int32_array(int h, int offset, int n, int *a) { return seg_io(h, offset, n * 4, a, 0); }
int lrfm_net_tsil_write_real4_array(int h, int offset, int n, float *a) { return seg_io(h, offset, n * 4, a, 1); }
int lrfm_net_tsil_read_real4_array(int h, int offset, int n, float *a) { return seg_io(h, offset, n * 4, a, 0); }
int lrfm_net_tsil_write_real8_array(int h, int offset, int n, double *a) { return seg_io(h, offset, n * 8, a, 1); }
int lrfm_net_tsil_read_real8_array(int h, int offset, int n, double *a) { return seg_io(h, offset, n * 8, a, 0); }
int lrfm_net_tsil_write_byte_array(int h, int offset, int n, char *a) { return seg_io(h, offset, n, a, 1); }
int lrfm_net_tsil_read_byte_array(int h, int offset, int n, char *a) { return seg_io(h, offset, n, a, 0); }
int lrfm_net_tsil_write_int32(int h, int offset, int v) { return seg_io(h, offset, 4, &v, 1); }
int lrfm_net_tsil_read_int32(int h, int offset, int *a) { return seg_io(h, offset, 4, a, 0); }
int lrfm_net_tsil_write_real4(int h, int offset, float v) { return seg_io(h, offset, 4, &v, 1); }
int lrfm_net_tsil_read_real4(int h, int offset, float *a) { return seg_io(h, offset, 4, a, 0); }
int lrfm_net_tsil_write_real8(int h, int offset, double v) { return seg_io(h, offset, 8, &v, 1); }
int lrfm_net_tsil_read_real8(int h, int offset, double *a) { return seg_io(h, offset, 8, a, 0); }
