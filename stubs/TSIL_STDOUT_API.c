/* TSIL_STDOUT_API.c: stand-in for TSIL_STDOUT_API.dll (wrapper: STDOUT.cs), written for this
 * project. The STDOUT map lives in POSIX shared memory "/TSIL_STDOUT_API.<Local or Global>.<name>":
 * a head (status, update id, alive counter, tag count), the tag names, then their values. create
 * takes the tags from the configuration file: one tag name a line, blank lines and # lines skipped. */
#include "tsil_common.h"

#include <stdio.h>
#include <string.h>
#include <strings.h>

#define MAX_TAGS 1024
typedef struct { int status, update_id, alive_cntr, num_tags; } head;
typedef char tag_name[64];

static char config_file[TSIL_TEXT];
static char map_name[TSIL_NAME];
static int global_ns;
static head *map;
static int map_size;

#define NAMES(h) ((tag_name *)((h) + 1))
#define VALUES(h) ((float *)(NAMES(h) + (h)->num_tags))

int tsil_stdout_set_configuration_file(const char *url) { tsil_cstr(config_file, sizeof config_file, url, -1); return TSIL_SUCCESS; }
int tsil_stdout_set_shmem_name(const char *name) { tsil_cstr(map_name, sizeof map_name, name, -1); return TSIL_SUCCESS; }
void tsil_stdout_use_global_namespace(void) { global_ns = 1; }
void tsil_stdout_use_local_namespace(void) { global_ns = 0; }

static void shm_name(char *out)
{
    snprintf(out, TSIL_NAME + 32, "/TSIL_STDOUT_API.%s.%s", global_ns ? "Global" : "Local", map_name);
}

int tsil_stdout_close(void)
{
    if (!map) return TSIL_ERROR;
    tsil_shm_close(map, map_size);
    map = NULL;
    return TSIL_SUCCESS;
}

int tsil_stdout_create(void)
{
    static tag_name tags[MAX_TAGS];
    char line[TSIL_TEXT], n[TSIL_NAME + 32];
    int count = 0;
    FILE *f;
    if (!map_name[0] || !(f = fopen(config_file, "r"))) return TSIL_ERROR;
    while (count < MAX_TAGS && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] && line[0] != '#') tsil_cstr(tags[count++], sizeof(tag_name), line, -1);
    }
    fclose(f);
    if (map) tsil_stdout_close();
    shm_name(n);
    map_size = (int)(sizeof(head) + count * (sizeof(tag_name) + sizeof(float)));
    if (!(map = tsil_shm_create(n, map_size))) return TSIL_ERROR;
    map->num_tags = count;
    memcpy(NAMES(map), tags, count * sizeof(tag_name));
    return TSIL_SUCCESS;
}

int tsil_stdout_open(void)
{
    char n[TSIL_NAME + 32];
    head *h;
    int size;
    shm_name(n);
    if (!map_name[0] || !(h = tsil_shm_open(n, 0, sizeof(head), &size))) return TSIL_ERROR;
    if (map) tsil_stdout_close();
    map = h;
    map_size = size;
    return TSIL_SUCCESS;
}

int tsil_stdout_clear(void)
{
    if (!map) return TSIL_ERROR;
    memset(VALUES(map), 0, map->num_tags * sizeof(float));
    return TSIL_SUCCESS;
}

int tsil_stdout_size(void) { return map ? map_size : TSIL_ERROR; }
int tsil_stdout_is_open(void) { return map != NULL; }
int tsil_stdout_get_status(void) { return map ? map->status : TSIL_ERROR; }
int tsil_stdout_get_num_tags(void) { return map ? map->num_tags : TSIL_ERROR; }
int tsil_stdout_get_update_id(void) { return map ? map->update_id : TSIL_ERROR; }
int tsil_stdout_bump_update_id(void) { return map ? ++map->update_id : TSIL_ERROR; }
int tsil_stdout_get_alive_cntr(void) { return map ? map->alive_cntr : TSIL_ERROR; }
int tsil_stdout_bump_alive_cntr(void) { return map ? ++map->alive_cntr : TSIL_ERROR; }

int tsil_stdout_set_status(int value)
{
    if (!map) return TSIL_ERROR;
    map->status = value;
    return TSIL_SUCCESS;
}

int tsil_stdout_clear_alive_cntr(void)
{
    if (!map) return TSIL_ERROR;
    map->alive_cntr = 0;
    return TSIL_SUCCESS;
}

int tsil_stdout_tag_name_from_index(int index, char *out)
{
    if (!map || index < 0 || index >= map->num_tags) return TSIL_ERROR;
    return tsil_copy_out(out, TSIL_TEXT, NAMES(map)[index]);
}

int tsil_stdout_get_index_from_tag_name(const char *name, int ignore_case)
{
    char n[TSIL_NAME];
    int i;
    if (!map) return TSIL_ERROR;
    tsil_cstr(n, sizeof n, name, -1);
    for (i = 0; i < map->num_tags; i++)
        if ((ignore_case ? strcasecmp : strcmp)(NAMES(map)[i], n) == 0) return i;
    return TSIL_ERROR;
}

int tsil_stdout_get_data_values(float *out, int items)
{
    if (!map || !out || items < 0) return TSIL_ERROR;
    if (items > map->num_tags) items = map->num_tags;
    memcpy(out, VALUES(map), items * sizeof(float));
    return items;
}

int tsil_stdout_update_value(int index, float value)
{
    if (!map || index < 0 || index >= map->num_tags) return TSIL_ERROR;
    VALUES(map)[index] = value;
    return TSIL_SUCCESS;
}
