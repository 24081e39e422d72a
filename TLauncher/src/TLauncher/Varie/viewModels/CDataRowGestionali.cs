/*
 * A display row for one configured management program that tracks its connection details,
 * versions, license state and a list of typed errors. The worst of those errors determines the
 * row's Stato. Rows are built from a configuration and later matched back to it, either by Id or
 * by folder plus client id. CompletaConInfoProvenientiDalDB fills the database-derived fields step
 * by step and returns the first failure as a typed error. VerificaLicenza and ImpostaStato set the
 * displayed state and notify listeners through StatoCambiato.
 */
using Npgsql;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.GestioneUtenti;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.varie.tipiSoftware;

using TLauncher.Applicazione.Varie.WireGuard;

using DalriNixCommon;
using DalriVex.risposte;

namespace TLauncher.varie.viewModels
{
    public class CDataRowGestionali
    {
        /// <summary>
        /// Resolved on every access from the application context singleton.
        /// </summary>
        private static CContestoApplicazione App => CContestoApplicazione.GetInstance();
        /// <summary>
        /// Excluded from JSON serialization.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int Id { get; set; }

        public EnumTipoSoftware TipoSoftware { get; set; }
        public EnumBrandSoftware BrandSoftware { get; set; }

        /// <summary>
        /// Requires DatiAggiornamento to be set. The parameterless constructor leaves it null, so
        /// reading this on such a row throws.
        /// </summary>
        public bool SelezionatoPerAggiornamento => DatiAggiornamento.VersioneScelta != null;
        public int Avanzamento { get; set; }
        public CDatiAggiornamento DatiAggiornamento { get; set; }
        public EnumStatoDatiGestionale StatoDati { get; set; }

        /// <summary>
        /// Null unless an ErrorePostgresObsoleto has been added to ErroriGestionali.
        /// </summary>
        public ErrorePostgresObsoleto MotoreDbObsoleto => ErroriGestionali.OfType<ErrorePostgresObsoleto>().FirstOrDefault();

        /// <summary>
        /// Raised only by ImpostaStato. Changes made through AggiungiErroreGestionale or
        /// PulisciErrori update Stato without firing it.
        /// </summary>
        public event Action<CDataRowGestionali> StatoCambiato;
        /// <summary>
        /// Shared counter used only by the parameterless constructor. It is not related to the Ids
        /// coming from configurations.
        /// </summary>
        private static int lastId = 0;
        private void OnStatoCambiato() => StatoCambiato?.Invoke(this);


        public string Descrizione { get; set; } = "";
        public string CartellaGestionale { get; set; } = "";
        public System.Drawing.Image Immagine { get; set; }
        public string VersioneEseguibile { get; set; } = "";
        public string Database { get; set; } = "";
        public string VersioneDB { get; set; } = "";
        public string Server { get; set; } = "";
        public string Porta { get; set; } = "";
        public string CodiceCliente { get; set; } = "";
        public string VersionePostgreSQL { get; set; } = "";
        /// <summary>
        /// Rewritten in place by AggiornaStatoDaErroriGestionali and replaced with a new object by
        /// ImpostaStato.
        /// </summary>
        public DalriNixCommon.CEsitoOperazione Stato { get; set; } = new DalriNixCommon.CEsitoOperazione();
        public string Default { get; set; }
        public bool AssociataAlCentralino { get; set; }

        /// <summary>
        /// Starts as true, so a row counts as licensed until VerificaLicenza finds otherwise.
        /// </summary>
        private bool _licenzaValida = true;
        public bool LicenzaValida => _licenzaValida;
        /// <summary>
        /// If no configuration matches this Id, nothing changes. A failed license read marks the
        /// row unauthorized but leaves LicenzaValida untouched. Otherwise the active account's
        /// verdict sets the flag, and any errors it carries are added before the final unauthorized
        /// status replaces the error-derived Stato.
        /// </summary>
        public async System.Threading.Tasks.Task VerificaLicenza()
        {
            CConfigurazioneGestionale gestionale = this.GetConfigurazioneGestionale();
            if (gestionale == null) { return; }
            var esito = await gestionale.GetDatiLicenzaGestionale();
            if (esito.Failure)
            {
                this.ImpostaStato(TLauncher.varie.GestioneAggiornamenti.EnumStatoDatiGestionale.DatiDisponibili, DalriNixCommon.EsitoOperazioneEnum.DatoNonAutorizzato, "Non autorizzato");
                return;
            }
            var esitoScritturaDati = App.Configurazione.GestioneUtenti.AccountAttivo.PuoUsareGestionale(gestionale);
            this._licenzaValida = esitoScritturaDati.IsOk;
            if (!this.LicenzaValida)
            {
                foreach (var errore in esitoScritturaDati.GetdatoAggiuntivoTipizzato())
                {
                    this.AggiungiErroreGestionale(errore);
                }
                this.ImpostaStato(TLauncher.varie.GestioneAggiornamenti.EnumStatoDatiGestionale.DatiDisponibili, DalriNixCommon.EsitoOperazioneEnum.DatoNonAutorizzato, "Utente non autorizzato");
            }
        }
        public string ClienteId { get; set; }

        /// <summary>
        /// Computed on every read by scanning all license accounts.
        /// </summary>
        public string RagioneSocialeCliente => this.GetRagioneSocialeCliente();
        public bool VBox => this.DeterminaSeVBox();
        /// <summary>
        /// A missing configuration or its options throws inside the getter, which is logged and
        /// reported as false.
        /// </summary>
        public bool MonitorPrestazioniAttivo
        {
            get
            {
                try
                {
                    return this.GetConfigurazioneGestionale().OpzioniMonitorPrestazioni.AbilitaMonitoraggio;
                }
                catch (Exception ex)
                {
                    App.LogService.LogError("Errore imprevisto in Get Monitor Prestazioni di CDataRowGestionali", "Monitor Prestazioni",ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Get-only, so it is changed only through AggiungiErroreGestionale and PulisciErrori.
        /// </summary>
        public List<ErroreGestionale> ErroriGestionali { get; } = new List<ErroreGestionale>();

        public CDataRowGestionali()
        {
            // The static counter is incremented first and the new value assigned, so the first
            // such row gets Id 1.
            Id = lastId = lastId + 1;
        }
        /// <summary>
        /// Copies the configuration Id so that GetConfigurazioneGestionale can find the
        /// configuration again. Values read from the database start empty and are filled by
        /// CompletaConInfoProvenientiDalDB.
        /// </summary>
        public CDataRowGestionali(CConfigurazioneGestionale pConfig)
        {
            Id = pConfig.Id;
            Descrizione = pConfig.Descrizione;
            CartellaGestionale = pConfig.CartellaGestionale;

            DatiAggiornamento = new CDatiAggiornamento();
            VersioneDB = "";
            VersioneEseguibile = pConfig.VersioneEseguibile?.ToString();
            Database = pConfig.ParametriDB?.Database;
            Server = pConfig.ParametriDB?.Server;
            Porta = pConfig.ParametriDB?.Port;
            CodiceCliente = "";
            VersionePostgreSQL = "";
            Default = pConfig.Default?"Sì":"No";
            this.AssociataAlCentralino = pConfig.AssociatoAlCentralino;

            TipoSoftware = pConfig.TipoSoftware;
            BrandSoftware = pConfig.BrandSoftware;
            // This replaces the instance created above with the configuration's value, which may
            // be null.
            DatiAggiornamento = pConfig.DatiAggiornamento;

            ClienteId = pConfig.ClienteId;
        }

        /// <summary>
        /// Returns "N.D." when there is no configuration, no client id, or no match. The first
        /// license account whose client list contains the id supplies the name. Errors are logged
        /// and yield an empty string.
        /// </summary>
        private string GetRagioneSocialeCliente()
        {
            try
            {
                var ragioneSociale = "N.D.";
                var gestionale = GetConfigurazioneGestionale();

                if (gestionale == null || string.IsNullOrEmpty(gestionale.ClienteId))
                    return ragioneSociale;

                foreach (var license in App.Configurazione.ListaAccountLicenza)
                {
                    var cliente = license.listaClienti.FirstOrDefault(c => c.id == gestionale.ClienteId);
                    if (cliente != null)
                    {
                        return cliente.nome;
                    }
                }
                return ragioneSociale;
            }
            catch (Exception ex)
            {
                App.LogService.LogError($"Errore imprevisto in recupero '{nameof(RagioneSocialeCliente)}' di '{nameof(CDataRowGestionali)}' - '{ex}'", "", null);
                return "";
            }
        }

        /// <summary>
        /// Looks up by Id. GetGestionaleFromRiga instead matches folder and client id, so the two
        /// can differ once the configuration changes.
        /// </summary>
        public CConfigurazioneGestionale GetConfigurazioneGestionale()
        {
            return App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(x => x.Id == this.Id);
        }
        public CConfigurazioneGestionale GetGestionaleFromRiga()
        {
            return App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(g => g.CartellaGestionale == CartellaGestionale && g.ClienteId == ClienteId);
        }

        /// <summary>
        /// Clears the errors, then runs in order: connection parameters, connection test, version,
        /// license, database engine version and the obsolete-engine check. The first failure is
        /// returned with a typed error in datoAggiuntivo, and earlier fields keep the values
        /// already written. The returned error is not added to ErroriGestionali.
        /// ConfigureAwait(false) means the later steps may run off the calling thread.
        /// </summary>
        public async Task<CEsitoOperazione<ErroreGestionale>> CompletaConInfoProvenientiDalDB()
        {
            var esito = new CEsitoOperazione<ErroreGestionale>(DalriNixCommon.EsitoOperazioneEnum.Ok, DalriNixCommon.TipoErroreEnum.NessunErrore, "Operazione completata con successo");
            try
            {
                this.PulisciErrori();

                // Utilizzo gestionale ancora presente nella configurazione
                var gestionale = this.GetGestionaleFromRiga();

                if (gestionale == null)
                {
                    esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ErroreGenerico, DalriNixCommon.TipoErroreEnum.NessunErrore, "Impossibile trovare il gestionale.");
                    esito.datoAggiuntivo = new ErroreGestionaleNonTrovato(esito.descrizione);
                    return esito;
                }
                var risultatoParametriDb = gestionale.GetParametriConnessioneDB();
                if (risultatoParametriDb.Failure)
                {
                    esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ErroreGenerico, DalriNixCommon.TipoErroreEnum.NessunErrore, risultatoParametriDb.GetMessage());
                    esito.datoAggiuntivo = new ErroreDbNonConfigurato(esito.descrizione);
                    return esito;
                }

                var parametriDB = risultatoParametriDb.Data;

                Database = parametriDB?.Database;
                Server = parametriDB?.Server;
                Porta = parametriDB?.Port;

                var risultatoVerificaConnessione = await gestionale.Software.VerificaConnessioneArchivio(gestionale).ConfigureAwait(false);

                if (risultatoVerificaConnessione.Failure)
                {
                    string messaggio = risultatoVerificaConnessione.GetMessage() ?? string.Empty;
                    // A missing archive is recognised only by the database error code appearing in
                    // the message text, compared without regard to case. Every other connection
                    // failure counts as missing version data.
                    if (messaggio.Contains(CDatabase.CODICE_ERRORE_DB_INESISTENTE, StringComparison.OrdinalIgnoreCase))
                    {
                        esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ErroreGenerico, DalriNixCommon.TipoErroreEnum.NessunErrore, $"L'archivio '{parametriDB?.Database}' non esiste.");
                        esito.datoAggiuntivo = new ErroreArchivioNonCreato(messaggio);
                        return esito;
                    }
                    esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ErroreGenerico, DalriNixCommon.TipoErroreEnum.NessunErrore, $"Impossibile connettersi con {parametriDB} ({messaggio})");
                    esito.datoAggiuntivo = new ErroreNoDatiVersioneDB(esito.descrizione);
                    return esito;
                }

                var risultatoVersione = await gestionale.GetDatiVersioneGestionale().ConfigureAwait(false);
                if (risultatoVersione.Failure)
                {
                    esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ErroreGenerico, DalriNixCommon.TipoErroreEnum.NessunErrore, risultatoVersione.GetMessage());
                    esito.datoAggiuntivo = new ErroreNoDatiVersioneDB(esito.descrizione);
                    return esito;
                }
                VersioneDB = risultatoVersione.Data.VersioneAttualeDB.ToString();

                var risultatoLicenza = await gestionale.GetDatiLicenzaGestionale().ConfigureAwait(false);
                if (risultatoLicenza.Failure)
                {
                    esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ErroreGenerico, DalriNixCommon.TipoErroreEnum.NessunErrore, risultatoLicenza.GetMessage());
                    esito.datoAggiuntivo = new ErroreDatiLicenzaNonDisponibili(esito.descrizione);
                    return esito;
                }
                CodiceCliente = risultatoLicenza.Data.CodiceCliente;

                var risultatoMotoreDb = await gestionale.GetVersioneMotoreDB().ConfigureAwait(false);
                if (risultatoMotoreDb.Failure)
                {
                    esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ErroreGenerico, DalriNixCommon.TipoErroreEnum.NessunErrore, risultatoMotoreDb.GetMessage());
                    esito.datoAggiuntivo = new ErroreVersionePostgresNonDisponibile(esito.descrizione);
                    return esito;
                }
                VersionePostgreSQL = risultatoMotoreDb.Data;

                var risultatoMotoreObsoleto = await gestionale.Software.MotoreDbObsoleto(gestionale).ConfigureAwait(false);
                // This step fails when the check's result is not Ok. Its description becomes the
                // ErrorePostgresObsoleto that the MotoreDbObsoleto property looks for once it is
                // added.
                if (!risultatoMotoreObsoleto.IsOk)
                {
                    esito.AssegnaEsito(DalriNixCommon.EsitoOperazioneEnum.ErroreGenerico, DalriNixCommon.TipoErroreEnum.NessunErrore, risultatoMotoreObsoleto.descrizione);
                    esito.datoAggiuntivo = new ErrorePostgresObsoleto(esito.descrizione);
                    return esito;
                }
            }
            catch (Exception ex)
            {
                esito.AssegnaEsitoDaEccezione(ex, "Errore imprevisto durante il caricamento dei dati del gestionale dal db.");
                esito.datoAggiuntivo = new ErroreGenerico($"Errore imprevisto {ex.Message}.");
            }
            return esito;
        }
        /// <summary>
        /// Matches the configuration by folder and client id, then reports whether it is installed.
        /// Exceptions become error results.
        /// </summary>
        public CResult<bool> VerificaInizialeGestionale()
        {
            try
            {
                CConfigurazioneGestionale app = GetGestionaleFromRiga();
                if (app == null)
                    return new CErrorResult<bool>($"Impossibile trovare il gestionale '{Descrizione}'.");

                CResult<bool> risultato = app.VerificaSeInstallato();
                if (risultato.Failure)
                {
                    return new CErrorResult<bool>(risultato.GetMessage());
                }
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return new CErrorResult<bool>($"Errore imprevisto {ex.Message}.");
            }
        }
        public override string ToString()
        {
            // For example: "Demo - archivio:5432 (cartella)".
            return $"{Descrizione} - {Database}:{Porta} ({CartellaGestionale})";
        }
        /// <summary>
        /// Blank messages are skipped and the rest are stripped of special characters. With no
        /// errors the result is an empty string.
        /// </summary>
        public string GetTestoErrori()
        {
            var errori = new List<string>();

            foreach (var err in ErroriGestionali)
            {
                if (!string.IsNullOrWhiteSpace(err.MessaggioUtente))
                    errori.Add(CUtility.TogliCaratteriSpeciali(err.MessaggioUtente));
            }

            return string.Join(Environment.NewLine, errori);
        }

        /// <summary>
        /// A null error is ignored. A duplicate is one with the same code, message and severity.
        /// Passing aggiornaStato as false leaves Stato stale until a later add or PulisciErrori
        /// recomputes it.
        /// </summary>
        public void AggiungiErroreGestionale(ErroreGestionale errore, bool aggiornaStato = true, bool evitaDuplicati = true)
        {
            if (errore == null)
            {
                return;
            }
            if (evitaDuplicati && ErroriGestionali.Any(x => x.Codice == errore.Codice && x.MessaggioUtente == errore.MessaggioUtente && x.Severita == errore.Severita))
            {
                return;
            }

            ErroriGestionali.Add(errore);
            if (aggiornaStato)
                AggiornaStatoDaErroriGestionali();
        }
        private void AggiornaStatoDaErroriGestionali()
        {
            if (ErroriGestionali.Count == 0)
            {
                Stato.esito = DalriNixCommon.EsitoOperazioneEnum.Ok;
                Stato.descrizione = string.Empty;
                return;
            }

            // Picks the highest severity by enum order. Because OrderByDescending is stable, ties
            // go to the error added first.
            var peggiore = ErroriGestionali.OrderByDescending(x => x.Severita).First();

            Stato.esito = peggiore.Severita;
            Stato.descrizione = peggiore.MessaggioUtente;
        }
        /// <summary>
        /// Also resets Stato to Ok with an empty description.
        /// </summary>
        public void PulisciErrori()
        {
            ErroriGestionali.Clear();
            AggiornaStatoDaErroriGestionali();
        }
        /// <summary>
        /// These checks see only errors added to ErroriGestionali, not the result returned by
        /// CompletaConInfoProvenientiDalDB.
        /// </summary>
        public bool HaDatabaseNonConfigurato()
        {
            return ErroriGestionali.Where(x => x is ErroreDbNonConfigurato).Any();
        }
        public bool NonHaDatiVersioneDB()
        {
            return ErroriGestionali.Where(x => x is ErroreNoDatiVersioneDB).Any();
        }
        public bool DbInesistente() => ErroriGestionali.Where(x => x is ErroreArchivioNonCreato).Any();

        /// <summary>
        /// Replaces Stato outright, so any error-derived status is lost until the errors are
        /// recomputed.
        /// </summary>
        public void ImpostaStato(EnumStatoDatiGestionale statoDati, EsitoOperazioneEnum esito = EsitoOperazioneEnum.Ok, string messaggio = "")
        {
            this.StatoDati = statoDati;
            this.Stato = new CEsitoOperazione(esito, DalriNixCommon.TipoErroreEnum.NessunErrore, messaggio);
            OnStatoCambiato();
        }
        public void ImpostaOk()
        {
            PulisciErrori();
            this.ImpostaStato(TLauncher.varie.GestioneAggiornamenti.EnumStatoDatiGestionale.DatiDisponibili, EsitoOperazioneEnum.Ok);
        }

        /// <summary>
        /// A server containing the V-Box address is enough to return true, even in Sky mode.
        /// Otherwise, Sky mode returns false before the account is queried. Outside Sky mode, the
        /// configured database server must exactly match the ip_db of the account's V-Box service.
        /// </summary>
        private bool DeterminaSeVBox()
        {
            try
            {
                if (!string.IsNullOrEmpty(Server) && Server.Contains(CWireGuardManager.IPVBOX))
                {
                    return true;
                }
                if (CContestoApplicazione.ModalitaSky)
                {
                    return false;
                }

                var accountAttivo = App.Configurazione.GestioneUtenti.AccountAttivo;
                var gestionaleAttuale = GetConfigurazioneGestionale();
                if (accountAttivo == null || gestionaleAttuale == null)
                {
                    return false;
                }
                var esitoVBox = accountAttivo.GetServizioVBox(gestionaleAttuale);
                if (!esitoVBox.IsOk)
                {
                    return false;
                }
                var servizioVboxApi = esitoVBox.GetdatoAggiuntivoTipizzato() as CServizioVBOX;
                if (servizioVboxApi == null || gestionaleAttuale.ParametriDB == null)
                {
                    return false;
                }
                return gestionaleAttuale.ParametriDB.Server == servizioVboxApi.ip_db;
            }
            catch (Exception ex)
            {
                App.LogService.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante(nameof(DeterminaSeVBox))} di {nameof(CDataRowGestionali)}", "V-Box", ex);
                return false;
            }
        }
    }
}
