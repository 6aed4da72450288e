#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono in src/, the application's root.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/WarfarinOnWeb.Tests
cd src
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  ../tests/WarfarinOnWeb.Tests/bin/Debug/net48/WarfarinOnWeb.Tests.dll
