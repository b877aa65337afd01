#!/usr/bin/env bash
# Builds everything, starts the security store, runs all tests under mono (results in
# tests/results.xml) and stops the store.
set -eu
cd "$(dirname "$0")"
./build.sh
trap './db.sh stop' EXIT
./db.sh start
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
rm -f tests/results.xml
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Security.Tests.dll -xml tests/results.xml
