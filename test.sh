#!/usr/bin/env bash
# Builds everything and runs all tests under Mono, on Xvfb when there is no display.
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
source stubs/env.sh
start_display
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# The editor writes its libraries into the application-data folder: the tests get their own. It
# is set before the sound server starts, which stops at the end only where it was started.
export HOME="$(mktemp -d)"
start_audio_input
set +e
mono "$RUNNER" tests/PrisaZo.Tests/bin/Debug/net48/PrisaZo.Tests.dll -noshadow -noappdomain -parallel none | tee "$HOME/xunit.log"
status=${PIPESTATUS[0]}
set -e
# The summary as one plain line: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$HOME/xunit.log" | \
  awk '{ print ($1 - $2 - $3 - $4) " passed, " ($2 + $3) " failed" }' | tail -n 1
exit $status
