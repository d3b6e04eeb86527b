/*
 * Stand-in for MTScaleAPI.dll (ExecuteTaskInFile, QueryTask, Free), the Toledo task API
 * used by driver 0105 Km_Bplusnew.
 *
 * ExecuteTaskInFile(id, task file, output file, synch): the task file names a device list
 * (<DataFile>, beside the task file); each <Scale> there has an Address and a command file whose
 * <Command>s name data files (Item, ExtraText, PresetDefinition). The scale is a folder: each data
 * file is "sent" by copying it to scales/<Address>/<CommandText>.xml below the program folder (the
 * current directory, which the program sets to its own folder). The output file gets an
 * MTTaskResult with one ScaleResult per scale, in device-list order: ReturnCode OK, or Error with
 * an ErrorMessage when a command or data file is missing or unreadable. Answers FALSE when the
 * task file, the device list or the output file cannot be read or written.
 * QueryTask answers TaskStatus Complete for the task last run, Error for any other; the answer is
 * malloc'ed and released by Free.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static char last_task[256];

#include "standin.h"

/* text of the first <name>...</name> in [s, end) into out; returns the end of the element or NULL */
static const char *tag(const char *s, const char *end, const char *name, char *out, size_t n)
{
    char open[64], close[64];
    snprintf(open, sizeof open, "<%s>", name);
    snprintf(close, sizeof close, "</%s>", name);
    const char *a = strstr(s, open), *b = a ? strstr(a, close) : NULL;
    if (!b || b > end) { if (out) *out = 0; return NULL; }
    a += strlen(open);
    if (out) snprintf(out, n, "%.*s", (int)(b - a), a);
    return b + strlen(close);
}

/* sends one scale's commands; "" on success, else the reason */
static void send_scale(const char *dir, const char *s, const char *e, char *reason, size_t rn)
{
    char ip[256] = "", file[1024], path[4096], text[64];
    const char *a = strstr(s, "Address=\"");
    if (a && a < e) snprintf(ip, sizeof ip, "%.*s", (int)strcspn(a + 9, "\""), a + 9);
    tag(s, e, "DataFile", file, sizeof file);
    snprintf(path, sizeof path, "%s/%s", dir, file);
    char *cmds = read_file(path, NULL);
    *reason = 0;
    if (!ip[0]) { snprintf(reason, rn, "no Address"); return; }
    if (!cmds) { snprintf(reason, rn, "cannot read %s", file); return; }
    mkdir("scales", 0777);
    snprintf(path, sizeof path, "scales/%s", ip);
    mkdir(path, 0777);
    const char *c = cmds, *ce;
    while (!*reason && (c = strstr(c, "<Command>")) && (ce = strstr(c, "</Command>"))) {
        tag(c, ce, "CommandText", text, sizeof text);
        tag(c, ce, "DataFile", file, sizeof file);
        snprintf(path, sizeof path, "%s/%s", dir, file);
        size_t len;
        char *data = read_file(path, &len);
        snprintf(path, sizeof path, "scales/%s/%s.xml", ip, text);
        FILE *f = data ? fopen(path, "wb") : NULL;
        if (!f) snprintf(reason, rn, "cannot read %s", file);
        else { fwrite(data, 1, len, f); fclose(f); }
        free(data);
        c = ce;
    }
    free(cmds);
}

int ExecuteTaskInFile(const char *szTaskID, const char *szInputFile, const char *szOutputFile, int bSynch)
{
    (void)bSynch; /* the work is done before returning either way */
    char task[4096], dir[4096], path[4096], file[1024], reason[4200], out[4096];
    fixpath(szInputFile, task, sizeof task);
    snprintf(dir, sizeof dir, "%s", task);
    char *slash = strrchr(dir, '/');
    if (slash) *slash = 0; else strcpy(dir, ".");
    char *t = read_file(task, NULL), *devices = NULL;
    if (t && tag(t, t + strlen(t), "DataFile", file, sizeof file)) {
        snprintf(path, sizeof path, "%s/%s", dir, file);
        devices = read_file(path, NULL);
    }
    free(t);
    fixpath(szOutputFile, out, sizeof out);
    FILE *f = devices ? fopen(out, "wb") : NULL;
    if (!f) { free(devices); return 0; }
    size_t count = 0, bad = 0;
    const char *s = devices, *e;
    fprintf(f, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><MTTaskResult><TaskID>%s</TaskID>"
               "<TaskStatus>Complete</TaskStatus><ScaleResults>", szTaskID);
    while ((s = strstr(s, "<Scale>")) && (e = strstr(s, "</Scale>"))) {
        char id[64];
        tag(s, e, "DeviceID", id, sizeof id);
        send_scale(dir, s, e, reason, sizeof reason);
        fprintf(f, "<ScaleResult><DeviceID>%s</DeviceID><ReturnCode>%s</ReturnCode><ErrorMessage>%s</ErrorMessage></ScaleResult>",
                id, reason[0] ? "Error" : "OK", reason);
        count++;
        bad += reason[0] != 0;
        s = e;
    }
    fprintf(f, "</ScaleResults><ReturnCode>%s</ReturnCode></MTTaskResult>", bad || !count ? "Error" : "OK");
    fclose(f);
    free(devices);
    snprintf(last_task, sizeof last_task, "%s", szTaskID);
    return 1;
}

char *QueryTask(const char *szInput)
{
    char id[256];
    tag(szInput, szInput + strlen(szInput), "TaskID", id, sizeof id);
    char *r = malloc(512);
    snprintf(r, 512, "<MTTaskResult><TaskID>%s</TaskID><TaskStatus>%s</TaskStatus></MTTaskResult>",
             id, last_task[0] && !strcmp(id, last_task) ? "Complete" : "Error");
    return r;
}

void Free(void *p)
{
    free(p);
}
