/*
 * Stand-in for the Windows behaviour that CylaLio relies on, preloaded into Mono (LD_PRELOAD) by
 * stubs/netns.sh. Not part of the library.
 *
 * ioctl: Windows accepts SIO_RCVALL (IOControlCode.ReceiveAll) on a raw socket; Mono hands it to
 * Linux, which refuses it. That one request succeeds here; every other goes to libc.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

#define SIO_RCVALL 0x98000001u

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next_ioctl)(int, unsigned long, void *);
    va_list args;
    void *argument;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    if ((unsigned int)request == SIO_RCVALL)
        return 0;
    if (!next_ioctl)
        next_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    return next_ioctl(fd, request, argument);
}
