/*
 * Stand-in for the modem lines of a serial port, for a pseudo terminal that plays one.
 *
 * Mono's SerialPort sets DTR and RTS when it opens a port; a pty has no modem lines and refuses
 * those ioctls, and it carries no parity and no 7-bit characters, so glibc refuses such line
 * settings. Either way the port cannot open. Loaded with LD_PRELOAD, this answers the modem-line
 * requests as a port whose lines follow what was set, and takes the line settings that the pty
 * cannot keep; the bytes pass unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (next_ioctl == NULL)
        next_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = next_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && isatty(fd)) {
        switch (request) {
        case TIOCMGET: *(int *)arg = lines; return 0;
        case TIOCMSET: lines = *(int *)arg; return 0;
        case TIOCMBIS: lines |= *(int *)arg; return 0;
        case TIOCMBIC: lines &= ~*(int *)arg; return 0;
        }
    }
    return result;
}

int tcsetattr(int fd, int actions, const struct termios *settings)
{
    static int (*next_tcsetattr)(int, int, const struct termios *);
    int result;

    if (next_tcsetattr == NULL)
        next_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

    result = next_tcsetattr(fd, actions, settings);
    if (result == -1 && errno == EINVAL && isatty(fd))
        return 0;
    return result;
}
