# Sourced by the start and test scripts: the paths the stand-ins need, a display and the audio input.
STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export STUBS
# The web browser stand-in (xdg-open) comes first on the path.
export PATH="$STUBS/browser:$PATH"
# The ole32 stand-in, which Mono calls to create COM objects.
export LD_LIBRARY_PATH="$STUBS/ole32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# The code writes paths with backslashes; Mono maps them to ordinary folders.
export MONO_IOMAP=all
source "$STUBS/audio-input.sh"

STARTED_PIDS=""
# Stops what the scripts started; the script's own exit status stays.
stop_stubs() {
  local status=$?
  set +e
  stop_audio_input
  [ -n "$STARTED_PIDS" ] && kill $STARTED_PIDS 2>/dev/null
  exit $status
}
trap stop_stubs EXIT

# Starts Xvfb on a free display number when there is no display.
start_display() {
  if [ -z "${DISPLAY:-}" ]; then
    local numberfile; numberfile="$(mktemp)"
    Xvfb -displayfd 3 -screen 0 1280x800x24 3> "$numberfile" >/dev/null 2>&1 &
    STARTED_PIDS="$STARTED_PIDS $!"
    for _ in $(seq 100); do [ -s "$numberfile" ] && break; sleep 0.1; done
    export DISPLAY=":$(head -n 1 "$numberfile")"
    rm -f "$numberfile"
  fi
}
