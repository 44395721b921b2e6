/*
 * Stand-in for the three Windows calls that DSPDotNet.dll makes, so that it runs under Mono
 * on Linux: Kernel32's QueryPerformanceFrequency and QueryPerformanceCounter (HiPerfTimer),
 * read from the system's monotonic clock, and user32's GetWindowLong (General.IsTopMost),
 * which answers 0: no extended style, so the settings window is not topmost.
 * DSPDotNet.dll.config maps Kernel32.dll and user32.dll onto this library.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

int GetWindowLong(void *hwnd, int index)
{
    return 0;
}
