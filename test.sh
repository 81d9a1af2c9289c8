#!/usr/bin/env bash
# Builds every part, sets up the stand-ins (stubs/), runs all tests against them and prints "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ECSync.sln -nologo -clp:ErrorsOnly
bash stubs/setup.sh
bash stubs/webhost.sh start
trap 'bash stubs/webhost.sh stop' EXIT
out=$(mktemp)
set +e
(cd 001_ECSyncBSUI/bin && MONO_IOMAP=all mono UnitTest.exe) 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
set -e
passed=$(sed -n 's/^ *succeeded: *\([0-9]*\).*/\1/p' "$out" | tail -1)
failed=$(sed -n 's/^ *failed: *\([0-9]*\).*/\1/p' "$out" | tail -1)
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$rc" -eq 0 ] && [ "${failed:-0}" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
