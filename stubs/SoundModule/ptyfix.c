/*
 * Stand-in for the modem-control lines of a real serial adapter, for use when the
 * serial port is a pseudo-terminal (the simulated sound module, soundmodule.py).
 *
 * Mono's System.IO.Ports.SerialPort (libMonoPosixHelper: set_signal, get_signals)
 * reads and sets the DTR/RTS lines with ioctl(TIOCMGET / TIOCMSET); a pty has no
 * modem lines and answers ENOTTY, so SerialPort.Open() throws. This LD_PRELOAD
 * library wraps ioctl(): when a modem-line request fails with ENOTTY or EINVAL it
 * succeeds instead (TIOCMGET reports the lines last set, DTR/RTS/CTS/DSR/CD at
 * first). Every other request, and every request the device accepts, passes through.
 *
 * Build:  gcc -shared -fPIC -o libptyfix.so ptyfix.c -ldl
 * Use:    LD_PRELOAD=/path/to/libptyfix.so mono program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_fn real_ioctl;
    va_list ap;
    void *arg;
    int rc, *value;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");

    rc = real_ioctl(fd, request, arg);
    if (rc != -1 || (errno != ENOTTY && errno != EINVAL))
        return rc;

    value = (int *)arg;
    switch (request) {
    case TIOCMGET:
        *value = lines;
        break;
    case TIOCMSET:
        lines = (lines & ~(TIOCM_DTR | TIOCM_RTS)) | (*value & (TIOCM_DTR | TIOCM_RTS));
        break;
    case TIOCMBIS:
        lines |= *value & (TIOCM_DTR | TIOCM_RTS);
        break;
    case TIOCMBIC:
        lines &= ~(*value & (TIOCM_DTR | TIOCM_RTS));
        break;
    default:
        return rc;
    }
    errno = 0;
    return 0;
}
