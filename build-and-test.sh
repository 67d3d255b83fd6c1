#!/usr/bin/env bash
# Builds every project of the solution and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Solnerel.slnx -nologo -v q
# -m:1: the Rx and Tx tests start their programs' web API on 127.0.0.1:8080 and share /rw/config, one at a time.
# The tests run in a network of their own with loopback alone: as root, the device code runs ifconfig on the ports.
# And in a mount namespace of their own: a fresh /rw, and the device's folders (device-folders.sh).
mkdir -p /rw
unshare -n -m sh -c 'ip link set lo up && mount -t tmpfs none /rw && mkdir -p /rw/config /rw/firmware && ./device-folders.sh &&
    xvfb-run -a dotnet test Solnerel.slnx --no-build -nologo -v q -m:1 --logger "console;verbosity=minimal"'
# Sv2Updater is net48 Windows Forms: its tests run under Mono with a display.
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/Sv2Updater.Tests/bin/Debug/net48/Sv2Updater.Tests.dll
