/*
 * Stand-in for pbusdrv.dll (PBusTransferHotkey), the PBus scale driver, which driver 1301
 * Km_Rls1000 declares but does not use: its scales are connected through rtscaledrv.dll, and
 * pbusdrv.dll has a connection of its own (PBusConnectEx) that the program never makes.
 *
 * PBusTransferHotkey(table, page) answers -1: no scale is connected through this driver.
 */
#include <stdint.h>

int PBusTransferHotkey(const int64_t *HotkeyTable, int TableIndex)
{
    (void)HotkeyTable;
    (void)TableIndex;
    return -1;
}
