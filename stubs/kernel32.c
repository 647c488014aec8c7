/* Stand-in for kernel32's LoadLibrary (Windows): the SDK loads its native DLLs by full path.
 * .NET hands the path as UTF-16 (LPTStr); it is converted to UTF-8 and opened with dlopen,
 * RTLD_GLOBAL, so that a later DllImport of the DLL's name finds it by its SONAME. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>

void *LoadLibrary(const uint16_t *path)
{
    size_t n = 0;
    while (path[n]) n++;
    char *s = malloc(n * 3 + 1), *o = s;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = path[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (path[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    void *h = dlopen(s, RTLD_NOW | RTLD_GLOBAL);
    free(s);
    return h;
}
