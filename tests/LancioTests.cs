using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using DalriVex.risposte;
using MessaggiTrayGeco;
using Npgsql;
using NorriNo;
using TLauncher.Applicazione.MonitorPrestazioni;
using TLauncher.Configurazione;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.GestioneAggiornamenti;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// A gestionale launched by the links pipe's AvvioGestionale command (as a desktop link asks it) goes
    /// through CGestionaleLaunchService's checks, the login of frmLoginGestionale, and starts its program, which
    /// connects to the launcher's pipe. The program is the stand-in gestionale of stubs/GestionaleStandIn, started by a
    /// Geco2010.exe script that hands it this test's pipe name. The performance of the gestionale so started is
    /// read through its row menu. Also: the copy of the default settings.ini from the gestionale's menu, and the login
    /// and VoIP link saved for a gestionale read back after a new start. The context is the one of ComunicazioniTests
    /// (pipes of their own names, the stand-in REST server, customer 100232 without a licence).
    /// </summary>
    [Collection("Pipe del launcher")]
    public class LancioTests : IDisposable
    {
        private readonly ContestoPipeDiProva _contesto;
        private readonly PostgresDiProva _pg;
        private readonly frmMain _formPrincipalePrecedente;
        private frmMain _formPrincipale;

        public LancioTests(ContestoPipeDiProva pContesto, PostgresDiProva pPg)
        {
            _contesto = pContesto;
            _pg = pPg;
            _formPrincipalePrecedente = pContesto.App.FormPrincipale;
        }

        /// <summary>The launcher's main window (not shown), made on the tests' UI thread, as the context's one.</summary>
        private frmMain FormPrincipale()
        {
            CRobotUi.Esegui(() => _formPrincipale = new frmMain(new CGestioneAggiornamenti(CancellationToken.None)), () => true);
            typeof(CContestoApplicazione).GetProperty(nameof(CContestoApplicazione.FormPrincipale)).SetValue(_contesto.App, _formPrincipale);
            return _formPrincipale;
        }

        public void Dispose()
        {
            typeof(CContestoApplicazione).GetProperty(nameof(CContestoApplicazione.FormPrincipale)).SetValue(_contesto.App, _formPrincipalePrecedente);
            if (_formPrincipale != null) CRobotUi.Esegui(() => _formPrincipale.Dispose(), () => true);
        }

        [Fact]
        public void Verifiche_prima_del_lancio_che_si_interrompono_danno_l_errore_alla_finestra_di_avanzamento_modale()
        {
            // CGestionaleLaunchService runs its checks in the modal progress window and reads IsOk of what it returns.
            Task<DalriNixCommon.CEsitoOperazione> verifiche = null;
            CRobotUi.Esegui(() => verifiche = FrmProgress.MostraForm<DalriNixCommon.CEsitoOperazione>("", "Verifiche...", null, async () =>
            {
                await Task.Yield();
                throw new InvalidOperationException("Cartella del gestionale non leggibile");
            }, true), () => verifiche?.IsCompleted == true);

            Assert.NotNull(verifiche.Result);
            Assert.True(verifiche.Result.IsErrore);
            Assert.Equal("Cartella del gestionale non leggibile", verifiche.Result.descrizione);
        }

        [Fact]
        public async Task Avvio_da_collegamento_rifiutato_senza_licenza_poi_parte_e_si_collega_alla_pipe()
        {
            var app = _contesto.App;
            var gestionale = _contesto.GestionaleSenzaLicenza;
            string argomenti = PreparaProgramma(gestionale);
            FormPrincipale();
            var links = new CNamedPipesClient(_contesto.NomePipeLinks, Guid.NewGuid());
            Assert.True((await links.Connetti()).IsOk);
            var cliente = app.Configurazione.GestioneUtenti.AccountAttivo.listaClienti.Single(c => c.id == gestionale.ClienteId);
            try
            {
                // Without a licence: the refusal with the licence check's message, nothing started.
                var messaggi = new List<string>();
                await Avvia(links, gestionale);
                CRobotUi.Esegui(() => { }, () =>
                {
                    if (CRobotUi.MessageBoxAperta() is Form box) { Rispondi(box, messaggi); return false; }
                    return messaggi.Any(m => m.StartsWith("Impossibile avviare")) && Application.OpenForms.OfType<FrmProgress>().Count() == 0;
                });
                Assert.Contains("Impossibile avviare il gestionale:\n\nGecoMax senza licenza\n\n" +
                                "Il cliente 'Rossi Condomini di Mario Rossi' non ha una licenza valida per il gestionale 'GecoMax senza licenza'.", messaggi);
                Assert.Empty(app.GetIstanzeInEsecuzione(gestionale));

                // Behind the check: the login asked by frmLoginGestionale, the program started with it, on the pipe.
                cliente.licenzeServizi.licenze_gestionali.Add(Licenza(gestionale));
                messaggi.Clear();
                var (istanza, loginInserito) = await AvviaFinoAllaPipe(links, gestionale, messaggi);
                Assert.True(loginInserito, string.Join(" | ", messaggi));
                Assert.DoesNotContain(messaggi, m => m.StartsWith("Impossibile avviare"));
                Assert.Equal("operatore", app.Configurazione.GestioneUtenti.AccountAttivo.GetOpzioniGestionale(gestionale).LoginSoftware.login);
                Assert.Equal(new[] { "--Login", "operatore", "--Password" }, File.ReadAllLines(argomenti).Take(3));

                // Closed: it leaves the running instances.
                Process.GetProcessById(istanza.ProcessID).Kill();
                var limite = DateTime.Now.AddSeconds(15);
                while (app.GetIstanzeInEsecuzione(gestionale).Count > 0 && DateTime.Now < limite) await Task.Delay(100);
                Assert.Empty(app.GetIstanzeInEsecuzione(gestionale));
            }
            finally
            {
                await Chiudi(links, cliente, gestionale);
            }
        }

        /// <summary>
        /// The performance of a gestionale the launcher started (behind the licence check), through its row
        /// menu: "Prestazioni in tempo reale..." reads its process; "Attiva monitoraggio" records the readings, which
        /// "Consulta storico prestazioni..." reads back; the same item then stops the monitoring.
        /// </summary>
        [Fact]
        public async Task Prestazioni_del_gestionale_avviato_lette_in_tempo_reale_e_registrate_dal_monitoraggio()
        {
            var app = _contesto.App;
            var gestionale = _contesto.GestionaleSenzaLicenza;
            PreparaProgramma(gestionale);
            var form = FormPrincipale();
            var links = new CNamedPipesClient(_contesto.NomePipeLinks, Guid.NewGuid());
            Assert.True((await links.Connetti()).IsOk);
            var cliente = app.Configurazione.GestioneUtenti.AccountAttivo.listaClienti.Single(c => c.id == gestionale.ClienteId);
            cliente.licenzeServizi.licenze_gestionali.Add(Licenza(gestionale));
            var voce = new Telerik.WinControls.UI.RadMenuItem { Tag = gestionale };
            void Menu(string pGestore) =>
                typeof(frmMain).GetMethod(pGestore, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { voce, EventArgs.Empty });
            // The first row of frmPrestazioni's list (processes, CPU, memory ...), then the window is closed.
            string[] PrimaRiga(string pGestore)
            {
                string[] riga = null;
                CRobotUi.Esegui(() => Menu(pGestore), () =>
                {
                    if (CRobotUi.Trova<frmPrestazioni>() is not frmPrestazioni finestra) return false;
                    var lista = CRobotUi.Controllo<ListView>(finestra, "lvCampioni");
                    if (lista.Items.Count == 0) return false;
                    riga = lista.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text).ToArray();
                    finestra.Close();
                    return true;
                });
                return riga;
            }
            try
            {
                await AvviaFinoAllaPipe(links, gestionale, new List<string>());

                var tempoReale = PrimaRiga("clickApriPrestazioniRealTime");
                Assert.Equal("1", tempoReale[1]);
                Assert.True(double.Parse(tempoReale[3]) > 0, "memoria " + tempoReale[3]);

                // "Attiva monitoraggio" asks the interval (at least 20 s); the first reading is written at once.
                bool intervalloDato = false;
                CRobotUi.Esegui(() => Menu("clickAttivaFermaMonitoraggio"), () =>
                {
                    if (!intervalloDato && CRobotUi.Trova<frmInputBox>() is frmInputBox input)
                    {
                        CRobotUi.Controllo<TextBox>(input, "txtValore").Text = "20";
                        CRobotUi.Clicca(input, "cmdOK");
                        intervalloDato = true;
                    }
                    return intervalloDato;
                });
                Assert.True(app._monitorManager.IsMonitorAttivo(gestionale));
                var limite = DateTime.Now.AddSeconds(15);
                while (CMonitorPrestazioniManager.GetFileStorico(gestionale).Count == 0 && DateTime.Now < limite) await Task.Delay(200);

                var registrata = PrimaRiga("clickConsultaStoricoPrestazioni");
                Assert.Equal("1", registrata[1]);
                Assert.True(double.Parse(registrata[3]) > 0, "memoria " + registrata[3]);

                CRobotUi.Esegui(() => Menu("clickAttivaFermaMonitoraggio"), () => true);
                Assert.False(app._monitorManager.IsMonitorAttivo(gestionale));
            }
            finally
            {
                app._monitorManager.FermaMonitoraggio(gestionale, false);
                await Chiudi(links, cliente, gestionale);
            }
        }

        [Fact]
        public void Login_e_linea_voip_salvati_per_il_gestionale_si_rileggono_al_riavvio()
        {
            var app = _contesto.App;
            var account = app.Configurazione.GestioneUtenti.AccountAttivo;
            var opzioni = account.GetOpzioniGestionale(_contesto.Gestionale);
            opzioni.LoginSoftware = new CLoginSoftware("operatore", "Segreta.1", true);
            opzioni.IdConfigurazioneVoipAssociata = Guid.NewGuid().ToString();
            app.Configurazione.Save();

            // A new start: the settings read again give every gestionale a new Id.
            var riletta = CConfigurazione.Load();
            var gestionale = riletta.ListaConfigurazioniGestionali.Single(g => g.GestionaleGuid == _contesto.Gestionale.GestionaleGuid);
            Assert.NotEqual(_contesto.Gestionale.Id, gestionale.Id);
            var riletto = riletta.ListaAccountLicenza.Single(a => a.Login == account.Login).GetOpzioniGestionale(gestionale);
            Assert.Equal("operatore", riletto.LoginSoftware.login);
            Assert.Equal("Segreta.1", riletto.LoginSoftware.password);
            Assert.Equal(opzioni.IdConfigurazioneVoipAssociata, riletto.IdConfigurazioneVoipAssociata);
            // Another gestionale saved in the same settings does not get them.
            var altro = riletta.ListaConfigurazioniGestionali.Single(g => g.GestionaleGuid == _contesto.GestionaleSenzaLicenza.GestionaleGuid);
            Assert.Null(riletta.ListaAccountLicenza.Single(a => a.Login == account.Login).GetOpzioniGestionale(altro).LoginSoftware.login);
        }

        [Fact]
        public void Copia_settings_ini_di_default_dal_menu_del_gestionale()
        {
            var gestionale = _contesto.Gestionale;
            string ini = Path.Combine(gestionale.CartellaGestionale, "settings.ini");
            string predefinito = Path.Combine(gestionale.CartellaGestionale, "Default", "settings.ini");
            File.WriteAllText(ini, "[Stampa]\nStampante=modificata\n");
            var form = FormPrincipale();
            var copia = typeof(frmMain).GetMethod("clickCopiaSettingsIniDefault", BindingFlags.NonPublic | BindingFlags.Instance);
            string Copia()
            {
                string messaggio = null;
                CRobotUi.Esegui(() => copia.Invoke(form, new object[] { new Telerik.WinControls.UI.RadMenuItem { Tag = gestionale }, EventArgs.Empty }), () =>
                {
                    if (CRobotUi.MessageBoxAperta() is not Form box) return false;
                    messaggio = CRobotUi.TestoMessageBox(box);
                    box.DialogResult = DialogResult.OK;
                    return true;
                });
                return messaggio;
            }

            Assert.Equal($"Errore durante la copia del file settings.ini di default.\n\nDettagli: Il file settings.ini di default '{predefinito}' non esiste", Copia());
            Directory.CreateDirectory(Path.GetDirectoryName(predefinito));
            File.WriteAllText(predefinito, "[Stampa]\nStampante=predefinita\n");
            Assert.Equal("Copia del file settings.ini di default avvenuta con successo.", Copia());
            Assert.Equal("[Stampa]\nStampante=predefinita\n", File.ReadAllText(ini));
        }

        /// <summary>
        /// An empty archive for the gestionale (the launch asks to create it, as at a first installation) and its program:
        /// a Geco2010.exe script that writes its arguments to argomenti.txt, whose path it returns, and runs the stand-in
        /// gestionale on this test's pipe.
        /// </summary>
        private string PreparaProgramma(CConfigurazioneGestionale pGestionale)
        {
            string database = _pg.NuovoNome("tllancio");
            using (var connessione = new NpgsqlConnection(PostgresDiProva.ConnectionString("postgres")))
            {
                connessione.Open();
                using var comando = new NpgsqlCommand($"CREATE DATABASE {database}", connessione);
                comando.ExecuteNonQuery();
            }
            var salvataggio = pGestionale.SalvaFileConfigurazioneDB(database, PostgresDiProva.Utente, PostgresDiProva.Password, PostgresDiProva.Server, PostgresDiProva.Porta, "");
            Assert.True(salvataggio.Success, salvataggio.GetMessage());
            string standIn = Path.Combine(RadiceRepository.Trova(), "stubs", "GestionaleStandIn", "bin", "Debug", "net48", "GestionaleStandIn.exe");
            Assert.True(File.Exists(standIn), "manca " + standIn);
            string argomenti = Path.Combine(pGestionale.CartellaGestionale, "argomenti.txt");
            File.WriteAllText(pGestionale.GetPathGestionale(),
                $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{argomenti}'\nexec mono '{standIn}' --pipe '{_contesto.NomePipe}'\n");
            using (var chmod = Process.Start("chmod", $"+x \"{pGestionale.GetPathGestionale()}\"")) chmod.WaitForExit();
            return argomenti;
        }

        private static CServizioGestionale Licenza(CConfigurazioneGestionale pGestionale) => new CServizioGestionale
        {
            codice_crm = pGestionale.LicenzaId, codice_servizio = "GECO", attivo = true,
            data_attivazione = DateTime.Today.AddYears(-1), data_scadenza = DateTime.Today.AddYears(1),
        };

        /// <summary>
        /// Launches the gestionale from the links pipe, answering the message boxes and frmLoginGestionale (when it asks
        /// the login), until its program is running and connected to the pipe: its instance, and whether the login was asked.
        /// </summary>
        private async Task<(CIstanzaGestionale, bool)> AvviaFinoAllaPipe(CNamedPipesClient pLinks, CConfigurazioneGestionale pGestionale, List<string> pMessaggi)
        {
            bool loginInserito = false;
            CIstanzaGestionale istanza = null;
            await Avvia(pLinks, pGestionale);
            CRobotUi.Esegui(() => { }, () =>
            {
                if (CRobotUi.MessageBoxAperta() is Form box) { Rispondi(box, pMessaggi); return false; }
                if (CRobotUi.Trova<frmLoginGestionale>() is frmLoginGestionale login && !loginInserito)
                {
                    loginInserito = true;
                    login.BeginInvoke(new Action(() =>
                    {
                        CRobotUi.Controllo<Control>(login, "txtNomeUtente").Text = "operatore";
                        CRobotUi.Controllo<Control>(login, "txtPassword").Text = "Segreta.1";
                    }));
                    CRobotUi.Clicca(login, "cmdConferma");
                    return false;
                }
                istanza = _contesto.App.GetIstanzeInEsecuzione(pGestionale).FirstOrDefault();
                return istanza != null && _contesto.Gestore.NamedPipesServer.CheckIfClientIsConnected(istanza.ProcessID);
            }, 30_000);
            return (istanza, loginInserito);
        }

        /// <summary>Takes away the test's licence and the login saved at the launch, ends the gestionale's programs still running and the links pipe.</summary>
        private async Task Chiudi(CNamedPipesClient pLinks, CCliente pCliente, CConfigurazioneGestionale pGestionale)
        {
            pCliente.licenzeServizi.licenze_gestionali.RemoveAll(l => l.codice_crm == pGestionale.LicenzaId);
            _contesto.App.Configurazione.GestioneUtenti.AccountAttivo.GetOpzioniGestionale(pGestionale).LoginSoftware = new CLoginSoftware();
            foreach (var resto in _contesto.App.GetIstanzeInEsecuzione(pGestionale))
                try { Process.GetProcessById(resto.ProcessID).Kill(); } catch (Exception) { }
            await pLinks.Disconnetti();
        }

        /// <summary>Sends the links pipe's AvvioGestionale for the gestionale's program (the links pipe does not answer).</summary>
        private static async Task Avvia(CNamedPipesClient pLinks, CConfigurazioneGestionale pGestionale) =>
            await pLinks.InviaMessaggioEAttendiRisposta<CMessaggioNamedPipesBase>(new CMessaggioAvviaGestionale { PercorsoGestionale = pGestionale.GetPathGestionale() }, 1);

        private readonly HashSet<Form> _risposte = new HashSet<Form>();

        /// <summary>Answers a message box once, as a person would (on the box's own thread), and keeps its text.</summary>
        private void Rispondi(Form pBox, List<string> pMessaggi)
        {
            if (!_risposte.Add(pBox)) return;
            string testo = CRobotUi.TestoMessageBox(pBox);
            pMessaggi.Add(testo);
            var risposta = testo.Contains("prosegui?") ? DialogResult.Yes : testo.Contains("motore database") ? DialogResult.No : DialogResult.OK;
            pBox.BeginInvoke(new Action(() => pBox.DialogResult = risposta));
        }
    }
}
