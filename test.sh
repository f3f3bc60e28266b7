#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono (in Xvfb where there is no
# display). The tests need the local MariaDB and PostgreSQL servers with the login that .ci/run makes.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build tests/LatticeFrameworkStudio.Tests
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
display=()
[ -n "$DISPLAY" ] || display=(xvfb-run -a)
cd tests/LatticeFrameworkStudio.Tests/bin/Debug/net48
MONO_IOMAP=all "${display[@]}" mono "$runner" LatticeFrameworkStudio.Tests.dll -noshadow | tee /tmp/lattice-tests.log
total=$(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' /tmp/lattice-tests.log | tail -1)
read -r all errors failed skipped <<< "$(echo "$total" | grep -oE '[0-9]+' | tr '\n' ' ')"
echo "$((all - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
[ "$all" -gt 0 ] && [ "$((errors + failed))" -eq 0 ]
