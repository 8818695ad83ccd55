#!/bin/bash
# stubs/try.sh: starts Dalvavo with its arguments beside three stand-in units, in a private network
# namespace: 127.0.0.21 RobotA (also on the pty /tmp/dalvavo-tty), 127.0.0.22 RobotB and
# 127.0.0.23 RobotC (password secret). Then it stops the units and prints what they printed.
# bash stubs/try.sh <the program's arguments>
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
if [ -z "$DALVAVO_TRY" ]; then
    dotnet build "$root/src" -v q -nologo >&2
    dotnet build "$root/stubs/UnitStandIn" -v q -nologo >&2
    gcc -shared -fPIC -o "$root/stubs/ptyserial.so" "$root/stubs/ptyserial.c" -ldl
    exec env DALVAVO_TRY=1 unshare -n bash "$0" "$@"
fi

ip link set lo up
ip route add default dev lo
export LD_PRELOAD="$root/stubs/ptyserial.so"
logs=$(mktemp -d)
rm -f /tmp/dalvavo-tty /tmp/dalvavo-unit-tty
socat pty,raw,echo=0,link=/tmp/dalvavo-tty pty,raw,echo=0,link=/tmp/dalvavo-unit-tty & socat=$!
while [ ! -e /tmp/dalvavo-unit-tty ]; do sleep 0.1; done
standIn="$root/stubs/UnitStandIn/bin/Debug/net48/UnitStandIn.exe"
mono "$standIn" 127.0.0.21 RobotA "A-1.0 (stand-in)" -s /tmp/dalvavo-unit-tty >$logs/a 2>&1 & a=$!
mono "$standIn" 127.0.0.22 RobotB "B-2.0" >$logs/b 2>&1 & b=$!
mono "$standIn" 127.0.0.23 RobotC "C-3.0" -k secret >$logs/c 2>&1 & c=$!
for log in a b c; do
    for i in $(seq 100); do grep -q listening $logs/$log && break; sleep 0.1; done
done
set +e
mono "$root/src/bin/Debug/net48/Dalvavo.exe" "$@"
result=$?
sleep 0.3
kill $a $b $c $socat
wait 2>/dev/null
echo "--- the stand-in units printed:"
cat $logs/a $logs/b $logs/c
rm -r $logs
exit $result
