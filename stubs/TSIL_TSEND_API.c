/* TSIL_TSEND_API.c: stand-in for TSIL_TSEND_API.dll (wrapper: TSEND.cs), written for this
 * project: one TSEND server and one client, over TCP on 127.0.0.1. The server reads its ini file
 * ("default_scale_factor N": the scale factor of served tags that the setup file does not define)
 * and its setup file ("version N", then one "NAME scale" a line; # lines skipped). Imported values
 * go into the TSEND import service table (TSEND_IMPORT_API.c) in "/TSEND_IMPORT_API.service".
 * The wire: the client sends one command a line; the server answers a count line, then that many
 * lines or, for DATA, that many int32 values in the byte order asked for (B or L). */
#include "tsil_common.h"

#include <arpa/inet.h>
#include <math.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <unistd.h>

#define TSEND_OS_LINUX 2
#define MAX_TAGS 256
typedef struct { char name[64]; char units[32]; int scale; float value; int scaled; } tag;

/* the server */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int srv_handle, srv_open, srv_port, srv_running, srv_fd = -1;
static volatile int srv_stop;
static pthread_t srv_thread;
static volatile int client_connected;
static int setup_version, default_scale = 1, num_requests, das_status, last_point;
static tag defined[MAX_TAGS], served[MAX_TAGS];
static int num_defined, num_served;

/* the client */
static struct sockaddr_in cli_addr;
static int cli_ready, cli_fd = -1, cli_big_endian, cli_requests, cli_das_status, cli_last_point;
static tag cli_tags[MAX_TAGS], cli_import[MAX_TAGS];
static int cli_count, cli_import_count;

static int send_text(int fd, const char *text) { return send(fd, text, strlen(text), MSG_NOSIGNAL) == (ssize_t)strlen(text) ? 0 : -1; }

static int read_full(int fd, void *buf, int n)
{
    int got = 0, r;
    while (got < n && (r = (int)recv(fd, (char *)buf + got, n - got, 0)) > 0) got += r;
    return got == n ? 0 : -1;
}

static int read_line(int fd, char *buf, int max)
{
    int n = 0;
    while (n < max - 1 && read_full(fd, buf + n, 1) == 0 && buf[n] != '\n') n++;
    if (n == max - 1 || buf[n] != '\n') return -1;
    buf[n] = 0;
    return n;
}

static int read_count(int fd)
{
    char line[64];
    return read_line(fd, line, sizeof line) < 0 ? -1 : atoi(line);
}

int tsil_tsend_server_scale_real_to_int(float value, int scale) { return (int)lroundf(value * scale); }

static int scale_of(const char *name)
{
    int i;
    for (i = 0; i < num_defined; i++)
        if (strcmp(defined[i].name, name) == 0) return defined[i].scale;
    return default_scale;
}

/* server side */

static int read_files(const char *ini, const char *setup)
{
    char line[256], name[64];
    int value;
    FILE *f = fopen(ini, "r"), *g = fopen(setup, "r");
    if (!f || !g) { if (f) fclose(f); if (g) fclose(g); return TSIL_ERROR; }
    default_scale = 1;
    while (fgets(line, sizeof line, f))
        sscanf(line, "default_scale_factor %d", &default_scale);
    num_defined = 0;
    setup_version = 0;
    while (fgets(line, sizeof line, g) && num_defined < MAX_TAGS) {
        if (line[0] == '#' || sscanf(line, "%63s %d", name, &value) != 2) continue;
        if (strcmp(name, "version") == 0) { setup_version = value; continue; }
        strcpy(defined[num_defined].name, name);
        defined[num_defined++].scale = value;
    }
    fclose(f);
    fclose(g);
    return TSIL_SUCCESS;
}

int tsil_tsend_server_open(int h, int port, const char *ini, const char *setup)
{
    char i[TSIL_TEXT], s[TSIL_TEXT];
    int k;
    tsil_cstr(i, sizeof i, ini, -1);
    tsil_cstr(s, sizeof s, setup, -1);
    if (srv_open || port < 1 || port > 65535 || read_files(i, s) != TSIL_SUCCESS) return TSIL_ERROR;
    pthread_mutex_lock(&lock);
    for (k = 0; k < num_served; k++) served[k].scale = scale_of(served[k].name);   /* a list built before the open */
    pthread_mutex_unlock(&lock);
    srv_handle = h;
    srv_port = port;
    srv_open = 1;
    num_requests = 0;
    return TSIL_SUCCESS;
}

static int ours(int h) { return srv_open && h == srv_handle; }

int tsil_tsend_server_os(void) { return TSEND_OS_LINUX; }
int tsil_tsend_server_is_ready(int h) { return ours(h); }
int tsil_tsend_server_is_running(int h) { return ours(h) && srv_running; }
int tsil_tsend_server_is_idle(int h) { return ours(h) && srv_running && !client_connected; }
int tsil_tsend_server_client_active(int h) { return ours(h) ? client_connected : TSIL_ERROR; }
int tsil_tsend_server_setup_version(int h) { return ours(h) ? setup_version : TSIL_ERROR; }
int tsil_tsend_server_num_defined_tags(int h) { return ours(h) ? num_defined : TSIL_ERROR; }
int tsil_tsend_server_num_data_requests(int h) { return ours(h) ? num_requests : TSIL_ERROR; }

static void put_int(unsigned char *p, int v, int big)
{
    int k;
    for (k = 0; k < 4; k++) p[big ? 3 - k : k] = (unsigned char)((unsigned)v >> (8 * k));
}

static void serve_data(int fd, int big)
{
    unsigned char buf[MAX_TAGS * 4];
    char head[32];
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < num_served; i++) {
        served[i].scaled = tsil_tsend_server_scale_real_to_int(served[i].value, served[i].scale);
        put_int(buf + 4 * i, served[i].scaled, big);
    }
    num_requests++;
    snprintf(head, sizeof head, "%d\n", num_served);
    pthread_mutex_unlock(&lock);
    if (send_text(fd, head) == 0) send(fd, buf, 4 * i, MSG_NOSIGNAL);
}

/* INAMES, ISCALES and IDATA work on the import service table */
static void serve_import(int fd, const char *command)
{
    char line[256], name[64];
    int size, i, n, scaled, scale, put = 0;
    tsil_import_table *t = tsil_shm_open(TSIL_IMPORT_SHM, 0, sizeof *t, &size);
    if (!t) { send_text(fd, "-1\n"); return; }
    if (strncmp(command, "IDATA ", 6) == 0) {
        for (n = atoi(command + 6); n > 0 && read_line(fd, line, sizeof line) >= 0; n--)
            if (sscanf(line, "%d %d %63[^\n]", &scaled, &scale, name) == 3)
                for (i = 0; i < t->count; i++)
                    if (strcmp(t->tag[i], name) == 0) { t->value[i] = scale ? (float)scaled / scale : scaled; put++; break; }
        snprintf(line, sizeof line, "%d\n", put);
        send_text(fd, line);
    } else {
        snprintf(line, sizeof line, "%d\n", t->count);
        send_text(fd, line);
        for (i = 0; i < t->count; i++) {
            if (command[1] == 'N') snprintf(line, sizeof line, "%s\n", t->tag[i]);
            else snprintf(line, sizeof line, "%d\n", scale_of(t->tag[i]));
            send_text(fd, line);
        }
    }
    tsil_shm_close(t, size);
}

static void serve_client(int fd)
{
    struct pollfd p = { fd, POLLIN, 0 };
    char line[256];
    int i;
    while (!srv_stop) {
        if (poll(&p, 1, 100) < 1) continue;     /* waits for the next command, seeing a stop */
        if (read_line(fd, line, sizeof line) < 0) break;
        if (strcmp(line, "LIST") == 0) {
            pthread_mutex_lock(&lock);
            snprintf(line, sizeof line, "%d\n", num_served);
            send_text(fd, line);
            for (i = 0; i < num_served; i++) {
                snprintf(line, sizeof line, "%d %.63s\n", served[i].scale, served[i].name);
                send_text(fd, line);
            }
            pthread_mutex_unlock(&lock);
        } else if (strncmp(line, "DATA ", 5) == 0) {
            serve_data(fd, line[5] == 'B');
        } else if (strcmp(line, "STATUS") == 0) {
            snprintf(line, sizeof line, "%d %d\n", das_status, last_point);
            send_text(fd, line);
        } else if (line[0] == 'I') {
            serve_import(fd, line);
        } else if (strcmp(line, "BYE") == 0) {
            send_text(fd, "0\n");
            break;
        } else {
            send_text(fd, "-1\n");
        }
    }
}

static void *server_loop(void *arg)
{
    struct pollfd p = { srv_fd, POLLIN, 0 };
    int fd;
    while (!srv_stop) {
        if (poll(&p, 1, 100) < 1 || (fd = accept(srv_fd, NULL, NULL)) < 0) continue;
        client_connected = 1;
        serve_client(fd);
        close(fd);
        client_connected = 0;
    }
    return NULL;
}

int tsil_tsend_server_start(int h)
{
    struct sockaddr_in sa;
    int one = 1;
    if (!ours(h) || srv_running) return TSIL_ERROR;
    tsil_loopback("127.0.0.1", srv_port, &sa);
    srv_fd = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(srv_fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(srv_fd, (struct sockaddr *)&sa, sizeof sa) != 0 || listen(srv_fd, 4) != 0) {
        close(srv_fd);
        return TSIL_ERROR;
    }
    srv_stop = 0;
    srv_running = 1;
    pthread_create(&srv_thread, NULL, server_loop, NULL);
    return TSIL_SUCCESS;
}

int tsil_tsend_server_stop(int h)
{
    if (!ours(h) || !srv_running) return TSIL_ERROR;
    srv_stop = 1;
    pthread_join(srv_thread, NULL);
    close(srv_fd);
    srv_running = 0;
    return TSIL_SUCCESS;
}

int tsil_tsend_server_close(int h)
{
    if (!ours(h)) return TSIL_ERROR;
    if (srv_running) tsil_tsend_server_stop(h);
    srv_open = 0;
    return TSIL_SUCCESS;
}

int tsil_tsend_server_clear_tag_list(void)
{
    pthread_mutex_lock(&lock);
    num_served = 0;
    pthread_mutex_unlock(&lock);
    return TSIL_SUCCESS;
}

int tsil_tsend_server_add_tag_name(const char *name)
{
    tag t = { "" };
    tsil_cstr(t.name, sizeof t.name, name, -1);
    if (!t.name[0] || num_served == MAX_TAGS) return TSIL_ERROR;
    t.scale = scale_of(t.name);
    pthread_mutex_lock(&lock);
    served[num_served++] = t;
    pthread_mutex_unlock(&lock);
    return TSIL_SUCCESS;
}

int tsil_tsend_server_add_tag_units(const char *units, const char *name, int ignore_case)
{
    char n[64];
    int i;
    tsil_cstr(n, sizeof n, name, -1);
    for (i = 0; i < num_served; i++)
        if ((ignore_case ? strcasecmp : strcmp)(served[i].name, n) == 0) {
            tsil_cstr(served[i].units, sizeof served[i].units, units, -1);
            return TSIL_SUCCESS;
        }
    return TSIL_ERROR;
}

int tsil_tsend_server_tag_list_length(void) { return num_served; }

int tsil_tsend_server_update_real_time_values(const float *values, int n)
{
    int i;
    if (!values || n < 0 || n > num_served) return TSIL_ERROR;
    pthread_mutex_lock(&lock);
    for (i = 0; i < n; i++) served[i].value = values[i];
    pthread_mutex_unlock(&lock);
    return TSIL_SUCCESS;
}

int tsil_tsend_server_set_das_status(int status) { das_status = status; return TSIL_SUCCESS; }
int tsil_tsend_server_set_last_point(int point) { last_point = point; return TSIL_SUCCESS; }

static int served_index(int h, int i) { return ours(h) && i >= 0 && i < num_served; }

int tsil_tsend_server_get_tag_name(int h, int i, char *out) { return served_index(h, i) ? tsil_copy_out(out, TSIL_NAME, served[i].name) : TSIL_ERROR; }
int tsil_tsend_server_get_scale_factor(int h, int i) { return served_index(h, i) ? served[i].scale : TSIL_ERROR; }
int tsil_tsend_server_get_unscaled_data(int h, int i) { return served_index(h, i) ? served[i].scaled : TSIL_ERROR; }

/* client side */

static int client_open(const char *host, const char *port)
{
    char h[TSIL_NAME], p[32];
    tsil_cstr(h, sizeof h, host, -1);
    tsil_cstr(p, sizeof p, port, -1);
    cli_ready = tsil_loopback(h, atoi(p), &cli_addr) == TSIL_SUCCESS;
    return cli_ready ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsil_tsend_client_open(const char *host, const char *port) { return client_open(host, port); }
int tsil_tsend_client_open_alpha(const char *host, const char *port) { return client_open(host, port); }
void tsil_tsend_client_set_big_endian(void) { cli_big_endian = 1; }
void tsil_tsend_client_set_little_endian(void) { cli_big_endian = 0; }
int tsil_tsend_client_is_ready(void) { return cli_ready; }
int tsil_tsend_client_is_active(void) { return cli_fd >= 0; }

int tsil_tsend_client_close(void)
{
    if (!cli_ready) return TSIL_ERROR;
    if (cli_fd >= 0) close(cli_fd);
    cli_fd = -1;
    cli_ready = 0;
    return TSIL_SUCCESS;
}

int tsil_tsend_client_connect_for_data_import(void)
{
    if (!cli_ready || cli_fd >= 0) return TSIL_ERROR;
    cli_fd = socket(AF_INET, SOCK_STREAM, 0);
    if (connect(cli_fd, (struct sockaddr *)&cli_addr, sizeof cli_addr) != 0) {
        close(cli_fd);
        cli_fd = -1;
        return TSIL_ERROR;
    }
    cli_import_count = 0;
    return TSIL_SUCCESS;
}

/* sends a command and reads the count line of the answer */
static int ask(const char *command)
{
    return cli_fd >= 0 && send_text(cli_fd, command) == 0 ? read_count(cli_fd) : TSIL_ERROR;
}

int tsil_tsend_client_connect(void)
{
    char line[256];
    int i, n;
    if (tsil_tsend_client_connect_for_data_import() != TSIL_SUCCESS) return TSIL_ERROR;
    n = ask("LIST\n");
    for (i = 0; i < n && i < MAX_TAGS && read_line(cli_fd, line, sizeof line) >= 0; i++)
        if (sscanf(line, "%d %63[^\n]", &cli_tags[i].scale, cli_tags[i].name) != 2) break;
    cli_count = i;
    cli_requests = 0;
    return n >= 0 && i == n ? TSIL_SUCCESS : TSIL_ERROR;
}

int tsil_tsend_client_tag_list_length(void) { return cli_count; }

static int client_index(int i) { return i >= 0 && i < cli_count; }

int tsil_tsend_client_get_tag_name(int i, char *out) { return client_index(i) ? tsil_copy_out(out, TSIL_NAME, cli_tags[i].name) : TSIL_ERROR; }
float tsil_tsend_client_get_scale_factor(int i) { return client_index(i) ? (float)cli_tags[i].scale : TSIL_ERROR; }

int tsil_tsend_client_request_real_time_data(void)
{
    unsigned char buf[MAX_TAGS * 4];
    int i, k, n = ask(cli_big_endian ? "DATA B\n" : "DATA L\n");
    if (n < 0 || n > MAX_TAGS || read_full(cli_fd, buf, 4 * n) != 0) return TSIL_ERROR;
    for (i = 0; i < n && i < cli_count; i++) {
        unsigned v = 0;
        for (k = 0; k < 4; k++) v |= (unsigned)buf[4 * i + (cli_big_endian ? 3 - k : k)] << (8 * k);
        cli_tags[i].scaled = (int)v;
    }
    cli_requests++;
    return TSIL_SUCCESS;
}

int tsil_tsend_client_num_data_requests(void) { return cli_requests; }
int tsil_tsend_client_get_int32_value(int i) { return client_index(i) ? cli_tags[i].scaled : TSIL_ERROR; }

float tsil_tsend_client_get_real4_value(int i)
{
    if (!client_index(i)) return TSIL_ERROR;
    return cli_tags[i].scale ? (float)cli_tags[i].scaled / cli_tags[i].scale : (float)cli_tags[i].scaled;
}

int tsil_tsend_client_request_das_status(void)
{
    char line[64];
    if (cli_fd < 0 || send_text(cli_fd, "STATUS\n") != 0 || read_line(cli_fd, line, sizeof line) < 0
        || sscanf(line, "%d %d", &cli_das_status, &cli_last_point) != 2)
        return TSIL_ERROR;
    return TSIL_SUCCESS;
}

int tsil_tsend_client_das_status(void) { return cli_das_status; }
int tsil_tsend_client_last_point(void) { return cli_last_point; }

int tsil_tsend_client_request_termination(void)
{
    if (ask("BYE\n") != 0) return TSIL_ERROR;
    close(cli_fd);
    cli_fd = -1;
    return TSIL_SUCCESS;
}

/* the server's import tags: their count */
int tsil_tsend_client_request_import_names(void)
{
    char line[256];
    int i, n = ask("INAMES\n");
    for (i = 0; i < n && read_line(cli_fd, line, sizeof line) >= 0; i++) ;
    return n >= 0 && i == n ? n : TSIL_ERROR;
}

int tsil_tsend_client_request_import_scale_factors(void)
{
    char line[64];
    int i, n = ask("ISCALES\n");
    for (i = 0; i < n && read_line(cli_fd, line, sizeof line) >= 0; i++) ;
    return n >= 0 && i == n ? n : TSIL_ERROR;
}

int tsil_tsend_client_add_import_channel(const char *name, int scale)
{
    if (cli_import_count == MAX_TAGS) return TSIL_ERROR;
    tsil_cstr(cli_import[cli_import_count].name, 64, name, -1);
    cli_import[cli_import_count].scale = scale;
    cli_import[cli_import_count++].value = 0;
    return TSIL_SUCCESS;
}

int tsil_tsend_client_set_import_value(int i, float value)
{
    if (i < 0 || i >= cli_import_count) return TSIL_ERROR;
    cli_import[i].value = value;
    return TSIL_SUCCESS;
}

/* sends each channel's scaled value; Success when the server put them all in its table */
int tsil_tsend_client_request_import_data(void)
{
    char line[256];
    int i;
    if (cli_fd < 0) return TSIL_ERROR;
    snprintf(line, sizeof line, "IDATA %d\n", cli_import_count);
    send_text(cli_fd, line);
    for (i = 0; i < cli_import_count; i++) {
        snprintf(line, sizeof line, "%d %d %.63s\n",
                 tsil_tsend_server_scale_real_to_int(cli_import[i].value, cli_import[i].scale),
                 cli_import[i].scale, cli_import[i].name);
        send_text(cli_fd, line);
    }
    return read_count(cli_fd) == cli_import_count ? TSIL_SUCCESS : TSIL_ERROR;
}
