#!/usr/bin/env bash
# Builds the native stand-in for the Windows DLLs (win32stub.c) into bin/, and bin/mono.config:
# Mono's own /etc/mono/config with dllmaps that point kernel32, advapi32, wininet and user32 at it.
# Name it with MONO_CONFIG when starting a program. Run by the build (Win32Native.csproj).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libwin32stub.so win32stub.c
lib="$PWD/bin/libwin32stub.so"
maps=""
for dll in kernel32 advapi32 wininet user32; do
    maps+="	<dllmap dll=\"i:$dll.dll\" target=\"$lib\"/>\n	<dllmap dll=\"i:$dll\" target=\"$lib\"/>\n"
done
sed "s#</configuration>#$maps</configuration>#" /etc/mono/config > bin/mono.config
