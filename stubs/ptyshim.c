/*
 * Stand-in for a real UART under Mono's SerialPort, for the CC3200 module's stand-in
 * (cc3200_module.py), which answers on a pseudo-terminal.
 * LD_PRELOAD library: on a pty, the modem-line ioctls (TIOCMGET, TIOCMSET, TIOCMBIS,
 * TIOCMBIC), which a pty refuses with ENOTTY, succeed; and a break (tcsendbreak, ioctl
 * TCSBRK) arrives at the other end as one lone 0x00 byte, as a UART receiver sees a break.
 * Everything else goes to the C library unchanged.
 * Build: gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>
#include <unistd.h>

/* Unix98 pty slaves have the major numbers 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
        && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

static int send_break(int fd)
{
    tcdrain(fd);
    return write(fd, "", 1) == 1 ? 0 : -1;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (is_pty(fd))
    {
        switch (request)
        {
        case TIOCMGET:
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
            return 0;
        case TIOCMSET:
        case TIOCMBIS:
        case TIOCMBIC:
            return 0;
        case TCSBRK:
            /* A non-zero argument only drains, as tcdrain does. */
            if (arg == 0)
            {
                return send_break(fd);
            }
        }
    }
    if (!real_ioctl)
    {
        real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    }
    return real_ioctl(fd, request, arg);
}

int tcsendbreak(int fd, int duration)
{
    static int (*real_tcsendbreak)(int, int);
    if (is_pty(fd))
    {
        return send_break(fd);
    }
    if (!real_tcsendbreak)
    {
        real_tcsendbreak = dlsym(RTLD_NEXT, "tcsendbreak");
    }
    return real_tcsendbreak(fd, duration);
}
