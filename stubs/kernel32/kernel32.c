/*
 * Stands in for the two kernel32.dll calls that Utility/HiResTimer.cs imports, which Windows
 * provides and these machines lack. The build compiles it into a shared object named
 * kernel32.dll beside the assemblies, where the runtime finds it for "kernel32.dll".
 * The counter is the monotonic clock in nanoseconds, so the frequency is 10^9 counts a second.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}
