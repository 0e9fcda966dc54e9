#!/usr/bin/env bash
# Stand-in for the serial devices' ports (MIVENIX stubs/serial): for each port number given, a socat pty pair
# in the program's working folder: link COMn for the program (SerialPort("COMn") opens it there) and
# COMn.device for the device's side (write a badge's bytes to it, read what the program sends).
# "n=m" makes one pair COMn / COMm instead: two ports linked by a cable (panel and server on a serial line).
# Usage: serialports.sh <working folder> <n|n=m>...   Prints "ready" once the links exist, runs until
# stopped (TERM/INT), then removes them.
# A program opens them only with LD_PRELOAD=<this folder>/libptyioctl.so (see ptyioctl.c).
set -u
cd "$1" || exit 1
shift
links=()
pids=()
for arg in "$@"; do
    a="COM${arg%%=*}"
    b="COM${arg#*=}"
    [ "$arg" = "${arg#*=}" ] && b="$a.device"
    rm -f "$a" "$b"
    links+=("$a" "$b")
    socat pty,raw,echo=0,link="$a" pty,raw,echo=0,link="$b" &
    pids+=($!)
done
trap 'kill "${pids[@]}" 2>/dev/null; wait; rm -f "${links[@]}"; exit 0' TERM INT HUP
for l in "${links[@]}"; do
    until [ -e "$l" ]; do sleep 0.05; done
done
echo ready
wait
