/*
 * Stand-in for serial-port hardware: lets Mono's SerialPort open a pseudo-terminal (e.g. a
 * socat pty linked under a port name). A pty has no modem lines, so the modem ioctls that Mono
 * calls on Open (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) fail with ENOTTY there. Loaded with
 * LD_PRELOAD, this wraps ioctl: when one of those fails with ENOTTY it succeeds instead, and
 * TIOCMGET reports DTR, RTS, CTS, DSR and CD as set. Every other call is passed on unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...) {
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg) *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    }
    return result;
}
