#!/usr/bin/env bash
# Starts what the program and the tests need (sourced by run-tests.sh and start.sh):
# the SQL Server stand-in on 127.0.0.1:${SQL_PORT:-14330} with the database schema.
# Needs the solution built in Release (dotnet build BackEnd.slnx -c Release).
service_pids=()
wait_for_line() { for _ in $(seq 1 150); do grep -q "$2" "$1" 2>/dev/null && return 0; sleep 0.2; done; cat "$1"; return 1; }
stop_services() { kill "${service_pids[@]}" 2>/dev/null || true; }
logs=$(mktemp -d)
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll "${SQL_PORT:-14330}" 003_PPCServerWCFService/Database/Schema.sql > $logs/sqlserver.log 2>&1 &
service_pids+=($!)
wait_for_line $logs/sqlserver.log "listening on"
