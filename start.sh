#!/bin/bash
# Builds and starts the program under Xvfb (display :99 unless DISPLAY is set).
cd "$(dirname "$0")"
dotnet build src -v q -nologo || exit 1
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
  exec xvfb-run -n 99 -s "-screen 0 1280x800x24" mono src/bin/Debug/net48/PoliteMangadexDL.exe "$@"
fi
exec mono src/bin/Debug/net48/PoliteMangadexDL.exe "$@"
