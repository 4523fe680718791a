#!/usr/bin/env bash
# Starts the example host with what it needs: a PLC stand-in listening on 127.0.0.1:5000
# (netcat accepts the control's connection), stubs/ on PATH (notepad.exe), TEMP set,
# MONO_IOMAP=all for the control's backslash paths, and xvfb-run where there is no display.
# Arguments go to the example: [ip address] [port].
set -u
here="$(cd "$(dirname "$0")" && pwd)"
nc -lk 127.0.0.1 5000 >/dev/null &
plc=$!
trap 'kill $plc 2>/dev/null' EXIT
# TEMP ends in a slash: the control appends "\" and the file name, and mono drops that backslash
# from the path it hands to notepad.exe.
export PATH="$here/../stubs:$PATH" TEMP=/tmp/ MONO_IOMAP=all
cd "$here/bin/Debug/net48"
if [ -n "${DISPLAY:-}" ]; then
    mono Example.exe "$@"
else
    xvfb-run -a mono Example.exe "$@"
fi
