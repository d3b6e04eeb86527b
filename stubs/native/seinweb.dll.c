/* Stand-in for seinweb.dll (Km_Dibao0702): the wait window that is shown while dibalcom.exe
 * sends. There is no window here; the text is written to standard error. */
#include <stdio.h>

void Open_Wait_window(const char *path, const char *as_exe)
{
    fprintf(stderr, "seinweb: %s %s\n", path ? path : "", as_exe ? as_exe : "");
}

void Close_Wait_window(void)
{
    fprintf(stderr, "seinweb: closed\n");
}
