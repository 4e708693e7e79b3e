#!/usr/bin/env bash
# Builds the solution and runs every test (README: "Test").
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build BackEnd.slnx -c Release
dotnet test BackEnd.slnx -c Release --no-build
