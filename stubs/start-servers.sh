#!/usr/bin/env bash
# Starts the stand-in servers of TelroTo (stubs/StandInServers): the online services (authentication, system report,
# storage) on http://127.0.0.1:<OnlineServices:Port> and Security Center on https://localhost:443.
#   stubs/start-servers.sh        make the CA and the localhost certificate once, trust the CA for Mono, build, (re)start
#   stubs/start-servers.sh stop   stop it
# Log: stubs/data/received/standin.log, PID: stubs/data/received/standin.pid. Run as root (port 443).
set -euo pipefail

STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
APP="$STUBS/StandInServers"
CERTS="$STUBS/certs"
RUN="$STUBS/data/received"
PID_FILE="$RUN/standin.pid"
LOG_FILE="$RUN/standin.log"
PFX_PASSWORD="standin"
PORT="${OnlineServices__Port:-$(sed -n 's/.*"Port": *\([0-9]*\).*/\1/p' "$APP/appsettings.json" | head -n 1)}"
PORT="${PORT:-5080}"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

stop() {
    if [ -f "$PID_FILE" ]; then
        local pid
        pid="$(cat "$PID_FILE")"
        if kill -0 "$pid" 2>/dev/null; then
            kill "$pid"
            for _ in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
            echo "stand-in servers stopped (pid $pid)"
        fi
        rm -f "$PID_FILE"
    fi
}

make_certificates() {
    mkdir -p "$CERTS"
    [ -f "$CERTS/localhost.pfx" ] && [ -f "$CERTS/ca.crt" ] && return
    echo "making the stand-in CA and the localhost certificate in $CERTS"
    local work
    work="$(mktemp -d)"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=TelroTo Stand-in CA $(openssl rand -hex 4)" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
        -keyout "$CERTS/ca.key" -out "$CERTS/ca.crt" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$CERTS/localhost.key" -out "$work/localhost.csr" 2>/dev/null
    printf '%s\n' "subjectAltName=DNS:localhost,IP:127.0.0.1" "basicConstraints=CA:FALSE" \
        "keyUsage=critical,digitalSignature,keyEncipherment" "extendedKeyUsage=serverAuth" > "$work/localhost.ext"
    openssl x509 -req -in "$work/localhost.csr" -CA "$CERTS/ca.crt" -CAkey "$CERTS/ca.key" -set_serial "0x$(openssl rand -hex 8)" \
        -days 825 -extfile "$work/localhost.ext" -out "$CERTS/localhost.crt" 2>/dev/null
    openssl pkcs12 -export -inkey "$CERTS/localhost.key" -in "$CERTS/localhost.crt" -certfile "$CERTS/ca.crt" \
        -passout "pass:$PFX_PASSWORD" -out "$CERTS/localhost.pfx"
    rm -rf "$work"
}

answers() {
    curl -s -o /dev/null --max-time 2 "$@"
}

start() {
    make_certificates
    cert-sync --user "$CERTS/ca.crt" > /dev/null
    stop
    mkdir -p "$RUN"
    echo "building $APP"
    dotnet build "$APP/StandInServers.csproj" -c Release -o "$APP/bin/standin" -nologo -v q
    cd "$APP"
    SecurityCenter__CertificatePath="$CERTS/localhost.pfx" SecurityCenter__CertificatePassword="$PFX_PASSWORD" \
        nohup dotnet "$APP/bin/standin/StandInServers.dll" > "$LOG_FILE" 2>&1 &
    echo $! > "$PID_FILE"
    for _ in $(seq 1 120); do
        if answers "http://127.0.0.1:$PORT/standin/health" && answers --cacert "$CERTS/ca.crt" "https://localhost/standin/health"; then
            echo "stand-in servers up (pid $(cat "$PID_FILE")): http://127.0.0.1:$PORT/ and https://localhost/; log $LOG_FILE"
            return 0
        fi
        if ! kill -0 "$(cat "$PID_FILE")" 2>/dev/null; then
            break
        fi
        sleep 0.5
    done
    echo "stand-in servers did not start; log $LOG_FILE:" >&2
    tail -n 30 "$LOG_FILE" >&2
    stop
    return 1
}

case "${1:-start}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 [start|stop]" >&2; exit 2 ;;
esac
