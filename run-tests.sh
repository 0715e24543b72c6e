#!/usr/bin/env bash
# Builds the whole solution, starts RabbitMQ and the stand-ins the tests need,
# runs every test under Xvfb, stops what it started (by PID) and exits with the tests' status.
set -u
cd "$(dirname "$0")"
logs=${TMPDIR:-/tmp}/plugin-sdk
mkdir -p "$logs"
started=()

stop_started() {
  for pid in "${started[@]}"; do kill "$pid" 2>/dev/null; done
}
trap stop_started EXIT

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

wait_port() {
  for _ in $(seq 1 120); do port_open "$1" && return 0; sleep 0.5; done
  echo "port $1 did not open" >&2
  return 1
}

dotnet build Plugin.Sdk.sln || exit 1

# RabbitMQ (Debian's rabbitmq-server) on 127.0.0.1:5672, unless one already runs
if ! port_open 5672; then
  epmd_before=$(pgrep -x epmd)
  export RABBITMQ_PID_FILE="${TMPDIR:-/tmp}/plugin-sdk-rabbitmq.pid"  # written by the rabbitmq user
  rm -f "$RABBITMQ_PID_FILE"
  rabbitmq-server > "$logs/rabbitmq.log" 2>&1 &
  rabbitmqctl wait "$RABBITMQ_PID_FILE" --timeout 120 > /dev/null || exit 1
  started+=("$(cat "$RABBITMQ_PID_FILE")")
  [ -z "$epmd_before" ] && started+=($(pgrep -x epmd))
fi

# The cloud terminal service stand-in on http://localhost:5195
dotnet stubs/TerminalService.Cloud/bin/Debug/net10.0/TerminalService.Cloud.dll --urls http://localhost:5195 > "$logs/cloud.log" 2>&1 &
started+=($!)
wait_port 5195 || exit 1

xvfb-run -a dotnet test Plugin.Sdk.sln --no-build
status=$?
exit $status
