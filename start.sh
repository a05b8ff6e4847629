#!/bin/sh
# Builds the viewer stand-in with the plug-in and opens its window, under Xvfb when there is no
# display. Optional argument: a model file (default: stubs/model.txt).
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/stubs/StandInViewer" -c Release || exit 1
exe="$root/stubs/StandInViewer/bin/Release/net48/StandInViewer.exe"
if [ -n "$DISPLAY" ]; then
    exec mono "$exe" "$@"
fi
exec xvfb-run -a mono "$exe" "$@"
