#!/usr/bin/env bash
# Starts the SQL Server stand-in and vSDDService in the foreground (Ctrl-C stops both).
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
. "$ROOT/vsdd-env.sh"
[ -f "$ROOT/bin/install/vSDDService.exe" ] || dotnet build "$ROOT/Backend.sln" -nologo -v:q
STATE="${VSDD_STATE:-$ROOT/bin/run}"
trap 'vsdd_stop "$STATE"' EXIT
vsdd_prepare "$STATE" "$ROOT/bin/install"
rm -f "$STATE/vSDDService.lock"
# stand-ins of the Windows tools the service starts (schtasks, bcp) are found on PATH
export PATH="$ROOT/bin/install:$PATH"
mono-service --no-daemon -l:"$STATE/vSDDService.lock" -d:"$ROOT/bin/install" vSDDService.exe
