#!/bin/bash
# Starts the program against the device stand-in: builds communicator, the simulated heating
# block (stubs/ThermoBlock) and the modem-line shim (stubs/ptyioctl.c), links a pseudo-terminal at
# /dev/ttyUSB0 (or $PORT) to the block with socat, then runs communicator.exe from its output
# folder with the shim preloaded, under Xvfb where there is no display. The block's commands and
# temperatures go to standard error; it stops when the program ends.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${PORT:-/dev/ttyUSB0}"
dotnet build "$root/src/communicator/communicator.csproj" -nologo -v q
dotnet build "$root/stubs/ThermoBlock/ThermoBlock.csproj" -nologo -v q
gcc -shared -fPIC -o "$root/stubs/ThermoBlock/bin/ptyioctl.so" "$root/stubs/ptyioctl.c" -ldl

socat PTY,link="$port",raw,echo=0 EXEC:"mono $root/stubs/ThermoBlock/bin/Debug/net48/ThermoBlock.exe" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null' EXIT
for i in $(seq 50); do [ -e "$port" ] && break; sleep 0.1; done

cd "$root/src/communicator/bin/Debug/net48"
[ -n "$DISPLAY" ] || xvfb=(xvfb-run -a -s "-screen 0 1280x800x24")
"${xvfb[@]}" env LD_PRELOAD="$root/stubs/ThermoBlock/bin/ptyioctl.so" mono communicator.exe
