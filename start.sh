#!/usr/bin/env bash
# Starts the back end (README: "Start"): builds it, starts the stand-ins and servers it needs,
# then runs PPCMonitor.exe, which hosts the handhelds' service at the address in its config.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build BackEnd.slnx -c Release
source ./start-services.sh
trap stop_services EXIT
mono PPCMonitor/bin/Release/net48/PPCMonitor.exe
