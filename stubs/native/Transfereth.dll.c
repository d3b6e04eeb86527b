/*
 * Stand-in for Transfereth.dll (Transfer_Ethernet), the Toledo network transfer library used by
 * drivers 0101 Km_Rl100OLD, 0102 Km_Rl100, 0103 Km_Bcom and 0104 Km_Bplus.
 *
 * Transfer_Ethernet(list file): each line of the list is "n:product file". Section [n] of
 * scaleaddress.ini beside the list (address_all.ini when scaleaddress.ini lacks it) gives the
 * scale's IP. The scale is a folder: the product file is "sent" by writing it as UTF-8 text to
 * scales/<IP>/plu.txt below the program folder (the current directory, which the program sets to
 * its own folder). Then resultlog.ini beside the list gets [RESULTS] nn=success per line, or
 * nn=failed: <reason> when the address or the product file is missing or unreadable.
 * Returns 0 when every line was sent, -1 otherwise.
 */
#include <ctype.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#include "standin.h"

/* key in [section] of an ini text, names case-insensitive, spaces around '=' trimmed */
static int ini_get(const char *text, const char *section, const char *key, char *out, size_t n)
{
    int in = 0;
    for (const char *p = text; p && *p;) {
        const char *e = strpbrk(p, "\r\n");
        size_t l = e ? (size_t)(e - p) : strlen(p);
        while (l && isspace((unsigned char)*p)) { p++; l--; }
        while (l && isspace((unsigned char)p[l - 1])) l--;
        if (l >= 2 && p[0] == '[' && p[l - 1] == ']')
            in = l - 2 == strlen(section) && !strncasecmp(p + 1, section, l - 2);
        else if (in) {
            const char *eq = memchr(p, '=', l);
            size_t kl = eq ? (size_t)(eq - p) : 0;
            while (kl && isspace((unsigned char)p[kl - 1])) kl--;
            if (eq && kl == strlen(key) && !strncasecmp(p, key, kl)) {
                const char *v = eq + 1;
                while (v < p + l && isspace((unsigned char)*v)) v++;
                snprintf(out, n, "%.*s", (int)(p + l - v), v);
                return 1;
            }
        }
        p = e ? e + 1 : NULL;
    }
    return 0;
}

long long Transfer_Ethernet(const char *szTrfout)
{
    char list[4096], dir[4096], path[4096], log[65536] = "[RESULTS]\r\n";
    fixpath(szTrfout, list, sizeof list);
    snprintf(dir, sizeof dir, "%s", list);
    char *slash = strrchr(dir, '/');
    if (slash) *slash = 0; else strcpy(dir, ".");

    char *lines = read_file(list, NULL), *addr[2];
    const char *names[2] = {"scaleaddress.ini", "address_all.ini"};
    for (int i = 0; i < 2; i++) {
        snprintf(path, sizeof path, "%s/%s", dir, names[i]);
        addr[i] = read_file(path, NULL);
    }
    int failed = lines ? 0 : 1;
    for (char *line = lines ? strtok(lines, "\r\n") : NULL; line; line = strtok(NULL, "\r\n")) {
        char *colon = strchr(line, ':'), ip[256] = "", file[4096], reason[4200] = "";
        if (!colon) continue;
        *colon = 0;
        int n = atoi(line);
        char sec[32];
        snprintf(sec, sizeof sec, "%d", n);
        for (int i = 0; i < 2 && !ip[0]; i++)
            if (addr[i]) ini_get(addr[i], sec, "IP", ip, sizeof ip);
        fixpath(colon + 1, file, sizeof file);
        size_t len;
        char *data = ip[0] ? read_file(file, &len) : NULL;
        if (!ip[0])
            snprintf(reason, sizeof reason, "no IP for scale %d in %s", n, names[0]);
        else if (!data)
            snprintf(reason, sizeof reason, "cannot read %s", colon + 1);
        else {
            mkdir("scales", 0777);
            snprintf(path, sizeof path, "scales/%s", ip);
            mkdir(path, 0777);
            snprintf(path, sizeof path, "scales/%s/plu.txt", ip);
            if (write_utf8(path, data, len) != 0)
                snprintf(reason, sizeof reason, "cannot write %s", path);
        }
        free(data);
        if (reason[0]) failed = 1;
        size_t used = strlen(log);
        snprintf(log + used, sizeof log - used, "%02d=%s%s\r\n", n, reason[0] ? "failed: " : "success", reason);
    }
    snprintf(path, sizeof path, "%s/resultlog.ini", dir);
    FILE *f = fopen(path, "wb");
    if (f) { fputs(log, f); fclose(f); }
    free(lines); free(addr[0]); free(addr[1]);
    return failed ? -1 : 0;
}
