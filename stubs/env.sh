# Sourced by the start and test scripts: the paths the stand-ins need, and a display.
STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
# The web browser stand-in (xdg-open) comes first on the path.
export PATH="$STUBS/bin:$PATH"
# The code writes paths with backslashes; Mono maps them to ordinary folders.
export MONO_IOMAP=all

# Starts Xvfb on a free display number when there is no display.
start_display() {
  if [ -z "${DISPLAY:-}" ]; then
    local n=90
    while [ -e "/tmp/.X11-unix/X$n" ] || [ -e "/tmp/.X$n-lock" ]; do n=$((n + 1)); done
    Xvfb ":$n" -screen 0 1280x800x24 >/dev/null 2>&1 &
    XVFB_PID=$!
    trap 'kill $XVFB_PID 2>/dev/null' EXIT
    export DISPLAY=":$n"
    for _ in $(seq 50); do [ -e "/tmp/.X11-unix/X$n" ] && break; sleep 0.1; done
  fi
}
