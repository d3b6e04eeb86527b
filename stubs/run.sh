#!/bin/bash
# Starts km_balance_c.exe the way a user runs it here: the store's cloud service stand-in first
# (127.0.0.1:18080), the example balance.ini when the program folder has none, the registry value
# BalanceToolDir that a POS would have written, MONO_IOMAP=all, and Xvfb when there is no display.
# Arguments are the program's command line, e.g.  XLS/[http://127.0.0.1:18080]/m001/C23001/u1/x/k1
top=$(cd "$(dirname "$0")/.." && pwd)
bin=$top/bin
export MONO_IOMAP=all
[ -f "$bin/km_balance_c.exe" ] || dotnet build "$top/km_balance_c/km_balance_c.csproj" || exit 1
[ -f "$bin/balance.ini" ] || cp "$top/stubs/balance.ini" "$bin/balance.ini"
mkdir -p "$bin/c:"    # drive C: (c:\output1.txt is c:/output1.txt below the program folder)
[ -e "$bin/C:" ] || ln -s c: "$bin/C:"    # C:\output.txt too: one drive, both spellings
csharp -e "Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\KM\BalanceTool\").SetValue(\"BalanceToolDir\", \"$bin\");"
python3 "$top/stubs/store_service/store_service.py" --port 18080 &
service=$!
trap 'kill $service' EXIT
sleep 1
cd "$bin"
if [ -z "$DISPLAY" ]; then
    xvfb-run -a -s "-screen 0 1280x900x24" mono km_balance_c.exe "$@"
else
    mono km_balance_c.exe "$@"
fi
