#!/bin/bash
# Starts the Update Manager (006) under Xvfb on this machine with the stand-in instrument:
# InstrumentSetup lays out the working folder (default run/updatemanager), which holds the code's
# Windows paths: a Digital Analyzer at version 1.0.0.0 with the Dual Use manager (002) where the
# Update Manager starts it on exit, and a USB folder (usb, set as USBSimPath) with the stand-in
# update package. The audit database (003) gets this system's row; stubs/commands (msiexec, wusa,
# shutdown) is on PATH and the event log is a real one in the working folder.
# Build first: dotnet build TalviTo.slnx; needs the audit database (003_TalviToLifeScienceDatabase/create-database.sh).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
work=$(mkdir -p "${1:-$root/run/updatemanager}" && cd "${1:-$root/run/updatemanager}" && pwd)
program="$root/006_nCProUpdateManager/bin/Debug/net48/nCProUpdateManager.exe"
mono "$root/stubs/InstrumentSetup/bin/Debug/net48/InstrumentSetup.exe" updatemanager "$work" "$root/002_TalviToDualUse/bin/Debug/net48" "$program.config"
echo "INSERT INTO systeminfo (name, softwareversion, type) VALUES (:'system', '1.0.0.0', 'Digital Analyzer') ON CONFLICT (name) DO NOTHING;" \
    | PGPASSWORD=talvito psql -q -h localhost -U talvito -d lifescience -v system="$(hostname)"
cd "$work"
export PATH="$root/stubs/commands:$PATH"
export MONO_EVENTLOG_TYPE="local:$work/eventlog"
exec xvfb-run -a -s "-screen 0 1024x768x24 -noreset" mono "$program"
