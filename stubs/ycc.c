/*
 * Stand-in for the vendor's port I/O driver (ycc.dll), for machines without it: only the two
 * calls FlashMgr.Is9SeriesMB makes. The address written to port 0xCF8 is looked up in ycc.cfg,
 * read from the folder this library is loaded from, whose lines are "<address> <dword>" in hex;
 * a read of 0xCFC gives that dword, or 0xFFFFFFFF, as an absent device gives.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

static unsigned int address;

void gb_outpd(unsigned int Port, unsigned long long DataValue)
{
    if (Port == 0xCF8)
        address = (unsigned int)DataValue;
}

unsigned int gb_inpd(unsigned int Port)
{
    Dl_info info;
    char path[1024];
    unsigned int at, value, result = 0xFFFFFFFFu;
    if (Port != 0xCFC || !dladdr((void *)gb_inpd, &info))
        return result;
    snprintf(path, sizeof path, "%s", info.dli_fname);
    char *slash = strrchr(path, '/');
    size_t folder = slash ? (size_t)(slash + 1 - path) : 0;
    snprintf(path + folder, sizeof path - folder, "ycc.cfg");
    FILE *f = fopen(path, "r");
    if (!f)
        return result;
    while (fscanf(f, "%x %x", &at, &value) == 2)
        if (at == address)
            result = value;
    fclose(f);
    return result;
}
