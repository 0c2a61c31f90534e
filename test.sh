#!/usr/bin/env bash
# Installs what a clean Debian machine lacks, builds the pty shim and runs the tests under Xvfb.
set -eu
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
    apt-get update
    apt-get install -y mono-devel xvfb xauth
fi
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
LD_PRELOAD="$PWD/stubs/ptyshim.so" xvfb-run -a dotnet test tests
