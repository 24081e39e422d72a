/*
 * Sends fiscal-file requests to a remote fiscal API and turns the JSON replies into pipe-delimited
 * text messages. Each public operation builds a fresh REST client, adds the client's license code
 * and password as headers, posts to "fiscali.php" with an "op" parameter naming the operation, and
 * hands the typed result to a converter. The converter writes a 00 line with the fiscal type, a 01
 * status line, then 02/03 detail rows. Before a status request, the local request file is parsed
 * into rows whose fiscal codes go to the server as a JSON list.
 */
using MessaggiTrayGeco.Fiscali;
using Newtonsoft.Json;
using RestSharp;
using TLauncher.API.responses;
using TLauncher.GestioneAccount;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using DalriNixCommon;
using TLauncher.Applicazione.API.moduli.fiscali;

namespace TLauncher.API.moduli.fiscali
{
    /// <summary>
    /// Implements IApiFiscali on top of CApiServer; the public methods share no mutable state, so
    /// each call is independent and needs no set-up order.
    /// </summary>
    public class CApiServerFiscaliDalriNixLab : CApiServer, IApiFiscali
    {
        /// <summary>
        /// The server base URL comes from the current environment in the application configuration;
        /// the three other base arguments are passed as empty strings.
        /// </summary>
        public CApiServerFiscaliDalriNixLab() : base(CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiFiscali, "", "", "")
        {

        }
        /// <summary>
        /// Uploads the fiscal file at pRequest.PercorsoFile, tagging it with the fiscal type and
        /// the source software code, and returns the converted upload outcome.
        /// </summary>
        public async Task<CMessaggioRispostaInvioFileFiscale> InvioFile(CUtenteCliente pUtenteCliente,
                                                                        CMessaggioRichiestaInvioFileFiscale pRequest,
                                                                        EnumTipoSoftware pTipoSoftware,
                                                                        CancellationToken pCancellationToken)
        {
            CApiClientRS apiClient = CreaIstanzaApi();
            apiClient.AddHeader("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
            apiClient.AddHeader("password", pUtenteCliente.cliente.passwordLicenzaGeco);

            // Computed once because the same type code goes both to the server and into the
            // converter's 00 line.
            string tipoFiscale = ConvertiTipoFileFiscaleEnumInStringa(pRequest.Tipo);
            apiClient.AddParameter("op", "invio", ParameterType.GetOrPost);
            apiClient.AddParameter("tipo_fiscale", tipoFiscale, ParameterType.GetOrPost);
            apiClient.AddParameter("sorgente_file", ConvertiTipoSoftware(pTipoSoftware), ParameterType.GetOrPost);

            // The file is sent as a multipart upload together with the parameters added above.
            CRisultatoApi<CResInvioFileFiscale> esito = await apiClient.EseguiApiUploadFile<CResInvioFileFiscale>("fiscali.php", Method.Post, pRequest.PercorsoFile, pCancellationToken);
            // A new converter per call keeps the fiscal type and year used in the text header
            // bound to this request.
            CConvertitoreApi2NamedPipes NamedPipesConverter = new CConvertitoreApi2NamedPipes(tipoFiscale, pRequest.AnnoFiscale);
            return NamedPipesConverter.Converti<CResInvioFileFiscale, CMessaggioRispostaInvioFileFiscale>(esito);
        }

        /// <summary>
        /// Asks the server for the state of earlier submissions: the request file is parsed first,
        /// its rows become a JSON list, and both the list and the file are posted.
        /// </summary>
        public async Task<CMessaggioRispostaStatoFiscali> ChiediStato(CUtenteCliente pUtenteCliente,
                                                                        CMessaggioRichiestaStatoFiscali pRequest,
                                                                        EnumTipoSoftware pTipoSoftware,
                                                                        CancellationToken pCancellationToken)
        {
            CApiClientRS apiClient = CreaIstanzaApi();
            apiClient.AddHeader("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
            apiClient.AddHeader("password", pUtenteCliente.cliente.passwordLicenzaGeco);
            apiClient.AddParameter("op", "stato_invii_precedenti", ParameterType.GetOrPost);
            apiClient.AddParameter("anno", pRequest.AnnoFiscale, ParameterType.GetOrPost);
            string tipoFiscale = ConvertiTipoFileFiscaleEnumInStringa(pRequest.Tipo);

            apiClient.AddParameter("tipo_fiscale", tipoFiscale, ParameterType.GetOrPost);

            // Parsing happens before any network call, so an unreadable or malformed file never
            // reaches the server.
            var esitoFile = LeggiFileRichiestaStato<CRisultatoLetturaFileStato>(pRequest.PercorsoFile, pRequest.Tipo);
            // On a read error only Esito is set; RispostaFormatoTesto keeps whatever default the
            // message type has.
            if (esitoFile.IsErrore)
                return new CMessaggioRispostaStatoFiscali() { Esito = esitoFile };
            CRisultatoLetturaFileStato risultatoFileStato = esitoFile.GetdatoAggiuntivoTipizzato();
            string datoJson = string.Empty;
            // For CU the full rows are sent, e.g. line "A|B|C" becomes
            // {"cf_condominio":"A","cf_fornitore":"B","causale":"C"}; for other types only the
            // condominium codes are sent, e.g. ["A"].
            if (pRequest.Tipo == TipoFileFiscaleEnum.CU)
                datoJson = Newtonsoft.Json.JsonConvert.SerializeObject(risultatoFileStato.Dettagli);
            else
                datoJson = Newtonsoft.Json.JsonConvert.SerializeObject(risultatoFileStato.Dettagli.Select(x => x.cf_condominio).ToList());

            apiClient.AddParameter("lista_valori", datoJson, ParameterType.GetOrPost);
            // Unlike TotaliCU, this uploads the request file as well as the lista_valori
            // parameter.
            CRisultatoApi<CResStato> esito = await apiClient.EseguiApiUploadFile<CResStato>("fiscali.php", Method.Post, pRequest.PercorsoFile, pCancellationToken);

            CConvertitoreApi2NamedPipes NamedPipesConverter = new CConvertitoreApi2NamedPipes(tipoFiscale, pRequest.AnnoFiscale);
            return NamedPipesConverter.Converti<CResStato, CMessaggioRispostaStatoFiscali>(esito);
        }

        /// <summary>
        /// Requests CU totals for one condominium and year; no file is sent.
        /// </summary>
        public async Task<CMessaggioRispostaTotaliCU> TotaliCU(CUtenteCliente pUtenteCliente,
                                                               CMessaggioRichiestaTotaliCU pRequest,
                                                               EnumTipoSoftware pTipoSoftware,
                                                               CancellationToken pCancellationToken)
        {
            CApiClientRS apiClient = CreaIstanzaApi();
            apiClient.AddHeader("cod_cliente", pUtenteCliente.cliente.codiceLicenzaGeco);
            apiClient.AddHeader("password", pUtenteCliente.cliente.passwordLicenzaGeco);
            apiClient.AddParameter("op", "importi_cu", ParameterType.GetOrPost);
            apiClient.AddParameter("anno", pRequest.AnnoFiscale, ParameterType.GetOrPost);
            apiClient.AddParameter("cf", pRequest.CodiceFiscaleCondominio, ParameterType.GetOrPost);

            // A plain parameter request, since there is no file to upload.
            CRisultatoApi<CResTotaliCU> esito = await apiClient.EseguiApiConParametri<CResTotaliCU>("fiscali.php", Method.Post, pCancellationToken);

            // The type is fixed to CU, and the condominium code and name are passed so the
            // converter can echo them in the 02 row.
            CConvertitoreApi2NamedPipes NamedPipesConverter = new CConvertitoreApi2NamedPipes(ConvertiTipoFileFiscaleEnumInStringa(TipoFileFiscaleEnum.CU), pRequest.AnnoFiscale, pRequest.CodiceFiscaleCondominio, pRequest.NomeCondominio);
            return NamedPipesConverter.Converti<CResTotaliCU, CMessaggioRispostaTotaliCU>(esito);
        }


        /// <summary>
        /// Maps the enum to the code the server expects; any value not listed yields
        /// "NON_DEFINITO".
        /// </summary>
        private static string ConvertiTipoFileFiscaleEnumInStringa(TipoFileFiscaleEnum pTipo)
        {
            return pTipo switch
            {
                TipoFileFiscaleEnum.CU => "CU",
                TipoFileFiscaleEnum.CS => "CS",
                TipoFileFiscaleEnum.TR_770 => "770",
                TipoFileFiscaleEnum.CIRCOLARE => "CIR",
                _ => "NON_DEFINITO",
            };
        }
        /// <summary>
        /// Reverse of ConvertiTipoFileFiscaleEnumInStringa for the four known codes, so "770"
        /// round-trips to TR_770; any other string, "NON_DEFINITO" included, becomes NON_DEFINITO.
        /// </summary>
        private static TipoFileFiscaleEnum ConvertiStringaInTipoFileFiscaleEnum(string tipoFiscale)
        {
            return tipoFiscale switch
            {
                "CU" => TipoFileFiscaleEnum.CU,
                "CS" => TipoFileFiscaleEnum.CS,
                "770" => TipoFileFiscaleEnum.TR_770,
                "CIR" => TipoFileFiscaleEnum.CIRCOLARE,
                _ => TipoFileFiscaleEnum.NON_DEFINITO,
            };
        }
        /// <summary>
        /// Single-letter source code for the server; unlisted software types become "ND".
        /// </summary>
        private static string ConvertiTipoSoftware(EnumTipoSoftware pTipo)
        {
            return pTipo switch
            {
                EnumTipoSoftware.Geco => "G",
                EnumTipoSoftware.Caronte => "C",
                _ => "ND"
            };
        }
        /// <summary>
        /// Reads a pipe-delimited request file: the first line carries the fiscal type in its
        /// second field, and every following line is one detail row whose layout depends on
        /// pTipoFileFiscale.
        /// </summary>
        private static CEsitoOperazione<T> LeggiFileRichiestaStato<T>(string pPercorsoFile, TipoFileFiscaleEnum pTipoFileFiscale)
            where T : CRisultatoLetturaFileStato, new()
        {
            // Starts as OK with an empty T already attached, so callers can read datoAggiuntivo on
            // every return path, error ones included.
            var esito = new CEsitoOperazione<T>(EsitoOperazioneEnum.OK, TipoErroreEnum.APPLICATIVO, "Lettura file richiesta stato fiscali");
            T risultato = new T();
            esito.datoAggiuntivo = risultato;
            try
            {
                // Checked before touching the file, so an undefined request type never causes a
                // disk read.
                if (pTipoFileFiscale == TipoFileFiscaleEnum.NON_DEFINITO)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.ERRORE, TipoErroreEnum.APPLICATIVO, "Tipo file fiscale non definito");
                    return esito;
                }
                // ReadAllLines throws on a missing or locked file; the catch below turns that into
                // an error outcome.
                string[] righe = File.ReadAllLines(pPercorsoFile);
                if (righe.Length == 0)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.ERRORE, TipoErroreEnum.APPLICATIVO, "Il file è vuoto.");
                    return esito;
                }
                // Takes the second field, e.g. "H|CU" gives "CU"; a first line without a pipe
                // throws IndexOutOfRangeException, which the catch converts into an error outcome.
                string tipoFiscale = righe[0].Split('|')[1];
                risultato.TipoFileFiscale = ConvertiStringaInTipoFileFiscaleEnum(tipoFiscale);
                if (risultato.TipoFileFiscale == TipoFileFiscaleEnum.NON_DEFINITO)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.ERRORE, TipoErroreEnum.APPLICATIVO, "Non riuscita la conversione dal tipo file fiscale '" + tipoFiscale + "' nel corrispondente enumerato.");
                    return esito;
                }
                risultato.Dettagli = new List<CRigaStatoDettaglio>();
                // Rows are parsed by the requested type, not by the type read from the header; a
                // file holding only the header line returns OK with an empty Dettagli.
                for (int i = 1; i < righe.Length; i++)
                {
                    string[] campi = righe[i].Split('|');
                    // CU rows need at least three fields, so "A|B" fails; CS and 770 rows keep
                    // only the first field, and because Split always returns at least one element,
                    // any such row is accepted, even a blank one. CIRCOLARE and any other type
                    // fall to the else branch on the first data row.
                    if (pTipoFileFiscale == TipoFileFiscaleEnum.CU && campi.Length >= 3)
                        risultato.Dettagli.Add(new CRigaStatoDettaglio() { cf_condominio = campi[0], cf_fornitore = campi[1], causale = campi[2] });
                    else if (pTipoFileFiscale == TipoFileFiscaleEnum.CS && campi.Length >= 1)
                        risultato.Dettagli.Add(new CRigaStatoDettaglio() { cf_condominio = campi[0], cf_fornitore = string.Empty, causale = string.Empty });
                    else if (pTipoFileFiscale == TipoFileFiscaleEnum.TR_770 && campi.Length >= 1)
                        risultato.Dettagli.Add(new CRigaStatoDettaglio() { cf_condominio = campi[0], cf_fornitore = string.Empty, causale = string.Empty });
                    else
                    {
                        // The reported row number is 1-based and counts the header, so the first
                        // data row is reported as row 2; parsing stops at the first bad row.
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, TipoErroreEnum.APPLICATIVO, $"Formato non valido alla riga {i + 1}."), true);
                        return esito;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from file access or splitting, is recorded on the same outcome
                // object, which is then returned.
                esito.AssegnaEsitoDaEccezione(ex);
            }
            return esito;
        }
        /// <summary>
        /// Parsed content of a request file; Dettagli defaults to an empty list and is replaced by
        /// a fresh list once the header is valid.
        /// </summary>
        private class CRisultatoLetturaFileStato
        {
            public TipoFileFiscaleEnum TipoFileFiscale { get; set; }
            public List<CRigaStatoDettaglio> Dettagli { get; set; } = [];
        }
        /// <summary>
        /// One parsed request-file row; for CS and 770 only cf_condominio is filled, the other two
        /// fields stay empty.
        /// </summary>
        private class CRigaStatoDettaglio
        {
            public string cf_condominio { get; set; } = string.Empty;
            public string cf_fornitore { get; set; } = string.Empty;
            public string causale { get; set; } = string.Empty;
        }
        /// <summary>
        /// Every level of the server reply, nested ones included, carries its own numeric error
        /// code and message text.
        /// </summary>
        private abstract class CResFiscaliBase : CResponseApiBase
        {
            public int error { get; set; }
            public string contents { get; set; }
        }

        /// <summary>
        /// Upload reply: a list of condominiums, each holding a list of subjects with their own
        /// error and contents.
        /// </summary>
        private class CResInvioFileFiscale : CResFiscaliBase
        {
            public List<CResInvioFileCondominio> dati { get; set; }
        }
        /// <summary>
        /// Inherits error and contents, but the converter reads only cf and soggetti at this level.
        /// </summary>
        private class CResInvioFileCondominio : CResFiscaliBase
        {
            public string cf { get; set; }
            public List<CResInvioFileSoggetto> soggetti { get; set; }
        }
        private class CResInvioFileSoggetto : CResFiscaliBase
        {
            public string cf_soggetto { get; set; }
        }

        /// <summary>
        /// One condominium in the state reply; lista_dettagli defaults to an empty list, so the
        /// converter can iterate it directly.
        /// </summary>
        private class CDettaglioStatoTestata
        {
            public string codice_fiscale_condominio { get; set; } = string.Empty;
            public List<CDettaglioStato> lista_dettagli { get; set; } = new List<CDettaglioStato>();
        }

        private class CDettaglioStato
        {
            public string protocollo { get; set; }
            public string progressivo { get; set; }
            public string cf_fornitore { get; set; }
            public string causale { get; set; }
            public string idtipocomunicazione { get; set; }
            public string data_ricevuta { get; set; }
            public string esito { get; set; }
            public string ricevuta_errore { get; set; }
        }

        /// <summary>
        /// State reply; dati defaults to an empty list.
        /// </summary>
        private class CResStato : CResFiscaliBase
        {
            public List<CDettaglioStatoTestata> dati { get; set; } = new List<CDettaglioStatoTestata>();
        }

        /// <summary>
        /// Totals reply; dati may be null, which the converter handles with an all-zero row.
        /// </summary>
        private class CResTotaliCU : CResFiscaliBase
        {
            public CDatiTotaliCU dati { get; set; }
        }
        private class CDatiTotaliCU
        {
            public double importo_ra { get; set; }
            public double importo_lordo { get; set; }
            public double importo_convenzione { get; set; }
            public double importo_non_soggetto_ra { get; set; }
            public double importo_imponibile { get; set; }
            /// <summary>
            /// Nullable and checked for null and empty before the per-recipient 03 rows are
            /// written.
            /// </summary>
            public List<CDatiTotaliCUPerPercipiente>? ra_percipienti { get; set; }
        }
        private class CDatiTotaliCUPerPercipiente
        {
            public string cf { get; set; }
            public double importo_ra { get; set; }
        }
        /// <summary>
        /// Turns a CRisultatoApi of a known response type into the matching text message; the
        /// fields set in the constructor supply the 00-line type and the extra columns of the
        /// totals row.
        /// </summary>
        private class CConvertitoreApi2NamedPipes
        {
            /// <summary>
            /// Only written to the totals 02 row; not used by the other conversions.
            /// </summary>
            private int _annoFiscale = 0;
            /// <summary>
            /// Field separator and line terminator that define the text format; embedded line
            /// breaks in values are replaced so they cannot be confused with the terminator.
            /// </summary>
            private readonly string _separatore = "|";
            private readonly string _terminatore = Environment.NewLine;
            /// <summary>
            /// Status codes written as the second field of the 01 line: -1 not processed, 0 no
            /// error, 5 partial success, 20 local processing error.
            /// </summary>
            private readonly string errCode_riga01_Non_Elaborato = "-1";
            private readonly string errCode_riga01_Nessun_errore = "0";
            private readonly string errCode_riga01_Ok_Parziale = "5";
            private readonly string errCode_riga01_Errore_elaborazione = "20";
            private string _testo = string.Empty;
            private string _tipoFiscale = string.Empty;
            private string _cfCondominio = string.Empty;
            private string _nomeCondominio = string.Empty;
            /// <summary>
            /// nomeCondominio defaults to null; ConcatenaConSeparatore writes a null value as an
            /// empty field.
            /// </summary>
            public CConvertitoreApi2NamedPipes(string pTipoFiscale, int pAnnoFiscale, string cfCondominio = "", string nomeCondominio = null)
            {
                _testo = string.Empty;
                _annoFiscale = pAnnoFiscale;
                _tipoFiscale = pTipoFiscale;
                _cfCondominio = cfCondominio;
                _nomeCondominio = nomeCondominio;
            }
            private string AggiungiTesto(string pTestoDaAggiungere)
            {
                _testo = _testo + pTestoDaAggiungere;
                return _testo;
            }
            /// <summary>
            /// Joins values with "|" after neutralising line breaks, then appends one terminator;
            /// e.g. ("01","5","a\nb") gives "01|5|a#*#b" followed by a newline, and a null value
            /// becomes an empty field.
            /// </summary>
            private string ConcatenaConSeparatore(params string[] values)
            {
                if (values == null || values.Length == 0)
                    return string.Empty;

                string testo = string.Empty;
                foreach (var value in values)
                {
                    testo += SostituisciACapoConCodiceSpeciale(value ?? string.Empty) + _separatore;
                }
                // Drops the separator added after the last value; safe because the array is known
                // to be non-empty here.
                testo = testo.Substring(0, testo.Length - _separatore.Length);
                testo += _terminatore;
                return testo;
            }
            /// <summary>
            /// Null and empty both return an empty string.
            /// </summary>
            private static string SostituisciACapoConCodiceSpeciale(string pTesto)
            {
                if (string.IsNullOrEmpty(pTesto))
                    return string.Empty;
                // Environment.NewLine is replaced first, so on Windows a CRLF pair becomes a
                // single "#*#" rather than two; lone LF or CR characters are then replaced one by
                // one.
                return pTesto.Replace(Environment.NewLine, "#*#").Replace("\n", "#*#").Replace("\r", "#*#");
            }
            /// <summary>
            /// Used when the call itself failed or returned no body: the API outcome is copied, and
            /// the text is one message line with no 00 or 01 lines, its trailing terminator turned
            /// into "#*#".
            /// </summary>
            private void AssegnaErroreEsecuzioneApi<TApiResponse, TNamedPipesResponse>(CRisultatoApi<TApiResponse> esitoApi, TNamedPipesResponse risultato)
                where TApiResponse : CResponseApiBase, new()
                where TNamedPipesResponse : CMessaggioRispostaFiscaleBase, new()
            {
                risultato.Esito = esitoApi.Esito;
                string msgRes = "Errore connessione: " + esitoApi.Esito.descrizione + ")" + _terminatore;
                string msgConvertito = SostituisciACapoConCodiceSpeciale(msgRes);
                risultato.RispostaFormatoTesto = msgConvertito;
            }
            /// <summary>
            /// Resets the accumulated text, then dispatches on the exact runtime type of
            /// TApiResponse; the caller must pair it with the matching message type, e.g. CResStato
            /// with CMessaggioRispostaStatoFiscali, or the cast yields null.
            /// </summary>
            public TNamedPipesResponse Converti<TApiResponse, TNamedPipesResponse>(CRisultatoApi<TApiResponse> esitoApi, object parametriExtra = null)
                where TApiResponse : CResponseApiBase, new()
                where TNamedPipesResponse : CMessaggioRispostaFiscaleBase, new()
            {
                _testo = string.Empty;
                if (typeof(TApiResponse) == typeof(CResInvioFileFiscale))
                    return ConvertiInvioFile(esitoApi as CRisultatoApi<CResInvioFileFiscale>) as TNamedPipesResponse;
                if (typeof(TApiResponse) == typeof(CResStato))
                    return ConvertiStato(esitoApi as CRisultatoApi<CResStato>) as TNamedPipesResponse;
                if (typeof(TApiResponse) == typeof(CResTotaliCU))
                    return ConvertiTotaliCU(esitoApi as CRisultatoApi<CResTotaliCU>) as TNamedPipesResponse;

                // Reached only for response types with no converter, giving an application error
                // and a 01 line with code 20.
                var risultato = new CMessaggioRispostaFiscaleBase();
                risultato.Esito.AssegnaEsito(EsitoOperazioneEnum.ERRORE, TipoErroreEnum.APPLICATIVO, "Tipo di risposta API non supportato.");
                risultato.RispostaFormatoTesto = ConcatenaConSeparatore("00", _tipoFiscale);
                risultato.RispostaFormatoTesto = ConcatenaConSeparatore("01", errCode_riga01_Errore_elaborazione, risultato.Esito.descrizione);
                return risultato as TNamedPipesResponse;
            }
            /// <summary>
            /// Builds the upload message: 00 line, 01 status from the top-level error code, then
            /// one 02 row per subject of each condominium.
            /// </summary>
            private CMessaggioRispostaInvioFileFiscale ConvertiInvioFile(CRisultatoApi<CResInvioFileFiscale> esitoApi)
            {
                var risultato = new CMessaggioRispostaInvioFileFiscale();
                try
                {
                    string msgRes = string.Empty;
                    //errore imprevisto chiamata API
                    if (esitoApi.Esito.IsErrore)
                    {
                        AssegnaErroreEsecuzioneApi(esitoApi, risultato);
                        return risultato;
                    }
                    // A successful call can still carry no parsed body; that case is reported like
                    // a connection error.
                    var resApi = esitoApi.GetRispostaAPISingola();
                    if (resApi == null)
                    {
                        AssegnaErroreEsecuzioneApi(esitoApi, risultato);
                        return risultato;
                    }

                    // The 00 line always comes first, e.g. "00|CU".
                    msgRes += ConcatenaConSeparatore("00", _tipoFiscale);
                    // Mapping: 0 becomes 0, 2 or 3 become 5 (partial) with the server text, and 1
                    // or any other value becomes -1 with the server text.
                    if (resApi.error == 0)
                        msgRes += ConcatenaConSeparatore("01", errCode_riga01_Nessun_errore);
                    else if (resApi.error == 1)
                        msgRes += ConcatenaConSeparatore("01", errCode_riga01_Non_Elaborato, resApi.contents);
                    else if (resApi.error == 2 || resApi.error == 3)
                        msgRes += ConcatenaConSeparatore("01", errCode_riga01_Ok_Parziale, resApi.contents);
                    else
                        msgRes += ConcatenaConSeparatore("01", errCode_riga01_Non_Elaborato, resApi.contents);

                    // Condominiums with a null or empty subject list produce no 02 row.
                    if (resApi.dati != null && resApi.dati.Count > 0)
                    {
                        foreach (var c in resApi.dati)
                        {
                            if (c.soggetti != null && c.soggetti.Count > 0)
                            {
                                foreach (var d in c.soggetti)
                                {
                                    // Each row carries the condominium code, subject code, the
                                    // subject's own error number and message, e.g.
                                    // "02|A|B|1|text".
                                    msgRes += ConcatenaConSeparatore("02", c.cf, d.cf_soggetto, d.error.ToString(), d.contents); ;
                                }
                            }
                        }
                    }
                    risultato.RispostaFormatoTesto = msgRes;
                }
                catch (Exception ex)
                {
                    // Any exception discards the partial text and leaves only the 00 line plus a
                    // 01 line with code 20 and the exception description.
                    risultato.Esito.AssegnaEsitoDaEccezione(ex);
                    string msgRes = ConcatenaConSeparatore("00", _tipoFiscale);
                    msgRes += ConcatenaConSeparatore("01", errCode_riga01_Errore_elaborazione, risultato.Esito.descrizione);
                    risultato.RispostaFormatoTesto = msgRes;
                }
                return risultato;
            }

            /// <summary>
            /// Builds the state message; the layout of the 02 rows depends on the fiscal type given
            /// to the constructor.
            /// </summary>
            private CMessaggioRispostaStatoFiscali ConvertiStato(CRisultatoApi<CResStato> esitoApi)
            {
                var risultato = new CMessaggioRispostaStatoFiscali();
                try
                {
                    string msgRes = string.Empty;
                    //errore imprevisto chiamata API
                    if (esitoApi.Esito.IsErrore)
                    {
                        AssegnaErroreEsecuzioneApi(esitoApi, risultato);
                        return risultato;
                    }
                    var resApi = esitoApi.GetRispostaAPISingola();
                    if (resApi == null)
                    {
                        AssegnaErroreEsecuzioneApi(esitoApi, risultato);
                        return risultato;
                    }

                    msgRes += ConcatenaConSeparatore("00", _tipoFiscale);
                    // Only error values 0 and 1 produce a 01 line; for any other value the 02 rows
                    // follow the 00 line directly.
                    if (resApi.error == 0)
                        msgRes += ConcatenaConSeparatore("01", errCode_riga01_Nessun_errore);
                    else if (resApi.error == 1)
                        msgRes += ConcatenaConSeparatore("01", errCode_riga01_Non_Elaborato, resApi.contents);

                    // One 02 row per detail of each condominium, in server order.
                    if (resApi.dati != null && resApi.dati.Count > 0)
                    {
                        foreach (var c in resApi.dati)
                        {
                            foreach (var d in c.lista_dettagli)
                            {
                                // CU rows have 10 fields including progressivo, supplier and
                                // causale; CS and 770 rows have 7; any other type, such as CIR,
                                // writes no detail rows.
                                if (_tipoFiscale == "CU")
                                    msgRes += ConcatenaConSeparatore("02", c.codice_fiscale_condominio, d.protocollo, d.progressivo, d.cf_fornitore, d.causale, d.idtipocomunicazione, d.data_ricevuta, d.esito, d.ricevuta_errore);
                                else if (_tipoFiscale == "CS" || _tipoFiscale == "770")
                                    msgRes += ConcatenaConSeparatore("02", c.codice_fiscale_condominio, d.protocollo, d.idtipocomunicazione, d.data_ricevuta, d.esito, d.ricevuta_errore);
                            }
                        }
                    }
                    risultato.RispostaFormatoTesto = msgRes;
                }
                catch (Exception ex)
                {
                    risultato.Esito.AssegnaEsitoDaEccezione(ex);
                    string msgRes = ConcatenaConSeparatore("00", _tipoFiscale);
                    msgRes += ConcatenaConSeparatore("01", errCode_riga01_Errore_elaborazione, risultato.Esito.descrizione);
                    risultato.RispostaFormatoTesto = msgRes;
                }
                return risultato;
            }
            /// <summary>
            /// Builds the totals message: 00 and 01 lines, one 02 row with the condominium and
            /// amounts, then one 03 row per recipient.
            /// </summary>
            private CMessaggioRispostaTotaliCU ConvertiTotaliCU(CRisultatoApi<CResTotaliCU> esitoApi)
            {
                var risultato = new CMessaggioRispostaTotaliCU();
                try
                {
                    string msgRes = string.Empty;
                    //errore imprevisto chiamata API
                    if (esitoApi.Esito.IsErrore)
                    {
                        AssegnaErroreEsecuzioneApi(esitoApi, risultato);
                        return risultato;
                    }
                    var resApi = esitoApi.GetRispostaAPISingola();
                    if (resApi == null)
                    {
                        AssegnaErroreEsecuzioneApi(esitoApi, risultato);
                        return risultato;
                    }
                    msgRes += ConcatenaConSeparatore("00", _tipoFiscale);
                    if (resApi.error == 0)
                        msgRes += ConcatenaConSeparatore("01", errCode_riga01_Nessun_errore);
                    else if (resApi.error == 1)
                        msgRes += ConcatenaConSeparatore("01", errCode_riga01_Non_Elaborato, resApi.contents);

                    // Amounts use two decimals with a dot separator whatever the current culture,
                    // e.g. 1234.5 formats as "1234,50" under a comma culture and is written
                    // "1234.50"; format F adds no group separators.
                    if (resApi.dati != null)
                    {
                        // The condominium code, name and year come from the constructor, not from
                        // the server reply.
                        msgRes += ConcatenaConSeparatore("02",
                                                         _cfCondominio,
                                                         _nomeCondominio,
                                                         _annoFiscale.ToString(),
                                                         resApi.dati.importo_ra.ToString("F2").Replace(',', '.'),
                                                         resApi.dati.importo_lordo.ToString("F2").Replace(',', '.'),
                                                         resApi.dati.importo_convenzione.ToString("F2").Replace(',', '.'),
                                                         resApi.dati.importo_non_soggetto_ra.ToString("F2").Replace(',', '.'),
                                                         resApi.dati.importo_imponibile.ToString("F2").Replace(',', '.'));
                        if (resApi.dati.ra_percipienti != null && resApi.dati.ra_percipienti.Count > 0)
                        {
                            foreach (var c in resApi.dati.ra_percipienti)
                            {
                                msgRes += ConcatenaConSeparatore("03", c.cf, c.importo_ra.ToString("F2").Replace(',', '.'));
                            }
                        }
                    }
                    else
                    {
                        // Without data the row keeps the same nine-field layout, with plain "0"
                        // amounts instead of "0.00".
                        msgRes += ConcatenaConSeparatore("02",
                                                        _cfCondominio,
                                                        _nomeCondominio,
                                                        _annoFiscale.ToString(),
                                                        "0",
                                                        "0",
                                                        "0",
                                                        "0",
                                                        "0");
                    }
                    risultato.RispostaFormatoTesto = msgRes;
                }
                catch (Exception ex)
                {
                    // As in the other conversions, an exception replaces any partial text with the
                    // 00 line and a 01 line carrying code 20.
                    risultato.Esito.AssegnaEsitoDaEccezione(ex);
                    string msgRes = ConcatenaConSeparatore("00", _tipoFiscale);
                    msgRes += ConcatenaConSeparatore("01", errCode_riga01_Errore_elaborazione, risultato.Esito.descrizione);
                    risultato.RispostaFormatoTesto = msgRes;
                }
                return risultato;
            }
        }

    }
}
