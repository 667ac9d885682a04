/*
 * Stand-in for coredll.dll, the Windows CE system library that Galvira.Telvolix calls through P/Invoke.
 * Windows CE cannot be had here: this plain replacement holds only the calls that the tested controls make,
 * so that they run under Mono on Linux. It answers 96 dpi and no system metric (0), so the controls fall back
 * to their own sizes, keeps window longs (styles), and has no capture window and no sound.
 * Built by tests/Galvira.Tests on a non-Windows machine into the test output as coredll.dll.
 */
#include <stdint.h>

typedef intptr_t HANDLE;

#define LOGPIXELSX 88
#define LOGPIXELSY 90

int GetSystemMetrics(int nIndex) { (void)nIndex; return 0; }

/* The screen is the only device context. */
HANDLE GetDC(HANDLE hWnd) { (void)hWnd; return 1; }
int ReleaseDC(HANDLE hWnd, HANDLE hDC) { (void)hWnd; (void)hDC; return 1; }

int GetDeviceCaps(HANDLE hDC, int nIndex)
{
	(void)hDC;
	return (nIndex == LOGPIXELSX || nIndex == LOGPIXELSY) ? 96 : 0;
}

HANDLE GetCapture(void) { return 0; }

/* Window longs (styles), kept per window and index. */
#define MAXLONGS 256
static struct { HANDLE hWnd; int nIndex; int nValue; } g_vLongs[MAXLONGS];
static int g_nLongs;

int GetWindowLong(HANDLE hWnd, int nIndex)
{
	for (int i = 0; i < g_nLongs; i++)
		if (g_vLongs[i].hWnd == hWnd && g_vLongs[i].nIndex == nIndex)
			return g_vLongs[i].nValue;
	return 0;
}

int SetWindowLong(HANDLE hWnd, int nIndex, int nValue)
{
	int i;
	for (i = 0; i < g_nLongs; i++)
		if (g_vLongs[i].hWnd == hWnd && g_vLongs[i].nIndex == nIndex)
			break;
	if (i == g_nLongs) {
		if (g_nLongs == MAXLONGS)
			return 0;
		g_nLongs++;
		g_vLongs[i].hWnd = hWnd;
		g_vLongs[i].nIndex = nIndex;
		g_vLongs[i].nValue = 0;
	}
	int nOld = g_vLongs[i].nValue;
	g_vLongs[i].nValue = nValue;
	return nOld;
}

int MessageBeep(int nType) { (void)nType; return 1; }
