#!/usr/bin/env bash
# Builds everything in ZalveTec.sln, then runs every test project under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ZalveTec.sln -c Debug -nologo
packages="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')"
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
mono "$runner" \
  002_TaskschDemo/tests/bin/Debug/net48/TaskschDemo.Tests.dll \
  001_ZenvitorZalveTec/tests/bin/Debug/net48/ZalveTec.Tests.dll
