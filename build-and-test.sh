#!/bin/bash
# Builds every project of both parts and runs both test suites; ends with one line "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_UI_LANGUAGE=en
fail_build=0
for p in 001_MVc2/MVc2.csproj tests/MVc2.Tests/MVc2.Tests.csproj \
         002_SelvaVel/core/SelvaVel.Core.csproj 002_SelvaVel/SelvaVel.csproj tests/SelvaVel.Tests/SelvaVel.Tests.csproj; do
  echo "=== build $p"
  dotnet build "$p" -nologo -v q -clp:ErrorsOnly || fail_build=1
done
passed=0; failed=0
if [ $fail_build -ne 0 ]; then echo "build failed"; echo "0 passed, 1 failed"; exit 1; fi

pkgs=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$pkgs/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
echo "=== MVc2.Tests (mono, xunit.console)"
out=$(xvfb-run -a mono "$runner" tests/MVc2.Tests/bin/Debug/net48/MVc2.Tests.dll -noappdomain 2>&1); rc=$?
echo "$out"
t=$(echo "$out" | grep -oE 'Total: [0-9]+' | tail -1 | grep -oE '[0-9]+')
f=$(echo "$out" | grep -oE 'Failed: [0-9]+' | tail -1 | grep -oE '[0-9]+')
if [ -z "$t" ]; then t=0; f=1; elif [ $rc -ne 0 ] && [ "${f:-0}" -eq 0 ]; then f=1; fi
passed=$((passed + t - f)); failed=$((failed + f))

echo "=== SelvaVel.Tests (dotnet test)"
out=$(dotnet test tests/SelvaVel.Tests/SelvaVel.Tests.csproj --no-build -nologo 2>&1); rc=$?
echo "$out"
p=$(echo "$out" | grep -oE 'Passed: +[0-9]+' | tail -1 | grep -oE '[0-9]+')
f=$(echo "$out" | grep -oE 'Failed: +[0-9]+' | tail -1 | grep -oE '[0-9]+')
if [ $rc -ne 0 ] && [ "${f:-0}" -eq 0 ] && ! echo "$out" | grep -q 'No test is available'; then f=1; fi
passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))

echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
