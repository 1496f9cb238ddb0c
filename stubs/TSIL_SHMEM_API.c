/* TSIL_SHMEM_API.c: stand-in for TSIL_SHMEM_API.dll (wrapper: SHMEM.cs), written for this project.
 * The region set by name lives in POSIX shared memory "/TSIL_SHMEM_API.<name>", so a second
 * opener, in this process or another, sees its bytes; the last failure's code is kept here. */
#include "tsil_common.h"

#include <errno.h>
#include <stdio.h>
#include <string.h>

static char name[TSIL_NAME + 32];
static char *region;
static int region_size;
static int last_error;

static int fail(int code) { last_error = code; return TSIL_ERROR; }

/* the bytes [offset, offset + n) must lie in the open region */
static int in_region(int offset, int n)
{
    return region && offset >= 0 && n >= 0 && offset <= region_size - n;
}

int tsil_shmem_api_get_last_error(void) { return last_error; }

int tsil_shmem_api_set_shmem_name(const char *lpSHMEMname)
{
    char n[TSIL_NAME];
    tsil_cstr(n, sizeof n, lpSHMEMname, -1);
    if (!n[0] || strchr(n, '/')) return fail(EINVAL);
    snprintf(name, sizeof name, "/TSIL_SHMEM_API.%s", n);
    return TSIL_SUCCESS;
}

int tsil_shmem_api_close_shmem(void)
{
    if (!region) return fail(EBADF);
    tsil_shm_close(region, region_size);
    region = NULL;
    region_size = 0;
    return TSIL_SUCCESS;
}

int tsil_shmem_api_create_shmem(int theSIZEbytes)
{
    if (!name[0]) return fail(EINVAL);
    if (region) tsil_shmem_api_close_shmem();
    if (!(region = tsil_shm_create(name, theSIZEbytes))) return fail(errno);
    region_size = theSIZEbytes;
    return TSIL_SUCCESS;
}

int tsil_shmem_api_open_shmem(int theSIZEbytes)
{
    int size;
    char *p;
    if (!name[0]) return fail(EINVAL);
    if (!(p = tsil_shm_open(name, 0, theSIZEbytes, &size))) return fail(errno);
    if (region) tsil_shmem_api_close_shmem();
    region = p;
    region_size = size;
    return TSIL_SUCCESS;
}

int tsil_shmem_api_bytes_available(void) { return region ? region_size : fail(EBADF); }

static int copy_items(int offset, int items, void *array, int itemsize, int write)
{
    if (!array || !in_region(offset, items * itemsize)) return fail(ERANGE);
    if (write) memcpy(region + offset, array, (size_t)items * itemsize);
    else memcpy(array, region + offset, (size_t)items * itemsize);
    return items;
}

int tsil_shmem_api_write_int32_array(int offset, int items, const int *a) { return copy_items(offset, items, (void *)a, 4, 1); }
int tsil_shmem_api_read_int32_array(int offset, int items, int *a) { return copy_items(offset, items, a, 4, 0); }
int tsil_shmem_api_write_real4_array(int offset, int items, const float *a) { return copy_items(offset, items, (void *)a, 4, 1); }
int tsil_shmem_api_read_real4_array(int offset, int items, float *a) { return copy_items(offset, items, a, 4, 0); }

/* the text and a terminating zero within maxlen bytes */
int tsil_shmem_api_write_string_type(int offset, int maxlen, const char *text)
{
    char t[TSIL_TEXT];
    int n;
    tsil_cstr(t, sizeof t, text, maxlen - 1);
    n = (int)strlen(t) + 1;
    if (maxlen < 1 || !in_region(offset, n)) return fail(ERANGE);
    memcpy(region + offset, t, n);
    return TSIL_SUCCESS;
}

int tsil_shmem_api_read_string_type(int offset, int maxlen, char *out)
{
    char t[TSIL_TEXT];
    if (maxlen < 1 || !in_region(offset, 1)) return fail(ERANGE);
    if (maxlen > region_size - offset) maxlen = region_size - offset;   /* the text may end the region */
    tsil_cstr(t, sizeof t, region + offset, maxlen);
    return tsil_copy_out(out, TSIL_TEXT, t);
}

/* the text, then the pad's first byte (zero for no pad) out to maxlen bytes */
int tsil_shmem_api_write_fixed_string_type(int offset, int maxlen, const char *text, const char *pad)
{
    char t[TSIL_TEXT];
    int n;
    tsil_cstr(t, sizeof t, text, maxlen);
    n = (int)strlen(t);
    if (maxlen < 1 || !in_region(offset, maxlen)) return fail(ERANGE);
    memcpy(region + offset, t, n);
    memset(region + offset + n, pad ? pad[0] : 0, maxlen - n);
    return TSIL_SUCCESS;
}

int tsil_shmem_api_read_fixed_string_type(int offset, int maxlen, char *out, const char *pad)
{
    char t[TSIL_TEXT];
    int n;
    if (maxlen < 1 || !in_region(offset, maxlen)) return fail(ERANGE);
    tsil_cstr(t, sizeof t, region + offset, maxlen);
    n = (int)strlen(t);
    while (n > 0 && pad && t[n - 1] == pad[0]) n--;
    t[n] = 0;
    return tsil_copy_out(out, TSIL_TEXT, t);
}
