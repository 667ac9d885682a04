/*
 * Stand-in for coredll.dll, the Windows CE system library that Galvira.Telvolix calls through P/Invoke.
 * Windows CE and its GDI cannot be had here: this plain replacement lets the controls run under Mono on
 * Linux. It keeps the state that the calls set (device-context attributes, window longs) and answers
 * 96 dpi; it draws nothing and reports no system metric (0), so the controls fall back to their own sizes.
 * Built by tests/Galvira.Tests on a non-Windows machine into the test output as coredll.dll.
 */
#include <stdint.h>

typedef intptr_t HANDLE;

#define LOGPIXELSX 88
#define LOGPIXELSY 90

typedef struct {
	HANDLE hObject;
	uint32_t nBkColor, nTextColor, nTextAlign;
	int nBkMode;
} DeviceContext;

static DeviceContext g_aScreenDC = { 0, 0xFFFFFF, 0, 0, 2 };

int GetSystemMetrics(int nIndex) { (void)nIndex; return 0; }

HANDLE GetDC(HANDLE hWnd) { (void)hWnd; return (HANDLE)&g_aScreenDC; }
int ReleaseDC(HANDLE hWnd, HANDLE hDC) { (void)hWnd; (void)hDC; return 1; }
HANDLE GetCapture(void) { return 0; }
HANDLE GetFocus(void) { return 0; }

int GetDeviceCaps(HANDLE hDC, int nIndex)
{
	(void)hDC;
	return (nIndex == LOGPIXELSX || nIndex == LOGPIXELSY) ? 96 : 0;
}

HANDLE SelectObject(HANDLE hDC, HANDLE hObject)
{
	DeviceContext *p = (DeviceContext *)hDC;
	HANDLE hOld = p->hObject;
	p->hObject = hObject;
	return hOld;
}

uint32_t SetBkColor(HANDLE hDC, uint32_t n) { DeviceContext *p = (DeviceContext *)hDC; uint32_t o = p->nBkColor; p->nBkColor = n; return o; }
int SetBkMode(HANDLE hDC, int n) { DeviceContext *p = (DeviceContext *)hDC; int o = p->nBkMode; p->nBkMode = n; return o; }
uint32_t SetTextColor(HANDLE hDC, uint32_t n) { DeviceContext *p = (DeviceContext *)hDC; uint32_t o = p->nTextColor; p->nTextColor = n; return o; }
uint32_t GetTextAlign(HANDLE hDC) { return ((DeviceContext *)hDC)->nTextAlign; }
uint32_t SetTextAlign(HANDLE hDC, uint32_t n) { DeviceContext *p = (DeviceContext *)hDC; uint32_t o = p->nTextAlign; p->nTextAlign = n; return o; }

/* Text output: nothing is drawn (no renderer); DrawText answers a height of one line. */
int ExtTextOutW(HANDLE hDC, int x, int y, uint32_t nOptions, void *pRect, const uint16_t *s, uint32_t n, void *pDx)
{
	(void)hDC; (void)x; (void)y; (void)nOptions; (void)pRect; (void)s; (void)n; (void)pDx;
	return 1;
}
int DrawTextW(HANDLE hDC, const uint16_t *s, int n, void *pRect, uint32_t nFormat)
{
	(void)hDC; (void)s; (void)n; (void)pRect; (void)nFormat;
	return 16;
}

/* A font is only a handle here (nothing is drawn with it): each call gives a new one. */
HANDLE CreateFontIndirect(const void *pLogFont) { static HANDLE g_hLastFont = 0x1000; (void)pLogFont; return ++g_hLastFont; }
int DeleteObject(HANDLE hObject) { (void)hObject; return 1; }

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

/* No native window answers messages here. */
int SendMessage(HANDLE hWnd, int nMsg, HANDLE wParam, HANDLE lParam) { (void)hWnd; (void)nMsg; (void)wParam; (void)lParam; return 0; }
int MessageBeep(int nType) { (void)nType; return 1; }
