/*
 * Stand-in for the Windows API calls lanvaria.SrvLib makes on its jobs' paths (031
 * Classes/API.cs), which Mono lacks: user32 MsgWaitForMultipleObjectsEx (a wait inside a window's
 * message loop, ApiEvent.WaitForEventsCtrl) and psapi EmptyWorkingSet (Memory.ForceClearSpace).
 * Built by build/lanvaria.SrvLib into bin/libsrvlib-win32.so, mapped by lanvaria.SrvLib.dll.config.
 */
#include <stdint.h>
#include <unistd.h>

#define WAIT_TIMEOUT 0x102u
#define SLICE_MS 10u

/*
 * The handles are the runtime's, not the system's, so they are not waited on here: the caller's
 * own helper thread waits on them (MsgWaitMode bit 1) and its loop reads the result on every pass.
 * This sleeps a slice of the timeout and reports input in the queue (nCount), so the loop pumps the
 * window messages and looks again; with no time left it reports WAIT_TIMEOUT.
 */
uint32_t MsgWaitForMultipleObjectsEx(uint32_t nCount, void **pHandles, uint32_t dwMilliseconds, uint32_t dwWakeMask, uint32_t dwFlags)
{
	if (dwMilliseconds == 0)
		return WAIT_TIMEOUT;
	usleep((dwMilliseconds < SLICE_MS ? dwMilliseconds : SLICE_MS) * 1000);
	return nCount;
}

/* The working set is the system's memory manager's to trim; there is nothing to give back here. */
int32_t EmptyWorkingSet(void *hProcess)
{
	return 1;
}
