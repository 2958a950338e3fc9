/* Stand-in for a USB serial adapter's modem lines (not part of the program): preloaded with
 * LD_PRELOAD when the program runs against the ThermoBlock stand-in. A pseudo-terminal has no
 * modem lines, so the kernel answers TIOCMGET and TIOCMSET with ENOTTY and Mono's SerialPort.Open
 * fails. Here TIOCMGET then reports no lines set and TIOCMSET succeeds; every other ioctl, and
 * every other answer, passes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list args;
	void *argument;
	int result;

	va_start(args, request);
	argument = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, argument);
	if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
		if (request == TIOCMGET)
			*(int *)argument = 0;
		result = 0;
	}
	return result;
}
