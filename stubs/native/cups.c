/* Stand-in for the printer list of the machine FaxHelperXps runs on (Mono's System.Drawing reads it
 * through libcups). Not CUPS: the one printer installed is the XPS writer that Windows installs,
 * "Microsoft XPS Document Writer", and it is the default. Only the calls Mono makes for
 * PrinterSettings.InstalledPrinters: cupsGetDefault, cupsGetDests, cupsFreeDests.
 * Built as bin/libcups.so.2; a program finds it ahead of the system's with LD_LIBRARY_PATH=bin. */
#include <stdlib.h>
#include <string.h>

typedef struct { char *name; char *value; } cups_option_t;
typedef struct { char *name; char *instance; int is_default; int num_options; cups_option_t *options; } cups_dest_t;

static const char XPS_PRINTER[] = "Microsoft XPS Document Writer";

const char *cupsGetDefault(void)
{
    return XPS_PRINTER;
}

int cupsGetDests(cups_dest_t **dests)
{
    cups_dest_t *d = calloc(1, sizeof(cups_dest_t));
    d->name = strdup(XPS_PRINTER);
    d->is_default = 1;
    *dests = d;
    return 1;
}

void cupsFreeDests(int num_dests, cups_dest_t *dests)
{
    for (int i = 0; i < num_dests; i++)
        free(dests[i].name);
    free(dests);
}
