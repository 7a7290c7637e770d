/*
 * Stand-in for FTDI's D2XX library (ftd2xx), with simulated GSC400 units behind it. Only the
 * D2XX calls RapidCoreDriver makes (src/Support/Ftd2xx.cs) are here.
 *
 * Each unit has a D2XX serial number and a 16 KiB memory image (0x0000-0x3FFF), erased to 0xFF
 * but for its identity block: 02 05 03 01 FF FF FF FF FF FF 01 02 FF 0C 00 07 09 at 0x0000 and
 * 04 at 0x3FE0 (hardware 2.05, firmware 3.01 revision 4, serial 1212079). A unit decodes the
 * framing of 002's GSC400Com (the project's own): command, address (2 bytes, high first), length
 * (2 bytes, high first), data (write only), check byte (the frame's bytes sum to 0). It replies
 * command, status (0 OK, 1 refused: outside the image or unknown command, 2 bad check), the data
 * of an OK read, check byte. A read or write answers from and into the image; a reset ('X') is
 * acknowledged. FT_Read waits the read timeout when fewer bytes are there than asked.
 *
 * Not part of the library, for tests only: simAddUnit plugs a unit in (a new serial gets a new
 * image, a known one keeps its own), simRemoveUnit unplugs it (its opens fail, and the open
 * connection's transfers fail with FT_IO_ERROR until it is closed), simFailNextTransfer makes
 * the unit's next FT_Write or FT_Read fail with FT_IO_ERROR, and simResets and simRefusals count
 * the resets it acknowledged and the requests it refused.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define FT_OK 0
#define FT_INVALID_HANDLE 1
#define FT_DEVICE_NOT_FOUND 2
#define FT_DEVICE_NOT_OPENED 3
#define FT_IO_ERROR 4
#define FT_OPEN_BY_SERIAL_NUMBER 1
#define FT_PURGE_RX 1
#define FT_PURGE_TX 2
#define FT_FLAGS_OPENED 1
#define FT_DEVICE_232R 5
#define USB_ID 0x04036001u

#define MAX_UNITS 16
#define IMAGE_SIZE 0x4000
#define MAX_FRAME (6 + 0xFFFF)

typedef struct
{
    char serial[16];
    int present;
    int open;       /* the generation of the open connection, 0 when closed */
    int dead;       /* the open connection was unplugged */
    int failNext;
    int resets;
    int refusals;
    uint32_t readTimeout;
    unsigned char image[IMAGE_SIZE];
    unsigned char in[MAX_FRAME];
    unsigned int inLength;
    unsigned char out[IMAGE_SIZE + 3];
    unsigned int outLength;
} unit;

static const unsigned char identity[17] = { 2, 5, 3, 1, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 1, 2, 0xFF, 12, 0, 7, 9 };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static unit units[MAX_UNITS];
static int unitCount;
static int generation;
static int listed[MAX_UNITS];
static uint32_t listCount;

static unit *findSerial(const char *serial)
{
    for (int i = 0; i < unitCount; i++)
        if (strncmp(units[i].serial, serial, sizeof(units[i].serial) - 1) == 0)
            return &units[i];
    return NULL;
}

/* A handle is the connection's generation and the unit's index; a closed one finds nothing. */
static unit *fromHandle(void *handle)
{
    intptr_t h = (intptr_t)handle;
    int index = (int)(h & 0xFF) - 1;
    if (index < 0 || index >= unitCount || units[index].open == 0 || units[index].open != (int)(h >> 8))
        return NULL;
    return &units[index];
}

static uint32_t transferFault(unit *u)
{
    if (!u->present || u->dead || u->failNext)
    {
        u->failNext = 0;
        return FT_IO_ERROR;
    }
    return FT_OK;
}

static void reply(unit *u, unsigned char command, unsigned char status, const unsigned char *data, unsigned int length)
{
    unsigned char sum = (unsigned char)(command + status);
    if (u->outLength + length + 3 > sizeof(u->out))
        return;
    u->out[u->outLength++] = command;
    u->out[u->outLength++] = status;
    for (unsigned int i = 0; i < length; i++)
    {
        u->out[u->outLength++] = data[i];
        sum += data[i];
    }
    u->out[u->outLength++] = (unsigned char)-sum;
}

/* Answers every whole request frame received so far. */
static void decode(unit *u)
{
    while (u->inLength >= 6)
    {
        unsigned char command = u->in[0];
        unsigned int address = (u->in[1] << 8) | u->in[2];
        unsigned int length = (u->in[3] << 8) | u->in[4];
        unsigned int frame = 6 + (command == 'W' ? length : 0);
        if (u->inLength < frame)
            return;

        unsigned char sum = 0;
        for (unsigned int i = 0; i < frame; i++)
            sum += u->in[i];
        int memory = command == 'R' || command == 'W';
        if (sum != 0)
            reply(u, command, 2, NULL, 0);
        else if ((!memory && command != 'X') || (memory && address + length > IMAGE_SIZE))
        {
            u->refusals++;
            reply(u, command, 1, NULL, 0);
        }
        else if (command == 'R')
            reply(u, command, 0, u->image + address, length);
        else
        {
            if (command == 'W')
                memcpy(u->image + address, u->in + 5, length);
            else if (command == 'X')
                u->resets++;
            reply(u, command, 0, NULL, 0);
        }

        u->inLength -= frame;
        memmove(u->in, u->in + frame, u->inLength);
    }
}

uint32_t FT_CreateDeviceInfoList(uint32_t *count)
{
    pthread_mutex_lock(&lock);
    listCount = 0;
    for (int i = 0; i < unitCount; i++)
        if (units[i].present)
            listed[listCount++] = i;
    *count = listCount;
    pthread_mutex_unlock(&lock);
    return FT_OK;
}

uint32_t FT_GetDeviceInfoDetail(uint32_t index, uint32_t *flags, uint32_t *type, uint32_t *id, uint32_t *locId,
    char *serial, char *description, void **handle)
{
    pthread_mutex_lock(&lock);
    if (index >= listCount)
    {
        pthread_mutex_unlock(&lock);
        return FT_DEVICE_NOT_FOUND;
    }
    unit *u = &units[listed[index]];
    *flags = u->open ? FT_FLAGS_OPENED : 0;
    *type = FT_DEVICE_232R;
    *id = USB_ID;
    *locId = (uint32_t)listed[index] + 1;
    strncpy(serial, u->serial, 16);
    strncpy(description, "GSC400", 64);
    *handle = u->open ? (void *)(((intptr_t)u->open << 8) | (listed[index] + 1)) : NULL;
    pthread_mutex_unlock(&lock);
    return FT_OK;
}

uint32_t FT_OpenEx(const char *arg, uint32_t flags, void **handle)
{
    pthread_mutex_lock(&lock);
    unit *u = flags == FT_OPEN_BY_SERIAL_NUMBER ? findSerial(arg) : NULL;
    uint32_t status = FT_OK;
    if (u == NULL || !u->present)
        status = FT_DEVICE_NOT_FOUND;
    else if (u->open && !u->dead)
        status = FT_DEVICE_NOT_OPENED;
    else
    {
        u->open = ++generation;
        u->dead = 0;
        u->inLength = u->outLength = 0;
        *handle = (void *)(((intptr_t)u->open << 8) | (u - units + 1));
    }
    pthread_mutex_unlock(&lock);
    return status;
}

uint32_t FT_Close(void *handle)
{
    pthread_mutex_lock(&lock);
    unit *u = fromHandle(handle);
    if (u != NULL)
        u->open = u->dead = 0;
    pthread_mutex_unlock(&lock);
    return u != NULL ? FT_OK : FT_INVALID_HANDLE;
}

uint32_t FT_SetBaudRate(void *handle, uint32_t baudRate)
{
    (void)baudRate;
    pthread_mutex_lock(&lock);
    unit *u = fromHandle(handle);
    pthread_mutex_unlock(&lock);
    return u != NULL ? FT_OK : FT_INVALID_HANDLE;
}

uint32_t FT_SetDataCharacteristics(void *handle, unsigned char wordLength, unsigned char stopBits, unsigned char parity)
{
    (void)wordLength, (void)stopBits, (void)parity;
    return FT_SetBaudRate(handle, 0);
}

uint32_t FT_SetTimeouts(void *handle, uint32_t readTimeout, uint32_t writeTimeout)
{
    (void)writeTimeout;
    pthread_mutex_lock(&lock);
    unit *u = fromHandle(handle);
    if (u != NULL)
        u->readTimeout = readTimeout;
    pthread_mutex_unlock(&lock);
    return u != NULL ? FT_OK : FT_INVALID_HANDLE;
}

uint32_t FT_Purge(void *handle, uint32_t mask)
{
    pthread_mutex_lock(&lock);
    unit *u = fromHandle(handle);
    if (u != NULL && (mask & FT_PURGE_RX))
        u->outLength = 0;
    if (u != NULL && (mask & FT_PURGE_TX))
        u->inLength = 0;
    pthread_mutex_unlock(&lock);
    return u != NULL ? FT_OK : FT_INVALID_HANDLE;
}

uint32_t FT_Write(void *handle, const unsigned char *buffer, uint32_t count, uint32_t *written)
{
    pthread_mutex_lock(&lock);
    unit *u = fromHandle(handle);
    uint32_t status = u == NULL ? FT_INVALID_HANDLE : transferFault(u);
    *written = 0;
    if (status == FT_OK)
    {
        /* Bytes past a whole frame's room are lost, as on a full receive buffer. */
        for (uint32_t i = 0; i < count && u->inLength < sizeof(u->in); i++)
            u->in[u->inLength++] = buffer[i];
        *written = count;
        decode(u);
    }
    pthread_mutex_unlock(&lock);
    return status;
}

uint32_t FT_Read(void *handle, unsigned char *buffer, uint32_t count, uint32_t *returned)
{
    pthread_mutex_lock(&lock);
    unit *u = fromHandle(handle);
    *returned = 0;
    uint32_t status = u == NULL ? FT_INVALID_HANDLE : transferFault(u);
    if (status == FT_OK && u->outLength < count)
    {
        uint32_t timeout = u->readTimeout;
        pthread_mutex_unlock(&lock);
        usleep(timeout * 1000);
        pthread_mutex_lock(&lock);
        u = fromHandle(handle);
        status = u == NULL ? FT_INVALID_HANDLE : transferFault(u);
    }
    if (status == FT_OK)
    {
        *returned = count < u->outLength ? count : u->outLength;
        memcpy(buffer, u->out, *returned);
        u->outLength -= *returned;
        memmove(u->out, u->out + *returned, u->outLength);
    }
    pthread_mutex_unlock(&lock);
    return status;
}

void simAddUnit(const char *serial)
{
    pthread_mutex_lock(&lock);
    unit *u = findSerial(serial);
    if (u == NULL && unitCount < MAX_UNITS)
    {
        u = &units[unitCount++];
        strncpy(u->serial, serial, sizeof(u->serial) - 1);
        memset(u->image, 0xFF, sizeof(u->image));
        memcpy(u->image, identity, sizeof(identity));
        u->image[0x3FE0] = 4;
    }
    if (u != NULL)
        u->present = 1;
    pthread_mutex_unlock(&lock);
}

void simRemoveUnit(const char *serial)
{
    pthread_mutex_lock(&lock);
    unit *u = findSerial(serial);
    if (u != NULL)
    {
        u->present = 0;
        u->dead = u->open != 0;
    }
    pthread_mutex_unlock(&lock);
}

void simFailNextTransfer(const char *serial)
{
    pthread_mutex_lock(&lock);
    unit *u = findSerial(serial);
    if (u != NULL)
        u->failNext = 1;
    pthread_mutex_unlock(&lock);
}

static int counted(const char *serial, int refusals)
{
    pthread_mutex_lock(&lock);
    unit *u = findSerial(serial);
    int count = u == NULL ? 0 : refusals ? u->refusals : u->resets;
    pthread_mutex_unlock(&lock);
    return count;
}

int simResets(const char *serial)
{
    return counted(serial, 0);
}

int simRefusals(const char *serial)
{
    return counted(serial, 1);
}
