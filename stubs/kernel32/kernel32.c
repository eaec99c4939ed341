/* Stand-in for Windows' kernel32.dll performance counter, for the desktop runtime's HiResTimer
 * under Mono on Linux: QueryPerformanceCounter and QueryPerformanceFrequency over the monotonic
 * clock, counting nanoseconds. The runtime DLL's .dll.config maps kernel32.dll to this library.
 * Build: gcc -shared -fPIC -o libkernel32.so kernel32.c */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
        return 0;
    *count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}
