using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using DalriNixCommon;
using DalriVex.risposte;
using MessaggiTrayGeco;
using MessaggiTrayGeco.Fiscali;
using MessaggiTrayGeco.GestioneBackup;
using MessaggiTrayGeco.Privacy;
using MessaggiTrayGeco.Varie;
using NorriNo;
using TLauncher.Comunicazioni;
using TLauncher.Configurazione;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// The launcher's pipe server (CGestoreComunicazioni) and its links pipe, on pipes of their own, answering a
    /// CNamedPipesClient of this process through the REST clients and the stand-in server of stubs/servers
    /// (http://127.0.0.1:5080/, started here when nothing answers there). The settings are made in memory: a
    /// DalriNixLab account with the stand-in's customers 100231 and 100232, a GecoMax of customer 100231 whose
    /// licence is among the ones saved in the settings (the stand-in grants none), and one of customer 100232
    /// without a licence; this process is the running gestionale of the first.
    /// </summary>
    public sealed class ContestoPipeDiProva : IDisposable
    {
        /// <summary>
        /// All service URLs of the environment built in the constructor use this address.
        /// </summary>
        public const string Url = "http://127.0.0.1:5080/";
        /// <summary>
        /// Chiedi sends this code and PasswordLicenza with every request that sets no credentials
        /// of its own. The code is also the licensed customer's id.
        /// </summary>
        public const string CodiceLicenza = "100231";
        public const string PasswordLicenza = "K7F2Q9M4";

        /// <summary>
        /// Each pipe name carries a new Guid, so the server never meets a pipe left by another run
        /// or process.
        /// </summary>
        public string NomePipe { get; } = "TLauncherTest_" + Guid.NewGuid().ToString("N");
        public string NomePipeLinks { get; } = "TLauncherTestLinks_" + Guid.NewGuid().ToString("N");
        public string Cartella { get; } = Path.Combine(Path.GetTempPath(), "tlauncher_pipe_" + Guid.NewGuid().ToString("N"));
        public CContestoApplicazione App { get; }
        public CGestoreComunicazioni Gestore { get; }
        public CConfigurazioneGestionale Gestionale { get; }
        public CConfigurazioneGestionale GestionaleSenzaLicenza { get; }
        public CIstanzaGestionale Istanza { get; }

        private readonly string _runSh;
        /// <summary>
        /// True only when this fixture started the server, so Dispose stops only a server it
        /// started itself.
        /// </summary>
        private readonly bool _serverAvviatoQui;
        /// <summary>
        /// The environment, the active login and the communications module found in the shared
        /// context are kept here for Dispose to put back.
        /// </summary>
        private readonly CAmbiente _ambientePrecedente;
        private readonly string _loginPrecedente;
        private readonly CGestoreComunicazioni _moduloPrecedente;
        private readonly CUtente _account;

        public ContestoPipeDiProva()
        {
            Directory.CreateDirectory(Cartella);
            _runSh = Path.Combine(RadiceRepository.Trova(), "stubs", "servers", "run.sh");
            if (!ServerRisponde())
            {
                // The script must exit with 0 within Esegui's wait; a timeout returns -1 and also
                // fails here.
                Assert.True(Esegui("bash", $"\"{_runSh}\"") == 0, "avvio del server sostitutivo non riuscito");
                _serverAvviatoQui = true;
            }

            // The context is one per process, shared with the other test classes: what is added here is taken away in Dispose.
            if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "tlauncher-test-" + Guid.NewGuid().ToString("N")));
            // Same set-up as ContestoDiProva.Assicura: the shared context is reused when it
            // exists.
            App = CContestoApplicazione.GetInstance() ?? CContestoApplicazione.Crea(new COpzioniDiAvvio());
            ContestoDiProva.AssicuraTema();
            // If loading leaves Configurazione null, an empty CConfigurazione is set through
            // reflection, so the tests run on in-memory settings alone.
            if (App.Configurazione == null) App.CaricaConfigurazione();
            if (App.Configurazione == null)
                typeof(CContestoApplicazione).GetProperty(nameof(CContestoApplicazione.Configurazione)).SetValue(App, new CConfigurazione());
            var configurazione = App.Configurazione;
            // ??= adds a user manager only when the settings have none.
            configurazione.GestioneUtenti ??= new CGestioneUtenti();
            if (configurazione.TemaDistributore == null)
            {
                // No distributor's theme beside the test runner: the DalriNixLab one, as tema.json would give it.
                configurazione.TemaDistributore = new CTemaDistributore { Brand = EnumBrandSoftware.DalriNixLab };
                CGestoreTipiSoftware.Inizializza();
            }
            // Whichever path was taken, the settings must end up with the brand that the test
            // configurations use.
            Assert.Equal(EnumBrandSoftware.DalriNixLab, configurazione.TemaDistributore.Brand);
            _ambientePrecedente = configurazione.Ambiente;
            // The old environment object is kept aside rather than changed, so Dispose restores it
            // by reference.
            configurazione.Ambiente = new CAmbiente
            {
                UrlServerApiCrm = Url, UrlOAuth = Url, UrlServerApiAggiornamenti = Url, UrlServerApiDurc = Url,
                UrlServerApiFatturazione = Url, UrlServerApiFiscali = Url, UrlServerApiPagoPA = Url, UrlDownloadInstallazioni = Url,
            };
            // The login active before, which may be null, is set back in Dispose.
            _loginPrecedente = configurazione.GestioneUtenti.AccountAttivo?.Login;
            _moduloPrecedente = App.ModuloComunicazioni;

            var cliente = new CCliente { id = CodiceLicenza, nome = "Studio Amministrazioni Rossi S.r.l.", codiceLicenzaGeco = CodiceLicenza, passwordLicenzaGeco = PasswordLicenza };
            var clienteSenzaLicenza = new CCliente { id = "100232", nome = "Rossi Condomini di Mario Rossi", codiceLicenzaGeco = "100232", passwordLicenzaGeco = "T3ZP8W1C" };
            var account = new CUtente { id = "1", Login = "mario.rossi@studiorossi.example", listaClienti = { cliente, clienteSenzaLicenza } };
            _account = account;
            configurazione.ListaAccountLicenza.Add(account);
            configurazione.GestioneUtenti.SetLoginAccountAttivo(account.Login);

            Gestionale = NuovoGestionale("GecoMax di prova", cliente.id, "G100231");
            GestionaleSenzaLicenza = NuovoGestionale("GecoMax senza licenza", clienteSenzaLicenza.id, "G100232");
            // Only the first configuration gets an active licence for its LicenzaId and product
            // code. It runs from a year before today to a year after, so it is valid on whatever
            // day the tests run, while the second customer gets none.
            cliente.licenzeServizi.licenze_gestionali.Add(new CServizioGestionale
            {
                codice_crm = Gestionale.LicenzaId, codice_servizio = Gestionale.Software.GetCodiceProdottoCrm(), attivo = true,
                data_attivazione = DateTime.Today.AddYears(-1), data_scadenza = DateTime.Today.AddYears(1),
            });

            // Registers this process, by its id, as a running instance of the licensed
            // configuration; the unlicensed test points its ConfigId elsewhere and back.
            Istanza = new CIstanzaGestionale { ProcessID = Process.GetCurrentProcess().Id, ConfigId = Gestionale.Id };
            App.AggiungiAGestionaliInEsecuzione(Istanza);

            Gestore = new CGestoreComunicazioni();
            // The new manager is set as the context's module before the pipes start, and the old
            // one is kept for Dispose.
            typeof(CContestoApplicazione).GetProperty(nameof(CContestoApplicazione.ModuloComunicazioni)).SetValue(App, Gestore);
            // Starts the server on the main pipe and on the links pipe. A failed start fails the
            // fixture, and so every test of the collection.
            var avvio = Gestore.StartMessaging(NomePipe, NomePipeLinks);
            Assert.True(avvio.Success, avvio.GetMessage());
        }

        /// <summary>
        /// Each configuration gets its own folder under Cartella, named after its licence id, and
        /// is added to the shared list that Dispose cleans.
        /// </summary>
        private CConfigurazioneGestionale NuovoGestionale(string pDescrizione, string pClienteId, string pLicenzaId)
        {
            string cartella = Path.Combine(Cartella, pLicenzaId);
            Directory.CreateDirectory(cartella);
            var gestionale = new CConfigurazioneGestionale
            {
                Descrizione = pDescrizione, TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab,
                CartellaGestionale = cartella, ClienteId = pClienteId, LicenzaId = pLicenzaId,
            };
            App.Configurazione.ListaConfigurazioniGestionali.Add(gestionale);
            return gestionale;
        }

        public static bool ServerRisponde()
        {
            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync("127.0.0.1", 5080).Wait(2000) && client.Connected;
            }
            catch (Exception) { return false; }
        }

        private static int Esegui(string pProgramma, string pArgomenti)
        {
            using var processo = Process.Start(new ProcessStartInfo(pProgramma, pArgomenti) { UseShellExecute = false });
            // Waits up to 300000 ms, five minutes, and returns -1 instead of an exit code on
            // timeout.
            return processo.WaitForExit(300000) ? processo.ExitCode : -1;
        }

        public void Dispose()
        {
            // The pipe servers close first; then every item added to the shared settings is
            // removed and the saved values restored, undoing the set-up.
            Gestore.NamedPipesServer?.Dispose();
            Gestore.NamedPipesServerLinks?.Dispose();
            var configurazione = App.Configurazione;
            App.GetIstanzeGestionaliInEsecuzione().Remove(Istanza);
            configurazione.ListaConfigurazioniGestionali.Remove(Gestionale);
            configurazione.ListaConfigurazioniGestionali.Remove(GestionaleSenzaLicenza);
            configurazione.ListaAccountLicenza.Remove(_account);
            configurazione.GestioneUtenti.SetLoginAccountAttivo(_loginPrecedente);
            configurazione.Ambiente = _ambientePrecedente;
            typeof(CContestoApplicazione).GetProperty(nameof(CContestoApplicazione.ModuloComunicazioni)).SetValue(App, _moduloPrecedente);
            // run.sh is called with --stop only when this fixture started the server.
            if (_serverAvviatoQui) Esegui("bash", $"\"{_runSh}\" --stop");
            try { Directory.Delete(Cartella, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Both fixtures are created once for the collection and shared by its tests; the role script
    /// still runs at most once per process.
    /// </summary>
    [CollectionDefinition("Pipe del launcher")]
    public class CollezionePipe : ICollectionFixture<ContestoPipeDiProva>, ICollectionFixture<PostgresDiProva> { }

    [Collection("Pipe del launcher")]
    public class ComunicazioniTests : IAsyncLifetime
    {
        private readonly ContestoPipeDiProva _contesto;
        private readonly PostgresDiProva _pg;
        /// <summary>
        /// Replaced for each test, since xUnit builds a new class instance per test.
        /// </summary>
        private CNamedPipesClient _client;

        public ComunicazioniTests(ContestoPipeDiProva pContesto, PostgresDiProva pPg)
        {
            _contesto = pContesto;
            _pg = pPg;
        }

        /// <summary>
        /// Each test connects a new client with a new Guid to the main pipe, so a failed connection
        /// fails the test before its body runs.
        /// </summary>
        public async Task InitializeAsync()
        {
            _client = new CNamedPipesClient(_contesto.NomePipe, Guid.NewGuid());
            var connessione = await _client.Connetti();
            Assert.True(connessione.IsOk, connessione.descrizione);
        }

        /// <summary>
        /// Disconnects after each test, so tests never share a connection.
        /// </summary>
        public async Task DisposeAsync() => await _client.Disconnetti();

        /// <summary>A request with the licence code and password of customer 100231, and its typed reply.</summary>
        private async Task<CEsitoOperazione<T>> Chiedi<T>(CMessaggioNamedPipesBase pRichiesta) where T : CMessaggioNamedPipesBase
        {
            // ??= keeps credentials the request already has, which lets tests send a wrong
            // password or another customer's code.
            pRichiesta.Utente ??= ContestoPipeDiProva.CodiceLicenza;
            pRichiesta.Password ??= ContestoPipeDiProva.PasswordLicenza;
            return await _client.InviaMessaggioEAttendiRisposta<T>(pRichiesta, 60);
        }

        /// <summary>
        /// Fails the test with the outcome's description when it is not Ok; otherwise it returns
        /// the typed reply.
        /// </summary>
        private static T Ok<T>(CEsitoOperazione<T> pEsito)
        {
            Assert.True(pEsito.IsOk, pEsito.descrizione);
            return pEsito.GetdatoAggiuntivoTipizzato();
        }

        [Fact]
        public async Task Test_e_licenza_locale_rispondono_servizi_licenza_rifiutati_dal_crm()
        {
            // The ping reply's own outcome must also be Ok.
            Assert.Equal(EsitoOperazioneEnum.Ok, Ok(await Chiedi<CMsgResTest>(new CMsgRicTest())).Esito.esito);

            // The reply must carry the code and company name of the customer set up in the
            // fixture.
            var licenza = Ok(await Chiedi<CMessaggioDatiLicenza>(new CMessaggioDatiLicenza()));
            Assert.Equal(ContestoPipeDiProva.CodiceLicenza, licenza.CodiceLicenza);
            Assert.Equal("Studio Amministrazioni Rossi S.r.l.", licenza.RagioneSociale);

            // The stand-in's licence endpoints always refuse: the reply is the error.
            var servizi = await Chiedi<CMessaggioRispostaInfoServizi>(new CMessaggioRichiestaInfoServizi { servizi = true, condomini = true });
            // The outcome itself is the error, with a description beginning with "Licenza
            // rifiutata".
            Assert.False(servizi.IsOk);
            Assert.StartsWith("Licenza rifiutata", servizi.descrizione);
        }

        [Fact]
        public async Task Crm_listino_avvisi_e_cf_errati()
        {
            // Each reply is checked only by the beginning of its text content.
            Assert.StartsWith("00|OK", Ok(await Chiedi<CMessaggioRispostaListino>(new CMessaggioRichiestaListino())).ContenutoRisposta);
            var avvisi = Ok(await Chiedi<CMessaggioRispostaElencoSw>(new CMessaggioRichiestaElencoSw { DataDal = DateTime.Today.AddYears(-5) }));
            Assert.StartsWith("OK", avvisi.ContenutoRisposta);
            Assert.StartsWith("CF Corretto;CF Errato;Errore", Ok(await Chiedi<CMessaggioInvioCfErrati>(new CMessaggioRichiestaCfErrati())).DatiCfErrati);
        }

        [Fact]
        public async Task Condomini_e_anagrafica_caronte_del_cliente()
        {
            // Every condominium returned must have a tax code.
            var condomini = Ok(await Chiedi<CMessaggioRispostaGetCondomini>(new CMessaggioRichiestaGetCondomini { codice_licenza = ContestoPipeDiProva.CodiceLicenza }));
            Assert.NotNull(condomini.condomini);
            Assert.NotEmpty(condomini.condomini);
            Assert.All(condomini.condomini, c => Assert.False(string.IsNullOrEmpty(c.codice_fiscale)));

            // The company name must match the customer set up in the fixture.
            var anagrafica = Ok(await Chiedi<CMessaggioRispostaAnaCliCaronte>(new CMessaggioRichiestaAnaCliCaronte { codice = ContestoPipeDiProva.CodiceLicenza, password = ContestoPipeDiProva.PasswordLicenza }));
            Assert.Equal("Studio Amministrazioni Rossi S.r.l.", anagrafica.Anagrafica.ragione_sociale);
        }

        [Fact]
        public async Task Fatture_durc_e_privacy()
        {
            // Invoices from ten years back are requested, and the reply text must begin with "00".
            var fatture = Ok(await Chiedi<CMessaggioRispostaElencoFatture>(new CMessaggioRichiestaElencoFatture { data_inizio = DateTime.Today.AddYears(-10) }));
            Assert.StartsWith("00", fatture.DatiFatture);

            var durc = Ok(await Chiedi<CMessaggioRispostaDurc>(new CMessaggioRichiestaDurc { applicativo = "GECO", cod_fiscale = { "05678901231" } }));
            // The reply must list a requester with the tax code that was sent.
            Assert.Contains(durc.RispostaDurc.richiedenti, r => r.cf == "05678901231");

            string filePrivacy = Path.Combine(_contesto.Cartella, "privacy.txt");
            // A single line of 28 fields separated by "|": "010", eight "x" fields, the tax code
            // as field 9 counting from 0, then eighteen "y" fields. The upload must then report
            // one condominium processed.
            File.WriteAllText(filePrivacy, "010|" + string.Join("|", Enumerable.Range(1, 8).Select(i => "x")) + "|80012345678|" + string.Join("|", Enumerable.Range(1, 18).Select(i => "y")) + "\n");
            var privacy = Ok(await Chiedi<CMessaggioRispostaUploadDatiPrivacy>(new CMessaggioRichiestaUploadDatiPrivacy { PercorsoFile = filePrivacy }));
            Assert.Contains("Condomini elaborati: 1", privacy.RispostaUploadDatiPrivacy);
        }

        [Fact]
        public void Righe_per_il_gestionale_con_il_codice_del_tipo_fattura_e_la_postazione_senza_data_di_attivazione()
        {
            // Converts reply objects into the program's text format directly, without going
            // through the pipe.
            var fatture = new TLauncher.API.moduli.fatturazione.risposte.CResElencoDatiFatture();
            fatture.risultati_ricerca.Add(new TLauncher.API.moduli.fatturazione.risposte.CResElencoDatiFattureFattura
                { idfattura = "70001", tipo = new TLauncher.API.moduli.fatturazione.risposte.CResElencoDatiFattureTipo { idtipo = "1", codice = "TD01", descr = "Fattura" } });
            // The invoice type's code must appear as a field between "|" separators.
            Assert.Contains("|TD01|", fatture.ConvertiListaFattureInFormatoGeco());

            var postazioni = new TLauncher.API.moduli.crm.risposte.CResGetDatiLicPostazioni();
            postazioni.postazioni.Add(new TLauncher.API.moduli.crm.risposte.CPostazione { nome_macchina = "PC-SEGRETERIA", data_attivazione = null });
            // A null activation date must come out as "Data non disponibile", next to the machine
            // name.
            string righe = postazioni.ConvertiFormatoGestionale();
            Assert.Contains("PC-SEGRETERIA", righe);
            Assert.Contains("Data non disponibile", righe);
        }

        [Fact]
        public async Task Fiscali_totali_cu()
        {
            // Totals for the current fiscal year; the text reply must begin with "00".
            var totali = Ok(await Chiedi<CMessaggioRispostaTotaliCU>(new CMessaggioRichiestaTotaliCU { AnnoFiscale = DateTime.Today.Year, CodiceFiscaleCondominio = "80012345678", NomeCondominio = "Condominio di prova" }));
            Assert.False(string.IsNullOrEmpty(totali.RispostaFormatoTesto));
            Assert.StartsWith("00", totali.RispostaFormatoTesto);
        }

        [Fact]
        public async Task PagoPA_invio_codici_pdf_esiti_e_annullo_di_un_flusso()
        {
            // "T" plus 12 hex digits of a new Guid gives a 13-character debt position id for this
            // run, which every later step looks up.
            string id = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var invio = Ok(await Chiedi<CMessaggioRispostaInvioFlussoPA>(new CMessaggioRichiestaInvioFlussoPA
            {
                codice_fiscale_condominio = "80012345678", descrizione = "Rate di prova",
                disposizioni =
                {
                    new CDisposizionePagoPA
                    {
                        amount = 12.5m, dueDate = DateTime.Today.AddDays(30), description = "Rata di prova", taxCodeOrVATNumber = "RSSMRA70A01H501S",
                        name = "Mario Rossi", address = "Via Roma 1", category = "RATA", clientDebtPositionId = id, iban = "IT60X0542811101000000123456",
                    },
                },
            }));
            // The reply's inner outcome must not be an error, and it must carry a submission id
            // and a positive flow id.
            Assert.False(invio.Esito.IsErrore, invio.Esito.descrizione);
            Assert.False(string.IsNullOrEmpty(invio.SubmissionID));
            Assert.True(invio.IdFlusso > 0);

            // Asking for the new flow id's codes must return exactly one flow with the same
            // submission id.
            var codici = Ok(await Chiedi<CMessaggioRispostaCodiciFlussoPagoPA>(new CMessaggioRichiestaCodiciFlussoPagoPA { ListaIdFlussi = { invio.IdFlusso } }));
            Assert.Equal(invio.SubmissionID, Assert.Single(codici.Flussi).SubmissionId);

            string cartellaPdf = Path.Combine(_contesto.Cartella, "pdf_" + id);
            Directory.CreateDirectory(cartellaPdf);
            var pdf = Ok(await Chiedi<CMessaggioRispostaDownloadPdfPagoPA>(new CMessaggioRichiestaDownloadPdfPagoPA
            {
                flussi =
                {
                    new CDisposizioniPdfPagoPA
                    {
                        codice_fiscale_condominio = "80012345678", submission_id = invio.SubmissionID, nome_cartella_pdf = cartellaPdf,
                        disposizioni = { new CDownloadDisposizionePagoPA { clientDebtPositionId = id, nome_file_pdf = id + ".pdf" } },
                    },
                    // A flow without its folder is answered in its own entry, the others go on.
                    new CDisposizioniPdfPagoPA { codice_fiscale_condominio = "80012345678", submission_id = invio.SubmissionID },
                },
            }));
            // Both flows get an entry: the first with a file that must exist at path_pdf, the
            // second with an error in its own outcome.
            Assert.Equal(2, pdf.flussi.Count);
            var fileScaricato = Assert.Single(pdf.flussi[0].disposizioni);
            Assert.True(File.Exists(fileScaricato.path_pdf), fileScaricato.esito?.descrizione);
            Assert.True(pdf.flussi[1].Esito.IsErrore);

            // Status updates from the last hour must include this position in the in_attesa state.
            var aggiornati = Ok(await Chiedi<CMessaggioRispostaStatoPagoPAUpdate>(new CMessaggioRichiestaStatoPagoPAUpdate { data_ultima_richiesta = DateTime.Now.AddHours(-1) }));
            Assert.True(aggiornati.Esito.IsOk, aggiornati.Esito.descrizione);
            Assert.Contains(aggiornati.stati_aggiornati, s => s.clientDebtPositionId == id && s.stato == eFlussoTelematicoStatoDisposizionePagoPA.in_attesa);

            // The stand-in serves no flow/notice/payment info: the flow is answered with the service's error.
            var stato = Ok(await Chiedi<CMessaggioRispostaStatoPagoPA>(new CMessaggioRichiestaStatoPagoPA
            {
                flussi = { new CStatoFlussoPagoPA { cod_fiscale_condominio = "80012345678", anno_riferimento = DateTime.Today.Year, cod_condominio = "C1" } },
            }));
            // The one flow carries the error and keeps the tax code it was asked for, and the
            // overall outcome is an error too.
            Assert.True(Assert.Single(stato.flussi).Esito.IsErrore);
            Assert.Equal("80012345678", stato.flussi[0].cod_fiscale_condominio);
            Assert.True(stato.Esito.IsErrore);

            var annullo = Ok(await Chiedi<CMessaggioRispostaAnnullaPagoPA>(new CMessaggioRichiestaAnnullaPagoPA
            {
                flussi = { new CFlussoDaAnnullarePagoPA { codice_fiscale_condominio = "80012345678", submission_id = invio.SubmissionID, lista_clientDebtPositionId = { id } } },
            }));
            // Cancelling the flow's only position must give one flow with one disposition whose
            // outcome is Ok.
            var disposizione = Assert.Single(Assert.Single(annullo.flussi).disposizioni);
            Assert.True(disposizione.Esito.IsOk, disposizione.Esito.descrizione);
        }

        [Fact]
        public async Task Postalizzazione_stato_dei_flussi()
        {
            // The postal request carries its own credentials in Licenza, while Chiedi still adds
            // the licence code and password.
            var flussi = Ok(await Chiedi<CMsgRispostaFlussi>(new CMsgGetFlussi
            {
                Licenza = new MessaggiTrayGeco.Postalizzazione.CLicenzaPostalizzazione { Utente = "studio.rossi", Password = "Posta.2025", NomeApplicativo = "GECO", AmbienteTest = true },
                Dal = DateTime.Today.AddMonths(-1), Al = DateTime.Today,
            }));
            Assert.True(flussi.Esito.IsOk, flussi.Esito.descrizione);
            // The extra data's text must begin with "[", as a JSON array does, and the session
            // data must not be empty.
            Assert.StartsWith("[", flussi.Esito.datoAggiuntivo?.ToString());
            Assert.False(string.IsNullOrEmpty(flussi.SessionData));
        }

        [Fact]
        public async Task Richiesta_senza_il_campo_controllato_o_con_password_errata_riceve_l_errore()
        {
            // A codes request with an empty flow list is refused with "Non sono stati passati
            // flussi".
            var senzaFlussi = await Chiedi<CMessaggioRispostaCodiciFlussoPagoPA>(new CMessaggioRichiestaCodiciFlussoPagoPA());
            Assert.False(senzaFlussi.IsOk);
            Assert.Contains("Non sono stati passati flussi", senzaFlussi.descrizione);

            // Chiedi keeps the explicit wrong password, and the reply reports "Autenticazione
            // fallita".
            var passwordErrata = await Chiedi<CMessaggioRispostaListino>(new CMessaggioRichiestaListino { Password = "sbagliata" });
            Assert.False(passwordErrata.IsOk);
            Assert.Contains("Autenticazione fallita", passwordErrata.descrizione);
        }

        [Fact]
        public async Task Gestionale_senza_licenza_riceve_il_rifiuto()
        {
            // The running instance now points at the unlicensed configuration. finally points it
            // back, because the fixture is shared with the other tests.
            _contesto.Istanza.ConfigId = _contesto.GestionaleSenzaLicenza.Id;
            try
            {
                // The second customer's code and password are sent; the refusal must name that
                // customer and contain "Licenza rifiutata".
                var risposta = await Chiedi<CMessaggioRispostaListino>(new CMessaggioRichiestaListino { Utente = "100232", Password = "T3ZP8W1C" });
                Assert.False(risposta.IsOk);
                Assert.StartsWith("Licenze del cliente 100232", risposta.descrizione);
                Assert.Contains("Licenza rifiutata", risposta.descrizione);
            }
            finally
            {
                _contesto.Istanza.ConfigId = _contesto.Gestionale.Id;
            }
        }

        [Fact]
        public async Task Collegamento_esegue_il_backup_schedulato_del_gestionale()
        {
            string database = _pg.CreaDatabaseConRighe();
            // Writes the configuration's database settings for the new test database, using the
            // PostgreSQL test role.
            var salvataggio = _contesto.Gestionale.SalvaFileConfigurazioneDB(database, PostgresDiProva.Utente, PostgresDiProva.Password, PostgresDiProva.Server, PostgresDiProva.Porta, "");
            Assert.True(salvataggio.Success, salvataggio.GetMessage());
            string cartellaBackup = Path.Combine(_contesto.Cartella, "backup_" + database);
            Directory.CreateDirectory(cartellaBackup);

            // A second client, this time on the links pipe.
            var links = new CNamedPipesClient(_contesto.NomePipeLinks, Guid.NewGuid());
            var connessione = await links.Connetti();
            Assert.True(connessione.IsOk, connessione.descrizione);
            // The links pipe does not answer: the request is sent and the backup awaited in its folder.
            await links.InviaMessaggioEAttendiRisposta<CMessaggioNamedPipesBase>(new CMessaggioRichiestaEseguiBackup
            {
                DoBackup = _contesto.Gestionale.GestionaleGuid.ToString(), BackupFolder = cartellaBackup, BackupMaxFilesRetain = 2, BackupType = 0,
            }, 1);
            // The request sent above gets no reply, so its outcome is not checked. Instead the
            // folder is polled every 250 ms until it holds a non-empty file, for at most 60
            // seconds.
            var limite = DateTime.Now.AddSeconds(60);
            while (!Directory.GetFiles(cartellaBackup).Any(f => new FileInfo(f).Length > 0) && DateTime.Now < limite) await Task.Delay(250);
            await links.Disconnetti();

            // Exactly one file is expected; its name must start with the database name and it must
            // not be empty.
            string file = Assert.Single(Directory.GetFiles(cartellaBackup));
            Assert.StartsWith(database, Path.GetFileName(file));
            Assert.True(new FileInfo(file).Length > 0, "backup vuoto");
        }
    }
}
