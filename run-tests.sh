#!/usr/bin/env bash
# Builds the solution, starts the stand-ins the tests need, runs every test, stops the stand-ins.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build BackEnd.slnx -c Release
source ./start-services.sh
trap stop_services EXIT
dotnet test BackEnd.slnx -c Release --no-build
