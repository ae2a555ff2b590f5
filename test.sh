#!/usr/bin/env bash
# Builds the client and its tests, then runs the tests under Mono on a virtual X display, with the
# stand-ins of stubs/ first on PATH, HOME in a scratch folder (the ini lands beside it) and the
# temp folder in one whose name has a space, as a user folder's may.
set -eu
cd "$(dirname "$0")"
dotnet build tests -c Release
runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
scratch=$(mktemp -d)
mkdir "$scratch/home" "$scratch/temp dir"
set +e
HOME="$scratch/home" MONO_IOMAP=all PATH="$PWD/stubs:$PATH" timeout 1800 \
  xvfb-run -a env TMPDIR="$scratch/temp dir" mono "$runner" tests/bin/Release/net48/Tests.dll 2>&1 | tee "$scratch/log"
status=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$scratch/log" |
  while read -r total errors failed skipped; do
    echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
  done
exit "$status"
