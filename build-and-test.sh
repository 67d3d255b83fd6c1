#!/usr/bin/env bash
# Builds every project of the solution and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Solnerel.slnx -nologo -v q
dotnet test Solnerel.slnx --no-build -nologo -v q
# Sv2Updater is net48 Windows Forms: its tests run under Mono with a display.
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/Sv2Updater.Tests/bin/Debug/net48/Sv2Updater.Tests.dll
