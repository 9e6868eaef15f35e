/*
 * Stand-in for the licence library that the host's plug-in exports (DotNetHost), with only the
 * entries that dl.exe imports (cdecl, ANSI strings). It holds no licence and refuses every key:
 * InstallKey, FixClock, UnInstallKey and ExpireCurrentKey return 0, ShowEnterKeyDialog shows
 * nothing, and no hardware change log is written. FINGERPRINT and ENHFINGERPRINT are computed
 * from this machine's host name; every other variable is an empty string. User strings are kept
 * in memory. SetVar is for tests only: it sets a variable that GetVar then returns.
 */
#include <string.h>
#include <unistd.h>
#include <stdio.h>

#define SLOTS 16
#define VARS 32
#define LEN 256

static char user_strings[SLOTS][LEN];
static char var_names[VARS][LEN];
static char var_values[VARS][LEN];
static int var_count;

static unsigned int host_hash(unsigned int seed)
{
	char host[LEN] = "";
	unsigned int h = 2166136261u ^ seed;
	const char *p;

	gethostname(host, sizeof host - 1);
	for (p = host; *p; p++)
		h = (h ^ (unsigned char)*p) * 16777619u;
	return h;
}

static int copy_out(const char *value, char *buffer, int size)
{
	int n = (int)strlen(value);

	if (size <= 0)
		return 0;
	if (n > size - 1)
		n = size - 1;
	memcpy(buffer, value, n);
	buffer[n] = '\0';
	return n;
}

int InstallKey(const char *key, const char *user_name) { return 0; }
int UnInstallKey(void) { return 0; }
int FixClock(const char *date_time) { return 0; }
int ExpireCurrentKey(void) { return 0; }
int ShowEnterKeyDialog(void *form) { return 0; }
int CopiesRunning(void) { return 1; }
int WriteHardwareChangeLog(const char *file_name) { return 0; }

int RawFingerprintInfo(int item)
{
	return (int)host_hash((unsigned int)item + 1);
}

int SetVar(const char *name, const char *value)
{
	int i;

	for (i = 0; i < var_count && strcmp(var_names[i], name) != 0; i++)
		;
	if (i == VARS)
		return 0;
	if (i == var_count)
		var_count++;
	snprintf(var_names[i], LEN, "%s", name);
	snprintf(var_values[i], LEN, "%s", value);
	return 1;
}

int GetVar(const char *name, char *buffer, int size)
{
	char computed[LEN] = "";
	int i;

	for (i = 0; i < var_count; i++)
		if (strcmp(var_names[i], name) == 0)
			return copy_out(var_values[i], buffer, size);
	if (strcmp(name, "FINGERPRINT") == 0)
		snprintf(computed, LEN, "%08X", host_hash(0));
	else if (strcmp(name, "ENHFINGERPRINT") == 0)
		snprintf(computed, LEN, "%08X-%08X", host_hash(0), host_hash(0x454E48));
	return copy_out(computed, buffer, size);
}

int GetUserString(int which, char *buffer, int size)
{
	if (which < 0 || which >= SLOTS)
		return copy_out("", buffer, size);
	return copy_out(user_strings[which], buffer, size);
}

int SetUserString(int which, const char *value)
{
	if (which < 0 || which >= SLOTS)
		return 0;
	snprintf(user_strings[which], LEN, "%s", value);
	return 1;
}
