/*
 * Stand-in for DB3API.dll (DB3DownloadPLUBatchSimple, DB3DownloadPLUSimple), the Shuheng DB3
 * scale API used by driver 0902 Km_Sh0902.
 *
 * The download definition is an ini file whose [DownloadDefine] section holds "IP=PLU file" lines
 * ([GeneralDefine] MaxThread is not needed here). The scale is a folder: each PLU file is "sent"
 * by writing it as UTF-8 text to scales/<IP>/plu.txt below the program folder (the current
 * directory, which the program sets to its own folder). The result file is always rewritten and
 * gets one "IP=reason" line per scale that failed (PLU file missing or unreadable); it stays empty
 * when all were sent. Answers 0 when all were sent, the number of failures otherwise, -1 when the
 * definition file cannot be read. Both calls take the same files.
 */
#include <ctype.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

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

/* The driver writes its PLU files in GB2312; the scale folder keeps UTF-8 text. */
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

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

int DB3DownloadPLUBatchSimple(const char *DownloadDefineFileName, const char *ResultDefineFileName)
{
    char path[4096], file[4096];
    fixpath(DownloadDefineFileName, path, sizeof path);
    char *def = read_file(path, NULL);
    fixpath(ResultDefineFileName, path, sizeof path);
    FILE *res = fopen(path, "wb");
    if (!def) { if (res) fclose(res); return -1; }
    int in = 0, failed = 0;
    for (char *line = strtok(def, "\r\n"); line; line = strtok(NULL, "\r\n")) {
        char *t = trim(line), *eq = strchr(t, '=');
        if (*t == '[') { in = !strncasecmp(t, "[DownloadDefine]", 16); continue; }
        if (!in || !eq) continue;
        *eq = 0;
        char *ip = trim(t);
        fixpath(trim(eq + 1), file, sizeof file);
        size_t len;
        char *data = read_file(file, &len);
        int ok = data != NULL;
        if (ok) {
            mkdir("scales", 0777);
            snprintf(path, sizeof path, "scales/%s", ip);
            mkdir(path, 0777);
            snprintf(path, sizeof path, "scales/%s/plu.txt", ip);
            ok = write_utf8(path, data, len) == 0;
        }
        if (!ok) {
            failed++;
            if (res) fprintf(res, "%s=%s %s\r\n", ip, data ? "cannot write" : "cannot read", data ? path : trim(eq + 1));
        }
        free(data);
    }
    if (res) fclose(res);
    free(def);
    return failed;
}

int DB3DownloadPLUSimple(const char *DownloadDefineFileName, const char *ResultDefineFileName)
{
    return DB3DownloadPLUBatchSimple(DownloadDefineFileName, ResultDefineFileName);
}
