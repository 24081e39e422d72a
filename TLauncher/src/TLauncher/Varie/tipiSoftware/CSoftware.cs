/*
 * Describes one kind of software the launcher manages, and subclasses override its virtual
 * members. In this base, most of those members return an error result with "Non implementato" or a
 * neutral value. To find existing installs, CercaConfigurazioniEsistentiSuPC builds a folder list
 * and passes it to CercaConfigurazioniInPercorsi, which calls CercaConfigurazioniGestionali for
 * each folder; that method calls CreaConfigurazione for every install not yet registered. After an
 * install, GetServizioLicenza picks the customer's license and
 * CreaConfigurazioneGestionaleDaInstallazioneSw builds the new configuration;
 * VerificaModuliNecessari and InstallaModuliMancanti check and install prerequisites. Shared state
 * is the application context singleton and the NomiGiaUsati name list.
 */
using Newtonsoft.Json;
using System.Data;
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.GestioneUtenti;
using TLauncher.Varie;
using TLauncher.varie.GestioneAggiornamenti;
using Telerik.WinControls;
using DalriVex.risposte;
using TLauncher.Varie;
using System.Runtime;
using TLauncher.forms;
using ConfigurazioneGestionale = TLauncher.Configurazione.CConfigurazioneGestionale;
using System.Windows.Forms;
using TLauncher.Applicazione.Varie;
using TLauncher.API.moduli.aggiornamenti;
using TLauncher.API.moduli.aggiornamenti.richieste;
using DalriNixCommon;
using TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;

namespace TLauncher.varie.tipiSoftware;

public abstract class CSoftware
{
    /// <summary>
    /// Settable from outside; no member shown here reads this URL or UrlSetupExe.
    /// </summary>
    public string UrlAutoUpdaterNet { get; set; } = "";
    public string UrlSetupExe { get; set; } = "";
    public virtual bool ControlloVersionePrimaDiLanciare { get; } = true;
    /// <summary>
    /// Names already handed out by CompletaConSuffissoNomeProposto; the list lives as long as this
    /// instance and is emptied only by ResetNomiGiaUsati.
    /// </summary>
    private List<string> NomiGiaUsati { get; set; } = new List<string>();
    public virtual bool PrevedeControlloCliente { get; } = true;
    public CSoftware() {
        // The logger is tagged with the runtime type name, so each subclass logs under its own
        // class name, not under CSoftware.
        _logger = new(App, GetType().Name);
    }


    protected TLauncher.Varie.Logging.CLoggerHelper _logger { get; init; }

    /// <summary>
    /// Read on every access, so all members see the same shared application context and its
    /// Configurazione.
    /// </summary>
    protected static CContestoApplicazione App => CContestoApplicazione.GetInstance();
    public EnumTipoSoftware TipoSoftware { get; set; }
    public EnumBrandSoftware BrandSoftware { get; set; }
    public string NomeEseguibile { get; set; }
    public string NomeUninstallExe { get; set; }
    public string DefaultCartellaEsegubile { get; set; }
    public string NomeFileConfigurazione { get; set; }
    /// <summary>
    /// Newtonsoft skips both icon properties when the object is serialized, so they must be set
    /// again after deserialization.
    /// </summary>
    [JsonIgnore()]
    public RadSvgImage Icona { get; set; }
    [JsonIgnore()]
    public RadSvgImage IconaCloud { get; set; }
    public ChiaveImmagineEnum NomeFileIco { get; set; }
    public string Descrizione { get; set; }
    public bool WhiteLabel { get; set; }
    public virtual bool PrevedeLoginAvvio => false;

    /// <summary>
    /// The base answers with an error result; CreaConfigurazione reads that as "no date" and stores
    /// DateTime.MinValue.
    /// </summary>
    public virtual CResult<DateTime> GetUltimaDataOraModificaConfig(ConfigurazioneGestionale gestionale)
    {
        return new CErrorResult<DateTime>("Non implementato");
    }

    /// <summary>
    /// Call this before a batch of new configurations is named, so suffix numbering starts over and
    /// earlier names no longer count.
    /// </summary>
    public void ResetNomiGiaUsati()
    {
        NomiGiaUsati.Clear();
    }

    public virtual CResult<CParametriConnessioneDB> OttieniParametriConnessioneDB(ConfigurazioneGestionale gestionale)
    {
        return new CErrorResult<CParametriConnessioneDB>("Non implementato");
    }

    public virtual async Task<CResult<bool>> VerificaConnessioneArchivio(ConfigurazioneGestionale gestionale)
    {
        await Task.CompletedTask;
        return new CErrorResult<bool>("Non implementato");
    }

    public virtual CResult<CParametriConnessioneDB> SalvaFileConfigurazioneDB(ConfigurazioneGestionale gestionale, string pNomeDb, string pUtenteDb,
                                          string pPasswordDb, string pIndirizzoServer, string pPorta, string pProgressoInstallazione)
    {
        return new CErrorResult<CParametriConnessioneDB>("Non implementato");
    }

    public virtual CResult<bool> SalvaParametriConnessioneDB(ConfigurazioneGestionale gestionale)
    {
        return new CErrorResult<bool>("Non implementato");
    }
    public virtual async Task<CResult<CDatiLicenzaGestionale>> OttieniDatiLicenza(ConfigurazioneGestionale gestionale)
    {
        await Task.CompletedTask;
        return new CErrorResult<CDatiLicenzaGestionale>("Non implementato");
    }

    public virtual async Task<CResult<CDatiVersioneGestionale>> OttieniDatiVersione(ConfigurazioneGestionale gestionale)
    {
        await Task.CompletedTask;
        return new CErrorResult<CDatiVersioneGestionale>("Non implementato");
    }
    public virtual async Task<CResult<string>> OttieniVersioneMotoreDB(ConfigurazioneGestionale gestionale)
    {
        await Task.CompletedTask;
        return new CErrorResult<string>("Non implementato");
    }

    /// <summary>
    /// Never throws: any exception while building the folder list or scanning is turned into an
    /// error result that contains the exception text.
    /// </summary>
    public virtual CResult<List<ConfigurazioneGestionale>> CercaConfigurazioniEsistentiSuPC()
    {
        try
        {
            List<ConfigurazioneGestionale> configurazioni = new List<ConfigurazioneGestionale>();
            // These registered descriptions are collected, but the search below does not use them.
            List<string> NomiConfigurazioni = new();
            NomiConfigurazioni.Clear();
            foreach (var item in App.Configurazione.ListaConfigurazioniGestionali)
            {
                NomiConfigurazioni.Add(item.Descrizione);
            }
            string pathLocalApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string pathPrograms = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Fixed drive path, added beside the two special folders, so a 64-bit Program Files
            // and its x86 twin are both searched.
            string pathProgramsx86 = @"C:\Program Files (x86)";
            List<string> percorsi = new[] { pathLocalApp, pathPrograms, pathProgramsx86 }.ToList();
            // Debug runs search two extra fixed build folders as well as the standard ones.
            if (CContestoApplicazione.isDebugging)
            {
                percorsi.Add(@"C:\Progetti\GecoLauncher\GecoLauncher\TestGecoClientNP\bin\debug\GecoTest\net472");
                percorsi.Add(@"C:\Progetti\GecoLauncher\GecoLauncher\TestGecoClientNP\bin\debug\QuiCondominioTest\net472");
            }
            // Folders are searched in list order, so the result keeps that order; an install found
            // under two listed folders can appear twice.
            configurazioni.AddRange(CercaConfigurazioniInPercorsi(percorsi));

            return new CSuccessResult<List<ConfigurazioneGestionale>>(configurazioni);
        }
        catch (Exception ex)
        {
            return new CErrorResult<List<ConfigurazioneGestionale>>($"Errore imprevisto durante ricerca installazioni presenti su PC: {ex}");
        }
    }

    /// <summary>
    /// Always searches subfolders; the per-folder results are joined in the order of the folder
    /// list.
    /// </summary>
    private List<ConfigurazioneGestionale> CercaConfigurazioniInPercorsi(List<string> percorsi)
    {
        List<ConfigurazioneGestionale> configurazioni = new List<ConfigurazioneGestionale>();
        foreach (var percorso in percorsi)
        {
            configurazioni.AddRange(CercaConfigurazioniGestionali(percorso,true));
        }
        return configurazioni;
    }
    /// <summary>
    /// Uses exact, case-sensitive string equality against CartellaGestionale, so "C:\A" and "c:\a\"
    /// count as different folders.
    /// </summary>
    public static bool VerificaSeEsistente(string pPercorsoBase)
    {
        var res = App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(x => x.CartellaGestionale == pPercorsoBase);
        return res != null;
    }
    /// <summary>
    /// Returns an empty list, not an error, when nothing is found or the search fails, so callers
    /// cannot tell the two apart.
    /// </summary>
    private List<ConfigurazioneGestionale> CercaConfigurazioniGestionali(string? pPercorsoBase, bool pAncheSottoCartelle = false)
    {
        List<ConfigurazioneGestionale> configurazioni = new List<ConfigurazioneGestionale>();
        if (pAncheSottoCartelle)
        {
            // Looks under pPercorsoBase for installs that match DefaultCartellaEsegubile and
            // NomeEseguibile and returns their folders.
            var resInstallazioni=CUtility.CercaInstallazioneGestionaleInCartelle(pPercorsoBase, DefaultCartellaEsegubile, NomeEseguibile);
            if (resInstallazioni.Failure)
            {
                return configurazioni;
            }
            foreach (var pathInstall in resInstallazioni.Data)
            {
                // Skips folders already registered, so running the scan again adds no duplicates
                // of known installs.
                if (!VerificaSeEsistente(pathInstall))
                {
                    var resConfig = CreaConfigurazione(pathInstall);
                    // A configuration that fails to build is left out without any error.
                    if (resConfig.Success)
                    {
                        configurazioni.Add(resConfig.Data);
                    }
                }
            }
        }
        else
        {
            // Without subfolder search, only the single path
            // base\DefaultCartellaEsegubile\NomeEseguibile is checked.
            string pathEseguibile = Path.Combine(pPercorsoBase, DefaultCartellaEsegubile, NomeEseguibile);
            if (!File.Exists(pathEseguibile))
                return configurazioni;
            if (!VerificaSeEsistente(pathEseguibile))
            {
                // The configuration gets the folder that holds the executable, not the executable
                // path.
                string pathGestionale = Path.GetDirectoryName(pathEseguibile);
                var resConfig = CreaConfigurazione(pathGestionale);

                if (resConfig.Success)
                {
                    configurazioni.Add(resConfig.Data);
                }
            }
        }

        return configurazioni;
    }

    /// <summary>
    /// Only fills type, brand, name from the last path segment and the last config change date; an
    /// exception becomes an error result that names the calling function.
    /// </summary>
    public CResult<ConfigurazioneGestionale> CreaConfigurazione(string? percorsoGestionale)
    {
        try
        {
            ConfigurazioneGestionale cfg = new ConfigurazioneGestionale();
            cfg.CartellaGestionale = percorsoGestionale;
            cfg.TipoSoftware = TipoSoftware;
            cfg.BrandSoftware = BrandSoftware;
            cfg.Descrizione = CUtility.GetLastPartOfPath(percorsoGestionale);
            var dataUltimaModifica = DateTime.MinValue;
            // Goes through the Software object of the new configuration, not this instance, to
            // read the date, so the date comes from that object's override.
            var resData = cfg.Software.GetUltimaDataOraModificaConfig(cfg);
            if(resData.Success)
                dataUltimaModifica = resData.Data;
            // Example: if the date lookup fails, DataUltimaModificaConfig becomes
            // DateTime.MinValue, not an error.
            cfg.DataUltimaModificaConfig = dataUltimaModifica;
            return new CSuccessResult<ConfigurazioneGestionale>(cfg);
        }
        catch (Exception ex)
        {
            return new CErrorResult<ConfigurazioneGestionale>($"Errore imprevisto durante '{CUtility.GetFunzioneChiamante()}': {ex}");

        }
    }

    /// <summary>
    /// Metodo chiamato al compleamento della Setup.exe, utilizzato per compilare l'oggetto di configurazione del nuovo gestionale in maniera opportuna
    /// </summary>
    public CResult<ConfigurazioneGestionale> CreaConfigurazioneGestionaleDaInstallazioneSw(string? percorsoGestionale, CInstallParams installParams)
    {
        // A null cliente or servizio in installParams throws inside the try and comes back as an
        // error result.
        try
        {
            ConfigurazioneGestionale cfg = new ConfigurazioneGestionale();
            cfg.CartellaGestionale = percorsoGestionale;
            cfg.TipoSoftware = TipoSoftware;
            cfg.BrandSoftware = BrandSoftware;
            cfg.Descrizione = Descrizione;
            CUtente? clienteAttivo = App.Configurazione.GestioneUtenti.AccountAttivo;

            cfg.ClienteId = installParams.cliente.id;
            cfg.LicenzaId = installParams.servizio.codice_crm;
            // For the DalriNixLab brand the customer name is used as the name when present.
            // Otherwise the proposed name is used, and Descrizione of this software stays if no
            // name can be proposed.
            if (!string.IsNullOrEmpty(installParams.cliente.nome) && App.Configurazione.TemaDistributore.Brand==EnumBrandSoftware.DalriNixLab)
            {
                cfg.Descrizione = installParams.cliente.nome;
            }
            else
            {
                var res = GetNomeProposto(cfg);
                if (res.Success)
                {
                    cfg.Descrizione = res.Data;
                }
            }

            // Equal to the count of configurations already registered, so with 3 existing ones the
            // new one gets Ordine 3 and sorts last.
            cfg.Ordine = App.Configurazione.ListaConfigurazioniGestionali.Count;
            return new CSuccessResult<ConfigurazioneGestionale>(cfg);
        }
        catch (Exception ex)
        {
            return new CErrorResult<ConfigurazioneGestionale>($"Errore imprevisto durante '{CUtility.GetFunzioneChiamante()}': {ex}");

        }
    }

    /// <summary>
    /// Subclasses return a proposed name here; while the base error stands, the install keeps
    /// Descrizione.
    /// </summary>
    protected virtual CResult<string> GetNomeProposto(ConfigurazioneGestionale pConfig)
    {
        return new CErrorResult<string>("Non implementato");
    }
    /// <summary>
    /// Example with an empty list: "Casa" stays "Casa"; a later "casa" finds one match and becomes
    /// "casa_1"; a later "CASA" finds two and becomes "CASA_2". The unsuffixed name is what gets
    /// stored.
    /// </summary>
    protected virtual void CompletaConSuffissoNomeProposto(ConfigurazioneGestionale pConfig)
    {
        var presenze = NomiGiaUsati.Where(x => x != null && x.Equals(pConfig.Descrizione, StringComparison.OrdinalIgnoreCase)).Count();

        if (presenze > 0)
        {
            NomiGiaUsati.Add(pConfig.Descrizione);
            pConfig.Descrizione = $"{pConfig.Descrizione}_{presenze}";
        }
        else
            NomiGiaUsati.Add(pConfig.Descrizione);
    }

    public virtual async Task<CResult<CVersioneSoftwareClienteResp>> CheckAggiornamento(ConfigurazioneGestionale pConfig, CVersioneSoftwareClienteReq pRequest)
    {
        await Task.CompletedTask;
        return new CErrorResult<CVersioneSoftwareClienteResp>("Non implementato");
    }
    /// <summary>
    /// Returns -1 for any brand not listed and for any type that has no code under its brand.
    /// </summary>
    public int getCodSoftwareForApi()
    {
        int codice = -1;
        switch (BrandSoftware)
        {
            case EnumBrandSoftware.DalriNixLab:
                codice = GetCodSoftwareForDalriNixLab();
                break;
            case EnumBrandSoftware.Gartevia:
                codice = GetCodSoftwareForGartevia();
                break;
            case EnumBrandSoftware.Melreno:
                codice = GetCodSoftwareForMelreno();
                break;
            default:
                codice = -1;
                break;
        }
        return codice;
    }

    /// <summary>
    /// Under each of the three brands, only EnumTipoSoftware.Geco gets a code: 1 here, 2 and 3 in
    /// the two methods below.
    /// </summary>
    private int GetCodSoftwareForDalriNixLab()
    {
        switch (TipoSoftware)
        {
            case EnumTipoSoftware.Geco:
                return 1;
            case EnumTipoSoftware.Caronte:
                return -1;
            default:
                return -1;
        }
    }
    private int GetCodSoftwareForGartevia()
    {
        switch (TipoSoftware)
        {
            case EnumTipoSoftware.Geco:
                return 2;
            case EnumTipoSoftware.Caronte:
                return -1;
            default:
                return -1;
        }
    }
    private int GetCodSoftwareForMelreno()
    {
        switch (TipoSoftware)
        {
            case EnumTipoSoftware.Geco:
                return 3;
            case EnumTipoSoftware.Caronte:
                return -1;
            default:
                return -1;
        }
    }

    public virtual async Task<CResult<bool>> OttieniFilesDaEliminare(CRequestedUpdate requestedUpdate, CUpdateFilesItem dettagli, CancellationToken pCancellationToken)
    {
        await Task.CompletedTask;
        return new CErrorResult<bool>("Non implementato");
    }
    public virtual async Task<CResult<bool>> ScaricaAggiornamento(CRequestedUpdate requestedUpdate, CUpdateFilesItem dettagli, CancellationToken pCancellationToken,IProgress<int>? progress=null)
    {
        await Task.CompletedTask;
        return new CErrorResult<bool>("Non implementato");
    }


    public virtual async Task<CResult<bool>> CancellaECopiaFilesAggiornamentoGestionale(ConfigurazioneGestionale gestionale, string filesFolder, string setupExe, List<CFileToDelete> filesToDelete, string? versioneRichiesta, CancellationToken pCancellationToken, IProgress<CProgressDataFileCopy> progress)
    {
        await Task.CompletedTask;
        return new CErrorResult<bool>("Non implementato");
    }

    /// <summary>
    /// Throws, rather than returning an empty code, for any type other than Geco or Caronte;
    /// GetServizioLicenza catches this in its try.
    /// </summary>
    public string GetCodiceProdottoCrm()
    {
        string codiceProdottoCrm = "";
        if (TipoSoftware == EnumTipoSoftware.Geco)
        {
            codiceProdottoCrm = "GECO";
        }
        else if (TipoSoftware == EnumTipoSoftware.Caronte)
        {
            codiceProdottoCrm = "CAR";
        }
        else
        {
            throw new Exception("Tipo software non riconosciuto");
        }
        return codiceProdottoCrm;
    }


    /// <summary>
    /// The base passes no extra arguments on the command line; overrides build them from the client
    /// id, configuration and user.
    /// </summary>
    public virtual async Task<string> GetArgumentsCommandLine(Guid clientId, ConfigurazioneGestionale gestionale, CUtente? utente)
    {
        await Task.CompletedTask;
        return "";
    }

    /// <summary>
    /// Builds the database object from the configuration's connection parameters; a failure to read
    /// them is passed on as an error with the same message.
    /// </summary>
    public virtual CResult<CDatabase> GetDatabase(ConfigurazioneGestionale gestionale)
    {
        var resParamDb = gestionale.GetParametriConnessioneDB();
        if (resParamDb.Failure)
        {
             return new CErrorResult<CDatabase>(resParamDb.GetMessage());
        }
       
        return new CSuccessResult<CDatabase>(new CDatabase(resParamDb.Data.getConnectionString()));
    }

    public virtual async Task<CResult<bool>> IsDBVuoto(ConfigurazioneGestionale gestionale)
    {
        await Task.CompletedTask;
        return new CErrorResult<bool>("Non implementato");
    }

    public virtual async Task<CResult<bool>> Login(ConfigurazioneGestionale pGestionale, CLoginSoftware? pLogin)
    {
        await Task.CompletedTask;
        return new CErrorResult<bool>("Non implementato");
    }

    /// <summary>
    /// Chooses the customer's license for this software by matching codice_servizio to
    /// GetCodiceProdottoCrm. With one match it is used directly, with none an error is returned.
    /// </summary>
    public CResult<CServizioGestionale> GetServizioLicenza(CCliente cliente)
    {
        try
        {
            string codiceCrmSw = GetCodiceProdottoCrm();
            CServizioGestionale servizioSw = null;
            List<CServizioGestionale> servizi = cliente.licenzeServizi.licenze_gestionali.Where(s => s.codice_servizio == codiceCrmSw).ToList();
            // Two or more matches open a modal dialog, newest activation first; closing it without
            // OK returns an error.
            if (servizi.Count > 1)
            {
                //Ordino per data dal più recente
                servizi = servizi.OrderByDescending(x => x.data_attivazione).ToList();
                var selLicenza = frmSelezionaElementoBase.MostraForm<frmSceltaLicenza, CServizioGestionale>(servizi, "Scelta della licenza", "Scegli per quale licenza installare il software '" + Descrizione + "'", FormStartPosition.CenterScreen, false, false);
                if (selLicenza.DialogResult != DialogResult.OK)
                {
                    return new CErrorResult<CServizioGestionale>("Non è stata selezionata una licenza.");
                }
                else
                {
                    servizioSw = selLicenza.ElementoSelezionato;
                }
            }
            else
            {
                servizioSw = servizi.FirstOrDefault(s => s.codice_servizio == codiceCrmSw);
            }
            if (servizioSw == null)
            {
                return new CErrorResult<CServizioGestionale>($"Il cliente '{cliente.nome}' non ha una licenza valida per il software '{Descrizione}'.");
            }
            else
            {
                return new CSuccessResult<CServizioGestionale>(servizioSw);
            }
        }
        catch (Exception exc)
        {
            // Exceptions, including the one thrown for an unknown software type, come back as an
            // error result tagged with this class and method name.
            return CUtility.CreaErroreDaEccezione<CServizioGestionale>(exc, "", GetType().Name, nameof(GetServizioLicenza));
        }
    }
    /// <summary>
    /// Ricava e restituisce la eventuale installazione di questo sw associata alla licenza indicata
    /// </summary>
    public virtual CResult<string> VerificaSeInstallazioneEsistente(CServizioGestionale servizioSw)
    {
        return new CErrorResult<string>("Non implementata.");
    }
    /// <summary>
    /// Both overloads give an empty string in the base, meaning no folder is known.
    /// </summary>
    public virtual string GetCartellaInstallazione(CServizioGestionale pServizioSw)
    {
        return "";
    }
    public virtual string GetCartellaInstallazione(string pCodiceCrm)
    {
        return "";
    }

    /// <summary>
    /// Succeeds in the base so that a software with no settings to copy does not stop the flow.
    /// </summary>
    public virtual CResult<bool> CopiaSettings(ConfigurazioneGestionale pGestionale)
    {
        return new CSuccessResult<bool>(true);
    }

    #region Aggiornamento motore di DB
    /// <summary>
    /// The base always reports completion with no error, so no DB engine update is ever asked for
    /// unless a subclass overrides this.
    /// </summary>
    public virtual async Task<CEsitoOperazione> NotificaAggiornamentoMotoreDbNecessario(ConfigurazioneGestionale pConfig, bool pForzaControllo = false)
    {
        await Task.CompletedTask;
        return new CEsitoOperazione(EsitoOperazioneEnum.Completata, TipoErroreEnum.NoErrore, "Tutto ok");
    }

    public virtual async Task<CEsitoOperazione> MotoreDbObsoleto(ConfigurazioneGestionale pConfig)
    {
        await Task.CompletedTask;
        return new CEsitoOperazione(EsitoOperazioneEnum.Completata, TipoErroreEnum.NoErrore, "Motore db ok.");
    }
    #endregion Aggiornamento motore di DB


    #region moduli necessari e installazione


    /// <summary>
    /// The numbers leave gaps between values; only the names are used.
    /// </summary>
    public enum TipoInstallazioneEnum
    {
        NonDefinito = 0,
        Server = 10,
        Client = 20,
        Avanzata = 30
    }

    /// <summary>
    /// Restituisce la lista dei moduli necessari per il software (windows feature, runtime, ecc.)
    /// </summary>
    public virtual List<CModuloSoftware> GetModuliNecessari(CSoftware.TipoInstallazioneEnum pTipoInstallazione)
    {
        return new List<CModuloSoftware>();
    }

    /// <summary>
    /// Verifica se i moduli necessari sono installati. Se mancano moduli necessari, restituisce la lista degli installer necessari
    /// </summary>
    public virtual async Task<CEsitoOperazione<CSoftware.CEsitoVerificaModuli>> VerificaModuliNecessari(CSoftware.TipoInstallazioneEnum pTipoInstallazione, CancellationToken pCancellationToken)
    {

        // Starts as success and is changed to failure only if some module is found missing.
        var esitoFinale = new CEsitoOperazione<CSoftware.CEsitoVerificaModuli>(EsitoOperazioneEnum.Completata, TipoErroreEnum.NoErrore, "Tutti i moduli necessari sono installati.");
        CSoftware.CEsitoVerificaModuli esito = new CSoftware.CEsitoVerificaModuli() { NomeSoftware = Descrizione };

        var moduliNecessari = GetModuliNecessari(pTipoInstallazione);
        // All module checks run at the same time; Task.WhenAll returns results in input order, so
        // risultati[i] belongs to moduliNecessari[i].
        var risultati = await Task.WhenAll(moduliNecessari.Select(m => m.VerificaInstallazione(pCancellationToken)).ToList());

        int i = 0;
        while (i < moduliNecessari.Count)
        {
            var modulo = moduliNecessari[i];
            var risultato = risultati[i];
            // Adds a one-second pause for each module after all checks are done, so three modules
            // take about three extra seconds; cancelling the token ends the wait with an
            // exception, not a result.
            await Task.Delay(1000, pCancellationToken);
            if (risultato.IsOk)
            {
                esito.ModuliOk.Add(modulo);
            }
            else
            {
                esito.ModuliMancanti.Add(modulo);
            }
            i++;
        }
        
        esitoFinale.datoAggiuntivo = esito;

        if (esito.ModuliMancanti.Count > 0)
        {
            // Every missing module is listed on its own line, using its string form.
            string descrizione = "Alcuni moduli necessari non sono installati o non sono corretti:\n" + string.Join("\n", esito.ModuliMancanti);
            esitoFinale.descrizione = descrizione;
            // The detail object is set even on failure, so callers can read ModuliMancanti and
            // pass them to InstallaModuliMancanti.
            esitoFinale.esito = EsitoOperazioneEnum.FallitaPerStati;
            return esitoFinale;
        }
        else
        {
            return esitoFinale;
        }

    }

    /// <summary>
    /// Splits the checked modules into those that passed and those that failed, and records the
    /// Descrizione of the software they were checked for.
    /// </summary>
    public class CEsitoVerificaModuli
    {
        public string NomeSoftware { get; set; }
        public List<CModuloSoftware> ModuliOk { get; set; } = new List<CModuloSoftware>();
        public List<CModuloSoftware> ModuliMancanti { get; set; } = new List<CModuloSoftware>();
    }

    /// <summary>
    /// Passes the missing modules and the token to the static installer on CModuloSoftware and
    /// returns its outcome unchanged.
    /// </summary>
    public virtual async Task<CEsitoOperazione> InstallaModuliMancanti(List<CModuloSoftware> moduliMancanti, CancellationToken ct)
    {
        return await CModuloSoftware.InstallaModuliMancanti(moduliMancanti, ct);
    }


    #endregion moduli necessari e installazione
}
