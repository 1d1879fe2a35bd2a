/*
 * Stand-in for the vendor's BIOS-image logo tool (ChangeLogo.exe), for machines without it.
 *   ChangeLogo.exe /i "rom" /o "out" /r "picture" /f   writes the picture into a copy of rom
 *   ChangeLogo.exe /i "rom" /e "base"                  extracts the logo to base.bmp|jpg|gif
 * The logo lives in a fixed area, the last 64 KiB of the image: "LOGO", the picture's length
 * (4 bytes, little-endian), its type (1 bmp, 2 jpg, 3 gif) and the picture itself. The image
 * keeps its size. The exit code is the result (fblib.ChangeLogoMgr.ChangeLogoInternalErr names
 * some of them): 0 done, 2 no logo in the image, 3 image too small for the logo area, 4 picture
 * unreadable, of an unknown type or too large, 5 image unreadable, 7 output not written,
 * 9 wrong arguments.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define LOGO_AREA (64 * 1024)
#define LOGO_HEADER 9

static const char *extensions[] = { "", "bmp", "jpg", "gif" };

static unsigned char *read_file(const char *path, long *size)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    *size = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *data = malloc(*size > 0 ? *size : 1);
    if (data && fread(data, 1, *size, f) != (size_t)*size) {
        free(data);
        data = NULL;
    }
    fclose(f);
    return data;
}

static int write_file(const char *path, const unsigned char *data, long size)
{
    FILE *f = fopen(path, "wb");
    if (!f)
        return 0;
    int ok = fwrite(data, 1, size, f) == (size_t)size;
    return fclose(f) == 0 && ok;
}

static int picture_type(const unsigned char *p, long size)
{
    if (size >= 2 && p[0] == 'B' && p[1] == 'M') return 1;
    if (size >= 3 && p[0] == 0xFF && p[1] == 0xD8 && p[2] == 0xFF) return 2;
    if (size >= 4 && memcmp(p, "GIF8", 4) == 0) return 3;
    return 0;
}

static int replace_logo(unsigned char *rom, long rom_size, const char *out, const char *picture)
{
    long size = 0;
    unsigned char *pic = read_file(picture, &size);
    int type = pic ? picture_type(pic, size) : 0;
    if (!type || size > LOGO_AREA - LOGO_HEADER) {
        free(pic);
        return 4;
    }
    unsigned char *area = rom + rom_size - LOGO_AREA;
    memset(area, 0xFF, LOGO_AREA);
    memcpy(area, "LOGO", 4);
    for (int i = 0; i < 4; i++)
        area[4 + i] = (unsigned char)(size >> (8 * i));
    area[8] = (unsigned char)type;
    memcpy(area + LOGO_HEADER, pic, size);
    free(pic);
    return write_file(out, rom, rom_size) ? 0 : 7;
}

static int extract_logo(const unsigned char *rom, long rom_size, const char *base)
{
    const unsigned char *area = rom + rom_size - LOGO_AREA;
    long size = 0;
    for (int i = 0; i < 4; i++)
        size |= (long)area[4 + i] << (8 * i);
    int type = area[8];
    if (memcmp(area, "LOGO", 4) != 0 || type < 1 || type > 3 || size > LOGO_AREA - LOGO_HEADER)
        return 2;
    char path[4096];
    snprintf(path, sizeof path, "%s.%s", base, extensions[type]);
    return write_file(path, area + LOGO_HEADER, size) ? 0 : 7;
}

int main(int argc, char **argv)
{
    const char *in = NULL, *out = NULL, *picture = NULL, *base = NULL;
    for (int i = 1; i < argc; i++) {
        const char *value = i + 1 < argc ? argv[i + 1] : NULL;
        if (!strcmp(argv[i], "/i")) in = value, i++;
        else if (!strcmp(argv[i], "/o")) out = value, i++;
        else if (!strcmp(argv[i], "/r")) picture = value, i++;
        else if (!strcmp(argv[i], "/e")) base = value, i++;
    }
    if (!in || !(base || (out && picture)))
        return 9;
    long rom_size = 0;
    unsigned char *rom = read_file(in, &rom_size);
    if (!rom)
        return 5;
    int result = rom_size < LOGO_AREA ? 3 : base ? extract_logo(rom, rom_size, base) : replace_logo(rom, rom_size, out, picture);
    free(rom);
    return result;
}
