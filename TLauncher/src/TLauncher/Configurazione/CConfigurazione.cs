/*
 * Holds the launcher's settings and the startup and license checks built on them; members marked
 * JsonIgnore stay out of Newtonsoft serialization, including the GetStatoForDebug dump.
 * Inizializza must run before the license methods. It creates the user manager, loads the
 * distributor theme from the Tema folder beside the executable, sets up the environment from the
 * theme's brand, and then sets up the software type registry. CercaConfigurazioniGestionali
 * gathers configurations found on the PC from each brand-managed software, while the license
 * methods check against the active account's clients. Most methods catch exceptions and return
 * CResult errors instead of throwing.
 */
#region

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TLauncher.GestioneUtenti;
using TLauncher.Varie;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie;
using TLauncher.Varie.Logging;

#endregion

namespace TLauncher.Configurazione
{
    public class CConfigurazione : CAppSettings<CConfigurazione>
    {
        /// <summary>
        /// NotMapped keeps this list out of Entity Framework mapping only; with no JsonIgnore it is
        /// still serialized with the rest of the settings.
        /// </summary>
        [NotMapped] public List<CUtente> ListaAccountLicenza { get; set; } = new List<CUtente>();

        public CAmbiente Ambiente { get; set; } = new CAmbiente();

        /// <summary>
        /// Built anew on every read from the current Ambiente URL and App product name; if either
        /// Ambiente or App is null, null is passed in its place.
        /// </summary>
        [JsonIgnore] public CRequestDataSorgentiAggiornamenti RequestDataSorgentiAggiornamenti => new CRequestDataSorgentiAggiornamenti(Ambiente?.UrlDownloadInstallazioni, App?.NomeProdotto);


        public int GiorniTraNotificheUpdateMotoreDB { get; set; } = 2;

        public CDimensioniForm DimensioniForm { get; set; } = new CDimensioniForm();

        public List<CConfigurazioneGestionale> ListaConfigurazioniGestionali { get; set; } = new List<CConfigurazioneGestionale>();

        /// <summary>
        /// Configurazioni di client VoIP a disposizione
        /// </summary>
        public ObservableCollection<CConfigurazioneClientVoip> ListaVoipConfig { get; set; } = new ObservableCollection<CConfigurazioneClientVoip>();
        public int SecondiChiusuraNotificaVoip { get; set; } = 60;

        /// <summary>
        /// Massimo numero di caratteri che vengono visualizzati nella notifica dei numeri telefonici chiamanti in arrivo
        /// </summary>
        public int LimiteCaratteriNumeroChiamante { get; set; } = 6;

        /// <summary>
        /// Timeout in millisecondi per la connessione a postgres durante la verifica e configurazione dell'ambiente
        /// </summary>
        public int TimeoutConnectGecoDB { get; set; } = 5000;

        /// <summary>
        /// Scaricare e installare software messo a disposizione in crm (PRODUZIONE)
        /// o eseguire file locali o su rete (COPIATORTO)
        /// </summary>
        public bool InstallaSwTramiteApi { get; set; } = true;

        public CConfigurazione()
        {
            // The logger is created with the shared App context and the runtime type name, so a
            // derived type logs under its own name.
            _logger = new CLoggerHelper(App, this.GetType().Name);
        }

        /// <summary>
        /// An init accessor lets the constructor or an object initializer set the logger, and
        /// nothing after construction.
        /// </summary>
        protected CLoggerHelper _logger { get; init; }

        public DateTime data_versione_cache { get; set; }
        public bool AvviaGecoOnStart { get; set; }
        public bool ChiediLoginSeCambioUtente { get; set; }
        public bool MostraNomeArchivioInElenco { get; set; }
        public bool VisualizzazioneCompatta { get; set; }
        
        /// <summary>
        /// Not persisted: rebuilt from Tema/tema.json by CaricaTemaDistributore on each
        /// Inizializza, so any white-label overrides applied there live only in memory.
        /// </summary>
        [JsonIgnore] 
        public CTemaDistributore TemaDistributore { get; set; }

        public CConfigurazioneClientVoip ConfigurazioneClientVoip { get; set; }

        /// <summary>
        /// Non viene *mostrata* né utilizzata dalla versione 1.0.9
        /// Non eliminata per mantenere compatibilità con vecchie configurazioni
        /// </summary>
        [Obsolete("La modalità test non è più utilizzata")]
        public bool ModalitaTest { get; set; }
        public bool AutoInstallWireGuard { get; set; }

        /// <summary>
        /// Not persisted and null until Inizializza runs; until then VerificaLicenzaSoftware
        /// reports that no active account was found.
        /// </summary>
        [JsonIgnore]
        public CGestioneUtenti GestioneUtenti { get; set; }

        /// <summary>
        /// Static, and it fetches the singleton on every read instead of caching it.
        /// </summary>
        [JsonIgnore] public static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        [JsonIgnore]
        public static bool IsVoipLogConfigurato {
            get
            {
                return false;
            }
        }

        public DateTime UltimaVerificaPresenzaAggiornamenti { get; set; }
        public bool IncludiStackTraceNeiLog { get; set; }
        public bool AbilitaWhiteLabel { get; set; }
        public bool AbilitaLog { get; set; }

        /// <summary>
        /// Needs both tema.json and tema.tssp in the Tema folder. A missing file returns an error
        /// result without throwing and leaves everything after that point undone. The JSON is read
        /// first because the package step takes the Telerik theme name from it.
        /// </summary>
        private varie.CResult<bool> CaricaTemaDistributore()
        {
            try
            {
                string exePath = Path.GetDirectoryName(Application.ExecutablePath);
                string temaPath = Path.Combine(exePath, "Tema");

                // carico tema.json
                string jsonConfigFilePath = Path.Combine(temaPath, "tema.json");
                if (File.Exists(jsonConfigFilePath))
                {
                    // If the file holds the JSON literal null, TemaDistributore becomes null, and
                    // the next dereference throws into the catch below.
                    TemaDistributore = JsonConvert.DeserializeObject<CTemaDistributore>(File.ReadAllText(jsonConfigFilePath));
                }
                else
                {
                    return new varie.CErrorResult<bool>("Non è stato trovato il file tema.json nella cartella Tema");
                }

                // carico tema.tssp
                string packageFile = Path.Combine(temaPath, "tema.tssp");
                if (File.Exists(packageFile))
                {
                    // The package is loaded first, and the application theme name is then set to
                    // the name read from tema.json.
                    Telerik.WinControls.ThemeResolutionService.LoadPackageFile(packageFile);
                    Telerik.WinControls.ThemeResolutionService.ApplicationThemeName = TemaDistributore.NomeTemaTelerik;
                }
                else
                {
                    return new varie.CErrorResult<bool>("Non è stato trovato il file tema.tssp nella cartella temi");
                }


                // The environment is always started as Produzione, using the brand from the theme.
                // It has to follow the theme load because the brand comes from it.
                Ambiente.Inizializza(TemaDistributore.Brand, AmbienteEnum.Produzione);
                
                // The overrides replace texts already read from tema.json. Because
                // TemaDistributore is not serialized, the file on disk is never changed.
                if (AbilitaWhiteLabel)
                {
                    TemaDistributore.Nome = "Launcher  (White Label)";
                    TemaDistributore.Titolo = "Launcher (White Label)";
                    TemaDistributore.TestoLogo1 = "Launcher è un software di proprietà [Proprietario]";
                    TemaDistributore.TestoLogo2 = "Distribuito da [Distributore]";
                    TemaDistributore.UrlInfo = @"https://news.google.com/home?hl=it&gl=IT&ceid=IT:it";
                    TemaDistributore.TestoToolTipTrayApp = "Launcher - gestore applicazioni [Proprietario]";

                    CImageManager.AbilitaWhiteLabel();
                }


                return new varie.CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                // Any exception, such as malformed JSON or an IO error, becomes an error result
                // tagged with this type's name.
                return varie.CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name);
            }
        }

        public varie.CResult Inizializza()
        {
            try
            {
                // Each call replaces any earlier user manager with a new one.
                GestioneUtenti = new CGestioneUtenti();

                varie.CResult<bool> res = CaricaTemaDistributore();
                // On theme failure, the message is passed on in a non-generic error, and the
                // software type registry is not set up.
                if (res.Failure)
                {
                    return new varie.CErrorResult(res.GetMessage());
                }

                CGestoreTipiSoftware.Inizializza();




                return new varie.CSuccessResult();
            }
            catch (Exception ex)
            {
                return varie.CUtility.CreaErroreDaEccezione(ex, "", GetType().Name);
            }
        }

        public varie.CResult<List<CConfigurazioneGestionale>> CercaConfigurazioniGestionali()
        {
            try
            {
                List<CConfigurazioneGestionale> lista = new();
                int totale = 0;

                // When one software fails, the error is logged and the loop moves to the next
                // software. The result can therefore be partial, and it is still a success holding
                // an empty list if every software fails.
                foreach (CSoftware software in CGestoreTipiSoftware.GetSoftwareGestitiDalBrand())
                {
                    varie.CResult<List<CConfigurazioneGestionale>> res = software.CercaConfigurazioniEsistentiSuPC();
                    if (res.Failure)
                    {
                        this._logger.LogError("Errore in ricerca configurazioni esistenti su PC:" + res.GetMessage());
                        continue;
                    }

                    totale += res.Data.Count;
                    lista.AddRange(res.Data);
                }

                // Newest configuration first. OrderByDescending is stable, so entries with equal
                // dates keep the order in which they were found.
                lista = lista.OrderByDescending(x => x.DataUltimaModificaConfig).ToList();
                return new varie.CSuccessResult<List<CConfigurazioneGestionale>>(lista);
            }
            catch (Exception ex)
            {
                return varie.CUtility.CreaErroreDaEccezione<List<CConfigurazioneGestionale>>(ex, "", GetType().Name);
            }
        }

        public void AggiungiGestionale(CConfigurazioneGestionale pGestionale, CUtente pUtente)
        {
            // Recreates the list if it is null, for example after loading a JSON file that held
            // null for it.
            if (ListaConfigurazioniGestionali == null)
            {
                ListaConfigurazioniGestionali = new List<CConfigurazioneGestionale>();
            }

            // SE ABBIAMO PERMESSO IL POSSESSO DI ISTANZE MULTIPLE DI ACCESSIBILI DALLO STESSO ACCOUNT
            // ALLORA NON SERVONO CONTROLLI DI DUPLICAZIONE
            ListaConfigurazioniGestionali.Add(pGestionale);
        }
        
        public void SincronizzaMantieniAccessoSuiClienti()
        {
            // Copies each account's MantieniAccesso onto every one of its clients, so clients
            // follow their account's setting; accounts with a null client list are skipped.
            foreach (CUtente crmAccount in ListaAccountLicenza)
            {
                if (crmAccount.listaClienti != null)
                {
                    foreach (CCliente cliente in crmAccount.listaClienti)
                    {
                        cliente.MantieniAccesso = crmAccount.MantieniAccesso;
                    }
                }
            }
        }

        /// <summary>
        /// Restituisce licenzaId se il gestionale è associato ad una licenza
        /// </summary>
        public varie.CResult<string> GetLicenzaPerAggiornamentoSw(CConfigurazioneGestionale gestionale)
        {
            try
            {
                // Null and empty count alike as no license. A null gestionale throws here and ends
                // up as an error result from the catch.
                if (string.IsNullOrEmpty(gestionale.LicenzaId))
                {
                    return new varie.CErrorResult<string>($"Il gestionale '{gestionale.Descrizione}' non risulta associato ad una licenza");
                }

                return new varie.CSuccessResult<string>(gestionale.LicenzaId);
            }
            catch (Exception ex)
            {
                return varie.CUtility.CreaErroreDaEccezione<string>(ex, "", GetType().Name);
            }
        }

        public varie.CResult<string> GetIdSw(CCliente pCliente, CConfigurazioneGestionale pGestionale)
        {
            try
            {
                // This product code appears only in the error messages; the lookup below matches
                // the service's codice_crm against the configuration's LicenzaId.
                string codice_crm = pGestionale.Software.GetCodiceProdottoCrm();
                // If several services match, the first one wins. For example, with LicenzaId "L1"
                // and a matching service whose id is empty, the second error below is returned.
                DalriVex.risposte.CServizioGestionale? servizio = pCliente.licenzeServizi.licenze_gestionali.FirstOrDefault(x => x.codice_crm == pGestionale.LicenzaId);
                if (servizio == null)
                {
                    return new varie.CErrorResult<string>($"Non trovato servizio '{codice_crm}' con licenza '{pGestionale.LicenzaId}' tra i servizi del cliente '{pCliente.id} - {pCliente.nome}'");
                }

                if (string.IsNullOrEmpty(servizio.id))
                {
                    return new varie.CErrorResult<string>($"Il servizio '{codice_crm}' con licenza '{pGestionale.LicenzaId}' del cliente '{pCliente.id} - {pCliente.nome}' non ha un id_crm");
                }


                return new varie.CSuccessResult<string>(servizio.id);
            }
            catch (Exception ex)
            {
                return varie.CUtility.CreaErroreDaEccezione<string>(ex, "", GetType().Name);
            }
        }

        public varie.CResult<bool> VerificaLicenzaSoftware(CSoftware sw)
        {
            try
            {
                // GestioneUtenti is null before Inizializza, and that case is treated the same as
                // having no active account.
                CUtente? user = GestioneUtenti?.AccountAttivo;
                if (user == null)
                {
                    return new varie.CErrorResult<bool>("Non trovato account utente attivo");
                }

                string codice_crm = sw.GetCodiceProdottoCrm();
                // Passes if any client of the active account holds an active license whose
                // codice_servizio equals the product code. The comparison is ordinal and
                // case-sensitive, so "ABC" does not match "abc".
                if (!user.listaClienti.Any(cliente => cliente.licenzeServizi.licenze_gestionali.Any(servizio => servizio.codice_servizio.Equals(codice_crm, StringComparison.Ordinal) && servizio.attivo)))
                {
                    return new varie.CErrorResult<bool>($"L'utente {user} non ha la licenza per il software {sw}");
                }

                return new varie.CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return varie.CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name);
            }
        }

        /// <summary>
        /// Sincronizza la posizione dei gestionali nella UI con la posizione degli elementi nella lista
        /// </summary>
        public void RiordinaGestionali()
        {
            for (int i = 0; i < ListaConfigurazioniGestionali.Count; ++i)
            {
                // Ordine becomes the list index, so the third entry gets 2. Null entries are
                // skipped, but they still take up an index.
                CConfigurazioneGestionale? gestionale = App.Configurazione.ListaConfigurazioniGestionali[i];
                if (gestionale != null)
                {
                    gestionale.Ordine = i;
                }
            }
        }

        public string GetStatoForDebug()
        {
            try
            {
                // Serializes the whole instance with indentation and without the JsonIgnore
                // members.
                return JsonConvert.SerializeObject(this, Formatting.Indented);
            }
            catch (Exception ex)
            {
                // On failure, the message is logged when a log service exists and is returned in
                // place of the JSON, so the caller always gets text.
                string s = $"Errore imprevisto in {varie.CUtility.GetFunzioneChiamante()} {ex}";
                App.LogService?.LogError(s);
                return s;
            }
        }
    }
}
