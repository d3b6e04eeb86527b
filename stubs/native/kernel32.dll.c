/* Stand-in for the two kernel32.dll entries the program imports: Sleep (Km_Dibao0702, imported as
 * "KERNEL32.dll") and MoveFileExW (ZipHelper.UpFileApi, CharSet.Unicode).
 * Mono's /etc/mono/config maps every "kernel32.dll" (any case) to __Internal, so the dllmap in
 * km_balance_c/App.config sends both names to this file. */
#include <errno.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <time.h>
#include <uchar.h>
#include <stdio.h>

void Sleep(int ms)
{
    struct timespec ts = { ms / 1000, (long)(ms % 1000) * 1000000L };
    while (nanosleep(&ts, &ts) == -1 && errno == EINTR) { }
}

/* UTF-16 path to a UTF-8 path with '/' for '\\'. */
static char *path8(const char16_t *w)
{
    size_t n = 0;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1), *p = s;
    for (size_t i = 0; i < n; i++) {
        unsigned c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return s;
}

/* MOVEFILE_REPLACE_EXISTING = 1; the other flags are not used by the program. */
int MoveFileExW(const char16_t *from, const char16_t *to, unsigned flags)
{
    char *a = path8(from), *b = path8(to);
    struct stat st;
    int ok;
    if (!(flags & 1) && stat(b, &st) == 0) { errno = EEXIST; ok = 0; }
    else ok = rename(a, b) == 0;
    free(a);
    free(b);
    return ok;
}
