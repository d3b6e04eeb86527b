/*
 * Helpers shared by the vendor-library stand-ins in this folder (included by each .c file).
 */
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* Windows path as the driver writes it -> path here (backslashes become slashes) */
static void fixpath(const char *in, char *out, size_t n)
{
    snprintf(out, n, "%s", in ? in : "");
    for (char *p = out; *p; p++)
        if (*p == '\\') *p = '/';
}

static char *read_file(const char *path, size_t *len)
{
    struct stat st;
    FILE *f = stat(path, &st) == 0 && S_ISREG(st.st_mode) ? fopen(path, "rb") : NULL;
    if (!f) return NULL;
    char *buf = malloc(st.st_size + 1);
    size_t n = buf ? fread(buf, 1, st.st_size, f) : 0;
    fclose(f);
    if (!buf) return NULL;
    buf[n] = 0;
    if (len) *len = n;
    return buf;
}

static int valid_utf8(const unsigned char *s, size_t n)
{
    for (size_t i = 0; i < n;) {
        int k = s[i] < 0x80 ? 0 : (s[i] >> 5) == 6 ? 1 : (s[i] >> 4) == 14 ? 2 : (s[i] >> 3) == 30 ? 3 : -1;
        if (k < 0 || (k > 0 && i + k >= n)) return 0;
        for (int j = 1; j <= k; j++)
            if ((s[i + j] >> 6) != 2) return 0;
        i += k + 1;
    }
    return 1;
}

/* The drivers write their files in GB2312; the scale folders keep UTF-8 text. */
static int write_utf8(const char *path, char *data, size_t len)
{
    FILE *f = fopen(path, "wb");
    if (!f) return -1;
    iconv_t cd;
    if (!valid_utf8((unsigned char *)data, len) && (cd = iconv_open("UTF-8", "GB18030")) != (iconv_t)-1) {
        char *out = malloc(len * 2 + 1), *o = out, *in = data;
        size_t il = len, ol = len * 2;
        iconv(cd, &in, &il, &o, &ol);
        iconv_close(cd);
        fwrite(out, 1, o - out, f);
        free(out);
    } else {
        fwrite(data, 1, len, f);
    }
    return fclose(f);
}
