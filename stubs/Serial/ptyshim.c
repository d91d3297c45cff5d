/* Stand-in for the board's serial hardware: the FT's COMn ports are socat pseudo-terminals here.
 * Loaded with LD_PRELOAD=libptyshim.so under Mono: a pseudo-terminal has no modem lines, so the
 * modem-control ioctls (DTR/RTS) that Mono's SerialPort issues fail with ENOTTY; this answers them
 * with success, and leaves every other ioctl to the C library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET && arg)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
