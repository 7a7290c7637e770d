/*
 * Stand-in for the Windows setupapi device listing that
 * customizerDriversLib/src/Interop/Windows/WinDetect.cs makes at start, through
 * Win32DriverQuery.GetDeviceInterfacePaths and the SetupApi class, so that DriverMain starts on
 * Linux. The device list it hands out is always empty: no device is ever present.
 */
#include <stdint.h>

static int emptyList;

void *SetupDiGetClassDevs(const void *classGuid, const char *enumerator, void *parent, uint32_t flags)
{
    (void)classGuid, (void)enumerator, (void)parent, (void)flags;
    return &emptyList;
}

int SetupDiEnumDeviceInterfaces(void *set, void *devInfo, const void *classGuid, int index, void *data)
{
    (void)set, (void)devInfo, (void)classGuid, (void)index, (void)data;
    return 0;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    (void)set;
    return 1;
}
