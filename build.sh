#!/bin/sh
# ./build.sh            builds everything
# ./build.sh test       builds everything and runs all tests under Mono (Xvfb for the forms)
# ./build.sh example X  runs the example of library X (FReportLibrary, K3AdoNetImpl, K3IOleDb)
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build All.sln -v q -nologo
case "$1" in
  test)
    runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/nunit.consolerunner/3.22.0/tools/nunit3-console.exe)
    xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll --inprocess --labels=Before ;;
  example)
    xvfb-run -a mono "examples/$2Example/bin/Debug/net48/$2Example.exe" ;;
esac
