/*
 * Stand-in for AclasSDK.dll, the Aclas label scale SDK used by driver 0205 Km_Lsm3 (which also
 * checks for AclasSDKConsole.exe: see stubs/tools/).
 *
 * AclasSDK_Sync_ExecTaskA_PB(address, port, protocol, proc type, data type, file) "sends" the
 * file to the scale, which is a folder: it is written as UTF-8 text to scales/<address>/<name>
 * below the program folder (the current directory, which the program sets to its own folder),
 * the name by data type: 0 plu.txt, 3 hotkey.txt, 12/13/14/28 note1..note4.txt, others
 * data<type>.txt. Answers 0 when sent; 1 before AclasSDK_Initialize, 2 when the file is missing
 * or unreadable, 266 (no connection) for an empty address. AclasSDK_Sync_MT_ExecTaskA_PB does the
 * same for each address of a comma-separated list and answers the first failure, else 0.
 * AclasSDK_Initialize / AclasSDK_Finalize answer TRUE.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static int initialized;

#include "standin.h"

int AclasSDK_Initialize(char **Adjuct)
{
    (void)Adjuct;
    initialized = 1;
    return 1;
}

int AclasSDK_Finalize(void)
{
    initialized = 0;
    return 1;
}

int32_t AclasSDK_Sync_ExecTaskA_PB(const char *Addr, uint32_t Port, uint32_t ProtocolType, uint32_t ProcType,
                                   uint32_t DataType, const char *FileName)
{
    (void)Port; (void)ProtocolType; (void)ProcType;
    char file[4096], path[4096], name[32];
    if (!initialized) return 1;
    if (!Addr || !Addr[0]) return 266;
    fixpath(FileName, file, sizeof file);
    size_t len;
    char *data = read_file(file, &len);
    if (!data) return 2;
    if (DataType == 0) strcpy(name, "plu.txt");
    else if (DataType == 3) strcpy(name, "hotkey.txt");
    else if (DataType >= 12 && DataType <= 14) snprintf(name, sizeof name, "note%u.txt", DataType - 11);
    else if (DataType == 28) strcpy(name, "note4.txt");
    else snprintf(name, sizeof name, "data%u.txt", DataType);
    mkdir("scales", 0777);
    snprintf(path, sizeof path, "scales/%s", Addr);
    mkdir(path, 0777);
    snprintf(path, sizeof path, "scales/%s/%s", Addr, name);
    int r = write_utf8(path, data, len) == 0 ? 0 : 266;
    free(data);
    return r;
}

int32_t AclasSDK_Sync_MT_ExecTaskA_PB(const char *Addr, uint32_t ProcType, uint32_t DataType, const char *FileName)
{
    char list[4096];
    int32_t first = 0;
    snprintf(list, sizeof list, "%s", Addr ? Addr : "");
    if (!list[0]) return 266;
    for (char *a = strtok(list, ","); a; a = strtok(NULL, ",")) {
        int32_t r = AclasSDK_Sync_ExecTaskA_PB(a, 0, 0, ProcType, DataType, FileName);
        if (r && !first) first = r;
    }
    return first;
}
