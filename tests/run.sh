#!/usr/bin/env bash
# Builds the tests on the Windows Installer stand-in and runs them under Mono with xunit's console
# runner; ends with a line "N passed, N failed" and fails when a test fails or none ran.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build EmbeddedUI.Tests.csproj -c Release -nologo -v q -clp:ErrorsOnly || exit 1
runner="$(dotnet msbuild EmbeddedUI.Tests.csproj -p:Configuration=Release -nologo -getProperty:PkgXunit_runner_console)/tools/net48/xunit.console.exe"
log="$(mktemp)"
mono "$runner" bin/Release/net48/EmbeddedUI.Tests.dll -noappdomain | tee "$log"
status=$?
summary="$(grep -E 'Total: [0-9]+' "$log" | tail -n 1)"
rm -f "$log"
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
total=${total:-0}; failed=$(( ${failed:-0} + ${errors:-0} )); skipped=${skipped:-0}
echo "$(( total - failed - skipped )) passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
