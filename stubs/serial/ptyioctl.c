/* Stand-in for the serial ports' modem lines (MIVENIX stubs/serial): an LD_PRELOAD shim.
 * Mono's SerialPort sets RTS/DTR with ioctl(TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC), which a pty refuses.
 * For a tty that refuses them, this keeps the lines per descriptor and, when SERIAL_SIGNALS_LOG names a
 * file, appends "<name> RTS=<0|1> DTR=<0|1>" on each change (<name>: the link in the working folder that
 * points at the pty, e.g. COM4, else the pty's path); this is how a relay opening is seen.
 * The lines of a descriptor go back to 0 when it is closed.
 * Build: gcc -shared -fPIC -o libptyioctl.so ptyioctl.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines[4096];

static void report(int fd, int v)
{
    const char *log = getenv("SERIAL_SIGNALS_LOG");
    char pty[256] = "", name[256], target[256], path[64], msg[600];
    if (log == NULL || *log == 0) return;
    snprintf(path, sizeof path, "/proc/self/fd/%d", fd);
    ssize_t n = readlink(path, pty, sizeof pty - 1);
    pty[n > 0 ? n : 0] = 0;
    strcpy(name, pty);
    DIR *d = opendir(".");
    for (struct dirent *e; d != NULL && (e = readdir(d)) != NULL;)
    {
        n = readlink(e->d_name, target, sizeof target - 1);
        if (n > 0 && (target[n] = 0, strcmp(target, pty) == 0)) { snprintf(name, sizeof name, "%s", e->d_name); break; }
    }
    if (d != NULL) closedir(d);
    int f = open(log, O_WRONLY | O_APPEND | O_CREAT, 0644);
    if (f < 0) return;
    n = snprintf(msg, sizeof msg, "%s RTS=%d DTR=%d\n", name, (v & TIOCM_RTS) != 0, (v & TIOCM_DTR) != 0);
    if (write(f, msg, n) < 0) { }
    close(f);
}

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (real == NULL) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r == 0 || (req != TIOCMGET && req != TIOCMSET && req != TIOCMBIS && req != TIOCMBIC)
        || (errno != ENOTTY && errno != EINVAL) || fd < 0 || fd >= 4096 || !isatty(fd))
        return r;
    int *v = (int *)arg, old = lines[fd];
    if (req == TIOCMGET) { *v = lines[fd]; return 0; }
    lines[fd] = req == TIOCMSET ? *v : req == TIOCMBIS ? (old | *v) : (old & ~*v);
    if ((old ^ lines[fd]) & (TIOCM_RTS | TIOCM_DTR)) report(fd, lines[fd]);
    return 0;
}

int close(int fd)
{
    static int (*real)(int);
    if (real == NULL) real = (int (*)(int))dlsym(RTLD_NEXT, "close");
    if (fd >= 0 && fd < 4096) lines[fd] = 0;
    return real(fd);
}
