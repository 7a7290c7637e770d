/*
 * Stand-in for the STM32CubeProgrammer API shared library (CubeProgrammer_API): the simulated
 * DFU device. One device (VID 0x0483, PID 0xDF11, index "USB1") with 1 MiB of flash at
 * 0x08000000 in one bank: 4 x 16 KiB, 1 x 64 KiB and 7 x 128 KiB sectors. Writes clear bits
 * only (new = old & data), so only an erased sector takes new data. Execute leaves DFU mode: the
 * device drops from the list until a test puts it back with simSetDfuDevice.
 */
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include "cubeprog.h"

#define FLASH_SIZE 0x100000u
#define SECTOR_COUNT 12
#define DFU_VID 0x0483
#define DFU_PID 0xDF11

typedef struct
{
    unsigned short deviceId;
    int flashSize;
} generalInf;

static const unsigned int sectorSizes[SECTOR_COUNT] = {
    0x4000, 0x4000, 0x4000, 0x4000, 0x10000,
    0x20000, 0x20000, 0x20000, 0x20000, 0x20000, 0x20000, 0x20000
};

static unsigned char flash[FLASH_SIZE];
static int flashReady;
static int devicePresent = 1;
static int connected;
static dfuDeviceInfo *deviceList;
static generalInf info = { 0x0413, FLASH_SIZE };
static displayCallBacks callbacks;
static char loadersPath[512];
static int verbosity;

static void ensureFlash(void)
{
    if (!flashReady)
    {
        memset(flash, 0xFF, sizeof(flash));
        flashReady = 1;
    }
}

static unsigned int sectorAddress(unsigned int index)
{
    unsigned int address = FLASH_BASE;
    for (unsigned int i = 0; i < index; i++)
        address += sectorSizes[i];
    return address;
}

static int inFlash(unsigned int address, unsigned int size)
{
    return address >= FLASH_BASE && size <= FLASH_SIZE && address - FLASH_BASE <= FLASH_SIZE - size;
}

/* Reports progress in 4 KiB steps, as a transfer over USB would. */
static void progress(unsigned int done, unsigned int total)
{
    if (callbacks.loadBar != NULL)
        callbacks.loadBar((int)done, (int)total);
}

void cpLog(const wchar_t *format, ...)
{
    wchar_t line[256];
    va_list args;
    if (callbacks.logMessage == NULL)
        return;
    va_start(args, format);
    int n = vswprintf(line, sizeof(line) / sizeof(line[0]), format, args);
    va_end(args);
    callbacks.logMessage(verbosity, n < 0 ? format : line);
}

void setLoadersPath(const char *path)
{
    strncpy(loadersPath, path != NULL ? path : "", sizeof(loadersPath) - 1);
}

void setVerbosityLevel(int level)
{
    verbosity = level;
}

void setDisplayCallbacks(const displayCallBacks *c)
{
    callbacks = *c;
}

int getDfuDeviceList(dfuDeviceInfo **list, int iPID, int iVID)
{
    free(deviceList);
    deviceList = NULL;
    *list = NULL;
    if (!devicePresent || iPID != DFU_PID || iVID != DFU_VID)
        return 0;
    deviceList = calloc(1, sizeof(dfuDeviceInfo));
    strcpy(deviceList->usbIndex, "USB1");
    deviceList->busNumber = 1;
    deviceList->addressNumber = 1;
    strcpy(deviceList->productId, "Simulated DFU device");
    strcpy(deviceList->serialNumber, "SIM0001");
    deviceList->dfuVersion = 0x011A;
    *list = deviceList;
    return 1;
}

void deleteInterfaceList(void)
{
    free(deviceList);
    deviceList = NULL;
}

int connectDfuBootloader(const char *usbIndex)
{
    if (!devicePresent || usbIndex == NULL || strcmp(usbIndex, "USB1") != 0)
        return CP_NO_DEVICE;
    connected = 1;
    cpLog(L"Connected to %s", usbIndex);
    return CP_OK;
}

int checkDeviceConnection(void)
{
    return connected;
}

void disconnect(void)
{
    connected = 0;
}

generalInf *getDeviceGeneralInf(void)
{
    return connected ? &info : NULL;
}

/* One block holds the structure, its bank and the sectors, so freeLibraryMemory frees it whole. */
int getStorageStructure(storageStructure **deviceStorageStruct)
{
    if (!connected)
        return CP_NOT_CONNECTED;
    storageStructure *s = malloc(sizeof(storageStructure) + sizeof(deviceBank) + SECTOR_COUNT * sizeof(bankSector));
    s->banksNumber = 1;
    s->banks = (deviceBank *)(s + 1);
    s->banks->sectorsNumber = SECTOR_COUNT;
    s->banks->sectors = (bankSector *)(s->banks + 1);
    for (unsigned int i = 0; i < SECTOR_COUNT; i++)
    {
        s->banks->sectors[i].index = i;
        s->banks->sectors[i].size = sectorSizes[i];
        s->banks->sectors[i].address = sectorAddress(i);
    }
    *deviceStorageStruct = s;
    return CP_OK;
}

void freeLibraryMemory(void *ptr)
{
    free(ptr);
}

int readMemory(unsigned int address, unsigned char **data, unsigned int size)
{
    if (!connected)
        return CP_NOT_CONNECTED;
    if (!inFlash(address, size))
        return CP_READ_ERROR;
    ensureFlash();
    *data = malloc(size > 0 ? size : 1);
    for (unsigned int done = 0; done < size; done += 0x1000)
    {
        unsigned int n = size - done < 0x1000 ? size - done : 0x1000;
        memcpy(*data + done, flash + (address - FLASH_BASE) + done, n);
        progress(done + n, size);
    }
    cpLog(L"Read %u bytes at 0x%08X", size, address);
    return CP_OK;
}

int writeMemory(unsigned int address, const unsigned char *data, unsigned int size)
{
    if (!connected)
        return CP_NOT_CONNECTED;
    if (!inFlash(address, size))
        return CP_WRITE_ERROR;
    ensureFlash();
    for (unsigned int i = 0; i < size; i++)
    {
        flash[address - FLASH_BASE + i] &= data[i];
        if ((i + 1) % 0x1000 == 0 || i + 1 == size)
            progress(i + 1, size);
    }
    cpLog(L"Wrote %u bytes at 0x%08X", size, address);
    return CP_OK;
}

int sectorErase(const unsigned int sectors[], unsigned int sectorNbr)
{
    if (!connected)
        return CP_NOT_CONNECTED;
    for (unsigned int i = 0; i < sectorNbr; i++)
    {
        if (sectors[i] >= SECTOR_COUNT)
            return CP_ERASE_ERROR;
    }
    ensureFlash();
    for (unsigned int i = 0; i < sectorNbr; i++)
    {
        memset(flash + sectorAddress(sectors[i]) - FLASH_BASE, 0xFF, sectorSizes[sectors[i]]);
        cpLog(L"Erased sector %u", sectors[i]);
    }
    return CP_OK;
}

int execute(int address)
{
    if (!connected)
        return CP_NOT_CONNECTED;
    cpLog(L"Start at 0x%08X", (unsigned int)address);
    connected = 0;
    devicePresent = 0;
    return CP_OK;
}

/* Not part of the API: lets a test put the device into DFU mode (1) or take it away (0). The
   program never calls it. */
void simSetDfuDevice(int present)
{
    devicePresent = present;
    if (!present)
        connected = 0;
}
