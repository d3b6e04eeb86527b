#!/bin/bash
# Stand-in for SxCOMII\Transmit_PLU.bat (Km_Bcscii0802, type 0802): each numbered subfolder of
# SxCOMII is one scale whose address is in its IP_Address.txt. "Sends" PLU_ASC.csv (GB2312) to
# each as UTF-8 in <program folder>/scales/<ip>/PLU_ASC.csv and writes the outcome to the
# subfolder's Transmit.log; exits 1 when PLU_ASC.csv is missing, empty or unreadable.
here=$(cd "$(dirname "$0")" && pwd)
prog=$(dirname "$here")
text=$(iconv -f GB18030 -t UTF-8 "$here/PLU_ASC.csv" 2>/dev/null) || text=
rc=0
for ipfile in "$here"/*/IP_Address.txt; do
    [ -e "$ipfile" ] || continue
    ip=$(head -n 1 "$ipfile" | tr -d '\r \t')
    if [ -n "$text" ] && [ -n "$ip" ] && mkdir -p "$prog/scales/$ip" &&
        printf '%s\n' "$text" > "$prog/scales/$ip/PLU_ASC.csv"; then
        echo "$(date '+%F %T') $ip sent" >> "$(dirname "$ipfile")/Transmit.log"
    else
        echo "$(date '+%F %T') $ip failed: PLU_ASC.csv missing or unreadable" >> "$(dirname "$ipfile")/Transmit.log"; rc=1
    fi
done
exit $rc
