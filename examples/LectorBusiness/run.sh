#!/bin/bash
# Runs the Lector business example (from its build folder) against the device stand-ins: a socat pty pair whose near
# end is the serial port /dev/ttyS40 and whose far end the Keyence BL-1301 stand-in serves.
# The stand-in's log, its memory and the example's log folder go to the folder given (or ./run).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
stubs="$here/../../../../../stubs"
out="$(mkdir -p "${1:-run}" && cd "${1:-run}" && pwd)"
gcc -shared -fPIC -O2 -o "$out/modemlines.so" "$stubs/SerialLine/modemlines.c" -ldl
socat pty,raw,echo=0,link=/dev/ttyS40 pty,raw,echo=0,link="$out/scanner-tty" &
socat_pid=$!
trap 'kill $socat_pid $scanner_pid 2>/dev/null || true' EXIT
for i in $(seq 50); do [ -e "$out/scanner-tty" ] && [ -e /dev/ttyS40 ] && break; sleep 0.1; done
python3 "$stubs/BarcodeScanner/bl1301.py" "$out/scanner-tty" "$out/scanner.log" "$out/scanner-memory.json" XYZ-0000 BRV-0002 &
scanner_pid=$!
cd "$here"
LD_PRELOAD="$out/modemlines.so" MONO_IOMAP=all xvfb-run -a mono LectorBusinessExample.exe rewind.xml barcodereader.xml "$out/log"
echo "--- scanner.log"
cat "$out/scanner.log"
