/*
 * Stand-in for rtscaledrv.dll, the Rongta RLS1000 scale driver used by driver 1301 Km_Rls1000
 * (which checks for it as RTSCALEDRV.DLL and for SYSTEM.CFG and LFZK.DAT: see stubs/tools/).
 *
 * One scale is connected at a time. The scale is a folder, scales/<address>/ below the program
 * folder (the current directory, which the program sets to its own folder), showing what the
 * last connection sent:
 *   rtscaleConnectEx(lfzk, cfg, address)  -1 when either file cannot be read or the address is
 *                     empty; else 0, and the folder's files are started anew
 *   rtscaleTransferPLUCluster(plu[4])  one line per filled record into plu.txt
 *   rtscaleTransferMessage(id, text, ..)  appended to message.txt
 *   rtscaleClearMessage  removes message.txt
 *   rtscaleTransferHotkey(table[84], page)  each non-zero key of the page becomes a line of
 *                     hotkey.txt; page 0 starts the file
 *   rtscaleDisConnectEx  ends the connection
 * These answer -1 without a connection, else 0. rtscalePLUToStr(plu, text) needs none: it writes
 * the record line into text.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#pragma pack(push, 1)
typedef struct {
    char *PluName;
    int Lfcode;
    char *Code;
    int BarCodel, UnitPrice, WeightUnit, Deptment;
    double Tare;
    int ShlefTime, PackageType;
    double PackageWeight;
    int Tolerance;
    unsigned char Message1, Reserved;
    short Reserved1;
    unsigned char Message2, Reserved2, Multilabel, Rebate;
    int Account;
} plu_rts;
#pragma pack(pop)

static char current[64];

static const char *file_of(const char *name)
{
    static char path[256];
    if (!current[0]) return NULL;
    snprintf(path, sizeof path, "scales/%s/%s", current, name);
    return path;
}

static int readable(const char *in)
{
    char path[4096];
    snprintf(path, sizeof path, "%s", in ? in : "");
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    FILE *f = fopen(path, "rb");
    if (f) fclose(f);
    return f != NULL;
}

static int plu_line(const plu_rts *p, char *out, size_t n)
{
    return snprintf(out, n, "Lfcode=%d Code=%s PluName=%s BarCode=%d UnitPrice=%d WeightUnit=%d Deptment=%d "
                    "Tare=%g ShlefTime=%d PackageType=%d PackageWeight=%g Tolerance=%d Message1=%d Message2=%d "
                    "Multilabel=%d Rebate=%d Account=%d",
                    p->Lfcode, p->Code ? p->Code : "", p->PluName ? p->PluName : "", p->BarCodel, p->UnitPrice,
                    p->WeightUnit, p->Deptment, p->Tare, p->ShlefTime, p->PackageType, p->PackageWeight,
                    p->Tolerance, p->Message1, p->Message2, p->Multilabel, p->Rebate, p->Account);
}

int64_t rtscaleConnectEx(const char *lfzkFile, const char *cfgFile, const char *IPAddr)
{
    char path[128];
    if (!readable(lfzkFile) || !readable(cfgFile) || !IPAddr || !IPAddr[0] || strlen(IPAddr) >= sizeof current)
        return -1;
    strcpy(current, IPAddr);
    mkdir("scales", 0777);
    snprintf(path, sizeof path, "scales/%s", current);
    mkdir(path, 0777);
    const char *names[] = {"plu.txt", "message.txt", "hotkey.txt"};
    for (int k = 0; k < 3; k++) unlink(file_of(names[k]));
    return 0;
}

int64_t rtscaleDisConnectEx(const char *IPAddr)
{
    (void)IPAddr;
    if (!current[0]) return -1;
    current[0] = 0;
    return 0;
}

int rtscaleTransferPLUCluster(const plu_rts *PPLUCluster)
{
    char line[4096];
    const char *path = file_of("plu.txt");
    FILE *f = path && PPLUCluster ? fopen(path, "ab") : NULL;
    if (!f) return -1;
    for (int i = 0; i < 4; i++) {
        if (!PPLUCluster[i].PluName && !PPLUCluster[i].Lfcode) continue; /* unused slot */
        plu_line(&PPLUCluster[i], line, sizeof line);
        fprintf(f, "%s\n", line);
    }
    fclose(f);
    return 0;
}

int rtscalePLUToStr(const plu_rts *LPPLU, char *LPStr)
{
    if (!LPPLU || !LPStr) return -1;
    plu_line(LPPLU, LPStr, 2000);
    return 0;
}

int rtscaleTransferMessage(int id, const char *pmessage, int datalen)
{
    (void)datalen;
    const char *path = file_of("message.txt");
    FILE *f = path ? fopen(path, "ab") : NULL;
    if (!f) return -1;
    fprintf(f, "message %d:\n%s\n", id, pmessage ? pmessage : "");
    fclose(f);
    return 0;
}

int rtscaleClearMessage(void)
{
    const char *path = file_of("message.txt");
    if (!path) return -1;
    unlink(path);
    return 0;
}

int64_t rtscaleTransferHotkey(const int64_t *HotkeyTable, int TableIndex)
{
    const char *path = file_of("hotkey.txt");
    FILE *f = path && HotkeyTable ? fopen(path, TableIndex == 0 ? "wb" : "ab") : NULL;
    if (!f) return -1;
    for (int i = 0; i < 84; i++)
        if (HotkeyTable[i]) fprintf(f, "page %d key %d: PLU %lld\n", TableIndex, i + 1, (long long)HotkeyTable[i]);
    fclose(f);
    return 0;
}
