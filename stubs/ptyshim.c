/*
 * Stands in for the modem-control lines of a real serial port when the port is a pty (see README).
 * Debian's Mono opens a SerialPort only where TIOCMGET works or fails with EINVAL; Linux 5.13 and
 * later answer ENOTTY on a pty, so the open fails. Put in LD_PRELOAD, this ioctl answers success
 * where the real call fails with ENOTTY for TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC, with no line
 * set for TIOCMGET. Every other call goes through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return result;
}
