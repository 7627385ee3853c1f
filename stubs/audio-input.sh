# Stand-in for the sound card's capture device, which this machine lacks. Sourced by stubs/env.sh.
# OpenAL is real; the device it captures from is PulseAudio's default source, here a pipe source
# fed in real time from a sound file by ffmpeg.
#
#   start_audio_input            starts PulseAudio with the pipe source "in" as the default source
#   play_audio_input FILE        feeds FILE into it, looped, at its real rate (replacing any other)
#   stop_audio_input             stops both

audio_input_dir() { echo "${XDG_RUNTIME_DIR:-/tmp}/prisazo-audio-$(id -u)"; }

start_audio_input() {
  local dir; dir="$(audio_input_dir)"
  mkdir -p "$dir"
  if ! pactl info >/dev/null 2>&1; then
    # No sound server (no desktop): one of our own, on a socket of its own. One that an earlier
    # run is still stopping is waited for.
    export PULSE_SERVER="unix:$dir/native"
    for _ in $(seq 30); do pgrep -f "pulseaudio.*$dir" >/dev/null && ! pactl info >/dev/null 2>&1 || break; sleep 0.1; done
    if ! pactl info >/dev/null 2>&1; then
      pulseaudio -D --exit-idle-time=-1 -n --log-target=file:"$dir/pulseaudio.log" \
        -L "module-native-protocol-unix socket=$dir/native auth-anonymous=1" > /dev/null 2>&1
      touch "$dir/daemon"
      for _ in $(seq 50); do pactl info >/dev/null 2>&1 && break; sleep 0.1; done
    fi
    pactl info >/dev/null 2>&1 || return 1
  fi
  if ! pactl list short sources | grep -q "^[0-9]*[[:space:]]in[[:space:]]"; then
    rm -f "$dir/fifo"
    pactl load-module module-pipe-source source_name=in file="$dir/fifo" format=s16le rate=44100 channels=1 > "$dir/module"
  fi
  pactl set-default-source in
}

play_audio_input() {
  local dir; dir="$(audio_input_dir)"
  [ -f "$dir/feeder.pid" ] && kill "$(cat "$dir/feeder.pid")" 2>/dev/null
  ffmpeg -loglevel error -nostdin -re -stream_loop -1 -i "$1" -f s16le -ar 44100 -ac 1 - < /dev/null > "$dir/fifo" 2>> "$dir/feeder.log" &
  echo $! > "$dir/feeder.pid"
}

stop_audio_input() {
  local dir; dir="$(audio_input_dir)"
  [ -f "$dir/feeder.pid" ] && kill "$(cat "$dir/feeder.pid")" 2>/dev/null
  [ -f "$dir/module" ] && pactl unload-module "$(cat "$dir/module")" 2>/dev/null
  [ -f "$dir/daemon" ] && pulseaudio -k 2>/dev/null
  rm -f "$dir/feeder.pid" "$dir/module" "$dir/daemon"
  return 0
}
