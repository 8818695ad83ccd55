/* ptyserial.c: a stand-in for a serial line's modem signals, an LD_PRELOAD shim that lets
 * Mono's SerialPort open a pseudo-terminal. Mono clears DTR and RTS on open with TIOCMGET and
 * TIOCMSET, which a pty refuses with ENOTTY; on that error alone TIOCMGET answers no signal set
 * and TIOCMSET succeeds. Everything else passes through.
 * Build: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...) {
    static int (*realIoctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!realIoctl)
        realIoctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = realIoctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY) {
        if (request == TIOCMGET) {
            *(int *)arg = 0;
            return 0;
        }
        if (request == TIOCMSET)
            return 0;
    }
    return result;
}
