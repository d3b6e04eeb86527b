/* Stand-in for Dibalscop.dll (Km_Dibao0703): DataSend() reads dibalscopScales.ini ([config]
 * scales=N, [scaleNN] IpAddress=...) and dibalscopItems.txt (UTF-16) from the current folder,
 * else from the folder of this file (the program folder), and "sends" the items by writing them
 * as UTF-8 to scales/<ip>/dibalscopItems.txt there. Returns "OK", or a text naming what failed. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <iconv.h>
#include <libgen.h>
#include <unistd.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

/* Value of key in [section] of the ini text, or "" (names compared without case). */
static void ini_get(const char *ini, const char *section, const char *key, char *out, size_t size)
{
    char line[512], sec[128] = "";
    const char *p = ini;
    out[0] = 0;
    while (*p) {
        size_t n = strcspn(p, "\r\n");
        snprintf(line, sizeof line, "%.*s", (int)(n < sizeof line ? n : sizeof line - 1), p);
        p += n;
        p += strspn(p, "\r\n");
        char *eq = strchr(line, '=');
        if (line[0] == '[') snprintf(sec, sizeof sec, "%.*s", (int)strcspn(line + 1, "]"), line + 1);
        else if (eq && !strcasecmp(sec, section)) {
            char *k = line, *v = eq + 1, *e = eq;
            while (*k == ' ') k++;
            while (e > k && e[-1] == ' ') e--;
            *e = 0;
            while (*v == ' ') v++;
            if (!strcasecmp(k, key)) { snprintf(out, size, "%s", v); return; }
        }
    }
}

static char *read_all(const char *file, size_t *len)
{
    FILE *f = fopen(file, "rb");
    if (!f) return NULL;
    char *buf = NULL;
    size_t n = 0, cap = 0, r;
    do {
        if (n + 4096 + 2 > cap) buf = realloc(buf, cap = cap * 2 + 8192);
        r = fread(buf + n, 1, 4096, f);
        n += r;
    } while (r > 0);
    fclose(f);
    buf[n] = buf[n + 1] = 0;
    *len = n;
    return buf;
}

static char *fail(const char *what)
{
    return strdup(what);
}

char *DataSend(void)
{
    char base[512] = ".", file[1100];
    Dl_info info;
    if (access("dibalscopScales.ini", F_OK) != 0 && dladdr((void *)DataSend, &info) && info.dli_fname) {
        char own[512];
        snprintf(own, sizeof own, "%s", info.dli_fname);
        snprintf(base, sizeof base, "%s", dirname(own));
    }
    size_t ilen, tlen;
    snprintf(file, sizeof file, "%s/dibalscopScales.ini", base);
    char *ini = read_all(file, &ilen);
    if (!ini) return fail("dibalscopScales.ini missing");
    snprintf(file, sizeof file, "%s/dibalscopItems.txt", base);
    char *items = read_all(file, &tlen);
    if (!items || tlen < 4) { free(ini); free(items); return fail("dibalscopItems.txt missing or empty"); }

    /* UTF-16LE (with its byte order mark) to UTF-8 */
    char *in = items, *text = malloc(tlen * 2 + 1), *out = text;
    size_t inleft = tlen, outleft = tlen * 2;
    iconv_t cd = iconv_open("UTF-8", "UTF-16");
    int bad = cd == (iconv_t)-1 || iconv(cd, &in, &inleft, &out, &outleft) == (size_t)-1;
    if (cd != (iconv_t)-1) iconv_close(cd);
    *out = 0;
    free(items);
    if (bad) { free(ini); free(text); return fail("dibalscopItems.txt unreadable"); }

    char value[256], ip[256], dir[800], *result = NULL;
    ini_get(ini, "config", "scales", value, sizeof value);
    int scales = atoi(value), sent = 0;
    for (int i = 1; i <= scales; i++) {
        char section[32];
        snprintf(section, sizeof section, "scale%02d", i);
        ini_get(ini, section, "IpAddress", ip, sizeof ip);
        if (!ip[0] || strchr(ip, '/')) continue;
        snprintf(dir, sizeof dir, "%s/scales", base);
        mkdir(dir, 0777);
        snprintf(dir, sizeof dir, "%s/scales/%s", base, ip);
        mkdir(dir, 0777);
        snprintf(file, sizeof file, "%s/dibalscopItems.txt", dir);
        FILE *f = fopen(file, "w");
        if (f && fputs(text, f) >= 0 && fclose(f) == 0) { sent++; continue; }
        if (f) fclose(f);
        if (!result) result = strdup(ip); /* the scale that failed */
    }
    free(ini);
    free(text);
    if (result) return result;
    return strdup(sent ? "OK" : "no scale in dibalscopScales.ini");
}
