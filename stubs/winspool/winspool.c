/*
 * Stand-in for the Windows print spooler (winspool.drv), so that RawPrinterHelper runs on Linux.
 * It holds the functions RawPrinterHelper calls, under the same names. A printer is a folder
 * under the folder that the environment variable STUB_PRINTERS_DIR names; each document becomes
 * a file in its printer's folder, named after the document ('/' turned into '_'), holding the
 * bytes written to it.
 * Build: gcc -shared -fPIC -o libwinspool.drv.so winspool.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct {
    char *pDocName;
    char *pOutputFile;
    char *pDataType;
} DOC_INFO_1A;

typedef struct {
    char dir[4096];
    FILE *doc;
} Printer;

int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    const char *root = getenv("STUB_PRINTERS_DIR");
    struct stat st;
    Printer *printer;
    (void)defaults;
    *handle = NULL;
    if (root == NULL || name == NULL)
        return 0;
    printer = calloc(1, sizeof(Printer));
    snprintf(printer->dir, sizeof(printer->dir), "%s/%s", root, name);
    if (stat(printer->dir, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(printer);
        return 0;
    }
    *handle = printer;
    return 1;
}

int StartDocPrinterA(void *handle, int level, DOC_INFO_1A *info)
{
    Printer *printer = handle;
    char path[8192];
    char *p;
    (void)level;
    if (printer == NULL || printer->doc != NULL || info == NULL || info->pDocName == NULL)
        return 0;
    snprintf(path, sizeof(path), "%s/%s", printer->dir, info->pDocName);
    for (p = path + strlen(printer->dir) + 1; *p; p++)
        if (*p == '/')
            *p = '_';
    printer->doc = fopen(path, "wb");
    return printer->doc != NULL;
}

int StartPagePrinter(void *handle)
{
    return handle != NULL && ((Printer *)handle)->doc != NULL;
}

int WritePrinter(void *handle, const void *bytes, int count, int *written)
{
    Printer *printer = handle;
    *written = 0;
    if (printer == NULL || printer->doc == NULL)
        return 0;
    *written = (int)fwrite(bytes, 1, (size_t)count, printer->doc);
    return *written == count;
}

int EndPagePrinter(void *handle)
{
    return StartPagePrinter(handle);
}

int EndDocPrinter(void *handle)
{
    Printer *printer = handle;
    int ok;
    if (printer == NULL || printer->doc == NULL)
        return 0;
    ok = fclose(printer->doc) == 0;
    printer->doc = NULL;
    return ok;
}

int ClosePrinter(void *handle)
{
    Printer *printer = handle;
    if (printer == NULL)
        return 0;
    if (printer->doc != NULL)
        fclose(printer->doc);
    free(printer);
    return 1;
}
