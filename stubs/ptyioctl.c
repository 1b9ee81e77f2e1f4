/* Stand-in for the modem lines that a real serial port has and a pseudo-terminal lacks.
 * Mono's SerialPort always sets DTR/RTS with TIOCMGET/TIOCMSET; a pty refuses them with
 * ENOTTY. Preloaded (LD_PRELOAD), this ioctl calls the real one and, when one of those
 * modem-line requests fails with ENOTTY, reports success (TIOCMGET: no lines set). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        rc = 0;
    }
    return rc;
}
