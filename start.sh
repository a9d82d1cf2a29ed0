#!/bin/bash
# Builds the program and the stand-in site, starts the stand-in on 127.0.0.1:5080 (unless PMDL_SITE
# already names a site) and the program pointed at it, under Xvfb (or on $DISPLAY when set).
cd "$(dirname "$0")"
dotnet build src -v q -nologo || exit 1
if [ -z "$PMDL_SITE" ]; then
  dotnet build stubs/StandInSite -v q -nologo || exit 1
  dotnet stubs/StandInSite/bin/Debug/net10.0/StandInSite.dll --port 5080 &
  standin=$!
  trap 'kill $standin 2>/dev/null' EXIT
  export PMDL_SITE=http://127.0.0.1:5080
  sleep 2
fi
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
  xvfb-run -n 99 -s "-screen 0 1280x800x24" mono src/bin/Debug/net48/PoliteMangadexDL.exe "$@"
else
  mono src/bin/Debug/net48/PoliteMangadexDL.exe "$@"
fi
