#!/bin/bash
# Starts the Update Manager (006) under Xvfb on this machine with the stand-in instrument:
# InstrumentSetup lays out the working folder (default run/updatemanager), which holds the code's
# Windows paths, with the Dual Use manager (002) where the Update Manager starts it on exit;
# stubs/commands (shutdown) is on PATH and the event log is a real one in the working folder.
# Build first: dotnet build TalviTo.slnx
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
work=$(mkdir -p "${1:-$root/run/updatemanager}" && cd "${1:-$root/run/updatemanager}" && pwd)
mono "$root/stubs/InstrumentSetup/bin/Debug/net48/InstrumentSetup.exe" updatemanager "$work" "$root/002_TalviToDualUse/bin/Debug/net48"
cd "$work"
export PATH="$root/stubs/commands:$PATH"
export MONO_EVENTLOG_TYPE="local:$work/eventlog"
exec xvfb-run -a mono "$root/006_nCProUpdateManager/bin/Debug/net48/nCProUpdateManager.exe"
