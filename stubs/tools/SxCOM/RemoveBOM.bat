#!/bin/bash
# Stand-in for SxCOM\RemoveBOM.bat (Km_Bcscii0801, type 0801): turns the PLU file output.txt
# (GB2312, written by the driver) into plu_utf.txt, UTF-8 without a byte order mark, in this
# folder for SxCOM_LIB's ConvertData. When output.txt is missing or unreadable, no plu_utf.txt
# is left and it exits 1.
set -o pipefail
here=$(cd "$(dirname "$0")" && pwd)
rm -f "$here/plu_utf.txt"
if iconv -f GB18030 -t UTF-8 "$here/output.txt" 2>/dev/null | sed '1s/^\xEF\xBB\xBF//' > "$here/plu_utf.tmp" &&
    [ -s "$here/plu_utf.tmp" ]; then
    mv "$here/plu_utf.tmp" "$here/plu_utf.txt"
    exit 0
fi
rm -f "$here/plu_utf.tmp"
exit 1
