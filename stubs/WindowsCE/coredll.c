/* Stand-in for Windows CE's coredll.dll (the board's operating system), built as libcoredll.so beside
 * each program; Mono serves DllImport("coredll.dll"), ("coredll") and ("Coredll.dll", via the
 * libCoredll.so link) from it. Processes are this machine's; the clock, suspend and reset calls
 * change nothing here: they are recorded in board/clock.log and board/power.log in the working
 * folder, and on stderr. */
#include <signal.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

typedef struct { void *hProcess; void *hThread; uint32_t dwProcessId; uint32_t dwThreadId; } PROCESS_INFORMATION;
typedef struct { int16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;

static void record(const char *file, const char *fmt, ...)
{
	char line[256], path[64], stamp[32];
	time_t now = time(NULL);
	va_list args;
	FILE *f;

	va_start(args, fmt);
	vsnprintf(line, sizeof line, fmt, args);
	va_end(args);
	strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime(&now));
	fprintf(stderr, "coredll: %s\n", line);
	mkdir("board", 0777);
	snprintf(path, sizeof path, "board/%s", file);
	if ((f = fopen(path, "a")) != NULL) {
		fprintf(f, "%s %s\n", stamp, line);
		fclose(f);
	}
}

/* The handle of a process is its PID. */
void *OpenProcess(int access, int inherit, int pid)
{
	return (void *)(intptr_t)pid;
}

int TerminateProcess(void *process, unsigned int exitCode)
{
	return kill((pid_t)(intptr_t)process, SIGKILL) == 0;
}

int CloseHandle(void *handle)
{
	return 1;
}

/* Starts "\Storage Card\Startup\X.exe" as "mono /Storage Card/Startup/X.exe" (other files as they
 * are), detached, in the same folder and environment. */
int CreateProcess(const char *application, const char *commandLine, void *processAttributes,
		  void *threadAttributes, int inheritHandles, int creationFlags, void *environment,
		  void *currentDirectory, void *startupInfo, PROCESS_INFORMATION *pi)
{
	char path[4096], *argv[4];
	size_t n;
	int argc = 0, fds[2], fd;
	pid_t child, pid = 0;

	if (application == NULL || strlen(application) >= sizeof path)
		return 0;
	strcpy(path, application);
	for (n = 0; path[n]; n++)
		if (path[n] == '\\')
			path[n] = '/';
	if (access(path, R_OK) != 0)
		return 0;
	if (n > 4 && strcasecmp(path + n - 4, ".exe") == 0)
		argv[argc++] = "mono";
	argv[argc++] = path;
	if (commandLine != NULL && *commandLine)
		argv[argc++] = (char *)commandLine;
	argv[argc] = NULL;

	if (pipe(fds) != 0)
		return 0;
	child = fork();
	if (child == 0) {
		setsid();
		pid = fork();
		if (pid == 0) {
			for (fd = 3; fd < 1024; fd++)
				close(fd);
			execvp(argv[0], argv);
			_exit(127);
		}
		write(fds[1], &pid, sizeof pid);
		_exit(0);
	}
	close(fds[1]);
	if (child > 0) {
		if (read(fds[0], &pid, sizeof pid) != sizeof pid)
			pid = 0;
		waitpid(child, NULL, 0);
	}
	close(fds[0]);
	if (pid <= 0)
		return 0;
	if (pi != NULL) {
		pi->hProcess = pi->hThread = (void *)(intptr_t)pid;
		pi->dwProcessId = pi->dwThreadId = (uint32_t)pid;
	}
	return 1;
}

/* The time is given in UTC; this machine's clock stays as it is. */
int SetSystemTime(const SYSTEMTIME *t)
{
	record("clock.log", "SetSystemTime %04d-%02d-%02d %02d:%02d:%02d.%03d UTC", t->wYear, t->wMonth, t->wDay,
	       t->wHour, t->wMinute, t->wSecond, t->wMilliseconds);
	return 1;
}

int SetSystemPowerState(const char *state, int stateFlags, int options)
{
	record("power.log", "SetSystemPowerState %s flags=0x%X options=0x%X: suspend", state ? state : "(null)",
	       stateFlags, options);
	return 0;
}

int KernelIoControl(int ioControlCode, void *inBuf, int inBufSize, void *outBuf, int outBufSize, int *bytesReturned)
{
	record("power.log", "KernelIoControl 0x%08X%s", ioControlCode, ioControlCode == 0x0101003C ? ": reset" : "");
	if (bytesReturned != NULL)
		*bytesReturned = 0;
	return 1;
}
