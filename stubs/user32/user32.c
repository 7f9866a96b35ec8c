/*
 * Stand-in for the Windows user32.dll calls that PGCWatcher's ProgressDialog makes, which
 * Mono has no library for. There is no foreground window and no thread input to join here:
 * no window, no thread, and the join is refused. PGCWatcher.exe.config maps user32.dll to it.
 */
int GetWindowThreadProcessId(void *hWnd, void *processId)
{
	return 0;
}

void *GetForegroundWindow(void)
{
	return 0;
}

int AttachThreadInput(int idAttach, int idAttachTo, int fAttach)
{
	return 0;
}
