#!/usr/bin/env bash
# Starts the editor here: on Xvfb when there is no display, with the stand-ins of stubs/.
set -euo pipefail
cd "$(dirname "$0")"
[ -f src/bin/Debug/net48/PrisaZo.exe ] || bash build.sh
source stubs/env.sh
start_display
echo "Display: $DISPLAY"
mono src/bin/Debug/net48/PrisaZo.exe
