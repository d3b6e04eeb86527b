/*
 * Stand-in for rtslabelscale.dll, the Rongta label scale library used by driver 1302 Km_Rls015
 * (which also checks for SYSTEM.CFG: see stubs/tools/).
 *
 * The scale is a folder, scales/<address>/ below the program folder (the current directory, which
 * the program sets to its own folder), showing what the last connection sent:
 *   rtscaleLoadIniFile(cfg)      0 when the file can be read, else -1
 *   rtscaleConnect(addr, ..)     -1 before a readable configuration or for an empty address; else
 *                                0 and a connection id; the folder's files are started anew
 *   rtscaleDownLoadPLU(id, json, pack)  the JSON array's records, one a line, into plu.txt (pack 0
 *                                starts the file); -2 when the text is no JSON array
 *   rtscaleDownLoadMessage(id, msg id, text, ..)  appended to message.txt
 *   rtscaleDownLoadHotkey(id, table, page)  one line per non-zero key of the page (84 keys, no
 *                                more than the table holds) into hotkey.txt (page 0 starts it)
 *   rtscaleClearMessage          removes message.txt
 * Every call on an unknown connection id answers -1; the others answer 0.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAXCONN 16
static char conn[MAXCONN][64];
static int cfg_loaded;

/* scales/<address of connection id>/<name>, or NULL for an unknown id */
static const char *file_of(int connid, const char *name)
{
    static char path[256];
    if (connid < 1 || connid > MAXCONN || !conn[connid - 1][0]) return NULL;
    snprintf(path, sizeof path, "scales/%s/%s", conn[connid - 1], name);
    return path;
}

static int append(int connid, const char *name, int start, const char *text)
{
    const char *path = file_of(connid, name);
    FILE *f = path ? fopen(path, start ? "wb" : "ab") : NULL;
    if (!f) return -1;
    fputs(text, f);
    return fclose(f);
}

int rtscaleLoadIniFile(const char *cfgFileName)
{
    char path[4096];
    snprintf(path, sizeof path, "%s", cfgFileName ? cfgFileName : "");
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    FILE *f = fopen(path, "rb");
    cfg_loaded = f != NULL;
    if (f) fclose(f);
    return cfg_loaded ? 0 : -1;
}

int rtscaleConnect(const char *Addr, int BaudRate, int *connid)
{
    (void)BaudRate;
    char path[128];
    if (!cfg_loaded || !Addr || !Addr[0] || strlen(Addr) >= sizeof conn[0]) return -1;
    for (int i = 0; i < MAXCONN; i++) {
        if (conn[i][0]) continue;
        strcpy(conn[i], Addr);
        mkdir("scales", 0777);
        snprintf(path, sizeof path, "scales/%s", Addr);
        mkdir(path, 0777);
        const char *names[] = {"plu.txt", "message.txt", "hotkey.txt"};
        for (int k = 0; k < 3; k++) unlink(file_of(i + 1, names[k]));
        *connid = i + 1;
        return 0;
    }
    return -1;
}

int rtscaleDisConnect(int connid)
{
    if (!file_of(connid, "")) return -1;
    conn[connid - 1][0] = 0;
    return 0;
}

int rtscaleClearMessage(int connid)
{
    const char *path = file_of(connid, "message.txt");
    if (!path) return -1;
    unlink(path);
    return 0;
}

int rtscaleDownLoadPLU(int connid, const char *PluJson, int ipack)
{
    const char *path = file_of(connid, "plu.txt");
    if (!path) return -1;
    if (!PluJson || PluJson[0] != '[') return -2;
    FILE *f = fopen(path, ipack == 0 ? "wb" : "ab");
    if (!f) return -1;
    /* the array's objects, one a line */
    int depth = 0, instr = 0;
    for (const char *p = PluJson + 1; *p; p++) {
        if (instr) { if (*p == '\\' && p[1]) fputc(*p++, f); else if (*p == '"') instr = 0; }
        else if (*p == '"') instr = 1;
        else if (*p == '{' || *p == '[') depth++;
        else if (*p == '}' || *p == ']') { if (--depth < 0) break; }
        else if (*p == ',' && depth == 0) { fputc('\n', f); continue; }
        fputc(*p, f);
    }
    fputc('\n', f);
    fclose(f);
    return 0;
}

int rtscaleDownLoadHotkey(int connid, int *HotkeyTable, int TableIndex)
{
    char line[64];
    if (!file_of(connid, "") || !HotkeyTable) return -1;
    /* A page holds 84 keys, but the driver may pass a shorter table; under Mono the array's
     * length sits just before its first element, so no more than that is read. */
    size_t n = ((uintptr_t *)HotkeyTable)[-1];
    if (n == 0 || n > 84) n = 84;
    if (append(connid, "hotkey.txt", TableIndex == 0, "") != 0) return -1;
    for (size_t i = 0; i < n; i++) {
        if (!HotkeyTable[i]) continue;
        snprintf(line, sizeof line, "page %d key %zu: PLU %d\n", TableIndex, i + 1, HotkeyTable[i]);
        append(connid, "hotkey.txt", 0, line);
    }
    return 0;
}

int rtscaleDownLoadMessage(int connid, int MsgId, const char *PMessage, int Datalen, int *iLongMsg)
{
    char head[32];
    (void)Datalen;
    snprintf(head, sizeof head, "message %d:\n", MsgId);
    if (append(connid, "message.txt", 0, head) != 0) return -1;
    append(connid, "message.txt", 0, PMessage ? PMessage : "");
    if (iLongMsg) *iLongMsg = 0;
    return 0;
}
