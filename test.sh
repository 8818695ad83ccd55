#!/bin/bash
# test.sh: installs what is missing, builds Dalvavo, its stand-ins and its tests, and runs the
# tests under mono inside a private network namespace, so that no broadcast leaves the machine.
set -e
cd "$(dirname "$0")"
missing=""
for package in mono-devel libmono-system-windows-forms4.0-cil socat; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build stubs/UnitStandIn -v q -nologo
dotnet build tests -v q -nologo
gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
unshare -n bash -c 'ip link set lo up; ip route add default dev lo
    LD_PRELOAD="$PWD/stubs/ptyserial.so" mono "$0" tests/bin/Debug/net48/Dalvavo.Tests.dll -parallel none' "$runner"
