#!/usr/bin/env bash
# Starts the stand-in device and opens the dialog on its serial link, or on the port name given
# (such as 127.0.0.1:5025). Needs Mono (./test.sh installs it) and a display.
set -eu
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
dotnet build src -v q -nologo
exec 3< <(exec python3 stubs/device.py --link /tmp/ipsetting-tty)
device=$!
trap 'kill $device' EXIT
read -r ready <&3 && echo "$ready"
LD_PRELOAD="$PWD/stubs/ptyshim.so" mono src/bin/Debug/net48/IPSetting.exe "${1:-/tmp/ipsetting-tty}"
