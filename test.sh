#!/bin/bash
# Builds everything and runs the tests; with no DISPLAY they run in a 480x800 Xvfb display.
set -e
cd "$(dirname "$0")"
export PATH="$PWD/tools:$PATH"
# No sound card here: OpenAL starts with its null driver.
export ALSOFT_DRIVERS=${ALSOFT_DRIVERS:-null}
dotnet tool restore >/dev/null
if [ -z "$DISPLAY" ]; then
  exec xvfb-run -a -s "-screen 0 480x800x24" dotnet test iLightr.sln "$@"
fi
exec dotnet test iLightr.sln "$@"
