#!/usr/bin/env bash
# Stand-in for the distributor's servers: builds stubs/servers and starts it in the background on
# http://127.0.0.1:5080/ (or $STANDIN_URL), then waits until it answers.
#   ./run.sh            build, start, wait; prints the PID (also in .standin.pid) and the log path
#   ./run.sh --stop     stops the server this script started
#   ./run.sh --reset    deletes what the server wrote (data/stato, ticket, backup, posta) before starting
set -euo pipefail
DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
URL="${STANDIN_URL:-http://127.0.0.1:5080/}"
PIDFILE="$DIR/.standin.pid"
LOG="${STANDIN_LOG:-$DIR/standin.log}"

ferma() {
  if [[ -f "$PIDFILE" ]]; then
    pid="$(cat "$PIDFILE")"
    if kill -0 "$pid" 2>/dev/null; then kill "$pid"; fi
    rm -f "$PIDFILE"
  fi
}

case "${1:-}" in
  --stop) ferma; exit 0 ;;
  --reset) rm -rf "$DIR/data/stato" "$DIR/data/ticket" "$DIR/data/backup" "$DIR/data/posta" ;;
esac

ferma
dotnet build "$DIR/StandInServer.csproj" -c Release -nologo -v q -o "$DIR/bin/out" >/dev/null
nohup dotnet "$DIR/bin/out/StandInServer.dll" --urls "$URL" --dati "$DIR/data" --contentRoot "$DIR" >"$LOG" 2>&1 &
echo $! >"$PIDFILE"

for _ in $(seq 1 100); do
  if curl -fsS "$URL" >/dev/null 2>&1; then
    echo "stand-in server on $URL (pid $(cat "$PIDFILE"), log $LOG)"
    exit 0
  fi
  if ! kill -0 "$(cat "$PIDFILE")" 2>/dev/null; then break; fi
  sleep 0.2
done
echo "stand-in server did not start; see $LOG" >&2
tail -n 20 "$LOG" >&2 || true
exit 1
