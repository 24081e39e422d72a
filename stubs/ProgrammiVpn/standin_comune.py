# Stand-in, not Windows: the part shared by the stand-ins of the Windows programs that the launcher's V-Box and VPN
# code runs (powershell.exe, sc.exe, wireguard.exe, cmdkey.exe, OpenVPNConnect.exe). They keep what a Windows PC
# would keep (installed services and their state, saved credentials) in one folder, $TLAUNCHER_STANDIN_DIR or
# ~/.local/share/TLauncherStandIn: servizi.json, credenziali.json, and programmi.log (one line per call: time,
# program, arguments).
import json
import os
import sys
import time


def cartella():
    c = os.environ.get("TLAUNCHER_STANDIN_DIR") or os.path.join(
        os.environ.get("XDG_DATA_HOME") or os.path.join(os.path.expanduser("~"), ".local", "share"), "TLauncherStandIn")
    os.makedirs(c, exist_ok=True)
    return c


def registra(programma, argomenti, nota=""):
    riga = "%s\t%s\t%s%s\n" % (time.strftime("%Y-%m-%d %H:%M:%S"), programma, json.dumps(argomenti, ensure_ascii=False),
                               ("\t" + nota) if nota else "")
    with open(os.path.join(cartella(), "programmi.log"), "a", encoding="utf-8") as f:
        f.write(riga)


def leggi(nome):
    p = os.path.join(cartella(), nome)
    try:
        with open(p, encoding="utf-8") as f:
            return json.load(f)
    except (OSError, ValueError):
        return {}


def scrivi(nome, dati):
    p = os.path.join(cartella(), nome)
    with open(p + ".tmp", "w", encoding="utf-8") as f:
        json.dump(dati, f, indent=2, ensure_ascii=False)
    os.replace(p + ".tmp", p)


def trova_servizio(servizi, nome):
    """The key of a service, compared without case as Windows does; None when it is not installed."""
    return next((k for k in servizi if k.lower() == (nome or "").lower()), None)


def esegui(percorso, argomenti):
    """Runs a program the way a Windows shell would: a stand-in script (no exec bit after unzipping) through this
    Python, anything else directly. Returns its exit code."""
    import subprocess
    percorso = percorso.replace("\\", "/")
    try:
        with open(percorso, "rb") as f:
            script = f.read(2) == b"#!"
    except OSError:
        print("The term '%s' is not recognized as the name of a cmdlet, function, script file, or operable program." % percorso,
              file=sys.stderr)
        return 1
    comando = ([sys.executable, percorso] if script else [percorso]) + argomenti
    return subprocess.call(comando)
