#!/usr/bin/env bash
# Builds every part (out/bin) and runs all the tests (out/test/bin) under Mono and Xvfb.
set -eu
cd "$(dirname "$0")"
dotnet build CityGSR.slnx
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd out/test/bin
rm -rf CityGSR_Log
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" CityGSR.Tests.dll -noshadow
