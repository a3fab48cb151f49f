#!/usr/bin/env bash
# Starts the program: builds it, runs the replacement server (stubs/Server) in the background and the
# app in the example in the foreground; the server stops when the app ends. Arguments go to the example.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Mobile.sln -v quiet -nologo "-clp:ErrorsOnly;NoSummary"
log="${TMPDIR:-/tmp}/solvovia-server.log"; : >"$log"
dotnet run --no-build --project stubs/Server >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do grep -q Serving "$log" && break; sleep 0.2; done
echo "server: $(head -n 1 "$log") (log: $log)"
dotnet run --no-build --project example -- "$@"
