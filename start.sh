#!/usr/bin/env bash
# Starts BILLING.API on this machine: the SQL Server stand-in (stubs/SqlServer), Azurite for blob storage,
# fastcgi-mono-server4 for src/ and nginx on 127.0.0.1:8080. `./start.sh stop` stops them.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=${BILLING_RUN:-$root/.run}
stop() {
    for p in "$root/.run/nginx" "$run/fastcgi" "$run/azurite" "$run/sqlserver"; do
        [ -f "$p.pid" ] || continue
        pid=$(cat "$p.pid"); rm -f "$p.pid"
        kill "$pid" 2>/dev/null || continue
        for _ in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
        kill -9 "$pid" 2>/dev/null || true
    done
}
stop
[ "${1:-}" = stop ] && exit 0
mkdir -p "$run" "$root/.run"
dotnet build -v q -nologo "$root/stubs/SqlServer" >/dev/null
dotnet build -v q -nologo "$root/src" >/dev/null
[ -d "$root/node_modules/azurite" ] || (cd "$root" && npm install --no-audit --no-fund >/dev/null)

wait_for() { for _ in $(seq 1 120); do grep -q "$2" "$1" 2>/dev/null && return 0; sleep 0.5; done; echo "not started: $1" >&2; exit 1; }

dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" 14330 "$run/cps.db" "$root/src/App_Data/Cps.sql" >"$run/sqlserver.log" 2>&1 &
echo $! >"$run/sqlserver.pid"
wait_for "$run/sqlserver.log" listening

"$root/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --location "$run/azurite" --loose --skipApiVersionCheck >"$run/azurite.log" 2>&1 &
echo $! >"$run/azurite.pid"
wait_for "$run/azurite.log" "successfully listens"

(cd "$root/src" && exec fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 >"$run/fastcgi.log" 2>&1) &
echo $! >"$run/fastcgi.pid"
for _ in $(seq 1 120); do (exec 3<>/dev/tcp/127.0.0.1/9000) 2>/dev/null && break; sleep 0.5; done
nginx -p "$root/" -c "$root/host/nginx.conf"
echo "http://127.0.0.1:8080/"
