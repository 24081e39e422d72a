using System.IO;
using System.Xml.Linq;
using Npgsql;
using DalriNixCommon;
using TLauncher.API.moduli.aggiornamenti.richieste;
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.Applicazione.API;
using TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.GestioneUtenti;
using TLauncher.varie.GestioneAggiornamenti;

namespace TLauncher.varie.tipiSoftware;

/// <summary>
/// The Geco products (GecoMax, Qui Condominio, GestioneCondominiale): a PostgreSQL archive whose connection is kept in
/// the XML file <c>MSInfoXMLIni.xml</c> of the installation folder, updated by copying the files that the updates
/// server hands out.
/// <para>
/// The XML file:
/// <code>
/// &lt;MSInfo&gt;
///   &lt;ProgressoInstallazione&gt;PrimaInstallazione | ModificaConnessioneEsistente&lt;/ProgressoInstallazione&gt;
///   &lt;ConnessioneDB&gt;
///     &lt;Server/&gt; &lt;Porta/&gt; &lt;Database/&gt; &lt;Utente/&gt;
///     &lt;Password/&gt;   (coded with CParametriConnessioneDB.CodificaCodice)
///   &lt;/ConnessioneDB&gt;
/// &lt;/MSInfo&gt;
/// </code>
/// ProgressoInstallazione tells the program, at its next start, whether it must create the archive's structure
/// (first installation) or only use the new connection. Other elements the program keeps in the file are left as
/// they are.
/// </para>
/// <para>
/// What the launcher reads from the archive: the licence holder (table <c>anagrafica_licenze</c>: codice_cliente,
/// codice_controllo_online), the versions (table <c>parametri</c>, gruppo 'VERSIONE': nome_proprieta
/// VersioneAttualeDB, VersioneIniziale, VersionePrecedente in valore_stringa, DataPrimaInstallazione,
/// DataUltimoAggiornamento in valore_data) and the program's users (table <c>utenti</c>: username_, password_).
/// </para>
/// </summary>
public class CSoftwareGeco : CSoftware
{
    /// <summary>Template of the XML file when the archive is new: the program creates its structure at the next start.</summary>
    public const string XMLCONFIG_PRIMA_INSTALLAZIONE =
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
        "<MSInfo>\r\n" +
        "  <ProgressoInstallazione>PrimaInstallazione</ProgressoInstallazione>\r\n" +
        "  <ConnessioneDB><Server /><Porta /><Database /><Utente /><Password /></ConnessioneDB>\r\n" +
        "</MSInfo>";

    /// <summary>Template of the XML file when only the connection of an archive already in use changes.</summary>
    public const string XMLCONFIG_MODIFICACONNESSIONE_ESISTENTE =
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
        "<MSInfo>\r\n" +
        "  <ProgressoInstallazione>ModificaConnessioneEsistente</ProgressoInstallazione>\r\n" +
        "  <ConnessioneDB><Server /><Porta /><Database /><Utente /><Password /></ConnessioneDB>\r\n" +
        "</MSInfo>";

    /// <summary>
    /// PostgreSQL's SQLSTATE for "the database does not exist" (invalid_catalog_name). It is put in the message of a
    /// failed connection, where the callers look for CDatabase.CODICE_ERRORE_DB_INESISTENTE.
    /// </summary>
    private const string SQLSTATE_DB_INESISTENTE = "3D000";

    /// <summary>Oldest PostgreSQL major version still advised; the prerequisite module installs 16 and accepts 15.</summary>
    private const int VERSIONE_MINIMA_MOTORE_DB = 15;

    /// <summary>How long a notice about an old database engine stays quiet before the launcher repeats it.</summary>
    private static readonly TimeSpan IntervalloNotificaMotoreDbObsoleto = TimeSpan.FromDays(7);

    private const string ELEMENTO_PROGRESSO = "ProgressoInstallazione";
    private const string ELEMENTO_CONNESSIONE = "ConnessioneDB";

    /// <summary>Geco asks for its own user and password: the launcher keeps them per account and hands them over at start.</summary>
    public override bool PrevedeLoginAvvio => true;

    #region File di configurazione (MSInfoXMLIni.xml)

    private string GetPercorsoFileConfigurazione(CConfigurazioneGestionale gestionale)
    {
        return Path.Combine(gestionale.CartellaGestionale ?? "", NomeFileConfigurazione);
    }

    public override CResult<DateTime> GetUltimaDataOraModificaConfig(CConfigurazioneGestionale gestionale)
    {
        try
        {
            string percorso = GetPercorsoFileConfigurazione(gestionale);
            if (!File.Exists(percorso))
            {
                return new CErrorResult<DateTime>($"Il file di configurazione '{percorso}' non esiste");
            }
            return new CSuccessResult<DateTime>(File.GetLastWriteTime(percorso));
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<DateTime>(ex, "", GetType().Name);
        }
    }

    public override CResult<CParametriConnessioneDB> OttieniParametriConnessioneDB(CConfigurazioneGestionale gestionale)
    {
        try
        {
            string percorso = GetPercorsoFileConfigurazione(gestionale);
            if (!File.Exists(percorso))
            {
                return new CErrorResult<CParametriConnessioneDB>($"Il file di configurazione '{percorso}' non esiste");
            }

            XDocument documento = XDocument.Load(percorso);
            XElement connessione = documento.Descendants(ELEMENTO_CONNESSIONE).FirstOrDefault();
            if (connessione == null)
            {
                return new CErrorResult<CParametriConnessioneDB>($"Il file di configurazione '{percorso}' non contiene i parametri di connessione all'archivio");
            }

            string Leggi(string pNome) => connessione.Element(pNome)?.Value?.Trim() ?? "";

            var parametri = new CParametriConnessioneDB
            {
                Server = Leggi("Server"),
                Port = Leggi("Porta"),
                Database = Leggi("Database"),
                User = Leggi("Utente"),
                Password = CParametriConnessioneDB.DecodificaCodice(Leggi("Password"), false),
            };
            // A file written before the archive was chosen has empty elements: it does not describe a connection yet.
            if (string.IsNullOrEmpty(parametri.Server) || string.IsNullOrEmpty(parametri.Database))
            {
                return new CErrorResult<CParametriConnessioneDB>($"Nel file di configurazione '{percorso}' server o archivio non sono indicati");
            }
            if (string.IsNullOrEmpty(parametri.Port))
            {
                parametri.Port = "5432";
            }
            return new CSuccessResult<CParametriConnessioneDB>(parametri);
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<CParametriConnessioneDB>(ex, "lettura del file di configurazione", GetType().Name);
        }
    }

    /// <summary>
    /// Writes the connection into the XML file. <paramref name="pProgressoInstallazione"/> is one of the two templates
    /// (XMLCONFIG_*): a missing file is created from it, an existing one keeps its other elements and takes the
    /// template's ProgressoInstallazione. On an access-denied error the message names UnauthorizedAccessException,
    /// which the caller looks for before granting write permission and trying again.
    /// </summary>
    public override CResult<CParametriConnessioneDB> SalvaFileConfigurazioneDB(CConfigurazioneGestionale gestionale, string pNomeDb, string pUtenteDb,
                                          string pPasswordDb, string pIndirizzoServer, string pPorta, string pProgressoInstallazione)
    {
        string percorso = GetPercorsoFileConfigurazione(gestionale);
        try
        {
            XDocument modello = (pProgressoInstallazione ?? "").TrimStart().StartsWith("<")
                ? XDocument.Parse(pProgressoInstallazione)
                : XDocument.Parse(XMLCONFIG_PRIMA_INSTALLAZIONE.Replace("PrimaInstallazione", pProgressoInstallazione ?? ""));
            string progresso = modello.Descendants(ELEMENTO_PROGRESSO).FirstOrDefault()?.Value ?? "";

            XDocument documento = File.Exists(percorso) ? XDocument.Load(percorso) : modello;
            XElement radice = documento.Root;

            XElement elementoProgresso = radice.Descendants(ELEMENTO_PROGRESSO).FirstOrDefault();
            if (elementoProgresso == null)
            {
                elementoProgresso = new XElement(ELEMENTO_PROGRESSO);
                radice.AddFirst(elementoProgresso);
            }
            elementoProgresso.Value = progresso;

            XElement connessione = radice.Descendants(ELEMENTO_CONNESSIONE).FirstOrDefault();
            if (connessione == null)
            {
                connessione = new XElement(ELEMENTO_CONNESSIONE);
                radice.Add(connessione);
            }
            connessione.SetElementValue("Server", pIndirizzoServer ?? "");
            connessione.SetElementValue("Porta", pPorta ?? "");
            connessione.SetElementValue("Database", pNomeDb ?? "");
            connessione.SetElementValue("Utente", pUtenteDb ?? "");
            connessione.SetElementValue("Password", CParametriConnessioneDB.CodificaCodice(pPasswordDb ?? "", false));

            Directory.CreateDirectory(Path.GetDirectoryName(percorso));
            documento.Save(percorso);
            _logger.LogMessage($"Salvato '{percorso}' ({progresso}): archivio '{pNomeDb}' su '{pIndirizzoServer}:{pPorta}'");

            return new CSuccessResult<CParametriConnessioneDB>(new CParametriConnessioneDB
            {
                Server = pIndirizzoServer,
                Port = pPorta,
                Database = pNomeDb,
                User = pUtenteDb,
                Password = pPasswordDb,
            });
        }
        catch (UnauthorizedAccessException ex)
        {
            return new CErrorResult<CParametriConnessioneDB>($"Scrittura di '{percorso}' non consentita: {ex}");
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<CParametriConnessioneDB>(ex, $"salvataggio di '{percorso}'", GetType().Name);
        }
    }

    #endregion

    #region Archivio

    private async Task<NpgsqlConnection> ApriConnessioneAsync(CConfigurazioneGestionale gestionale)
    {
        var parametri = gestionale.GetParametriConnessioneDB();
        if (parametri.Failure)
        {
            throw new InvalidOperationException(parametri.GetMessage());
        }
        var builder = new NpgsqlConnectionStringBuilder(parametri.Data.getConnectionString())
        {
            Timeout = Math.Max(1, CContestoApplicazione.TimeoutConnessioneDB / 1000),
        };
        var connessione = new NpgsqlConnection(builder.ConnectionString);
        try
        {
            await connessione.OpenAsync();
            return connessione;
        }
        catch
        {
            connessione.Dispose();
            throw;
        }
    }

    private static bool TabellaEsiste(NpgsqlConnection pConnessione, string pTabella)
    {
        using var cmd = new NpgsqlCommand("SELECT to_regclass(@t) IS NOT NULL", pConnessione);
        cmd.Parameters.AddWithValue("t", "public." + pTabella);
        return (bool)cmd.ExecuteScalar();
    }

    public override async Task<CResult<bool>> VerificaConnessioneArchivio(CConfigurazioneGestionale gestionale)
    {
        try
        {
            using var connessione = await ApriConnessioneAsync(gestionale);
            return new CSuccessResult<bool>(true);
        }
        catch (PostgresException ex) when (ex.SqlState == SQLSTATE_DB_INESISTENTE)
        {
            return new CErrorResult<bool>($"[{SQLSTATE_DB_INESISTENTE}] L'archivio '{gestionale.ParametriDB?.Database}' non esiste: {ex.MessageText}");
        }
        catch (PostgresException ex)
        {
            return new CErrorResult<bool>($"[{ex.SqlState}] {ex.MessageText}");
        }
        catch (Exception ex)
        {
            return new CErrorResult<bool>(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>True when the archive exists but has no tables yet (the program has not created its structure).</summary>
    public override async Task<CResult<bool>> IsDBVuoto(CConfigurazioneGestionale gestionale)
    {
        try
        {
            using var connessione = await ApriConnessioneAsync(gestionale);
            using var cmd = new NpgsqlCommand("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public'", connessione);
            long tabelle = Convert.ToInt64(await cmd.ExecuteScalarAsync());
            return new CSuccessResult<bool>(tabelle == 0);
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<bool>(ex, "verifica archivio vuoto", GetType().Name);
        }
    }

    /// <summary>
    /// The licence holder's codes kept in the archive. An archive without them (new, or never licensed) gives empty
    /// codes rather than an error, so that the launch still goes through the account's licence check.
    /// </summary>
    public override async Task<CResult<CDatiLicenzaGestionale>> OttieniDatiLicenza(CConfigurazioneGestionale gestionale)
    {
        try
        {
            var dati = new CDatiLicenzaGestionale { CodiceCliente = "", CodiceControlloOnline = "" };
            using var connessione = await ApriConnessioneAsync(gestionale);
            if (TabellaEsiste(connessione, "anagrafica_licenze"))
            {
                using var cmd = new NpgsqlCommand("SELECT codice_cliente, codice_controllo_online FROM anagrafica_licenze ORDER BY id LIMIT 1", connessione);
                using var reader = await cmd.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    dati.CodiceCliente = reader.IsDBNull(0) ? "" : reader.GetString(0).Trim();
                    dati.CodiceControlloOnline = reader.IsDBNull(1) ? "" : reader.GetString(1).Trim();
                }
            }
            return new CSuccessResult<CDatiLicenzaGestionale>(dati);
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<CDatiLicenzaGestionale>(ex, "lettura dati licenza dall'archivio", GetType().Name);
        }
    }

    public override async Task<CResult<CDatiVersioneGestionale>> OttieniDatiVersione(CConfigurazioneGestionale gestionale)
    {
        try
        {
            using var connessione = await ApriConnessioneAsync(gestionale);
            if (!TabellaEsiste(connessione, "parametri"))
            {
                return new CErrorResult<CDatiVersioneGestionale>($"Nell'archivio '{connessione.Database}' mancano i dati di versione");
            }

            var stringhe = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var date = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = new NpgsqlCommand("SELECT nome_proprieta, valore_stringa, valore_data FROM parametri WHERE upper(gruppo) = 'VERSIONE'", connessione))
            using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    if (reader.IsDBNull(0)) continue;
                    string nome = reader.GetString(0);
                    if (!reader.IsDBNull(1)) stringhe[nome] = reader.GetString(1).Trim();
                    if (!reader.IsDBNull(2)) date[nome] = reader.GetDateTime(2);
                }
            }

            Version versioneAttuale = CVersionsHelper.StringToVersion(stringhe.TryGetValue("VersioneAttualeDB", out var s) ? s : null);
            if (versioneAttuale == null)
            {
                return new CErrorResult<CDatiVersioneGestionale>($"Nell'archivio '{connessione.Database}' manca la versione attuale");
            }
            Version Versione(string pNome) => CVersionsHelper.StringToVersion(stringhe.TryGetValue(pNome, out var v) ? v : null) ?? versioneAttuale;
            DateTime Data(string pNome) => date.TryGetValue(pNome, out var d) ? d : DateTime.MinValue;

            return new CSuccessResult<CDatiVersioneGestionale>(new CDatiVersioneGestionale
            {
                VersioneAttualeDB = versioneAttuale,
                VersioneIniziale = Versione("VersioneIniziale"),
                VersionePrecedente = Versione("VersionePrecedente"),
                DataPrimaInstallazione = Data("DataPrimaInstallazione"),
                DataUltimoAggiornamento = Data("DataUltimoAggiornamento"),
            });
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<CDatiVersioneGestionale>(ex, "lettura versioni dall'archivio", GetType().Name);
        }
    }

    /// <summary>The PostgreSQL server's version, e.g. "15.6" (the distribution's suffix dropped).</summary>
    public override async Task<CResult<string>> OttieniVersioneMotoreDB(CConfigurazioneGestionale gestionale)
    {
        try
        {
            using var connessione = await ApriConnessioneAsync(gestionale);
            using var cmd = new NpgsqlCommand("SHOW server_version", connessione);
            string versione = Convert.ToString(await cmd.ExecuteScalarAsync()) ?? "";
            return new CSuccessResult<string>(versione.Split(' ')[0].Trim());
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<string>(ex, "lettura versione del motore database", GetType().Name);
        }
    }

    /// <summary>Checks the program's user and password against the archive's users (the user name without regard to case).</summary>
    public override async Task<CResult<bool>> Login(CConfigurazioneGestionale pGestionale, CLoginSoftware? pLogin)
    {
        try
        {
            if (pLogin == null || pLogin.IsEmpty())
            {
                return new CErrorResult<bool>("Nome utente e password sono obbligatori");
            }
            using var connessione = await ApriConnessioneAsync(pGestionale);
            if (!TabellaEsiste(connessione, "utenti"))
            {
                return new CErrorResult<bool>($"Nell'archivio '{connessione.Database}' non ci sono utenti");
            }
            using var cmd = new NpgsqlCommand("SELECT password_ FROM utenti WHERE lower(username_) = lower(@u)", connessione);
            cmd.Parameters.AddWithValue("u", pLogin.login.Trim());
            object password = await cmd.ExecuteScalarAsync();
            if (password == null || password is DBNull || !string.Equals(password.ToString(), pLogin.password))
            {
                return new CErrorResult<bool>($"Credenziali non corrette per l'utente '{pLogin.login}'");
            }
            return new CSuccessResult<bool>(true);
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<bool>(ex, "verifica credenziali", GetType().Name);
        }
    }

    #endregion

    #region Motore database

    public override async Task<CEsitoOperazione> MotoreDbObsoleto(CConfigurazioneGestionale pConfig)
    {
        var versione = await OttieniVersioneMotoreDB(pConfig);
        if (versione.Failure || !int.TryParse(versione.Data.Split('.')[0], out int major))
        {
            // An unreadable version is already reported by the version read itself.
            return new CEsitoOperazione(EsitoOperazioneEnum.Completata, TipoErroreEnum.NoErrore, "Versione del motore db non verificabile.");
        }
        if (major < VERSIONE_MINIMA_MOTORE_DB)
        {
            return new CEsitoOperazione(EsitoOperazioneEnum.Avviso, TipoErroreEnum.NoErrore,
                $"Il motore database PostgreSQL {versione.Data} che ospita l'archivio di '{pConfig.Descrizione}' è obsoleto: " +
                $"si consiglia di pianificare la migrazione alla versione {VERSIONE_MINIMA_MOTORE_DB} o successiva.");
        }
        return new CEsitoOperazione(EsitoOperazioneEnum.Completata, TipoErroreEnum.NoErrore, "Motore db ok.");
    }

    /// <summary>
    /// Warns about an old database engine once every week per account and gestionale, or every time when
    /// <paramref name="pForzaControllo"/> is set.
    /// </summary>
    public override async Task<CEsitoOperazione> NotificaAggiornamentoMotoreDbNecessario(CConfigurazioneGestionale pConfig, bool pForzaControllo = false)
    {
        var esito = await MotoreDbObsoleto(pConfig);
        if (esito.IsOk)
        {
            return esito;
        }

        var opzioni = App?.Configurazione?.GestioneUtenti?.AccountAttivo?.GetOpzioniGestionale(pConfig);
        if (!pForzaControllo && opzioni != null && DateTime.Now - opzioni.UltimaNotificaMotoreDbObsoleto < IntervalloNotificaMotoreDbObsoleto)
        {
            return new CEsitoOperazione(EsitoOperazioneEnum.Completata, TipoErroreEnum.NoErrore, "Motore db obsoleto già segnalato.");
        }
        if (opzioni != null)
        {
            opzioni.UltimaNotificaMotoreDbObsoleto = DateTime.Now;
        }
        return esito;
    }

    #endregion

    #region Installazione e avvio

    /// <inheritdoc />
    protected override CResult<string> GetNomeProposto(CConfigurazioneGestionale pConfig)
    {
        CompletaConSuffissoNomeProposto(pConfig);
        return new CSuccessResult<string>(pConfig.Descrizione);
    }

    /// <summary>
    /// The account's saved login for this gestionale, when there is one: <c>--Login "user" --Password "coded"</c>, the
    /// password coded with CParametriConnessioneDB.CodificaCodice so that it is not readable in the process list.
    /// </summary>
    public override async Task<string> GetArgumentsCommandLine(Guid clientId, CConfigurazioneGestionale gestionale, CUtente? utente)
    {
        string argomenti = await base.GetArgumentsCommandLine(clientId, gestionale, utente);
        CLoginSoftware login = utente?.GetOpzioniGestionale(gestionale)?.LoginSoftware;
        if (login != null && !login.IsEmpty())
        {
            argomenti += $" --Login {Virgolette(login.login)} --Password {Virgolette(CParametriConnessioneDB.CodificaCodice(login.password, false))}";
        }
        return argomenti.Trim();
    }

    private static string Virgolette(string pValore) => "\"" + (pValore ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    /// <summary>
    /// Copies the default settings.ini shipped with the installation (<c>Default\settings.ini</c>) over the one the
    /// program uses, in the installation folder.
    /// </summary>
    public override CResult<bool> CopiaSettings(CConfigurazioneGestionale pGestionale)
    {
        try
        {
            string origine = Path.Combine(pGestionale.CartellaGestionale, "Default", "settings.ini");
            if (!File.Exists(origine))
            {
                return new CErrorResult<bool>($"Il file settings.ini di default '{origine}' non esiste");
            }
            File.Copy(origine, Path.Combine(pGestionale.CartellaGestionale, "settings.ini"), true);
            return new CSuccessResult<bool>(true);
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<bool>(ex, "copia settings.ini di default", GetType().Name);
        }
    }

    /// <summary>
    /// A server installation also hosts the archive (PostgreSQL); every installation needs the ODBC driver, the report
    /// engine, WebView2 and the program's fonts.
    /// </summary>
    public override List<CModuloSoftware> GetModuliNecessari(CSoftware.TipoInstallazioneEnum pTipoInstallazione)
    {
        var moduli = new List<CModuloSoftware>();
        if (pTipoInstallazione == CSoftware.TipoInstallazioneEnum.Server)
        {
            moduli.Add(new CSMPostgreSQL());
        }
        moduli.Add(new CSMOdbc());
        moduli.Add(new CSMCrystalReport());
        moduli.Add(new CSMWebView2());
        moduli.Add(new CSMFonts());
        return moduli;
    }

    #endregion

    #region Aggiornamenti

    public override async Task<CResult<CVersioneSoftwareClienteResp>> CheckAggiornamento(CConfigurazioneGestionale pConfig, CVersioneSoftwareClienteReq pRequest)
    {
        try
        {
            return await CApiServerFactory.GetApiAggiornamenti().GetVersioneSoftwareCliente(pRequest, CancellationToken.None);
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<CVersioneSoftwareClienteResp>(ex, "verifica aggiornamenti", GetType().Name);
        }
    }

    private CDownloadFilesReq CreaRichiestaFiles(CRequestedUpdate requestedUpdate, CUpdateFilesItem dettagli)
    {
        string licenza = "";
        CConfigurazioneGestionale gestionale = dettagli.gestionali?.FirstOrDefault(g => g != null);
        if (gestionale != null)
        {
            var licenzaAggiornamenti = App.Configurazione.GetLicenzaPerAggiornamentoSw(gestionale);
            if (licenzaAggiornamenti.Success) licenza = licenzaAggiornamenti.Data;
        }
        return new CDownloadFilesReq
        {
            licenza = licenza,
            software_id = getCodSoftwareForApi(),
            versione_attuale = requestedUpdate.versioneAttuale,
            versione_richiesta = requestedUpdate.versioneRichiesta,
        };
    }

    public override async Task<CResult<bool>> OttieniFilesDaEliminare(CRequestedUpdate requestedUpdate, CUpdateFilesItem dettagli, CancellationToken pCancellationToken)
    {
        try
        {
            var risposta = await CApiServerFactory.GetApiAggiornamenti().GetFilesToDelete(CreaRichiestaFiles(requestedUpdate, dettagli), pCancellationToken);
            if (risposta.Failure)
            {
                dettagli.esito = new CErrorResult(risposta.GetMessage());
                return new CErrorResult<bool>(risposta.GetMessage());
            }
            dettagli.filesToDelete = risposta.Data ?? new List<CFileToDelete>();
            return new CSuccessResult<bool>(true);
        }
        catch (Exception ex)
        {
            dettagli.esito = new CErrorResult(ex.Message);
            return CUtility.CreaErroreDaEccezione<bool>(ex, "files da eliminare", GetType().Name);
        }
    }

    /// <summary>Downloads the update's zip into the temporary folder of the update and unpacks it there (sub-folder "files").</summary>
    public override async Task<CResult<bool>> ScaricaAggiornamento(CRequestedUpdate requestedUpdate, CUpdateFilesItem dettagli, CancellationToken pCancellationToken, IProgress<int>? progress = null)
    {
        try
        {
            string cartella = CUtility.GetUpdateTemporaryFolderName(this, requestedUpdate.versioneAttuale, requestedUpdate.versioneRichiesta);
            Directory.CreateDirectory(cartella);
            string zip = Path.Combine(cartella, "aggiornamento.zip");
            string cartellaFiles = Path.Combine(cartella, "files");

            var download = await CApiServerFactory.GetApiAggiornamenti().DownloadFiles(CreaRichiestaFiles(requestedUpdate, dettagli), zip, pCancellationToken);
            if (download.Failure)
            {
                dettagli.esito = new CErrorResult(download.GetMessage());
                return new CErrorResult<bool>(download.GetMessage());
            }
            progress?.Report(50);

            var decompressione = CUtility.DecomprimiFilesInCartella(zip, cartellaFiles, true);
            if (decompressione.Failure)
            {
                dettagli.esito = new CErrorResult(decompressione.GetMessage());
                return new CErrorResult<bool>(decompressione.GetMessage());
            }
            progress?.Report(100);

            dettagli.filesFolder = cartellaFiles;
            dettagli.SetupExe = "";
            return new CSuccessResult<bool>(true);
        }
        catch (Exception ex)
        {
            dettagli.esito = new CErrorResult(ex.Message);
            return CUtility.CreaErroreDaEccezione<bool>(ex, "download aggiornamento", GetType().Name);
        }
    }

    /// <summary>
    /// Deletes the files and folders the server lists (paths relative to the installation folder; anything that would
    /// fall outside it is skipped), then copies the unpacked update over the installation.
    /// </summary>
    public override async Task<CResult<bool>> CancellaECopiaFilesAggiornamentoGestionale(CConfigurazioneGestionale gestionale, string filesFolder, string setupExe, List<CFileToDelete> filesToDelete, string? versioneRichiesta, CancellationToken pCancellationToken, IProgress<CProgressDataFileCopy> progress)
    {
        try
        {
            string radice = Path.GetFullPath(gestionale.CartellaGestionale).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            foreach (var daEliminare in filesToDelete ?? new List<CFileToDelete>())
            {
                if (string.IsNullOrWhiteSpace(daEliminare?.name)) continue;
                string percorso = Path.GetFullPath(Path.Combine(radice, daEliminare.name.TrimStart('\\', '/')));
                if (!percorso.StartsWith(radice, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogWarning($"File da eliminare fuori dalla cartella del gestionale, ignorato: '{daEliminare.name}'");
                    continue;
                }
                if (Directory.Exists(percorso))
                    Directory.Delete(percorso, true);
                else if (File.Exists(percorso))
                    File.Delete(percorso);
            }

            string origine = Path.GetFullPath(filesFolder);
            string[] files = Directory.GetFiles(origine, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                pCancellationToken.ThrowIfCancellationRequested();
                string relativo = files[i].Substring(origine.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string destinazione = Path.Combine(radice, relativo);
                Directory.CreateDirectory(Path.GetDirectoryName(destinazione));
                using (var sorgente = File.OpenRead(files[i]))
                using (var scrittura = File.Create(destinazione))
                {
                    await sorgente.CopyToAsync(scrittura, 81920, pCancellationToken);
                }
                progress?.Report(new CProgressDataFileCopy { Percentuale = (i + 1) * 100 / files.Length });
            }

            _logger.LogMessage($"Aggiornato '{gestionale.Descrizione}' alla versione {versioneRichiesta}: {files.Length} files copiati");
            return new CSuccessResult<bool>(true);
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<bool>(ex, $"aggiornamento di '{gestionale.Descrizione}'", GetType().Name);
        }
    }

    #endregion
}
