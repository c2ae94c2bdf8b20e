#!/usr/bin/env bash
# Starts the example against the meter's stand-in: builds everything and the pty shim, puts the
# stand-in at the far end of COM1 in a temporary folder through socat, and runs the example on
# standard input. Arguments: <PowerMax|Gentec> <watts>.
set -euo pipefail
cd "$(dirname "$0")/.."
kind=$1
watts=$2

dotnet build -nologo -v q >&2
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl

folder=$(mktemp -d)
socat pty,raw,echo=0,link="$folder/COM1" EXEC:"mono $PWD/stubs/Meter/bin/Debug/net48/Meter.exe $kind $watts" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; rm -rf "$folder"' EXIT
while [ ! -e "$folder/COM1" ]; do sleep 0.1; done

AURORA_SERIAL_DIR="$folder" LD_PRELOAD="$PWD/stubs/ptyshim.so" mono example/bin/Debug/net48/Example.exe "$kind" 1
