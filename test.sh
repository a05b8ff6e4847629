#!/bin/sh
# Builds the plug-in, the viewer stand-in and the tests, runs the tests under Mono in Xvfb and
# prints how many passed and failed.
root=$(cd "$(dirname "$0")" && pwd)
out="$root/tests/LabelITPlugin.Tests/bin/Release/net48"
dotnet build "$root/tests/LabelITPlugin.Tests" -c Release || exit 1
xvfb-run -a mono "$out/xunit.console.exe" "$out/LabelITPlugin.Tests.dll" -parallel none > "$out/test.log" 2>&1
status=$?
cat "$out/test.log"
counts=$(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out/test.log")
[ -n "$counts" ] || { echo "0 passed, tests did not run"; exit 1; }
set -- $counts
echo "$(($1 - $2 - $3 - $4)) passed, $(($2 + $3)) failed"
exit $status
