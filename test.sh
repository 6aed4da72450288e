#!/usr/bin/env bash
# Builds the program and its tests, starts the services with a fresh database, runs the tests under Mono
# in src/, the application's root, then stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
trap "$PWD/stop.sh" EXIT
FRESH=1 ./start.sh
dotnet build tests/WarfarinOnWeb.Tests
# The runner runs the tests in its own process, whose configuration file is what System.Web's configuration reads
tests=tests/WarfarinOnWeb.Tests/bin/Debug/net48
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/{xunit.console.exe,*.dll} $tests/
cp src/Web.config $tests/xunit.console.exe.config
cd src
mono ../$tests/xunit.console.exe ../$tests/WarfarinOnWeb.Tests.dll -noappdomain
