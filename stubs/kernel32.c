/*
 * Stand-in for the two Win32 kernel32 ini-file calls fblib.ServerInfo makes, for machines without
 * Windows: GetPrivateProfileString and WritePrivateProfileString, with the signatures in
 * 003_Interopbelrizo/src/NativeKernel32Api.cs. Sections and keys match without regard to case;
 * a missing file, section or key gives the default; a write creates the file, section or key as
 * needed, or replaces the value.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t')
        s++;
    char *end = s + strlen(s);
    while (end > s && strchr(" \t\r\n", end[-1]))
        *--end = 0;
    return s;
}

/* Returns the section name when the line is "[name]", else NULL. */
static char *section_of(char *line)
{
    char *s = trim(line);
    char *close = strchr(s, ']');
    if (*s != '[' || !close)
        return NULL;
    *close = 0;
    return trim(s + 1);
}

/* Returns the value when the line is "key=value" for the given key, else NULL. */
static char *value_of(char *line, const char *key)
{
    char *equals = strchr(line, '=');
    if (!equals)
        return NULL;
    *equals = 0;
    char *name = trim(line);
    if (strcasecmp(name, key) != 0) {
        *equals = '=';
        return NULL;
    }
    return trim(equals + 1);
}

int GetPrivateProfileString(const char *Section, const char *Key, const char *Value, char *Result, int Size, const char *FileName)
{
    char line[4096];
    const char *found = Value ? Value : "";
    char *copy = NULL;
    int in_section = 0;
    FILE *f = fopen(FileName, "r");
    if (f) {
        while (fgets(line, sizeof line, f)) {
            char work[4096];
            strcpy(work, line);
            char *section = section_of(work);
            if (section) {
                in_section = strcasecmp(section, Section) == 0;
                continue;
            }
            char *value;
            if (in_section && (value = value_of(line, Key))) {
                copy = strdup(value);
                found = copy;
                break;
            }
        }
        fclose(f);
    }
    int length = 0;
    if (Size > 0) {
        length = (int)strlen(found);
        if (length > Size - 1)
            length = Size - 1;
        memcpy(Result, found, length);
        Result[length] = 0;
    }
    free(copy);
    return length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *filePath)
{
    char line[4096];
    char *text = NULL;
    size_t text_size = 0;
    FILE *out = open_memstream(&text, &text_size);
    FILE *in = fopen(filePath, "r");
    int in_section = 0, found_section = 0, written = 0;
    if (in) {
        while (fgets(line, sizeof line, in)) {
            char work[4096];
            strcpy(work, line);
            char *name = section_of(work);
            if (name) {
                if (in_section && !written) {
                    fprintf(out, "%s=%s\n", key, val);
                    written = 1;
                }
                in_section = strcasecmp(name, section) == 0;
                found_section |= in_section;
            } else if (in_section && !written) {
                strcpy(work, line);
                if (value_of(work, key)) {
                    fprintf(out, "%s=%s\n", key, val);
                    written = 1;
                    continue;
                }
            }
            fputs(line, out);
            if (line[strlen(line) - 1] != '\n')
                fputc('\n', out);
        }
        fclose(in);
    }
    if (!written) {
        if (!found_section)
            fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, val);
    }
    fclose(out);
    FILE *f = fopen(filePath, "w");
    long ok = f && fwrite(text, 1, text_size, f) == text_size;
    if (f && fclose(f) != 0)
        ok = 0;
    free(text);
    return ok;
}
