#!/bin/bash
# Builds and starts iLightr. With no DISPLAY it starts a 480x800 Xvfb display with a window manager first.
# Standard input feeds the accelerometer stand-in: lines "x y z" in g.
set -e
cd "$(dirname "$0")"
export PATH="$PWD/tools:$PATH"
dotnet tool restore >/dev/null
dotnet build 002_iLightrXNA/iLightrXNA.csproj -v q -nologo >&2
if [ -z "$DISPLAY" ]; then
  export DISPLAY=:99
  Xvfb "$DISPLAY" -screen 0 480x800x24 >/dev/null 2>&1 &
  XVFB=$!
  trap 'kill $WM $XVFB 2>/dev/null' EXIT
  sleep 1
  matchbox-window-manager -use_titlebar no >/dev/null 2>&1 &
  WM=$!
  sleep 1
fi
# No sound card here: OpenAL starts with its null driver.
export ALSOFT_DRIVERS=${ALSOFT_DRIVERS:-null}
dotnet 002_iLightrXNA/bin/Debug/net10.0/iLightrXNA.dll
