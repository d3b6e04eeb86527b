/*
 * Stand-in for MBLSDRV.dll, the Bailunsi barcode scale driver used by driver 2002 Km_BlsV2.
 *
 * The scale is a folder, scales/<a.b.c.d>/ below the program folder (the current directory, which
 * the program sets to its own folder), showing what the last connection sent:
 *   PMbsConnectEx(ip[4])            a handle (1..16); 0 for 0.0.0.0 or when all are in use; the
 *                                   folder's files are started anew
 *   PMbsTransferPLUCluster(h, plu[4])  one line per filled record into plu.txt
 *   PMbsTransferHotkey(h, table[240])  one line per non-zero key into hotkey.txt
 *   PMbsTransferSMessage(h, code, text[20])  the non-empty 60-byte texts into ingredients.txt
 *   PMbsDisConnectEx(h)             ends the connection
 * As the driver reads them: 0 is success, 1 (greater than 0) is failure, for an unknown handle.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#pragma pack(push, 1)
typedef struct {
    char Name[60];
    char Code[10];
    int LFCode, BarCode, UnitPrice, WeightUnit, Deptment, Tare, ShlefTime, PackageType, PackageWeight,
        Overprice, Tolerance;
    unsigned char Message1, Reserved, Reserved1, Message2, Reserved2, MultiLabel;
    int Rebate, Account;
} TPlu;
#pragma pack(pop)

#define MAXCONN 16
static char conn[MAXCONN][16];

static FILE *open_file(intptr_t h, const char *name, const char *mode)
{
    char path[64];
    if (h < 1 || h > MAXCONN || !conn[h - 1][0]) return NULL;
    snprintf(path, sizeof path, "scales/%s/%s", conn[h - 1], name);
    if (mode) return fopen(path, mode);
    unlink(path);
    return NULL;
}

intptr_t PMbsConnectEx(const unsigned char *IPAddr)
{
    char path[64];
    if (!IPAddr || !(IPAddr[0] | IPAddr[1] | IPAddr[2] | IPAddr[3])) return 0;
    for (int i = 0; i < MAXCONN; i++) {
        if (conn[i][0]) continue;
        snprintf(conn[i], sizeof conn[i], "%u.%u.%u.%u", IPAddr[0], IPAddr[1], IPAddr[2], IPAddr[3]);
        mkdir("scales", 0777);
        snprintf(path, sizeof path, "scales/%s", conn[i]);
        mkdir(path, 0777);
        const char *names[] = {"plu.txt", "hotkey.txt", "ingredients.txt"};
        for (int k = 0; k < 3; k++) open_file(i + 1, names[k], NULL);
        return i + 1;
    }
    return 0;
}

int PMbsDisConnectEx(intptr_t SocketHandle)
{
    if (SocketHandle < 1 || SocketHandle > MAXCONN || !conn[SocketHandle - 1][0]) return 1;
    conn[SocketHandle - 1][0] = 0;
    return 0;
}

int PMbsTransferPLUCluster(intptr_t SocketHandle, const TPlu *PPC)
{
    FILE *f = PPC ? open_file(SocketHandle, "plu.txt", "ab") : NULL;
    if (!f) return 1;
    for (int i = 0; i < 4; i++) {
        const TPlu *p = &PPC[i];
        if (!p->LFCode && !p->Name[0]) continue; /* unused slot */
        fprintf(f, "LFCode=%d Code=%.10s Name=%.60s BarCode=%d UnitPrice=%d WeightUnit=%d Deptment=%d Tare=%d "
                   "ShlefTime=%d PackageType=%d PackageWeight=%d Overprice=%d Tolerance=%d Rebate=%d Account=%d\n",
                p->LFCode, p->Code, p->Name, p->BarCode, p->UnitPrice, p->WeightUnit, p->Deptment, p->Tare,
                p->ShlefTime, p->PackageType, p->PackageWeight, p->Overprice, p->Tolerance, p->Rebate, p->Account);
    }
    fclose(f);
    return 0;
}

int PMbsTransferHotkey(intptr_t SocketHandle, const int *HotkeyTable)
{
    FILE *f = HotkeyTable ? open_file(SocketHandle, "hotkey.txt", "wb") : NULL;
    if (!f) return 1;
    for (int i = 0; i < 240; i++)
        if (HotkeyTable[i]) fprintf(f, "key %d: PLU %d\n", i + 1, HotkeyTable[i]);
    fclose(f);
    return 0;
}

static int messages(intptr_t h, const char *name, int LFCode, const char (*texts)[60])
{
    FILE *f = texts ? open_file(h, name, "ab") : NULL;
    if (!f) return 1;
    for (int i = 0; i < 20; i++)
        if (texts[i][0]) fprintf(f, "LFCode=%d %d: %.60s\n", LFCode, i + 1, texts[i]);
    fclose(f);
    return 0;
}

int PMbsTransferSMessage(intptr_t SocketHandle, int LFCode, const char (*PSMessage)[60])
{
    return messages(SocketHandle, "ingredients.txt", LFCode, PSMessage);
}
