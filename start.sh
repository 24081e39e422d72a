#!/usr/bin/env bash
# Starts the launcher on this machine: builds it, starts the stand-ins it talks to (REST server on
# 127.0.0.1:5080, SIP switchboard on UDP 127.0.0.1:5060, PostgreSQL on 127.0.0.1:5432), points the
# launcher's settings at them, then runs TLauncher.exe under Mono (inside Xvfb when there is no display).
#   ./start.sh [--brand DalriNixLab|Gartevia] [launcher options, e.g. --DoBackup ...]
set -euo pipefail
DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
BRAND=DalriNixLab
if [[ "${1:-}" == "--brand" ]]; then BRAND="$2"; shift 2; fi
export MONO_IOMAP=all

dotnet build "$DIR/TLauncher/TLauncher.csproj" -nologo -v q >/dev/null
dotnet build "$DIR/stubs/SipCentralino/SipCentralino.csproj" -nologo -v q >/dev/null
dotnet build "$DIR/stubs/TBox/TBox.csproj" -nologo -v q >/dev/null
dotnet build "$DIR/stubs/AssistenzaRemota/AssistenzaRemota.csproj" -nologo -v q >/dev/null
OUT="$DIR/TLauncher/bin/Debug/net48"
# The remote-assistance program is looked for beside TLauncher.exe.
cp "$DIR/stubs/AssistenzaRemota/bin/Debug/net48/AssistenzaRemota.exe" "$OUT/"

# Stand-ins (SIP switchboard on stdin/TCP 127.0.0.1:5069, TBox on TCP 127.0.0.1:8081).
bash "$DIR/stubs/servers/run.sh" >/dev/null
(service postgresql start || pg_ctlcluster --skip-systemctl-redirect "$(ls /etc/postgresql | head -1)" main start) >/dev/null 2>&1 || true
if ! pgrep -f SipCentralino.dll >/dev/null; then
  nohup tail -f /dev/null | dotnet "$DIR/stubs/SipCentralino/bin/Debug/net10.0/SipCentralino.dll" >"$DIR/stubs/SipCentralino/centralino.log" 2>&1 &
fi
if ! pgrep -f 'TBox.dll' >/dev/null; then
  nohup tail -f /dev/null | dotnet "$DIR/stubs/TBox/bin/Debug/net10.0/TBox.dll" >"$DIR/stubs/TBox/tbox.log" 2>&1 &
fi

# The brand of this run, and the server addresses of the settings (kept when already there).
python3 - "$OUT/Tema/tema.json" "$BRAND" <<'PY'
import json, sys
p, brand = sys.argv[1], sys.argv[2]
t = json.load(open(p)); t["Brand"] = {"DalriNixLab": 10, "Gartevia": 20}[brand]
t["Nome"] = "Launcher " + brand
json.dump(t, open(p, "w"), indent=2)
PY
CONF_DIR="${XDG_CONFIG_HOME:-$HOME/.config}/TLauncher"
mkdir -p "$CONF_DIR"
python3 - "$CONF_DIR/configurazione.json" "$DIR" <<'PY'
import json, os, sys
p, radice = sys.argv[1], sys.argv[2]
conf = json.load(open(p, encoding="utf-8-sig")) if os.path.exists(p) else {}
url = "http://127.0.0.1:5080/"
amb = conf.setdefault("Ambiente", {})
for k in ["UrlServerApiCrm", "UrlServerApiPagoPA", "UrlServerApiFatturazione", "UrlServerApiDurc",
          "UrlServerApiAggiornamenti", "UrlDownloadInstallazioni", "UrlServerApiFiscali", "UrlOAuth"]:
    amb[k] = url
# V-Box and VPN: the V-Box is this machine's PostgreSQL, its share a local folder, the WireGuard tools come from the
# stand-in server, OpenVPN Connect is the stand-in of stubs/ProgrammiVpn.
amb["IpServerVBox"] = "127.0.0.1"
amb["CartellaSambaVBox"] = os.path.join(os.path.dirname(p), "VBoxSamba")
os.makedirs(amb["CartellaSambaVBox"], exist_ok=True)
amb["EndpointWireGuardVBox"] = "127.0.0.1:51822"
amb["UrlStrumentiWireGuard"] = url + "T-Launcher/WireGuard/WireGuardTools.zip"
amb["OpenVpnConnectPath"] = os.path.join(radice, "stubs", "ProgrammiVpn", "OpenVPNConnect.exe")
json.dump(conf, open(p, "w", encoding="utf-8"), indent=2)
PY

# Stand-ins of the Windows programs the V-Box and VPN code runs (powershell.exe, sc.exe, cmdkey.exe ...).
export PATH="$DIR/stubs/ProgrammiVpn:$PATH"

cd "$OUT"
if [[ -z "${DISPLAY:-}" ]]; then
  exec xvfb-run -a -s "-screen 0 1280x1024x24" mono TLauncher.exe "$@"
fi
exec mono TLauncher.exe "$@"
