/*
 * Stand-in for DB3API.dll (DB3DownloadPLUBatchSimple), the Shuheng DB3
 * scale API used by driver 0902 Km_Sh0902.
 *
 * The download definition is an ini file whose [DownloadDefine] section holds "IP=PLU file" lines
 * ([GeneralDefine] MaxThread is not needed here). The scale is a folder: each PLU file is "sent"
 * by writing it as UTF-8 text to scales/<IP>/plu.txt below the program folder (the current
 * directory, which the program sets to its own folder). The result file is always rewritten and
 * gets one "IP=reason" line per scale that failed (PLU file missing or unreadable); it stays empty
 * when all were sent. Answers 0 when all were sent, the number of failures otherwise, -1 when the
 * definition file cannot be read.
 */
#include <ctype.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#include "standin.h"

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
