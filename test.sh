#!/usr/bin/env bash
# Builds everything (library, stand-ins, example, tests) and runs all tests under mono and Xvfb.
set -eu
cd "$(dirname "$0")"
dotnet build OBDAFEN.MitsubishiPlc.sln
cd tests/OBDAFEN.MitsubishiPlc.Tests/bin/Debug/net48
TEMP="${TEMP:-/tmp}" MONO_IOMAP=all PATH="$OLDPWD/stubs:$PATH" \
    xvfb-run -a mono xunit.console.exe OBDAFEN.MitsubishiPlc.Tests.dll -noappdomain
