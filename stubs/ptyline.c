/*
 * Stand-in for the modem-control lines of a real serial port, for tests on a pseudo-terminal.
 * Mono's SerialPort.Open always sets DTR, and a pty answers the modem-line ioctls with ENOTTY.
 * Loaded with LD_PRELOAD, this lets TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed where the
 * real ioctl fails with ENOTTY; TIOCMGET then reports no lines set. Every other call is passed on.
 * Build: gcc -shared -fPIC -o ptyline.so ptyline.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *argument;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, argument);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
