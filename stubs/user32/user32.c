/*
 * Stand-in for the two user32 calls the plug-ins make (not Windows code). Windows is not here:
 * under Mono the plug-ins' [DllImport("user32.dll")] / ("User32.dll") are mapped to this library
 * by the dllmap in out/DormeLix18x64.dll.config and out/DormeLix21x86.dll.config.
 * It keeps the active window handle that SetActiveWindow is given, as the window manager would.
 */
#include <stdint.h>

static intptr_t active_window;

/* The window the user works in now: the last one made active (none at start). */
intptr_t GetForegroundWindow(void)
{
    return active_window;
}

/* Makes hWnd the active window and returns the one that was active before. */
intptr_t SetActiveWindow(intptr_t hWnd)
{
    intptr_t previous = active_window;
    active_window = hWnd;
    return previous;
}
