/* TSEND_IMPORT_API.c: stand-in for TSEND_IMPORT_API.dll (wrapper: TSEND_IMPORT.cs), written for
 * this project. The utilities work on their arguments; the import service's table of tags and
 * values lives in POSIX shared memory "/TSEND_IMPORT_API.service" (layout in tsil_common.h), where
 * the TSEND stand-in's server puts imported values. */
#define _GNU_SOURCE
#include "tsil_common.h"

#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <math.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

#define ERR_OUT_OF_RANGE (-56)
#define ERR_INVALID_FILE_PATH (-58)
#define ERR_INVALID_NAME (-59)
#define ERR_NOT_OPEN (-61)

static char log_tag[TSIL_NAME] = "TSEND_IMPORT_API";
static int log_debug, deep_debug, console_debug;
static tsil_import_table *table;

static void trace(int on, const char *what, const char *name, int n)
{
    char line[TSIL_TEXT + 128];
    if (!on) return;
    snprintf(line, sizeof line, "%s %s %d", what, name, n);
    tsil_log(log_tag, "DEBUG", line);
}

void tsend_import_set_log_debug(int b) { log_debug = b; }
void tsend_import_set_deep_debug(int b) { deep_debug = b; }
void tsend_import_set_console_debug(int b) { console_debug = b; }
int tsend_import_get_process_pid(void) { return (int)getpid(); }

void tsend_import_define_event_log(const char *tag) { tsil_cstr(log_tag, sizeof log_tag, tag, -1); }

int tsend_import_log_it(const char *m) { return tsil_log_message(log_tag, "INFO", m); }
int tsend_import_log_error(const char *m) { return tsil_log_message(log_tag, "ERROR", m); }
int tsend_import_log_warning(const char *m) { return tsil_log_message(log_tag, "WARNING", m); }

void tsend_import_sleep(int ms) { if (ms > 0) usleep((useconds_t)ms * 1000); }
float tsend_import_quiet_nan(void) { return nanf(""); }

/* runs the program in the folder with the arguments split at blanks; the pid, or Error when it
 * could not be started (the child reports a failed exec through a pipe that a good exec closes) */
int tsend_import_start_local_task(const char *process, const char *path, const char *args, int minimize)
{
    char prog[TSIL_TEXT], dir[TSIL_TEXT], arg[TSIL_TEXT], *argv[64], *save;
    int fds[2], err = 0, n = 1;
    pid_t pid;
    tsil_cstr(prog, sizeof prog, process, -1);
    tsil_cstr(dir, sizeof dir, path, -1);
    tsil_cstr(arg, sizeof arg, args, -1);
    argv[0] = prog;
    for (argv[n] = strtok_r(arg, " \t", &save); argv[n] && n < 62; argv[++n] = strtok_r(NULL, " \t", &save)) ;
    argv[n] = NULL;
    if (!prog[0] || pipe2(fds, O_CLOEXEC) != 0) return TSIL_ERROR;
    if ((pid = fork()) == 0) {
        if (!dir[0] || chdir(dir) == 0) execvp(prog, argv);
        err = errno;
        if (write(fds[1], &err, sizeof err) < 0) _exit(127);
        _exit(127);
    }
    close(fds[1]);
    if (pid < 0 || read(fds[0], &err, sizeof err) > 0) {
        if (pid > 0) waitpid(pid, NULL, 0);
        pid = TSIL_ERROR;
    }
    close(fds[0]);
    trace(console_debug, "started", prog, (int)pid);
    return (int)pid;
}

int tsend_import_kill_local_task(int pid)
{
    trace(console_debug, "kill", "task", pid);
    if (pid < 1 || kill(pid, SIGTERM) != 0) return TSIL_ERROR;
    waitpid(pid, NULL, 0);
    return TSIL_SUCCESS;
}

int tsend_import_copy_file(const char *source, const char *target, int if_exists_fail)
{
    char src[TSIL_TEXT], dst[TSIL_TEXT], buf[8192];
    FILE *in, *out;
    size_t n;
    int ok = 1;
    tsil_cstr(src, sizeof src, source, -1);
    tsil_cstr(dst, sizeof dst, target, -1);
    trace(console_debug, "copy", src, if_exists_fail);
    if (if_exists_fail && access(dst, F_OK) == 0) return TSIL_ERROR;
    if (!(in = fopen(src, "rb"))) return ERR_INVALID_FILE_PATH;
    if (!(out = fopen(dst, "wb"))) { fclose(in); return ERR_INVALID_FILE_PATH; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        if (fwrite(buf, 1, n, out) != n) ok = 0;
    fclose(in);
    if (fclose(out) != 0) ok = 0;
    return ok ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsend_import_remove_char(const char *source, char *dest, char ch)
{
    char s[TSIL_NAME], d[TSIL_NAME];
    int i, n = 0;
    tsil_cstr(s, sizeof s, source, -1);
    for (i = 0; s[i]; i++)
        if (s[i] != ch) d[n++] = s[i];
    d[n] = 0;
    return tsil_copy_out(dest, TSIL_NAME, d);
}

/* the part before the delimiter (all of it when there is none), or the part after it */
static int split(const char *source, char *dest, char delim, int value)
{
    char s[TSIL_NAME], *at;
    tsil_cstr(s, sizeof s, source, -1);
    at = strchr(s, delim);
    if (value) return at ? tsil_copy_out(dest, TSIL_NAME, at + 1) : TSIL_ERROR;
    if (at) *at = 0;
    return tsil_copy_out(dest, TSIL_NAME, s);
}

int tsend_import_split_name(const char *source, char *dest, char delim) { return split(source, dest, delim, 0); }
int tsend_import_split_value(const char *source, char *dest, char delim) { return split(source, dest, delim, 1); }

static const char *text(char *buf, const char *s) { tsil_cstr(buf, TSIL_NAME, s, -1); return buf; }

int tsend_import_atoi(const char *s) { char b[TSIL_NAME]; return atoi(text(b, s)); }
int tsend_import_ascii_to_int32(const char *s) { char b[TSIL_NAME]; return (int)strtol(text(b, s), NULL, 10); }
float tsend_import_ascii_to_real4(const char *s) { char b[TSIL_NAME]; return strtof(text(b, s), NULL); }
double tsend_import_ascii_to_real8(const char *s) { char b[TSIL_NAME]; return strtod(text(b, s), NULL); }
int tsend_import_strcmp(const char *a, const char *b) { char x[TSIL_NAME], y[TSIL_NAME]; return strcmp(text(x, a), text(y, b)); }
int tsend_import_stricmp(const char *a, const char *b) { char x[TSIL_NAME], y[TSIL_NAME]; return strcasecmp(text(x, a), text(y, b)); }

/* the import service */

int tsend_import_active_code(void) { return table ? TSIL_SUCCESS : ERR_NOT_OPEN; }

int tsend_import_service_close(void)
{
    if (!table) return ERR_NOT_OPEN;
    tsil_shm_close(table, sizeof *table);
    table = NULL;
    trace(log_debug, "closed", TSIL_IMPORT_SHM, 0);
    return TSIL_SUCCESS;
}

int tsend_import_service_create(void)
{
    if (table) tsend_import_service_close();
    table = tsil_shm_create(TSIL_IMPORT_SHM, sizeof *table);
    trace(log_debug, "created", TSIL_IMPORT_SHM, table != NULL);
    return table ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsend_import_service_open(void)
{
    int size;
    tsil_import_table *t = tsil_shm_open(TSIL_IMPORT_SHM, 0, sizeof *table, &size);
    trace(log_debug, "opened", TSIL_IMPORT_SHM, t != NULL);
    if (!t) return ERR_NOT_OPEN;
    if (table) tsend_import_service_close();
    table = t;
    return TSIL_SUCCESS;
}

#define SET(field, v) do { if (!table) return ERR_NOT_OPEN; table->field = (v); return TSIL_SUCCESS; } while (0)
int tsend_import_service_version(void) { return table ? table->version : ERR_NOT_OPEN; }
int tsend_import_service_set_version(int v) { SET(version, v); }
int tsend_import_service_bump_version(void) { return table ? ++table->version : ERR_NOT_OPEN; }
int tsend_import_service_sequence_number(void) { return table ? table->sequence : ERR_NOT_OPEN; }
int tsend_import_service_set_sequence_number(int v) { SET(sequence, v); }
int tsend_import_service_status(void) { return table ? table->status : ERR_NOT_OPEN; }
int tsend_import_service_set_status(int v) { SET(status, v); }
int tsend_import_service_tag_list_length(void) { return table ? table->count : ERR_NOT_OPEN; }

int tsend_import_service_add_tag(const char *name)
{
    if (!table) return ERR_NOT_OPEN;
    if (table->count == TSIL_IMPORT_MAX) return ERR_OUT_OF_RANGE;
    tsil_cstr(table->tag[table->count], 64, name, -1);
    if (!table->tag[table->count][0]) return ERR_INVALID_NAME;
    table->value[table->count] = 0;
    trace(deep_debug, "added", table->tag[table->count], table->count);
    table->count++;
    return TSIL_SUCCESS;
}

static int in_table(int i) { return table ? (i >= 0 && i < table->count ? TSIL_SUCCESS : ERR_OUT_OF_RANGE) : ERR_NOT_OPEN; }

int tsend_import_service_get_tag(int i, char *out)
{
    int code = in_table(i);
    return code ? code : tsil_copy_out(out, TSIL_NAME, table->tag[i]);
}

int tsend_import_service_get_value(int i, float *out)
{
    int code = in_table(i);
    if (code == TSIL_SUCCESS && out) out[0] = table->value[i];
    return code;
}

int tsend_import_service_set_value(int i, float v)
{
    int code = in_table(i);
    if (code == TSIL_SUCCESS) { table->value[i] = v; trace(deep_debug, "set", table->tag[i], i); }
    return code;
}

int tsend_import_service_index_at(const char *name, int ignore_case)
{
    char n[64];
    int i;
    if (!table) return ERR_NOT_OPEN;
    tsil_cstr(n, sizeof n, name, -1);
    for (i = 0; i < table->count; i++)
        if ((ignore_case ? strcasecmp : strcmp)(table->tag[i], n) == 0) return i;
    return ERR_INVALID_NAME;
}
