/* Stand-in for coredll.Dll, the handheld's system library: only CreateProcess, as MainForm declares it.
 * Starts the program named by its first argument without waiting for it, fills ProcessInfo
 * (process, thread, process id, thread id) and returns non-zero, or 0 when the program can't be started. */
#include <spawn.h>

extern char **environ;

int CreateProcess(char *image, char *cmdline, void *processAttributes, void *threadAttributes,
	int inheritsHandle, int creationFlags, void *environment, void *currentDir, char *array, int *processInfo)
{
	pid_t pid;
	char *argv[] = { image, 0 };

	if (posix_spawn(&pid, image, 0, 0, argv, environ) != 0)
		return 0;
	processInfo[0] = processInfo[1] = processInfo[2] = processInfo[3] = pid;
	return 1;
}
