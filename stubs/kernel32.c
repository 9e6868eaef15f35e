/*
 * Stand-in for the Windows kernel32 library: only LoadLibraryW, which dl.exe uses to probe
 * whether the licence library can be loaded. The UTF-16 path is converted to UTF-8 and handed
 * to dlopen; the handle, or NULL when the library cannot be loaded, is returned.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>

void *LoadLibraryW(const uint16_t *path)
{
	size_t n = 0, i, o = 0;
	char *utf8;
	void *handle;

	while (path[n])
		n++;
	utf8 = malloc(n * 3 + 1);
	if (!utf8)
		return NULL;
	for (i = 0; i < n; i++) {
		uint32_t c = path[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) /* surrogate pair */
			c = 0x10000 + ((c - 0xD800) << 10) + (path[++i] - 0xDC00);
		if (c < 0x80) {
			utf8[o++] = (char)c;
		} else if (c < 0x800) {
			utf8[o++] = (char)(0xC0 | (c >> 6));
			utf8[o++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			utf8[o++] = (char)(0xE0 | (c >> 12));
			utf8[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			utf8[o++] = (char)(0x80 | (c & 0x3F));
		} else {
			utf8[o++] = (char)(0xF0 | (c >> 18));
			utf8[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
			utf8[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			utf8[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	utf8[o] = '\0';
	handle = dlopen(utf8, RTLD_NOW);
	free(utf8);
	return handle;
}
