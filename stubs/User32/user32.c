/*
 * Stand-in for the Windows user32 window-message functions that
 * customizerDriversLib/src/Interop/Windows/WinDetect.cs calls through the User32 and WinUser
 * classes, so that DriverMain starts on Linux. A window class and a window are accepted and
 * device notifications registered, but no message and no device ever arrives: GetMessageW blocks
 * until the calling thread's window is destroyed, or sent WM_CLOSE by PostMessageW, then returns 0.
 * It does nothing else.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    int destroyed;
} window;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static __thread window *threadWindow;

uint16_t RegisterClassW(const void *wndClass)
{
    (void)wndClass;
    return 1;
}

void *CreateWindowExW(uint32_t exStyle, const uint16_t *className, const uint16_t *windowName, uint32_t style,
    int x, int y, int width, int height, void *parent, void *menu, void *instance, void *param)
{
    (void)exStyle, (void)className, (void)windowName, (void)style, (void)x, (void)y, (void)width, (void)height;
    (void)parent, (void)menu, (void)instance, (void)param;
    threadWindow = calloc(1, sizeof(window));
    return threadWindow;
}

intptr_t DefWindowProcW(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd, (void)msg, (void)wParam, (void)lParam;
    return 0;
}

/* msg points at the caller's MSG (48 bytes on x64); it is cleared, as no message ever comes. */
int GetMessageW(void *msg, void *hWnd, uint32_t min, uint32_t max)
{
    (void)hWnd, (void)min, (void)max;
    memset(msg, 0, 48);
    pthread_mutex_lock(&lock);
    while (threadWindow == NULL || !threadWindow->destroyed)
        pthread_cond_wait(&changed, &lock);
    pthread_mutex_unlock(&lock);
    return 0;
}

int TranslateMessage(const void *msg)
{
    (void)msg;
    return 0;
}

intptr_t DispatchMessageW(const void *msg)
{
    (void)msg;
    return 0;
}

/* The window stays allocated: its thread may still be waking up to read the flag. */
int DestroyWindow(void *hWnd)
{
    pthread_mutex_lock(&lock);
    ((window *)hWnd)->destroyed = 1;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return 1;
}

/* The only message posted is WM_CLOSE, which on Windows destroys the window on its own thread and
   so ends its pump; here it ends the window at once. */
int PostMessageW(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    (void)msg, (void)wParam, (void)lParam;
    return DestroyWindow(hWnd);
}

void *RegisterDeviceNotificationW(void *recipient, const void *filter, uint32_t flags)
{
    (void)filter, (void)flags;
    return recipient;
}

int UnregisterDeviceNotification(void *handle)
{
    (void)handle;
    return 1;
}
