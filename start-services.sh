#!/usr/bin/env bash
# Starts what the program and the tests need (sourced by run-tests.sh and start.sh):
# the SQL Server stand-in on 127.0.0.1:${SQL_PORT:-14330} with the database schema.
# Needs the solution built in Release (dotnet build BackEnd.slnx -c Release).
service_pids=()
wait_for_line() { for _ in $(seq 1 150); do grep -q "$2" "$1" 2>/dev/null && return 0; sleep 0.2; done; cat "$1"; return 1; }
stop_services() { kill "${service_pids[@]}" 2>/dev/null || true; }
logs=$(mktemp -d)
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll "${SQL_PORT:-14330}" PPCServerWCFService/Database/Schema.sql > $logs/sqlserver.log 2>&1 &
service_pids+=($!)
wait_for_line $logs/sqlserver.log "listening on"
# The notification server stand-in, at NotificationServiceServerAddress of PPCMonitor/App.config; it
# appends "update FACTUREID" to $NOTIFICATION_LOG for each invoice it hears of (the tests read it).
export NOTIFICATION_LOG=$logs/notifications.log
mono stubs/NotificationService/bin/Release/net48/NotificationService.exe "http://127.0.0.1:${NOTIFICATION_PORT:-8734}/FactureUpdateNotificationService" "$NOTIFICATION_LOG" > $logs/notification.log 2>&1 &
service_pids+=($!)
wait_for_line $logs/notification.log "listening at"
# The printer: CUPS with the cups-pdf printer "PDF", the default (jobs land as PDFs in ~/PDF);
# the broker: RabbitMQ on 127.0.0.1:5672 (guest/guest). Both are started once and stay running.
[[ $(lpstat -r 2>&1) == *"is running"* ]] || cupsd
for _ in $(seq 1 50); do [[ $(lpstat -r 2>&1) == *"is running"* ]] && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpadmin -d PDF
rabbitmqctl -q status >/dev/null 2>&1 || rabbitmq-server -detached
for _ in $(seq 1 60); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 1; done
