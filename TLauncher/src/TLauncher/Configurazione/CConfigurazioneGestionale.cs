/*
 * Holds the saved settings of one installed management program (folder, client and licence ids,
 * type, brand, order, default flag) and runs the checks and actions on that installation.
 * Newtonsoft.Json persists the plain properties, while the JsonIgnore ones are worked out at
 * runtime. Most work goes through a CSoftware object that is resolved again on every access of
 * Software, and the results are wrapped in CResult success or error values. Static state is
 * shared: a process-wide counter assigns Id, and the application context singleton is used. The
 * licence cache is filled only by GetDatiLicenzaGestionale.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using TLauncher.Database;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.varie.tipiSoftware;
using TLauncher.Varie;
using TLauncher.Varie.Logging;
using DalriNixCommon;
using DalriVex.richieste;
using DalriVex.risposte;
using TLauncher.Applicazione.Varie;
using TLauncher.Applicazione.Varie.WireGuard;

namespace TLauncher.Configurazione;

/// <summary>
/// Each instance describes one configured installation. The instance itself is the key passed to
/// CSoftware calls, which read its folder and ids.
/// </summary>
public class CConfigurazioneGestionale
{
    /// <summary>
    /// Counter shared by every instance in the process. Id is not serialized, so ids are rebuilt on
    /// each run in construction order: the first instance gets 1, the next gets 2, and so on.
    /// </summary>
    private static int lastId;
    /// <summary>
    /// Backing cache for DatiLicenzaGestionale. It stays null until GetDatiLicenzaGestionale
    /// succeeds at least once.
    /// </summary>
    private CDatiLicenzaGestionale? _datiLicenzaGestionale;

    protected CLoggerHelper _logger { get; init; }

    public string Descrizione { get; set; } = "";
    public string CartellaGestionale { get; set; } = "";
    public CMonitorPrestazioniParams OpzioniMonitorPrestazioni { get; set; } = new CMonitorPrestazioniParams();
    public string ClienteId { get; set; } = "";
    public string LicenzaId { get; set; } = "";

    [JsonIgnore]
    public CDatiAggiornamento DatiAggiornamento { get; set; } = new CDatiAggiornamento();

    public CConfigurazioneGestionale()
    {
        // The pre-increment means ids start at 1, never 0. A loaded configuration therefore gets a
        // fresh id each time it is deserialized.
        Id = ++lastId;
        _logger = new CLoggerHelper(App, GetType().Name);
        // A new Guid is made for every construction. When Newtonsoft.Json deserializes, it runs
        // this constructor first and then sets properties, so a GestionaleGuid stored in the JSON
        // replaces this value.
        GestionaleGuid = Guid.NewGuid();
    }

    private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

    [JsonIgnore]
    public int Id { get; set; }

    public Guid GestionaleGuid { get; set; }
    public EnumTipoSoftware TipoSoftware { get; set; }
    public EnumBrandSoftware BrandSoftware { get; set; }
    public int Ordine { get; set; }

    #region Per vecchio launcher

    [JsonIgnore]
    public string? TBoxIp { get; set; }

    #endregion
    
    /// <summary>
    /// Indica se la postazione a cui fa riferimento la configurazione ha l'ip di una vbox
    /// </summary>
    [JsonIgnore]
    public bool IsVbox { get; set; }

    /// <summary>
    /// Returns an empty string instead of throwing when the folder is blank, the software cannot be
    /// resolved, or it has no executable name. For example, folder "C:\G" with executable "g.exe"
    /// gives "C:\G\g.exe".
    /// </summary>
    public string PercorsoCompletoGestionale
    {
        get
        {
            var software = Software;
            if (string.IsNullOrWhiteSpace(CartellaGestionale) || software == null || string.IsNullOrWhiteSpace(software.NomeEseguibile))
            {
                return string.Empty;
            }
            return System.IO.Path.Combine(CartellaGestionale, software.NomeEseguibile);
        }
    }

    public bool Default { get; set; }
    public bool AssociatoAlCentralino { get; set; }

    [JsonIgnore]
    public CCliente? Cliente
    {
        get
        {
            var clienteResult = App.Configurazione.GestioneUtenti.AccountAttivo.GetCliente(ClienteId);
            if (clienteResult.Success)
            {
                return clienteResult.Data;
            }
            return null;
        }
    }

    [JsonIgnore]
    public CServizioGestionale? ServizioGestionale
    {
        get
        {
            var cliente = Cliente;
            // A licence matches only when both its CRM code equals LicenzaId and its service code
            // equals the software's CRM product code.
            var servizioGestionale = cliente?.licenzeServizi?.licenze_gestionali.FirstOrDefault(x => x.codice_crm == LicenzaId && x.codice_servizio == Software.GetCodiceProdottoCrm());
            // Returns null when the client or its licence services are missing, even though the
            // lookup above already short-circuits through the null-conditional operators.
            return cliente?.licenzeServizi != null ? servizioGestionale : null;
        }
    }

    [JsonIgnore]
    public Version? VersioneEseguibile
    {
        get
        {
            // Reads the file version from the executable each time the property is read. The
            // result is null when the file is missing or has no readable version.
            var result = CUtility.GetExeVersion(GetPathGestionale());
            if (result.Success)
            {
                return result.Data;
            }

            return null;
        }
    }

    [JsonIgnore]
    public CEsitoOperazione EsitoDati { get; set; }

    /// <summary>
    /// Compilato solo dopo aver chiamato GetDatiLicenzaGestionale e dopo aver verificato che la licenza sia valida
    /// </summary>
    [JsonIgnore]
    public CDatiLicenzaGestionale DatiLicenzaGestionale
    {
        // Holds the last licence data fetched successfully. A later failed fetch leaves the old
        // value in place.
        get => _datiLicenzaGestionale;
        private set { }
    }

    [JsonIgnore]
    public CParametriConnessioneDB? ParametriDB
    {
        get
        {
            // Each read re-reads the connection parameters from the program's configuration files
            // through the software, so repeated reads repeat the file access.
            var risultato = GetParametriConnessioneDB();
            if (risultato.Success)
            {
                // Verifico se è vbox
                try
                {
                    // The server string is matched by substring against the VBox address. IsVbox
                    // is only ever set to true here, so a later non-matching server does not clear
                    // an earlier true.
                    if (!string.IsNullOrEmpty(risultato.Data.Server) && risultato.Data.Server.Contains(CWireGuardManager.IPVBOX))
                    {
                        IsVbox = true;
                    }
                }
                catch (Exception e)
                {
                    // A failure of the VBox check is only logged. The connection data is still
                    // returned.
                    App.LogService?.LogError($"Errore imprevisto in ParametriDB/Determina se VBox: {e}");
                }

                return risultato.Data;
            }
            return null;
        }
    }

    [JsonIgnore]
    public DateTime DataUltimaModificaConfig { get; set; }

    /// <summary>
    /// I dati di connessione vengono presi dai file di configurazione del gestionale
    /// </summary>
    public CResult<CParametriConnessioneDB> GetParametriConnessioneDB()
    {
        try
        {
            // Reading the configuration file is left to the CSoftware for this type. Its own error
            // text is replaced by a generic message on failure.
            var result = Software.OttieniParametriConnessioneDB(this);
            if (result.Failure)
            {
                return new CErrorResult<CParametriConnessioneDB>("Impossibile ottenere i parametri di connessione al database");
            }

            return new CSuccessResult<CParametriConnessioneDB>(result.Data);
        }
        catch (Exception e)
        {
            return new CErrorResult<CParametriConnessioneDB>($"Errore imprevisto in GetParametriConnessioneDB: {e}");
        }
    }

    /// <summary>
    /// Writes the database configuration file through the software. The caller gets the saved
    /// parameters back in the success result.
    /// </summary>
    public CResult<CParametriConnessioneDB> SalvaFileConfigurazioneDB(string pNomeDb, string pUtenteDb, string pPasswordDb, string pIndirizzoServer, string pPorta, string pProgressoInstallazione)
    {
        try
        {
            var result = Software.SalvaFileConfigurazioneDB(this, pNomeDb, pUtenteDb, pPasswordDb, pIndirizzoServer, pPorta, pProgressoInstallazione);
            if (result.Failure)
            {
                // An access-denied failure is recognised only by the exception type name appearing
                // in the error message text. Any other failure returns a generic error.
                if (result.GetMessage().Contains(nameof(UnauthorizedAccessException)))
                {
                    string utenteCorrente;
                    using (var identita = WindowsIdentity.GetCurrent())
                    {
                        utenteCorrente = identita.Name;
                    }

                    // Grants write permission on the program folder to the current Windows account
                    // and then retries the save exactly once. The message from the second attempt
                    // is returned if that attempt also fails.
                    var permessoResult = CUtility.ImpostaPermessiScrittura(CartellaGestionale, utenteCorrente);
                    if (!permessoResult)
                    {
                        return new CErrorResult<CParametriConnessioneDB>($"Errore: impossibile impostare i permessi di scrittura su '{CartellaGestionale}'");
                    }

                    result = Software.SalvaFileConfigurazioneDB(this, pNomeDb, pUtenteDb, pPasswordDb, pIndirizzoServer, pPorta, pProgressoInstallazione);
                    if (result.Failure)
                    {
                        return new CErrorResult<CParametriConnessioneDB>(result.GetMessage());
                    }
                }
                else
                {
                    return new CErrorResult<CParametriConnessioneDB>("Errore: impossibile salvare il file di configurazione del database");
                }
            }

            return new CSuccessResult<CParametriConnessioneDB>(result.Data);
        }
        catch (Exception e)
        {
            return new CErrorResult<CParametriConnessioneDB>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}': '{e}'");
        }
    }

    public string GetPathGestionale()
    {
        // Unlike PercorsoCompletoGestionale, this does not check for a blank folder or an
        // unresolved software before combining the path.
        return System.IO.Path.Combine(CartellaGestionale, Software.NomeEseguibile);
    }

    public string GetPathPerRegistraPostazione()
    {
        return ParametriDB.Database + " su " + ParametriDB.Server ?? "";
    }

    public async Task<CResult<CDatiVersioneGestionale>> GetDatiVersioneGestionale()
    {
        try
        {
            // ConfigureAwait(false) lets the rest of this method continue off the caller's
            // synchronization context. Nothing after the await touches UI.
            var result = await Software.OttieniDatiVersione(this).ConfigureAwait(false);
            if (result.Failure) return new CErrorResult<CDatiVersioneGestionale>("Errore: impossibile ottenere i dati di versione");

            return new CSuccessResult<CDatiVersioneGestionale>(result.Data);
        }
        catch (Exception e)
        {
            return new CErrorResult<CDatiVersioneGestionale>($"Errore imprevisto in GetDatiVersioneGestionale: {e}");
        }
    }

    public async Task<CResult<CDatiLicenzaGestionale>> GetDatiLicenzaGestionale()
    {
        try
        {
            // Unlike the version call above, this await keeps the caller's context.
            var result = await Software.OttieniDatiLicenza(this);
            if (result.Failure) return new CErrorResult<CDatiLicenzaGestionale>(result.GetMessage());
            // The cache is written only on success, which is what makes DatiLicenzaGestionale
            // valid after this call.
            _datiLicenzaGestionale = result.Data;
            return new CSuccessResult<CDatiLicenzaGestionale>(result.Data);
        }
        catch (Exception e)
        {
            return new CErrorResult<CDatiLicenzaGestionale>($"Errore imprevisto in GetDatiLicenzaGeco: {e}");
        }
    }

    public async Task<CResult<string>> GetVersioneMotoreDB()
    {
        try
        {
            // The DB engine version string comes straight from the software implementation. Its
            // own failure message is passed through unchanged.
            var result = await Software.OttieniVersioneMotoreDB(this);
            if (result.Failure) return new CErrorResult<string>(result.GetMessage());

            return new CSuccessResult<string>(result.Data);
        }
        catch (Exception e)
        {
            return new CErrorResult<string>($"Errore imprevisto in GetVersionePostgreSQL: {e}");
        }
    }


    public override string ToString()
    {
        return $"{Descrizione} - {CartellaGestionale}";
    }

    /// <summary>
    /// Verifica se il gestionale è in esecuzione
    /// </summary>
    /// <returns>True se il gestionale è in esecuzione, false altrimenti</returns>
    public bool IsGestionaleInEsecuzione()
    {
        var path = GetPathGestionale();

        // Candidates are found by process name without extension, then confirmed by the full
        // executable path compared case-insensitively. A same-named executable run from another
        // folder is not counted.
        foreach (var process in Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(path)))
        {
            try
            {
                // Reading MainModule can throw for processes the current user cannot inspect. The
                // catch below skips those processes and keeps scanning.
                if (string.Equals(process.MainModule?.FileName, path, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Alcuni processi potrebbero non permettere l'accesso a MainModule (processi di sistema)
                // Ignoriamo perché non sono il nostro gestionale
            }
        }

        return false;
    }

    [JsonIgnore]
    public CSoftware Software
    {
        get
        {
            // Resolved fresh on every access. Callers that dereference Software without a check
            // rely on this lookup succeeding, since a failure returns null after logging.
            var softwareResult = CGestoreTipiSoftware.GetSoftware(this);
            if (softwareResult.Success)
            {
                return softwareResult.Data;
            }
            _logger.LogError("Errore: impossibile ottenere il software per il gestionale " + Descrizione + " - " + softwareResult.GetMessage());
            return null;
        }
    }

    public async Task<CRegistraPostazioneRequest> GetInfoPerRegistrazionePostazione(CCliente pCliente)
    {
        // The version and DB engine lookups must both succeed, otherwise the method returns null
        // instead of a partial request. Failures are logged with the configuration description.
        var datiVersioneResult = await GetDatiVersioneGestionale();
        if (datiVersioneResult.Failure)
        {
            _logger.LogError("Errore: impossibile ottenere i dati di versione per il gestionale " + Descrizione + " - " + datiVersioneResult.GetMessage());
            return null;
        }
        var datiVers = datiVersioneResult.Data;

        var versioneMotoreDBResult = await GetVersioneMotoreDB();
        if (versioneMotoreDBResult.Failure)
        {
            _logger.LogError("Errore: impossibile ottenere la versione del motore DB per il gestionale " + Descrizione + " - " + versioneMotoreDBResult.GetMessage());
            return null;
        }

        var versionePostgres = versioneMotoreDBResult.Data;

        string idSw = "";
        // A missing software licence id is tolerated: licenza_id is then sent as an empty string.
        var licenzaSwResult = App.Configurazione.GetIdSw(pCliente, this);
        if (licenzaSwResult.Success)
        {
            idSw = licenzaSwResult.Data;
        }

        // Activation and last-access times both use the local clock at build time.
        // versione_programma is empty when the executable version cannot be read.
        CRegistraPostazioneRequest drp = new()
        {
            licenza_id = idSw,
            nome_macchina = Environment.MachineName,
            codice_macchina = CUtilityOsHwInfo.GetChiaveUnivocaMacchina(),
            dataora_attivazione = DateTime.Now,
            sistema_operativo = CUtilityOsHwInfo.GetOsInfoPerRegistraPostazione(),
            versione_programma = VersioneEseguibile?.ToString() ?? "",
            versione_db = datiVers.VersioneAttualeDB.ToString(),
            dataora_ultimo_accesso = DateTime.Now,
            path_db = GetPathPerRegistraPostazione(),
            debug = App.Configurazione.ModalitaTest,
            versione_postgres = versionePostgres
        };

        return drp;
    }

    public CResult<bool> VerificaSeInstallato()
    {
        try
        {
            string msg = $"Il gestionale '{Descrizione}' configurato nel {App.NomeProdotto}\n" +
                         $"non esiste più sul tuo PC.\n\n" +
                         $"Potrebbe essere stato disinstallato.\n" +
                         $"Verifica la configurazione o reinstalla il gestionale.";

            // When PercorsoCompletoGestionale is empty, File.Exists returns false, so a missing
            // executable name or an unresolved software is also reported as not installed.
            if (!System.IO.Directory.Exists(CartellaGestionale) || !System.IO.File.Exists(PercorsoCompletoGestionale))
            {
                return new CErrorResult<bool>(msg);
            }
            return new CSuccessResult<bool>(true);
        }
        catch (Exception e)
        {
            return new CErrorResult<bool>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' '{e.Message}'.");
        }
    }

    public CResult<bool> VerificaSeInEsecuzione()
    {
        try
        {
            // Checks only the instances the application itself tracks as launched, matched by this
            // run's Id. It does not scan OS processes as IsGestionaleInEsecuzione does.
            var istanzaEsistente = App.GetIstanzeGestionaliInEsecuzione().FirstOrDefault(x => x.ConfigId == Id);
            if (istanzaEsistente != null)
            {
                return new CErrorResult<bool>($"Il gestionale '{Descrizione}' è già in esecuzione\n\n" + $"Impossibile avviare il gestionale.");
            }
            return new CSuccessResult<bool>(true);
        }
        catch (Exception e)
        {
            return new CErrorResult<bool>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' '{e.Message}'.");
        }
    }

    public CResult<bool> VerificaSeConfiguratoDb()
    {
        try
        {
            // Software types that declare no configuration file name count as configured without
            // any file check.
            if (string.IsNullOrEmpty(Software.NomeFileConfigurazione))
            {
                return new CSuccessResult<bool>(true);
            }

            var pathDB = System.IO.Path.Combine(CartellaGestionale, Software.NomeFileConfigurazione);
            if (!System.IO.File.Exists(pathDB))
            {
                return new CErrorResult<bool>($"L'archivio del gestionale '{Descrizione}' non è stato configurato.");
            }

            return new CSuccessResult<bool>(true);
        }
        catch (Exception e)
        {
            return new CErrorResult<bool>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' '{e.Message}'.");
        }
    }

    public CResult<CServizioGestionale> GetServizioLicenzaSoftware(CUtente pUtente)
    {
        try
        {
            var gestionale = this;
            // The checks run in a fixed order: client id, licence id, user access to the client,
            // and finally a matching licence. The first failure found is the error returned.
            if (string.IsNullOrEmpty(gestionale.ClienteId))
            {
                return new CErrorResult<CServizioGestionale>(
                    $"Il gestionale '{gestionale.Descrizione}' non risulta associato ad un cliente");
            }

            if (string.IsNullOrEmpty(gestionale.LicenzaId))
            {
                return new CErrorResult<CServizioGestionale>(
                    $"Non trovata 'LicenzaId' per il gestionale '{gestionale.Descrizione}'");
            }

            var clienteAssociato = pUtente.listaClienti.FirstOrDefault(x => x.id == gestionale.ClienteId);
            // A client that is found but has no licence services is reported the same way as a
            // client the user cannot access.
            if (clienteAssociato == null || clienteAssociato.licenzeServizi == null)
            {
                return new CErrorResult<CServizioGestionale>(
                    $"L'utente '{pUtente.NomeDaStampare}' non può accedere al cliente '{clienteAssociato?.nome ?? gestionale.ClienteId}'");
            }

            var codiceServizio = gestionale.Software.GetCodiceProdottoCrm();

            // The match uses the same two keys as ServizioGestionale, but it searches the given
            // user's client list instead of the active account.
            var servizio = clienteAssociato.licenzeServizi.licenze_gestionali.FirstOrDefault(s =>
                s.codice_servizio == codiceServizio && s.codice_crm == gestionale.LicenzaId);

            if (servizio == null)
            {
                return new CErrorResult<CServizioGestionale>(
                    $"Il cliente '{clienteAssociato.nome}' non ha una licenza valida per il gestionale '{gestionale.Descrizione}'.");
            }

            return new CSuccessResult<CServizioGestionale>(servizio!);
        }
        catch (Exception e)
        {
            return CUtility.CreaErroreDaEccezione<CServizioGestionale>(e, "", GetType().Name, nameof(GetServizioLicenzaSoftware));
        }
    }

    /// <summary>
    /// Elimina il collegamento sul desktop
    /// </summary>
    public void EliminaCollegamentoSuDesktop()
    {
        // Elimina il collegamento sul desktop
        var deleteResult = CShortcutHelper.EliminaTuttiCollegamentoSuDesktop(PercorsoCompletoGestionale);
        if (deleteResult.Failure)
        {
            App.LogService.LogError(deleteResult.GetMessage(), GetType().Name);
        }
    }

    /// <summary>
    /// Modifica il nome del collegamento sul desktop
    /// </summary>
    /// <param name="pNuovoNome"></param>
    public void RinominaCollegamentoSuDesktop(string pNuovoNome)
    {
        // Elimina il collegamento sul desktop
        EliminaCollegamentoSuDesktop();

        // Crea il collegamento sul desktop con il nuovo nome
        CreaCollegamentoDesktop(pNuovoNome);
    }

    /// <summary>
    /// Crea il collegamento sul desktop
    /// </summary>
    /// <returns></returns>
    public CResult<bool> CreaCollegamentoDesktop(string pNomeCollegamento)
    {
        try
        {
            var software = CGestoreTipiSoftware.GetSoftware(this);

            // The icon file name comes from the resolved software and is turned into a full path
            // by the image manager. The shortcut target is the path from GetPathGestionale.
            var result = CShortcutHelper.CreaShortcutSuDesktop(pNomeCollegamento, GetPathGestionale(), CImageManager.GetPathIconaPerCollegamentoDesktop(software.Data.NomeFileIco));
            if (result.Failure)
            {
                return new CErrorResult<bool>("Errore durante la creazione del collegamento sul desktop: " + result.GetMessage());
            }

            return new CSuccessResult<bool>(true);
        }
        catch (Exception e)
        {
            return new CErrorResult<bool>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{e}'");
        }
    }

    /// <summary>
    /// Effettua la disinstallazione del gestionale Interattivo
    /// </summary>
    /// <returns></returns>
    public async Task<CResult<bool>> DisinstallaGestionale()
    {
        try
        {
            // Uninstalling requires the executable to be present. Without it the method stops here
            // and does not delete the folder.
            if (string.IsNullOrEmpty(PercorsoCompletoGestionale) || !File.Exists(PercorsoCompletoGestionale))
            {
                return new CErrorResult<bool>($"Il gestionale '{Descrizione}' non esiste in '{PercorsoCompletoGestionale}'");
            }

            // When the software ships no uninstaller, the whole folder is deleted recursively and
            // the call succeeds when the deletion does; no process is run and no confirmation is asked.
            var pathUninstall = Path.Combine(CartellaGestionale, Software.NomeUninstallExe);
            // The uninstaller path is the software's uninstaller file name inside the program
            // folder.
            if (!File.Exists(pathUninstall))
            {
                var eliminaResult = CUtility.EliminaCartella(CartellaGestionale, true);
                if (eliminaResult.Failure)
                {
                    return new CErrorResult<bool>("Errore durante l'eliminazione della cartella:\n" + eliminaResult.GetMessage());
                }
                return new CSuccessResult<bool>(true);
            }

            // Se TipoSoftware = Geco ho passa il parametro
            var param = "";
            if (Software.TipoSoftware == EnumTipoSoftware.Geco)
            {
                param = $"\"/U:{Path.Combine(CartellaGestionale, "Uninstall", "uninstall.xml")}\"";
            }

            var scriptBuilder = new System.Text.StringBuilder();

            // Single quotes are doubled because the values go inside PowerShell single-quoted
            // strings. For example, a folder named O'Brien becomes 'O''Brien'.
            var exePath = pathUninstall.Replace("'", "''");
            var argList = string.IsNullOrEmpty(param) ? "" : " -ArgumentList '" + param.Replace("'", "''") + "'";
            var workDir = CartellaGestionale.Replace("'", "''");

            // Start-Process with -Wait keeps the script running until the uninstaller exits. This
            // is why the executable check below can tell whether the uninstall worked.
            scriptBuilder.Append($"\r\nStart-Process -FilePath '{exePath}'{argList} -WorkingDirectory '{workDir}' -Wait\r\n");

            // A unique temporary .ps1 name is used, so concurrent uninstalls do not overwrite each
            // other's script.
            var tempScriptPath = Path.Combine(Path.GetTempPath(), $"uninstall_{Guid.NewGuid():N}.ps1");
            await File.WriteAllTextAsync(tempScriptPath, scriptBuilder.ToString());

            var processHelper = new CProcessHelper();
            // PowerShell runs the script with execution policy bypassed and the runas verb. The
            // timeout of 120000 ms is two minutes.
            var esito = await processHelper.EseguiAsync(
                @"powershell.exe",
                $"-ExecutionPolicy Bypass -File \"{tempScriptPath}\"",
                workingDirectory: "",
                mostraFinestra: false,
                attendiComplete: false,
                timeoutMs: 120000,
                verbo: "runas", useSystemIdentity: true
            );

            // The temporary script is removed before the outcome is judged, whatever the result.
            CUtility.EliminaFile(tempScriptPath);

            // Success is decided by the executable being gone from the folder, not only by the
            // process result. A leftover executable counts as a failure even when the run reported
            // no error.
            if (esito.IsErrore || File.Exists(PercorsoCompletoGestionale))
            {
                string msg = "La disinstallazione automatica non è riuscita\n\n";
                msg += esito.IsErrore ? esito.descrizione : "il file " + Software.NomeEseguibile + " è ancora presente in " + CartellaGestionale;
                msg += "\n\nVuoi comunque eliminare la cartella del gestionale ed i suoi contenuti?" + "\n\n" + CartellaGestionale;
                // The user is asked to confirm before the folder is deleted recursively. Answering
                // No returns an error result.
                var dialogResult = MessageBox.Show(msg, "Elimina cartella gestionale", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dialogResult == DialogResult.Yes)
                {
                    var deleteResult = CUtility.EliminaCartella(CartellaGestionale, true);
                    if (deleteResult.Failure)
                    {
                        return new CErrorResult<bool>("Errore durante l'eliminazione della cartella:\n" + deleteResult.GetMessage());
                    }

                    return new CSuccessResult<bool>(true);
                }
                else
                {
                    return new CErrorResult<bool>("La disinstallazione del gestionale si è conclusa con errori.");
                }
            }

            return new CSuccessResult<bool>(true);
        }
        catch (Exception e)
        {
            return new CErrorResult<bool>($"Si è verificato un errore imprevisto in 'DisinstallaGestionale', dettaglio: {e}");
        }
    }

    /// <summary>
    /// Toggles the default flag. A program that was not default becomes the only default, while a
    /// program that was default is switched off and leaves no default in the list.
    /// </summary>
    public void ImpostaComePredefinito()
    {
        var listaGestionali = App.Configurazione.ListaConfigurazioniGestionali;
        var eraPredefinito = Default;

        Default = !eraPredefinito;

        if (!eraPredefinito)
        {
            foreach (var configurazioneGestionale in listaGestionali)
            {
                // Other entries are matched by this run's Id, so every other configuration in the
                // shared list is cleared.
                if (configurazioneGestionale.Id != Id)
                {
                    configurazioneGestionale.Default = false;
                }
            }
        }
    }

    /// <summary>
    /// Classifies the archive into one of five states and returns most outcomes as success, with
    /// the state carrying the meaning. Only a failed emptiness check or an unexpected exception
    /// gives an error result.
    /// </summary>
    public async Task<CResult<CRisultatoVerificaDB>> VerificaDB()
    {
        var risultato = new CRisultatoVerificaDB();
        CResult<CParametriConnessioneDB> pResult = null;

        try
        {
            var confResult = VerificaSeConfiguratoDb();
            if (confResult.Failure)
            {
                // The configuration file is missing, so no connection is tried and ParametriDB
                // stays null. NecessitaConfigurazione then returns this result as success below.
                risultato.statoVerifica = StatoVerificaDBEnum.NonConfigurato;
                risultato.Messaggio = confResult.GetMessage();
                risultato.ParametriDB = null;
            }
            else
            {
                // verifica se il database esiste
                pResult = GetParametriConnessioneDB();
                if (pResult.Failure)
                {
                    risultato.statoVerifica = StatoVerificaDBEnum.NonConfigurato;
                    risultato.Messaggio = pResult.GetMessage();
                    // interrompe l'operazione
                    return new CSuccessResult<CRisultatoVerificaDB>(risultato);
                }
                else
                {
                    risultato.ParametriDB = pResult.Data;
                }

                var verifica = await Software.VerificaConnessioneArchivio(this);
                if (verifica.Failure)
                {
                    // Only a message containing the database-not-found error code counts as
                    // Inesistente. Any other connection failure counts as NonRaggiungibile.
                    if (verifica.GetMessage().Contains(CDatabase.CODICE_ERRORE_DB_INESISTENTE))
                    {
                        // These messages read the ParametriDB property again, which re-reads the
                        // configuration files instead of using pResult.Data.
                        risultato.Messaggio = $"L'archivio '{ParametriDB.Database}' non esiste.";
                        risultato.statoVerifica = StatoVerificaDBEnum.Inesistente;
                    }
                    else
                    {
                        risultato.statoVerifica = StatoVerificaDBEnum.NonRaggiungibile;
                        risultato.Messaggio = $"Impossibile connettersi con {ParametriDB} ({verifica.GetMessage()})";
                    }
                }
                else
                {
                    // The emptiness check runs only after a successful connection. A failure here
                    // is the one case that returns an error result instead of a state.
                    var isVuoto = await Software.IsDBVuoto(this);
                    if (isVuoto.Failure) return new CErrorResult<CRisultatoVerificaDB>(isVuoto.GetMessage());
                    if (isVuoto.Data)
                    {
                        risultato.statoVerifica = StatoVerificaDBEnum.Vuoto;
                        risultato.Messaggio = "L'archivio '" + (ParametriDB.Database + "' è vuoto.");
                    }
                    else
                    {
                        risultato.statoVerifica = StatoVerificaDBEnum.Ok;
                    }
                }
            }

            // NonConfigurato and Inesistente return here without needing parameters. Ok, Vuoto and
            // NonRaggiungibile continue to the parameter check below.
            if (risultato.NecessitaConfigurazione)
            {
                return new CSuccessResult<CRisultatoVerificaDB>(risultato);
            }

            if (risultato.ParametriDB == null)
            {
                // For the states that continue, the parameters must be set. The catch below turns
                // this exception into an error result.
                throw new InvalidDataException("Errore imprevisto: non ho i parametri db!!");
            }

            return new CSuccessResult<CRisultatoVerificaDB>(risultato);
        }
        catch (Exception e)
        {
            return CUtility.CreaErroreDaEccezione<CRisultatoVerificaDB>(e, "", GetType().Name, nameof(VerificaDB));
        }
    }

    /// <summary>
    /// <code>Data</code>: cliente associato al gestionale
    /// </summary>
    /// <param name="pUtente"></param>
    /// <returns></returns>
    public CEsitoOperazione<CCliente> GetClienteAssociato(CUtente pUtente)
    {
        // Starts as "no changes" with no error. Failures are recorded as sub-results instead of
        // changing the top-level outcome.
        var risultato = new CEsitoOperazione<CCliente>(EsitoOperazioneEnum.SenzaModifiche, TipoErroreEnum.Nessuno, "Get cliente associato al gestionale");

        try
        {
            if (string.IsNullOrEmpty(ClienteId))
            {
                risultato.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, $"Il gestionale {this} non è associato al cliente"));
                return risultato;
            }

            var clienteAssociato = pUtente.listaClienti.FirstOrDefault(x => x.id == ClienteId);
            if (clienteAssociato == null)
            {
                risultato.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, $"Non trovato cliente associato al gestionale '{Descrizione}'"));
                return risultato;
            }

            // On success the client is carried in datoAggiuntivo. On every failure path that field
            // is left unset.
            risultato.datoAggiuntivo = clienteAssociato;

            return risultato;
        }
        catch (Exception e)
        {
            risultato.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.Errore, $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - {e}"));
        }

        return risultato;
    }
}

/// <summary>
/// The outcome of VerificaDB. ParametriDB is filled whenever the connection parameters could be
/// read.
/// </summary>
public class CRisultatoVerificaDB
{
    public StatoVerificaDBEnum statoVerifica { get; set; }
    /// <summary>
    /// True only for NonConfigurato and Inesistente. Vuoto and NonRaggiungibile are not treated as
    /// needing configuration.
    /// </summary>
    public bool NecessitaConfigurazione => statoVerifica == StatoVerificaDBEnum.NonConfigurato || statoVerifica == StatoVerificaDBEnum.Inesistente;
    public CParametriConnessioneDB? ParametriDB { get; set; }
    public string Messaggio { get; set; } = "";
}

/// <summary>
/// Performance monitor settings, saved with each configuration through OpzioniMonitorPrestazioni.
/// </summary>
public class CMonitorPrestazioniParams
{
    public bool AbilitaMonitoraggio { get; set; }
    public int IntervalloRilevamentoMs { get; set; }
}
