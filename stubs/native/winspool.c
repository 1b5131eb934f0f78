/* Stand-in for the default-printer switch of Windows' winspool.drv (GetDefaultPrinter,
 * SetDefaultPrinter), which Mono lacks. Not the Windows spooler: the default printer is kept in this
 * process. It starts as the printer system's default and may only be set to an installed printer;
 * both are read through libcups (cupsGetDefault, cupsGetDests). Strings are UTF-16, as Mono
 * marshals CharSet.Unicode. Built as bin/libwinspool.so; FaxHelperXps.exe.config maps winspool.drv to it. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *name; char *instance; int is_default; int num_options; void *options; } cups_dest_t;

static char default_printer[1024];
static int default_set;

static void *cups(const char *symbol)
{
    static void *lib;
    if (!lib)
        lib = dlopen("libcups.so.2", RTLD_LAZY);
    return lib ? dlsym(lib, symbol) : NULL;
}

static int is_installed(const char *name)
{
    int (*get_dests)(cups_dest_t **) = (int (*)(cups_dest_t **))cups("cupsGetDests");
    void (*free_dests)(int, cups_dest_t *) = (void (*)(int, cups_dest_t *))cups("cupsFreeDests");
    cups_dest_t *dests = NULL;
    int found = 0;
    if (!get_dests || !free_dests)
        return 0;
    int n = get_dests(&dests);
    for (int i = 0; i < n; i++)
        if (strcmp(dests[i].name, name) == 0)
            found = 1;
    free_dests(n, dests);
    return found;
}

/* BOOL GetDefaultPrinter(LPWSTR pszBuffer, LPDWORD pcchBuffer) */
int GetDefaultPrinter(uint16_t *buffer, uint32_t *size)
{
    if (!default_set) {
        const char *(*get_default)(void) = (const char *(*)(void))cups("cupsGetDefault");
        const char *name = get_default ? get_default() : NULL;
        if (!name)
            return 0;
        strncpy(default_printer, name, sizeof(default_printer) - 1);
        default_set = 1;
    }
    uint32_t need = (uint32_t)strlen(default_printer) + 1;
    if (!buffer || *size < need) {
        *size = need;
        return 0;
    }
    for (uint32_t i = 0; i < need; i++)
        buffer[i] = (unsigned char)default_printer[i];
    *size = need;
    return 1;
}

/* BOOL SetDefaultPrinter(LPCWSTR pszPrinter) */
int SetDefaultPrinter(const uint16_t *printer)
{
    char name[sizeof(default_printer)];
    size_t n = 0;
    while (printer && printer[n] && n < sizeof(name) - 1) {
        name[n] = (char)printer[n];
        n++;
    }
    name[n] = 0;
    if (n == 0)
        return 1;
    if (!is_installed(name))
        return 0;
    strcpy(default_printer, name);
    default_set = 1;
    return 1;
}
