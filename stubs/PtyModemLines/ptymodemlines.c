// Stand-in for a serial cable's modem-control lines (DTR, RTS, ...) on the simulator's pseudo-terminal. A
// pseudo-terminal has none, and Mono's SerialPort will not open a port whose lines it cannot set. Preloaded
// into Mono (LD_PRELOAD), this answers the modem-line requests that a pseudo-terminal refuses as a cable
// would: the lines are kept per open port and read back as set. Every other request is passed on unchanged.
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    va_list arguments;
    va_start(arguments, request);
    int *argument = va_arg(arguments, int *);
    va_end(arguments);
    static int (*next)(int, unsigned long, void *);
    if (!next)
        next = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = next(fd, request, argument);
    if (result != -1 || errno != ENOTTY || fd < 0 || fd >= 1024)
        return result;
    switch (request)
    {
    case TIOCMGET: *argument = lines[fd]; return 0;
    case TIOCMSET: lines[fd] = *argument; return 0;
    case TIOCMBIS: lines[fd] |= *argument; return 0;
    case TIOCMBIC: lines[fd] &= ~*argument; return 0;
    }
    return result;
}
