/*
 * PGCWatcher's start on Mono: runs PGCWatcher.exe (beside this program) as "mono PGCWatcher.exe"
 * would, but under the process name PGCWatcher. Mono names another process after its executable,
 * which for "mono PGCWatcher.exe" is mono-sgen, so a second PGCWatcher could not find the first
 * by its name.
 */
#include <limits.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

int mono_main(int argc, char *argv[]);

int main(int argc, char *argv[])
{
	char exe[PATH_MAX];
	ssize_t length = readlink("/proc/self/exe", exe, sizeof(exe) - 5);
	if (length < 0)
		return 1;
	strcpy(exe + length, ".exe");

	char **args = calloc(argc + 2, sizeof(char *));
	args[0] = strndup(exe, length);
	args[1] = exe;
	for (int i = 1; i < argc; i++)
		args[i + 1] = argv[i];
	return mono_main(argc + 1, args);
}
