#!/bin/bash
# Starts the Dual Use manager (002) under Xvfb on this machine with the stand-in configuration:
# InstrumentSetup writes the x5 System registry values and lays out the stand-in IVD and RUO
# applications in the working folder (default run/dualuse), and stubs/commands (shutdown) is on PATH.
# Build first: dotnet build TalviTo.slnx
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
work=$(mkdir -p "${1:-$root/run/dualuse}" && cd "${1:-$root/run/dualuse}" && pwd)
mono "$root/stubs/InstrumentSetup/bin/Debug/net48/InstrumentSetup.exe" dualuse "$work"
cd "$work"
export PATH="$root/stubs/commands:$PATH"
exec xvfb-run -a -s "-screen 0 1024x768x24 -noreset" mono "$root/002_TalviToDualUse/bin/Debug/net48/dualusemanager.exe"
