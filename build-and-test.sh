#!/usr/bin/env bash
# Builds every project of the solution and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Solnerel.slnx -nologo -v q
dotnet test Solnerel.slnx --no-build -nologo -v q
