#!/usr/bin/env bash
# Starts the editor here: on Xvfb when there is no display, with the stand-ins of stubs/.
set -euo pipefail
cd "$(dirname "$0")"
[ -f src/bin/Debug/net48/PrisaZo.exe ] || bash build.sh
source stubs/env.sh
start_display
echo "Display: $DISPLAY"
# The captured sound: PRISAZO_SOUND_FILE, or else a made-up beat at 120 BPM.
SOUND="${PRISAZO_SOUND_FILE:-}"
if [ -z "$SOUND" ]; then
  SOUND="$(audio_input_dir)/beat.wav"
  mkdir -p "$(dirname "$SOUND")"
  [ -f "$SOUND" ] || ffmpeg -loglevel error -nostdin -f lavfi \
    -i "aevalsrc=0.9*(random(0)*2-1)*exp(-10*mod(t\,0.5))+0.5*sin(2*PI*55*t)*exp(-6*mod(t\,0.5)):s=44100:d=8" -ac 1 "$SOUND"
fi
# Without the audio stand-in the editor still starts; the scenes then see silence.
if start_audio_input; then
  play_audio_input "$SOUND"
else
  echo "The audio input stand-in did not start; the scenes get silence."
fi
mono src/bin/Debug/net48/PrisaZo.exe
