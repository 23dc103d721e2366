/* Test stand-in for Windows' user32 on Linux (built by Ixrelio.Tests.csproj as user32.dll.so):
   the tests have no desktop, so there is no foreground window and it belongs to no process. */
void *GetForegroundWindow(void)
{
	return 0;
}

unsigned int GetWindowThreadProcessId(void *window, unsigned int *processId)
{
	if (processId)
		*processId = 0;
	return 0;
}
