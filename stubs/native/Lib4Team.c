/*
 * Stand-in for Lib4Team.dll, the native licensing library (a licence server's client).
 * It always refuses: Lib4TeamGetX fails for every index, so CLib4Team.GetRest() is -1 and the
 * program runs in its free mode. The Show and Activate calls return without a window.
 * Nothing here accepts a key, a setting or a date.
 */
#include <stdint.h>

int Lib4TeamGetX(void *hModule, uint8_t *value, uint8_t idx)
{
	(void)hModule; (void)idx;
	if (value)
		*value = 0;
	return -1;
}

int Lib4TeamSetX(void *hModule, uint8_t value, uint8_t idx)
{
	(void)hModule; (void)value; (void)idx;
	return -1;
}

int Lib4TeamShowLimits(void *hModule, void *hwndParent, const char *caption, const char *body)
{
	(void)hModule; (void)hwndParent; (void)caption; (void)body;
	return 0;
}

int Lib4TeamShowContextHelp(void *hModule, const char *contextID)
{
	(void)hModule; (void)contextID;
	return 0;
}

int Lib4TeamActivate(void *hModule)
{
	(void)hModule;
	return 0;
}

int Lib4TeamShowAbout(void *hModule)
{
	(void)hModule;
	return 0;
}
