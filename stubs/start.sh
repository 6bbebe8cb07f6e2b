#!/bin/bash
# Builds the updater, lays out the stand-in installation and update server, starts the vendor
# stand-in and runs the updater on the installation: the wizard, or console mode with "console".
# Usage: bash stubs/start.sh [console] [--langue F|N|E|D] [--multi] [--newer-updater]
cd "$(dirname "$0")/.." || exit 1
mode=wizard
args=()
for a in "$@"; do
    if [ "$a" = console ]; then mode=console; else args+=("$a"); fi
done
dest=/tmp/mercator-standin
pidfile=$dest/vendor.pid
xvfb_pid=

cleanup()
{
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null
    [ -n "$xvfb_pid" ] && kill "$xvfb_pid" 2>/dev/null
}

dotnet build src/MercatorUpdater.csproj || exit 1
python3 stubs/layout.py "$dest" "${args[@]}" || exit 1
trap cleanup EXIT
bash stubs/vendor/setup.sh "$dest/server" "$pidfile" || exit 1
cd "$dest/install" || exit 1
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    xvfb_pid=$!
    export DISPLAY=:99
    sleep 1
    echo "No DISPLAY set: started Xvfb on :99 (pid $xvfb_pid)."
fi
if [ $mode = console ]; then
    MONO_IOMAP=all mono MercatorUpdater.exe "DIR=$dest/install"
else
    MONO_IOMAP=all mono MercatorUpdater.exe
fi
