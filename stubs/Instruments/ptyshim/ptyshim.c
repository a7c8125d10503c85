/* Part of the instruments stand-in. A pseudo-terminal stands where a USB serial adapter would,
 * but Linux ptys keep no parity or stop-bit setting and have no modem lines, so .NET's SerialPort
 * refuses them. Preloaded into the program, this keeps the line settings a pty's user last set and
 * answers the modem-line calls (RTS, DTR) for ptys as an adapter would. Other files are untouched. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>
#include <sys/ioctl.h>

#define MAX_FD 4096
#define KEPT (PARENB | PARODD | CSTOPB | CSIZE | CRTSCTS)
static tcflag_t kept_cflag[MAX_FD];
static char has_kept[MAX_FD];
static int modem_bits[MAX_FD];

static int is_pty(int fd)
{
    char link[64], target[64];
    if (fd < 0 || fd >= MAX_FD) return 0;
    snprintf(link, sizeof link, "/proc/self/fd/%d", fd);
    ssize_t n = readlink(link, target, sizeof target - 1);
    if (n <= 0) return 0;
    target[n] = 0;
    return strncmp(target, "/dev/pts/", 9) == 0;
}

int tcsetattr(int fd, int action, const struct termios *t)
{
    static int (*real)(int, int, const struct termios *);
    if (!real) real = dlsym(RTLD_NEXT, "tcsetattr");
    int r = real(fd, action, t);
    /* glibc reports failure when a pty dropped the parity bits; the rest was applied. */
    if (is_pty(fd)) { r = 0; kept_cflag[fd] = t->c_cflag & KEPT; has_kept[fd] = 1; }
    return r;
}

int tcgetattr(int fd, struct termios *t)
{
    static int (*real)(int, struct termios *);
    if (!real) real = dlsym(RTLD_NEXT, "tcgetattr");
    int r = real(fd, t);
    if (r == 0 && has_kept[fd] && is_pty(fd)) t->c_cflag = (t->c_cflag & ~KEPT) | kept_cflag[fd];
    return r;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    if (!real) real = dlsym(RTLD_NEXT, "ioctl");
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) && is_pty(fd))
    {
        int *bits = arg;
        if (request == TIOCMGET) *bits = modem_bits[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        else if (request == TIOCMSET) modem_bits[fd] = *bits;
        else if (request == TIOCMBIS) modem_bits[fd] |= *bits;
        else modem_bits[fd] &= ~*bits;
        return 0;
    }
    return real(fd, request, arg);
}
