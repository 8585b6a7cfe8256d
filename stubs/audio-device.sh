#!/usr/bin/env bash
# Stand-in for the phone's microphone and speakers: a PulseAudio daemon whose default sink
# discards what plays and whose default source hears a sine tone in real time. A low-latency
# recording stream is kept on that source while the daemon runs, so the microphone is ready at
# once, as a phone's is (else the idle sink's latency delays the first recording by up to 2 s).
# Usage: stubs/audio-device.sh COMMAND... starts the daemon if it isn't running, then runs the
# command with XDG_RUNTIME_DIR set to where OpenAL finds the daemon.
set -e
export XDG_RUNTIME_DIR="${XDG_RUNTIME_DIR:-/tmp/beatbox-pulse}"
mkdir -p "$XDG_RUNTIME_DIR" && chmod 700 "$XDG_RUNTIME_DIR"
if ! pactl info >/dev/null 2>&1; then
    pulseaudio -n --daemonize=yes --exit-idle-time=-1 --log-level=error \
        -L "module-native-protocol-unix" \
        -L "module-null-sink sink_name=speaker" \
        -L "module-sine sink=speaker frequency=440"
    for i in $(seq 50); do pactl info >/dev/null 2>&1 && break; sleep 0.1; done
    pactl set-default-sink speaker
    pactl set-default-source speaker.monitor
    pacat -r --latency-msec=20 -d speaker.monitor </dev/null >/dev/null 2>&1 &
fi
exec "$@"
