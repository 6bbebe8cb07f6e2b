#!/bin/bash
# The README's test command: installs what is missing, builds, lays out the stand-in installation
# and update server, starts the vendor stand-in and Xvfb, runs the tests with MONO_IOMAP=all, then
# stops what it started by process id.
set -eu
cd "$(dirname "$0")/.."
packages="mono-devel libmono-system-windows-forms4.0-cil libmono-sqlite4.0-cil ca-certificates-mono xvfb xauth xdotool"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
dotnet build tests/MercatorUpdater.Tests.csproj
work=$(mktemp -d)
python3 stubs/layout.py "$work/standin"
bash stubs/vendor/setup.sh "$work/standin/server" "$work/vendor.pid"
Xvfb :97 -screen 0 1280x1024x24 >/dev/null 2>&1 &
xvfb=$!
trap 'kill $(cat "$work/vendor.pid") $xvfb; rm -rf "$work"' EXIT
DISPLAY=:97 MONO_IOMAP=all MERCATOR_STANDIN="$work/standin" dotnet test tests/MercatorUpdater.Tests.csproj --no-build
