#!/usr/bin/env bash
# Builds the solution and runs the xunit tests under Mono, against the SQL Server stand-in.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
cd "$ROOT"
dotnet build Backend.sln -nologo -v:q
. "$ROOT/vsdd-env.sh"
STATE="$ROOT/bin/tests/state"
rm -rf "$STATE" "$ROOT/bin/tests/VSDDCommons"
trap 'vsdd_stop "$STATE"' EXIT
vsdd_prepare "$STATE" "$ROOT/bin/tests"
XUNIT="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
set +e
mono "$XUNIT" bin/tests/Tests.dll -noshadow "$@" | tee bin/tests/result.txt
rc=${PIPESTATUS[0]}
set -e
awk -F'[:,]' '/Tests  Total:/ { gsub(/ /,""); print ($2-$6-$8-$4) " passed, " ($6+$4) " failed" }' bin/tests/result.txt
exit $rc
