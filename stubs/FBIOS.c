/*
 * Stand-in for the vendor's BIOS flash device library (FBIOS.dll), for machines without the
 * board's flash chip. The chip is a plain file and the board's identity comes from FBIOS.cfg,
 * read from the folder this library is loaded from:
 *   chip=<path of the chip file>   model=<model name>   part=<part number>
 *   vendor=<1 AWARD, 2 AMI, 3 AMI UEFI>   flash=<chip name>
 * Signatures follow 003_Interopbelrizo/src/NativeFlashBios.cs (C# long is 64-bit, bool 4 bytes).
 * Status codes: 1 image missing, 2 image size differs from the chip, 3 chip or settings
 * unreadable, 4 output file cannot be created, 5 write failed.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_MODEL_NAME 80
#define MAX_PART_NUMBER 9

static char chip[1024], model[MAX_MODEL_NAME], part[MAX_PART_NUMBER], flash[MAX_MODEL_NAME];
static long long vendor;
static volatile int action, progress;

static void copy_value(char *to, size_t size, const char *from)
{
    snprintf(to, size, "%.*s", (int)strcspn(from, "\r\n"), from);
}

static int load_settings(void)
{
    Dl_info info;
    char path[1024], line[1200];
    chip[0] = model[0] = part[0] = flash[0] = 0;
    vendor = 0;
    if (!dladdr((void *)load_settings, &info))
        return 0;
    copy_value(path, sizeof path, info.dli_fname);
    char *slash = strrchr(path, '/');
    size_t folder = slash ? (size_t)(slash + 1 - path) : 0;
    snprintf(path + folder, sizeof path - folder, "FBIOS.cfg");
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f)) {
        char *value = strchr(line, '=');
        if (!value)
            continue;
        *value++ = 0;
        if (!strcmp(line, "chip")) copy_value(chip, sizeof chip, value);
        else if (!strcmp(line, "model")) copy_value(model, sizeof model, value);
        else if (!strcmp(line, "part")) copy_value(part, sizeof part, value);
        else if (!strcmp(line, "flash")) copy_value(flash, sizeof flash, value);
        else if (!strcmp(line, "vendor")) vendor = atoll(value);
    }
    fclose(f);
    return 1;
}

static long file_size(FILE *f)
{
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    return size;
}

/* Copies everything from one open file to the other, reporting the given action and percent. */
static unsigned char copy_file(FILE *from, FILE *to, long size, int running)
{
    char buffer[4096];
    long done = 0;
    size_t n;
    action = running;
    progress = 0;
    while ((n = fread(buffer, 1, sizeof buffer, from)) > 0) {
        if (fwrite(buffer, 1, n, to) != n)
            return 5;
        done += (long)n;
        progress = size > 0 ? (int)(done * 100 / size) : 100;
    }
    return 0;
}

static void finish(void)
{
    action = 0;
    progress = 100;
}

void Get_Bios_InfoEx(char *szBiosModelname, char *szBiosPartnumber, long long *lBiosVendorType)
{
    load_settings();
    copy_value(szBiosModelname, MAX_MODEL_NAME, model);
    copy_value(szBiosPartnumber, MAX_PART_NUMBER, part);
    *lBiosVendorType = vendor;
}

void Get_Flash_InfoEx(char *szFlashType, unsigned int *FlashSize)
{
    load_settings();
    copy_value(szFlashType, MAX_MODEL_NAME, flash);
    *FlashSize = 0;
    FILE *f = fopen(chip, "rb");
    if (f) {
        *FlashSize = (unsigned int)file_size(f);
        fclose(f);
    }
}

unsigned char SaveBiosEx(int mode, const char *FilePathName)
{
    (void)mode;
    FILE *from = load_settings() ? fopen(chip, "rb") : NULL;
    if (!from)
        return 3;
    FILE *to = fopen(FilePathName, "wb");
    if (!to) {
        fclose(from);
        return 4;
    }
    unsigned char status = copy_file(from, to, file_size(from), 2);
    fclose(from);
    if (fclose(to) != 0 && status == 0)
        status = 5;
    finish();
    return status;
}

unsigned char FlashBiosEx(int mode, const char *FilePathName, int ClearDMI, int LoadCOMSDefault, unsigned int para)
{
    (void)mode; (void)ClearDMI; (void)LoadCOMSDefault; (void)para;
    FILE *image = fopen(FilePathName, "rb");
    if (!image)
        return 1;
    FILE *current = load_settings() ? fopen(chip, "rb") : NULL;
    if (!current) {
        fclose(image);
        return 3;
    }
    long size = file_size(image);
    long chip_size = file_size(current);
    fclose(current);
    if (size != chip_size) {
        fclose(image);
        return 2;
    }
    FILE *to = fopen(chip, "r+b");
    if (!to) {
        fclose(image);
        return 3;
    }
    unsigned char status = copy_file(image, to, size, 3);
    fclose(image);
    if (fclose(to) != 0 && status == 0)
        status = 5;
    finish();
    return status;
}

void Get_Progress_Status(int *iAction, int *iProgress, int *iFlag)
{
    *iAction = action;
    *iProgress = progress;
    *iFlag = 0;
}
