#!/bin/bash
# Builds the stand-in site, the program and its tests, and runs the tests under Xvfb and Mono.
cd "$(dirname "$0")"
dotnet build stubs/StandInSite -v q -nologo || exit 1
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x800x24" dotnet test tests/PoliteMangadexDL.Tests "$@"
