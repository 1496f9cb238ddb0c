/* TSIL_TCPIP_API.c: stand-in for TSIL_TCPIP_API.dll (wrapper: DataWriter.cs), written for this
 * project: its log lines, and the data set's size, kept here and shown in its trace line. */
#include "tsil_common.h"

#include <stdio.h>

static int data_set_size;

int tsil_tcpip_log_it(const char *m) { return tsil_log_message("TSIL_TCPIP_API", "INFO", m); }
int tsil_tcpip_log_error(const char *m) { return tsil_log_message("TSIL_TCPIP_API", "ERROR", m); }

void tsil_tcpip_data_set_size(int items)
{
    char line[64];
    snprintf(line, sizeof line, "data set size %d, was %d", items, data_set_size);
    data_set_size = items;
    tsil_log("TSIL_TCPIP_API", "DEBUG", line);
}
