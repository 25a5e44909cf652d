/*
 * Stand-in for user32.dll, for the first commit's own P/Invokes (CtlEditJunks: SendMessage,
 * SetWindowPos; CLib4TeamExWrp: GetActiveWindow). There are no native windows here: no window
 * is active, and a message sent to a window that does not exist finds nothing.
 */
#include <stdint.h>

void *GetActiveWindow(void)
{
	return 0;
}

intptr_t SendMessage(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
	(void)hWnd; (void)msg; (void)wParam; (void)lParam;
	return 0;
}

int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, uint32_t flags)
{
	(void)hWnd; (void)hWndInsertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
	return 0;
}
