/*
 * Stand-in for the STM32CubeProgrammer API shared library (CubeProgrammer_API), which these
 * machines lack. Written from the imports in
 * customizerDriversLib/src/Interop/Stm32CubeProgrammer/Linux/Linux_StCubeProgApi.cs and the
 * structs they marshal: one simulated DFU device with simulated flash, and a real reader of
 * Intel HEX, S-record and raw binary files. This header holds the shared layouts (x64).
 */
#ifndef CUBEPROG_H
#define CUBEPROG_H

#include <wchar.h>

#define CP_OK 0
#define CP_NOT_CONNECTED -1
#define CP_NO_DEVICE -2
#define CP_READ_ERROR -9
#define CP_WRITE_ERROR -10
#define CP_ERASE_ERROR -11

/* Flash base of the simulated device, also the load address of a raw binary file. */
#define FLASH_BASE 0x08000000u

typedef struct
{
    char usbIndex[10];
    int busNumber;
    int addressNumber;
    char productId[100];
    char serialNumber[100];
    unsigned int dfuVersion;
} dfuDeviceInfo;

typedef struct
{
    unsigned int index;
    unsigned int size;
    unsigned int address;
} bankSector;

typedef struct
{
    unsigned int sectorsNumber;
    bankSector *sectors;
} deviceBank;

typedef struct
{
    unsigned int banksNumber;
    deviceBank *banks;
} storageStructure;

typedef struct
{
    int address;
    int size;
    unsigned char *data;
} segmentData_C;

typedef struct
{
    int Type;
    int segmentsNbr;
    segmentData_C *segments;
} fileData_C;

typedef struct
{
    void (*initProgressBar)(void);
    void (*logMessage)(int msgType, const wchar_t *str);
    void (*loadBar)(int x, int n);
} displayCallBacks;

/* Sends a line to the logMessage callback, if one is set. */
__attribute__((visibility("hidden"))) void cpLog(const wchar_t *format, ...);

#endif
