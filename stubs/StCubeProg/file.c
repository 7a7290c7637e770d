/*
 * Stand-in for the STM32CubeProgrammer API shared library (CubeProgrammer_API): fileOpen and
 * freeFileData. Reads a firmware file for real into address segments, by its extension: Intel
 * HEX (.hex, .ihex), Motorola S-record (.srec, .s19, .s28, .s37, .mot) or raw binary (.bin, one
 * segment at the flash base). Contiguous records join into one segment. A missing, unsupported
 * or malformed file gives NULL.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "cubeprog.h"

enum { FILE_HEX = 1, FILE_SREC = 2, FILE_BIN = 3 };

/* Adds bytes at an address: to the last segment if they follow it, else as a new segment. */
static void addData(fileData_C *f, unsigned int address, const unsigned char *bytes, int n)
{
    segmentData_C *last = f->segmentsNbr > 0 ? &f->segments[f->segmentsNbr - 1] : NULL;
    if (last == NULL || (unsigned int)last->address + (unsigned int)last->size != address)
    {
        f->segments = realloc(f->segments, (f->segmentsNbr + 1) * sizeof(segmentData_C));
        last = &f->segments[f->segmentsNbr++];
        last->address = (int)address;
        last->size = 0;
        last->data = NULL;
    }
    last->data = realloc(last->data, last->size + n);
    memcpy(last->data + last->size, bytes, n);
    last->size += n;
}

static int nibble(char c)
{
    return c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'F' ? c - 'A' + 10 : c >= 'a' && c <= 'f' ? c - 'a' + 10 : -1;
}

/* Decodes hex digit pairs up to the line end into bytes; returns the count, or -1 on a bad digit. */
static int hexBytes(const char *text, unsigned char *out)
{
    int n = 0;
    for (; text[0] != '\0' && text[0] != '\r' && text[0] != '\n'; text += 2)
    {
        int high = nibble(text[0]), low = high < 0 ? -1 : nibble(text[1]);
        if (low < 0)
            return -1;
        out[n++] = (unsigned char)(high << 4 | low);
    }
    return n;
}

/* Intel HEX: data (00), end (01), extended segment (02) and linear (04) address records. */
static int readHexLine(fileData_C *f, const char *line, unsigned char *b, unsigned int *base)
{
    int n = line[0] == ':' ? hexBytes(line + 1, b) : -1;
    unsigned char sum = 0;
    if (n < 5 || n != b[0] + 5)
        return -1;
    for (int i = 0; i < n; i++)
        sum += b[i];
    if (sum != 0)
        return -1;
    unsigned int offset = (b[1] << 8) | b[2];
    switch (b[3])
    {
    case 0x00: addData(f, *base + offset, b + 4, b[0]); return 0;
    case 0x01: return 1;
    case 0x02: *base = ((b[4] << 8) | b[5]) << 4; return 0;
    case 0x04: *base = ((b[4] << 8) | b[5]) << 16; return 0;
    case 0x03: case 0x05: return 0;
    default: return -1;
    }
}

/* S-record: S1/S2/S3 data with 2/3/4 address bytes; S0, S5, S6 skipped; S7/S8/S9 end. */
static int readSrecLine(fileData_C *f, const char *line, unsigned char *b)
{
    static const int addressBytes[10] = { 2, 2, 3, 4, 0, 2, 3, 4, 3, 2 };
    int type = line[0] == 'S' ? line[1] - '0' : -1;
    int n = type >= 0 && type <= 9 && addressBytes[type] > 0 ? hexBytes(line + 2, b) : -1;
    unsigned char sum = 0;
    if (n < 1 || n != b[0] + 1 || b[0] < addressBytes[type] + 1)
        return -1;
    for (int i = 0; i < n; i++)
        sum += b[i];
    if (sum != 0xFF)
        return -1;
    unsigned int address = 0;
    for (int i = 0; i < addressBytes[type]; i++)
        address = (address << 8) | b[1 + i];
    if (type >= 1 && type <= 3)
        addData(f, address, b + 1 + addressBytes[type], b[0] - addressBytes[type] - 1);
    return type >= 7 ? 1 : 0;
}

static int readText(fileData_C *f, FILE *in)
{
    char *line = NULL;
    size_t cap = 0;
    unsigned char b[300];
    unsigned int base = 0;
    int state = 0;
    while (state == 0 && getline(&line, &cap, in) > 0)
    {
        if (line[0] == '\r' || line[0] == '\n')
            continue;
        if (strlen(line) > 2 * sizeof(b))
            state = -1;
        else
            state = f->Type == FILE_HEX ? readHexLine(f, line, b, &base) : readSrecLine(f, line, b);
    }
    free(line);
    return state < 0 || (f->Type == FILE_HEX && state == 0) ? -1 : 0;
}

static int readBinary(fileData_C *f, FILE *in)
{
    unsigned char chunk[4096];
    size_t n;
    unsigned int address = FLASH_BASE;
    while ((n = fread(chunk, 1, sizeof(chunk), in)) > 0)
    {
        addData(f, address, chunk, (int)n);
        address += (unsigned int)n;
    }
    return 0;
}

/* The import marshals the path as UTF-16; it becomes UTF-8 for fopen. */
static void toUtf8(const uint16_t *path, char *out, size_t size)
{
    size_t o = 0;
    for (; *path != 0 && o + 5 < size; path++)
    {
        uint32_t c = *path;
        if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++path - 0xDC00);
        if (c < 0x80)
            out[o++] = (char)c;
        else if (c < 0x800)
            out[o++] = (char)(0xC0 | c >> 6), out[o++] = (char)(0x80 | (c & 0x3F));
        else if (c < 0x10000)
            out[o++] = (char)(0xE0 | c >> 12), out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)), out[o++] = (char)(0x80 | (c & 0x3F));
        else
            out[o++] = (char)(0xF0 | c >> 18), out[o++] = (char)(0x80 | ((c >> 12) & 0x3F)),
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)), out[o++] = (char)(0x80 | (c & 0x3F));
    }
    out[o] = '\0';
}

static int fileType(const char *path)
{
    static const char *names[] = { ".hex", ".ihex", ".srec", ".s19", ".s28", ".s37", ".mot", ".bin" };
    static const int types[] = { FILE_HEX, FILE_HEX, FILE_SREC, FILE_SREC, FILE_SREC, FILE_SREC, FILE_SREC, FILE_BIN };
    const char *dot = strrchr(path, '.');
    for (int i = 0; dot != NULL && i < (int)(sizeof(types) / sizeof(types[0])); i++)
    {
        if (strcasecmp(dot, names[i]) == 0)
            return types[i];
    }
    return 0;
}

void freeFileData(fileData_C *fileData)
{
    if (fileData == NULL)
        return;
    for (int i = 0; i < fileData->segmentsNbr; i++)
        free(fileData->segments[i].data);
    free(fileData->segments);
    free(fileData);
}

fileData_C *fileOpen(const uint16_t *filePath)
{
    char path[4096];
    toUtf8(filePath, path, sizeof(path));
    int type = fileType(path);
    FILE *in = type != 0 ? fopen(path, "rb") : NULL;
    if (in == NULL)
    {
        cpLog(L"Cannot open %s", path);
        return NULL;
    }
    fileData_C *f = calloc(1, sizeof(fileData_C));
    f->Type = type;
    int err = type == FILE_BIN ? readBinary(f, in) : readText(f, in);
    fclose(in);
    if (err != 0)
    {
        cpLog(L"Malformed file %s", path);
        freeFileData(f);
        return NULL;
    }
    cpLog(L"Opened %s: %d segments", path, f->segmentsNbr);
    return f;
}
