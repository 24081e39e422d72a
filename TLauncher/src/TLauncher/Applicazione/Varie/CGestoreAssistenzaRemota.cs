using System.Diagnostics;
using DalriNixCommon;
using TLauncher.Varie;
using TLauncher.varie;
using TLauncher.Varie.Logging;

namespace TLauncher.Applicazione.Varie;

/// <summary>
/// Remote assistance: starts the assistance program shipped beside the launcher (AssistenzaRemota.exe), telling it
/// the workstation, the account and the product, so that an operator can connect. A second request while the program
/// started by this run is still open does not start another one.
/// </summary>
public static class CGestoreAssistenzaRemota
{
    /// <summary>File name of the assistance program, in the launcher's folder.</summary>
    public const string NomeProgramma = "AssistenzaRemota.exe";

    /// <summary>How long the program is watched after the start: closing within this time with an error code is a failure.</summary>
    private const int MillisecondiControlloAvvio = 1500;

    private static readonly object _lock = new object();
    private static Process _processoAvviato;

    private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

    public static string GetPercorsoProgramma() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, NomeProgramma);

    /// <summary>
    /// Starts the assistance program. Ok (datoAggiuntivo: the process id) when it runs, also when it was already
    /// running; Errore when it is missing, cannot be started or closes at once with an error code.
    /// </summary>
    public static async Task<CEsitoOperazione> AvviaAssistenzaRemotaAsync()
    {
        try
        {
            lock (_lock)
            {
                if (_processoAvviato != null && !HaTerminato(_processoAvviato))
                {
                    var esitoGiaAvviato = CEsitoOperazione.CreaEsitoOK(_processoAvviato.Id);
                    esitoGiaAvviato.descrizione = "Il programma di assistenza remota è già in esecuzione.";
                    return esitoGiaAvviato;
                }
            }

            string percorso = GetPercorsoProgramma();
            if (!File.Exists(percorso))
                return CEsitoOperazione.CreaEsitoErrore(
                    $"Il programma di assistenza remota non è installato.\n\nFile mancante: '{percorso}'", TipoErroreEnum.Applicativo);

            var account = App?.Configurazione?.GestioneUtenti?.AccountAttivo;
            var avvio = new ProcessStartInfo(percorso, string.Join(" ",
                "--postazione", Argomento(CUtilityOsHwInfo.GetNomePC()),
                "--utente", Argomento(account?.NomeDaStampare ?? ""),
                "--prodotto", Argomento(App?.NomeProdotto ?? "")))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(percorso),
            };

            Process processo = Process.Start(avvio);
            if (processo == null)
                return CEsitoOperazione.CreaEsitoErrore("Il programma di assistenza remota non è stato avviato.", TipoErroreEnum.Applicativo);

            // A program that cannot run (damaged, wrong platform) closes at once: that is reported here, not left to
            // the user to discover.
            bool terminato = await Task.Run(() => processo.WaitForExit(MillisecondiControlloAvvio));
            if (terminato && processo.ExitCode != 0)
                return CEsitoOperazione.CreaEsitoErrore(
                    $"Il programma di assistenza remota si è chiuso subito (codice {processo.ExitCode}).", TipoErroreEnum.Applicativo);

            lock (_lock) _processoAvviato = terminato ? null : processo;
            App?.LogService?.LogMessage($"Assistenza remota avviata: '{percorso}' (pid {processo.Id})", EnumGravita.OK);

            var esito = CEsitoOperazione.CreaEsitoOK(processo.Id);
            esito.descrizione = "Assistenza remota avviata.";
            return esito;
        }
        catch (Exception ex)
        {
            App?.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante()} {ex}");
            var esito = new CEsitoOperazione();
            esito.AssegnaEsitoDaEccezione(ex, "Avvio assistenza remota");
            return esito;
        }
    }

    private static bool HaTerminato(Process pProcesso)
    {
        try { return pProcesso.HasExited; }
        catch (InvalidOperationException) { return true; }
    }

    /// <summary>One command-line argument, quoted (inner quotes removed).</summary>
    private static string Argomento(string pValore) => "\"" + (pValore ?? "").Replace("\"", "") + "\"";
}
