#!/bin/bash
# Builds the stand-ins for the vendors' libraries and tools into a program folder (default bin/).
# stubs/native/NAME.c becomes the shared library NAME (e.g. Transfereth.dll.c -> Transfereth.dll);
# everything under stubs/tools/ is copied as it stands, keeping its folders and run bits.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/../bin}
mkdir -p "$out"
for c in "$here"/native/*.c; do
    [ -e "$c" ] || continue
    gcc -shared -fPIC -O2 -o "$out/$(basename "$c" .c)" "$c"
done
cp -a "$here"/tools/. "$out"/
mcs -nologo -r:System.Configuration.Install -out:"$out/installutil.exe" "$here/installutil/installutil.cs"
