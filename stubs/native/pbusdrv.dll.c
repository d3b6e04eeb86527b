/*
 * Stand-in for pbusdrv.dll (PBusTransferHotkey), the hotkey part of the Rongta RLS1000 driver
 * used by driver 1301 Km_Rls1000.
 *
 * PBusTransferHotkey(table, page) sends to the scale that rtscaledrv.dll has connected (it puts
 * the address in RTSCALEDRV_CONNECTED_IP): the scale is a folder, and each non-zero key of the
 * page (84 keys, no more than the table holds) becomes a line of scales/<address>/hotkey.txt
 * below the program folder (the current directory, which the program sets to its own folder);
 * page 0 starts the file. Answers 0, or -1 without a connection or a table.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

int PBusTransferHotkey(const int64_t *HotkeyTable, int TableIndex)
{
    char path[256];
    const char *ip = getenv("RTSCALEDRV_CONNECTED_IP");
    if (!ip || !ip[0] || !HotkeyTable) return -1;
    snprintf(path, sizeof path, "scales/%s/hotkey.txt", ip);
    FILE *f = fopen(path, TableIndex == 0 ? "wb" : "ab");
    if (!f) return -1;
    /* The driver may pass a table shorter than a page; under Mono the array's length sits just
     * before its first element, so no more than that is read. */
    size_t n = ((const uintptr_t *)HotkeyTable)[-1];
    if (n == 0 || n > 84) n = 84;
    for (size_t i = 0; i < n; i++)
        if (HotkeyTable[i]) fprintf(f, "page %d key %zu: PLU %lld\n", TableIndex, i + 1, (long long)HotkeyTable[i]);
    fclose(f);
    return 0;
}
