/* Stand-in for a serial line's modem lines: Mono's SerialPort sets RTS and DTR with ioctls that a
 * pseudo-terminal refuses (ENOTTY). Loaded with LD_PRELOAD, this passes every ioctl on and answers 0
 * where TIOCMBIS, TIOCMBIC, TIOCMGET or TIOCMSET fail with ENOTTY. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, void *);
	va_list ap;
	va_start(ap, request);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	int r = real(fd, request, arg);
	if (r < 0 && errno == ENOTTY && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET))
		return 0;
	return r;
}
