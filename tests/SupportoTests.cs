using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TLauncher.Applicazione.API.moduli.ticket;
using TLauncher.Applicazione.Varie;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.forms.Notifiche;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using TLauncher.Varie;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// Support (ticket, exception dialog and crash report, remote assistance) and settings and tools
    /// (configuration, input dialog, toasts), driven through the windows under Xvfb: a "robot" on the windows' thread
    /// looks at the open windows every 100 ms and clicks, types and answers the message boxes as a person would.
    /// </summary>
    [Collection(ContestoApplicazioneCollection.Nome)]
    public class SupportoTests
    {
        // Customer of the stand-in server's seed data (stubs/servers/data/utenti.json).
        private static CCliente ClienteDiProva => new CCliente { id = "100231", nome = "Studio Amministrazioni Rossi S.r.l.", codiceLicenzaGeco = "100231", passwordLicenzaGeco = "K7F2Q9M4" };
        /// <summary>
        /// These are properties, not fields, so every test gets new customer and user objects and
        /// never shares them with another test.
        /// </summary>
        private static CUtente UtenteDiProva => new CUtente { id = "1", Login = "mario.rossi@studiorossi.example", Nome = "Mario", Cognome = "Rossi", listaClienti = { ClienteDiProva } };

        [Fact]
        public void Ticket_SenzaOggetto_DaIlMessaggioDelCodice()
        {
            CAppDiProva.Prepara();
            string messaggio = null;
            bool cliccato = false;
            DialogResult esito = DialogResult.None;

            // The step answers the validation box and records its text, then closes the form. It
            // ends only once the form is gone and a message has been seen.
            CRobotUi.Esegui(
                () => esito = frmInvioTicket.MostraForm(new frmInvioTicket.CTicketFormConfig
                {
                    Cliente = ClienteDiProva, Utente = UtenteDiProva, Oggetto = "", Messaggio = "Il gestionale non parte",
                    Gruppo = GruppiTicketEnum.AssistenzaTecnica, Priorita = PrioritaTicketEnum.Base,
                }),
                () =>
                {
                    // The box is answered, but the step keeps going because the ticket form is
                    // still open behind it.
                    if (CRobotUi.MessageBoxAperta() is Form box) { messaggio = CRobotUi.TestoMessageBox(box); box.DialogResult = DialogResult.OK; return false; }
                    var form = CRobotUi.Trova<frmInvioTicket>();
                    // Before the form first appears there is no message yet, so this returns false
                    // and the step keeps waiting. After the close it returns true.
                    if (form == null) return messaggio != null;
                    // The form is closed by hand after the validation message, which is why
                    // MostraForm returns Cancel.
                    if (messaggio != null) form.Close();
                    else if (!cliccato) { cliccato = true; CRobotUi.Clicca(form, "cmdConferma"); }
                    return false;
                });

            Assert.Equal("Il campo Oggetto non è valido:\nCampo obbligatorio", messaggio);
            Assert.Equal(DialogResult.Cancel, esito);
        }

        [Fact]
        public void Ticket_ConAllegato_ArrivaAlServerCheLoConserva()
        {
            CAppDiProva.Prepara();
            ContestoDiProva.AvviaServerSeServe();
            // A random suffix makes the subject unique, so the server's listing yields exactly
            // this test's ticket.
            string oggetto = "Prova invio ticket " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string allegato = Path.Combine(Path.GetTempPath(), "allegato_ticket_prova.txt");
            File.WriteAllText(allegato, "Contenuto dell'allegato di prova");
            var risposte = new List<string>();
            bool cliccato = false;
            DialogResult esito = DialogResult.None;

            CRobotUi.Esegui(
                () => esito = frmInvioTicket.MostraForm(new frmInvioTicket.CTicketFormConfig
                {
                    Cliente = ClienteDiProva, Utente = UtenteDiProva, Oggetto = oggetto, Messaggio = "Testo del ticket di prova",
                    Gruppo = GruppiTicketEnum.AssistenzaTecnica, Priorita = PrioritaTicketEnum.Media,
                    Allegati = new[] { new frmInvioTicket.CAllegatoConfig { Label = "Allegato", PercorsoFileSelezionato = allegato } },
                }),
                () =>
                {
                    if (CRobotUi.MessageBoxAperta() is Form box)
                    {
                        string testo = CRobotUi.TestoMessageBox(box);
                        risposte.Add(testo);
                        // Yes answers the confirmation question, and OK dismisses any other
                        // notice.
                        box.DialogResult = testo.StartsWith("Confermi l'invio") ? DialogResult.Yes : DialogResult.OK;
                        return false;
                    }
                    var form = CRobotUi.Trova<frmInvioTicket>();
                    // The form disappearing by itself means the send ended and closed it.
                    if (form == null) return true;
                    if (!cliccato) { cliccato = true; CRobotUi.Clicca(form, "cmdConferma"); }
                    else if (risposte.Count >= 2 && !risposte.Last().StartsWith("Ticket inviato")) form.Close();
                    return false;
                }, 90_000);

            Assert.Equal(DialogResult.OK, esito);
            Assert.Contains(risposte, r => r.StartsWith("Ticket inviato con successo"));
            // Found on the server by customer code and unique subject. The attachments of its
            // first message hold the stored file names.
            var ticket = CServerStandIn.TicketDelCliente("100231", "K7F2Q9M4").Single(t => (string)t["oggetto"] == oggetto);
            var allegatiSalvati = ticket["messaggi"][0]["allegati"].Select(a => (string)a).ToList();
            Assert.Single(allegatiSalvati);
            Assert.EndsWith("allegato_ticket_prova.txt", allegatiSalvati[0]);
        }

        [Fact]
        public void CrashDellUltimaEsecuzione_SegnalatoAlProssimoAvvio()
        {
            CAppDiProva.Prepara();
            // A random message ties the text shown at the next start to this crash only.
            var crash = new InvalidOperationException("Guasto di prova " + Guid.NewGuid().ToString("N").Substring(0, 6));
            var domande = new List<string>();
            string descrizioneMostrata = null;

            // The run that crashes: the handler of unhandled exceptions saves the crash and shows it.
            CRobotUi.Esegui(
                () => typeof(CGestioneEccezioni).GetMethod("Handle", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { crash, CGestioneEccezioni.ETipoEccezioneGlobale.AppDomainUnhandled, true }),
                () =>
                {
                    // The crash's box is dismissed and the step ends, leaving the saved crash for
                    // the next call.
                    if (CRobotUi.MessageBoxAperta() is Form box) { box.DialogResult = DialogResult.OK; return true; }
                    return false;
                });

            // The next start: asked whether to report it, yes, the error window shows it.
            CRobotUi.Esegui(
                () => CGestioneEccezioni.NotificaCrashPrecedenteSePresente(),
                () =>
                {
                    // Every box is answered Yes, which is the answer that leads to the error
                    // window. The texts are collected to check that exactly one question was
                    // asked.
                    if (CRobotUi.MessageBoxAperta() is Form box) { domande.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.Yes; return false; }
                    if (CRobotUi.Trova<frmEccezioni>() is frmEccezioni finestra)
                    {
                        // txtEccezione shows the message of the saved crash.
                        descrizioneMostrata = CRobotUi.Controllo<Control>(finestra, "txtEccezione").Text;
                        finestra.Close();
                    }
                    return descrizioneMostrata != null;
                });

            Assert.Single(domande);
            Assert.StartsWith("L'ultima volta il launcher si è chiuso in modo anomalo.", domande[0]);
            Assert.Equal(crash.Message, descrizioneMostrata);
            // Once reported, the saved crash file no longer exists.
            Assert.False(File.Exists(Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), "last_unhandled_exception.json")));
        }

        [Fact]
        public async Task AssistenzaRemota_AvviaIlProgrammaUnaVolta()
        {
            CAppDiProva.Prepara();
            Assert.True(File.Exists(CGestoreAssistenzaRemota.GetPercorsoProgramma()), "manca " + CGestoreAssistenzaRemota.GetPercorsoProgramma());

            // On success, datoAggiuntivo carries the id of the started process.
            var primo = await CGestoreAssistenzaRemota.AvviaAssistenzaRemotaAsync();
            Assert.True(primo.IsOk, primo.descrizione);
            using var processo = Process.GetProcessById((int)primo.datoAggiuntivo);
            try
            {
                Assert.False(processo.HasExited);
                // A second call while the program is still running reports the same process id and
                // a message, instead of starting another copy.
                var secondo = await CGestoreAssistenzaRemota.AvviaAssistenzaRemotaAsync();
                Assert.True(secondo.IsOk);
                Assert.Equal(primo.datoAggiuntivo, secondo.datoAggiuntivo);
                Assert.Equal("Il programma di assistenza remota è già in esecuzione.", secondo.descrizione);
            }
            finally
            {
                // Killed in finally, so the assistance program does not outlive the test even when
                // an assertion fails.
                processo.Kill();
                processo.WaitForExit(5000);
            }
        }

        [Fact]
        public void Configurazione_ProfiloVoipSenzaServerRifiutato_OkScriveLeImpostazioni()
        {
            var app = CAppDiProva.Prepara();
            // Taken before the dialog runs: the test expects the compact flag flipped and the VoIP
            // profile count unchanged.
            bool compattaPrima = app.Configurazione.VisualizzazioneCompatta;
            int profiliPrima = app.Configurazione.ListaVoipConfig.Count;
            var messaggi = new List<string>();
            // passo orders the steps across ticks, one action per tick, so each action sees the
            // effects of the one before.
            int passo = 0;
            DialogResult esito = DialogResult.None;

            CRobotUi.Esegui(
                () => { using var f = new frmConfigurazione(); esito = f.ShowDialog(); },
                () =>
                {
                    // Every box is answered Yes. The first one recorded is the refusal of the
                    // profile that has no server.
                    if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.Yes; return false; }
                    var form = CRobotUi.Trova<frmConfigurazione>();
                    // Once the form has been handled at least once (passo > 0), its absence means
                    // it has closed.
                    if (form == null) return passo > 0;
                    switch (passo++)
                    {
                        // Index 1 is selected before the VoIP buttons are used.
                        case 0: CRobotUi.Controllo<TabControl>(form, "tabSchede").SelectedIndex = 1; break;
                        // A new profile with no server, then OK: the form refuses with a message
                        // and stays open, so step 2 can still find it.
                        case 1: CRobotUi.Clicca(form, "cmdAggiungiVoip"); CRobotUi.Clicca(form, "cmdOK"); break;
                        // The refused profile is removed, so the profile count ends where it
                        // started.
                        case 2: CRobotUi.Clicca(form, "cmdEliminaVoip"); break;
                        // The compact-view option is toggled, and OK now saves and closes, which
                        // is why the result is OK.
                        case 3:
                            var compatta = CRobotUi.Controllo<CheckBox>(form, "chkVisualizzazioneCompatta");
                            compatta.Checked = !compatta.Checked;
                            CRobotUi.Clicca(form, "cmdOK");
                            break;
                    }
                    return false;
                });

            Assert.Equal(DialogResult.OK, esito);
            Assert.StartsWith("Profilo VoIP 'Nuovo profilo VoIP': indicare il server del centralino.", messaggi[0]);
            Assert.Equal(!compattaPrima, app.Configurazione.VisualizzazioneCompatta);
            Assert.Equal(profiliPrima, app.Configurazione.ListaVoipConfig.Count);
        }

        [Fact]
        public void InputBox_ControlloTieneApertaLaFinestraFinoAUnValoreValido()
        {
            CAppDiProva.Prepara();
            string erroreMostrato = null;
            int passo = 0;
            frmInputBox.CInputBoxResult risultato = null;

            CRobotUi.Esegui(
                () => risultato = frmInputBox.MostraForm("Monitor TBox", "Inserisci Ip servizio monitoraggio", "", null, false,
                    ip => IPAddress.TryParse(ip, out _) ? new CSuccessResult<bool>(true) : new CErrorResult<bool>("L'indirizzo IP inserito non è valido.")),
                () =>
                {
                    var form = CRobotUi.Trova<frmInputBox>();
                    if (form == null) return passo > 0;
                    var testo = CRobotUi.Controllo<TextBox>(form, "txtValore");
                    switch (passo++)
                    {
                        // An invalid value first: the window must stay open with the error label
                        // filled in.
                        case 0: testo.Text = "non è un indirizzo"; CRobotUi.Clicca(form, "cmdOK"); break;
                        // On the next tick the error is read, then a valid address is typed and
                        // confirmed, which closes the window.
                        case 1: erroreMostrato = CRobotUi.Controllo<Label>(form, "lblErrore").Text; testo.Text = "127.0.0.1"; CRobotUi.Clicca(form, "cmdOK"); break;
                    }
                    return false;
                });

            Assert.Equal("L'indirizzo IP inserito non è valido.", erroreMostrato);
            Assert.False(risultato.NoScelta);
            Assert.Equal("127.0.0.1", risultato.input);
        }

        [Fact]
        public void Notifiche_InBassoADestra_SenzaDoppioni_ESiChiudonoDaSole()
        {
            CAppDiProva.Prepara();
            int avvisiVisti = 0;
            bool scomparsaVista = false, scomparsaInAngolo = false;
            int passo = 0;
            // The notices appear over the launcher's window, which is open whenever they are shown.
            var principale = new Form { Text = "Finestra principale di prova", ShowInTaskbar = false };

            CRobotUi.Esegui(
                () =>
                {
                    principale.Show();
                    // The notice that closes by itself, shown next to the two user-action notices.
                    frmNotificaScomparsa.MostraNotifica("TBOX (127.0.0.1)", "Disco al 91%", 800, ChiaveImmagineEnum.Avviso);
                    frmNotificaAzioneUtente.Mostra("Stato Monitor T-Box", "Connessione persa", ChiaveImmagineEnum.Errore, "tbox-127.0.0.1");
                    frmNotificaAzioneUtente.Mostra("Stato Monitor T-Box", "Connessione persa", ChiaveImmagineEnum.Errore, "tbox-127.0.0.1");
                },
                () =>
                {
                    var area = Screen.PrimaryScreen.WorkingArea;
                    if (CRobotUi.Trova<frmNotificaScomparsa>() is Form scomparsa)
                    {
                        scomparsaVista = true;
                        // The corner check requires the right edge exactly 10 px inside the
                        // working area and the bottom at least 10 px above its bottom. The |=
                        // operator keeps a true found on any tick.
                        scomparsaInAngolo |= scomparsa.Right == area.Right - 10 && scomparsa.Bottom <= area.Bottom - 10;
                    }
                    var avvisi = Application.OpenForms.OfType<frmNotificaAzioneUtente>().ToList();
                    // The highest count seen on any tick must stay 1 despite the two calls.
                    avvisiVisti = Math.Max(avvisiVisti, avvisi.Count);
                    // The timed notice closes by itself; the other one only with its button.
                    if (passo++ > 10 && scomparsaVista && CRobotUi.Trova<frmNotificaScomparsa>() == null)
                    {
                        // The main form is closed last, so the notices have their owner window
                        // open for the whole run.
                        if (avvisi.Count == 0) { principale.Close(); return true; }
                        // The "Ho capito" button is found by its text among all nested controls.
                        avvisi[0].Controls.OfType<Control>().SelectMany(CRobotUi.Tutti).OfType<Button>().First(b => b.Text == "Ho capito").PerformClick();
                    }
                    return false;
                });

            Assert.True(scomparsaInAngolo);
            Assert.Equal(1, avvisiVisti);
        }
    }

    /// <summary>
    /// A new application context as Program.Main makes it, without the login: the DalriNixLab theme of the repository
    /// and the CRM and OAuth addresses of the stand-in server.
    /// </summary>
    internal static class CAppDiProva
    {
        public static CContestoApplicazione Prepara()
        {
            // Made with default start options, and then given a configuration built here through
            // reflection on its Configurazione property.
            var app = CContestoApplicazione.Crea(new COpzioniDiAvvio());
            // The theme copied next to the test binaries, or the one in the repository's TLauncher
            // project when that copy is missing.
            string tema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tema", "tema.json");
            if (!File.Exists(tema)) tema = Path.Combine(RadiceRepository.Trova(), "TLauncher", "Tema", "tema.json");
            var configurazione = new CConfigurazione
            {
                GestioneUtenti = new CGestioneUtenti(),
                TemaDistributore = JsonConvert.DeserializeObject<CTemaDistributore>(File.ReadAllText(tema)),
            };
            configurazione.Ambiente.Inizializza(EnumBrandSoftware.DalriNixLab, AmbienteEnum.Produzione);
            configurazione.Ambiente.UrlServerApiCrm = ContestoDiProva.UrlServer;
            configurazione.Ambiente.UrlOAuth = ContestoDiProva.UrlServer;
            typeof(CContestoApplicazione).GetProperty(nameof(CContestoApplicazione.Configurazione)).SetValue(app, configurazione);
            return app;
        }
    }

    /// <summary>The stand-in REST server of stubs/servers.</summary>
    internal static class CServerStandIn
    {
        /// <summary>The tickets the server stored for a customer (its stand-in-only listing).</summary>
        public static List<JToken> TicketDelCliente(string pCodice, string pPassword)
        {
            // UTF-8 decoding keeps accented characters in ticket texts intact.
            using var client = new WebClient { Encoding = System.Text.Encoding.UTF8 };
            string json = client.DownloadString($"{ContestoDiProva.UrlServer}api/elenco_ticket.php?cod_cliente={pCodice}&pwd={pPassword}");
            // The response's "ticket" array, one token per stored ticket.
            return JObject.Parse(json)["ticket"].ToList();
        }
    }

    /// <summary>
    /// Runs a window's work on a UI thread of the tests (an STA thread with a message loop, as the launcher has one),
    /// with a step that acts on the open windows. WinForms under Mono sends every await's continuation to the thread
    /// that first made its synchronization context, which in a test run may be another test's thread, long ended: so
    /// while a step runs, this thread has a context of its own and WinForms does not replace it.
    /// </summary>
    internal static class CRobotUi
    {
        /// <summary>
        /// Post goes to the marker control's thread through BeginInvoke and Send through Invoke.
        /// CreateCopy returns the same instance, so every copy still targets that thread.
        /// </summary>
        private sealed class CContestoUi : SynchronizationContext
        {
            private readonly Control _marcatore;
            public CContestoUi(Control pMarcatore) { _marcatore = pMarcatore; }
            public override void Post(SendOrPostCallback d, object state) => _marcatore.BeginInvoke(d, state);
            public override void Send(SendOrPostCallback d, object state) => _marcatore.Invoke(d, state);
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>
        /// Lazy, so the UI thread starts on the first Esegui and every later call shares it.
        /// </summary>
        private static readonly Lazy<CContestoUi> _threadUi = new Lazy<CContestoUi>(AvviaThreadUi);

        private static CContestoUi AvviaThreadUi()
        {
            CContestoUi contesto = null;
            var pronto = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                // The marker's handle is what binds BeginInvoke and Invoke to this thread, and
                // CreateControl makes the handle before the context is published.
                var marcatore = new Control();
                marcatore.CreateControl();
                contesto = new CContestoUi(marcatore);
                // pronto lets AvviaThreadUi return only after the context exists.
                pronto.Set();
                // Application.Run without a form keeps the message loop alive, and IsBackground
                // still lets the process exit.
                Application.Run();
            }) { IsBackground = true, Name = "UI dei test" };
            // WinForms windows and dialogs expect a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            pronto.Wait();
            return contesto;
        }

        /// <summary>
        /// Runs pAzione (which may show modal windows) on the UI thread while pPasso is called there every 100 ms;
        /// ends when pAzione has returned and pPasso has returned true. An exception of either is rethrown here.
        /// </summary>
        public static void Esegui(Action pAzione, Func<bool> pPasso, int pTimeoutMs = 60_000)
        {
            Exception errore = null;
            string finestreAperte = "";
            var fine = new ManualResetEventSlim();
            var contesto = _threadUi.Value;
            // The whole run is posted to the UI thread, while the calling thread only waits on
            // fine.
            contesto.Post(_ =>
            {
                // AutoInstall is turned off so WinForms keeps this context on the thread, and
                // Verifica restores the previous value.
                bool autoInstallPrima = WindowsFormsSynchronizationContext.AutoInstall;
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(contesto);
                // Both flags are read and written only on the UI thread, so no locking is needed.
                bool azioneFinita = false, robotFinito = false;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                // Called both from the timer and after pAzione, because either of them can be the
                // one that finishes last.
                void Verifica()
                {
                    if (!azioneFinita || !robotFinito) return;
                    timer.Stop();
                    timer.Dispose();
                    WindowsFormsSynchronizationContext.AutoInstall = autoInstallPrima;
                    fine.Set();
                }
                timer.Tick += (s, e) =>
                {
                    // A snapshot of the open windows, reported if the wait times out.
                    finestreAperte = string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => $"{f.GetType().Name} '{f.Text}'{(f.Visible ? "" : " (nascosta)")}"));
                    if (!robotFinito)
                    {
                        try { robotFinito = pPasso(); }
                        catch (Exception ex) { errore ??= ex; robotFinito = true; ChiudiTutto(); }
                    }
                    Verifica();
                };
                timer.Start();
                // pAzione may block inside a modal loop, and the timer keeps ticking within that
                // loop.
                try { pAzione(); }
                catch (Exception ex) { errore ??= ex is TargetInvocationException tie ? tie.InnerException : ex; }
                azioneFinita = true;
                Verifica();
            }, null);
            // On timeout the windows are closed on the UI thread, but the test fails at once
            // without waiting for them.
            if (!fine.Wait(pTimeoutMs))
            {
                contesto.Post(_ => ChiudiTutto(), null);
                throw new TimeoutException("le finestre non si sono chiuse in tempo; aperte: " + finestreAperte);
            }
            // ExceptionDispatchInfo rethrows the error with its original stack trace.
            if (errore != null) ExceptionDispatchInfo.Capture(errore).Throw();
        }

        /// <summary>
        /// Only visible forms are returned, so hidden forms are skipped.
        /// </summary>
        public static T Trova<T>() where T : Form => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);

        /// <summary>A message box on screen (Mono draws it as a form of its own, MessageBoxForm).</summary>
        public static Form MessageBoxAperta() =>
            Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");

        /// <summary>The text of a message box (Mono keeps it in the field msgbox_text).</summary>
        public static string TestoMessageBox(Form pBox) =>
            pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(pBox) as string ?? pBox.Text;

        /// <summary>
        /// Searches all nested controls and throws with the control's name when it is missing, so a
        /// renamed control fails at once.
        /// </summary>
        public static T Controllo<T>(Control pForm, string pNome) where T : Control =>
            pForm.Controls.Find(pNome, true).OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException($"controllo '{pNome}' non trovato in {pForm.Name}");

        /// <summary>
        /// Clicks a button from the message loop rather than from the step: a timer does not tick again while its own
        /// handler is running, so a modal window opened by the click inside the step could never be answered.
        /// </summary>
        public static void Clicca(Control pForm, string pNome)
        {
            var bottone = Controllo<Button>(pForm, pNome);
            pForm.BeginInvoke(new Action(bottone.PerformClick));
        }

        /// <summary>
        /// The control itself first, then its descendants, depth-first.
        /// </summary>
        public static IEnumerable<Control> Tutti(Control pControllo) =>
            new[] { pControllo }.Concat(pControllo.Controls.OfType<Control>().SelectMany(Tutti));

        private static void ChiudiTutto()
        {
            // The list is reversed so the most recently opened windows close first. ToList takes a
            // copy because closing a form changes OpenForms.
            foreach (var form in Application.OpenForms.Cast<Form>().Reverse().ToList())
            {
                // A modal form is ended by setting DialogResult, which makes ShowDialog return.
                // Any other form is closed.
                if (form.Modal) form.DialogResult = DialogResult.Cancel;
                else form.Close();
            }
        }
    }
}
