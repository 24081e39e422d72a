/*
 * Drives the launcher's real account and licence windows from tests by clicking controls and
 * answering message boxes. Private fields and handlers are reached through the reflection helpers
 * in Membri. Each UI test gives CRobotUi.Esegui two delegates: one opens the windows, and the
 * other runs on each pass. The second answers any message box first, then moves a passo counter
 * one step when the window it expects is showing, and returns true only at the final step.
 * AccountAutenticato signs in over the API and is shared by the licence tests, which also build a
 * PostgreSQL archive through the Sql helper.
 */
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using TLauncher.API.moduli.crm;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.Applicazione.API;
using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie.GestioneAggiornamenti;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>Reaches the private members of a window, and clicks what has no name to find it by.</summary>
    internal static class Membri
    {
        /// <summary>
        /// Instance members of any visibility. Static members are not found with these flags.
        /// </summary>
        private const BindingFlags Tutti = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Returns a field's value cast to T, so a wrong T throws InvalidCastException. It throws
        /// InvalidOperationException when no class in the hierarchy declares the name.
        /// </summary>
        public static T Campo<T>(object pOggetto, string pNome)
        {
            // The loop climbs base types because GetField on a derived type does not return
            // private fields declared by its base classes.
            for (var tipo = pOggetto.GetType(); tipo != null; tipo = tipo.BaseType)
                if (tipo.GetField(pNome, Tutti) is FieldInfo campo) return (T)campo.GetValue(pOggetto);
            throw new InvalidOperationException($"campo '{pNome}' assente in {pOggetto.GetType().Name}");
        }

        /// <summary>
        /// Looks only at the runtime type with the shared flags. A name with several overloads
        /// makes GetMethod throw, and exceptions raised by the invoked method arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        public static object Chiama(object pOggetto, string pNome, params object[] pArgomenti) =>
            pOggetto.GetType().GetMethod(pNome, Tutti).Invoke(pOggetto, pArgomenti);

        /// <summary>A click from the message loop (see CRobotUi.Clicca), on a control or on a menu item.</summary>
        public static void Clicca(Control pForm, object pElemento) => pForm.BeginInvoke(new Action(() =>
        {
            // Buttons use PerformClick and menu items click the ToolStripMenuItem held in their
            // Strip field. Any other element is assumed to be a Control whose protected OnClick is
            // raised, as with the password-recovery label.
            if (pElemento is Button bottone) bottone.PerformClick();
            else if (pElemento is RadMenuItem voce) Campo<ToolStripMenuItem>(voce, "Strip").PerformClick();
            else typeof(Control).GetMethod("OnClick", Tutti).Invoke(pElemento, new object[] { EventArgs.Empty });
        }));

        /// <summary>
        /// Matches the exact text of the first RadMenuItem at the top level of the menu only, so
        /// submenu entries are not found.
        /// </summary>
        public static RadMenuItem Voce(RadContextMenu pMenu, string pTesto) =>
            pMenu.Items.OfType<RadMenuItem>().FirstOrDefault(v => v.Text == pTesto) ?? throw new InvalidOperationException($"voce '{pTesto}' assente");
    }

    /// <summary>Registration, password reset, token refresh and the accounts menu of the main window.</summary>
    [Collection(ContestoApplicazioneCollection.Nome)]
    public class AccountTests
    {
        /// <summary>
        /// Credentials of an account the server accepts, since AccountAutenticato asserts the
        /// sign-in succeeds. They are reused by LicenzeTests and typed into frmLogin.
        /// </summary>
        internal const string Login = "mario.rossi@studiorossi.example";
        /// <summary>
        /// Typed into txtPassword when the tests sign in through the window, and sent by
        /// AccountAutenticato.
        /// </summary>
        internal const string Password = "Rossi.2025";

        /// <summary>An account signed in on the stand-in server as frmLogin signs it in.</summary>
        internal static async Task<CUtente> AccountAutenticato(CContestoApplicazione pApp)
        {
            // Sends the application's secret key with an empty customer id list, then turns the
            // single response into a CUtente the same way the login window does.
            var esito = await CApiServerFactory.getCrmApiHelper().Login(new CReqLogin
            {
                mail = Login, password = Password, chiave_segreta = pApp.ChiaveSegreta, clienti_ids = new List<int>(),
            }, CancellationToken.None);
            Assert.True(esito.IsSuccess, esito.GetMessage());
            // Data is the account built from the response; the success assert above stops the test
            // before this line on a refused sign-in.
            return CGestioneUtenti.OttieniOggettoUtenteDaLogin(Login, Password, true, esito.GetRispostaAPISingola()).Data;
        }

        [Fact]
        public void Registrazione_DalLogin_CreaLUtenteEUnaSecondaVoltaLoRifiuta()
        {
            ContestoDiProva.Assicura();
            // Ten hex characters of a new Guid give an address no earlier run has registered, so
            // the first registration can succeed even on a server that keeps its accounts.
            string email = $"nuovo.{Guid.NewGuid().ToString("N").Substring(0, 10)}@esempio.example";
            var messaggi = new List<string>();
            string loginCompilato = null;
            int passo = 0;

            // MostraForm(false) opens the login window. Everything after that happens through the
            // polling delegate.
            CRobotUi.Esegui(() => { using var f = new frmLogin(); f.MostraForm(false); }, () =>
            {
                // Message boxes are handled before any window lookup because they sit over the
                // forms. Setting DialogResult to OK closes the box and records its text in order.
                if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; return false; }
                if (CRobotUi.Trova<frmRegistrazioneUtenteTMaxLab>() is frmRegistrazioneUtenteTMaxLab reg)
                {
                    // Step 1 is the first registration and step 3 repeats it with the same
                    // address. Each fills the email and clicks cmdRegistrati, and the box that
                    // follows supplies messaggi[0] or messaggi[1].
                    if (passo == 1 || passo == 3)
                    {
                        passo++;
                        Membri.Campo<Control>(reg, "txtEmail").Text = email;
                        Membri.Clicca(reg, Membri.Campo<Button>(reg, "cmdRegistrati"));
                    }
                    else if (passo == 4 && messaggi.Count == 2) { passo++; reg.Close(); }
                    return false;
                }
                var login = CRobotUi.Trova<frmLogin>();
                // With no login window left, the test ends only if it was closed by the test
                // itself at step 5.
                if (login == null) return passo == 6;
                // Step 0 opens registration. Step 2 waits until the success box has been answered,
                // then reads txtLogin before opening registration again for the duplicate attempt.
                if (passo == 0 || (passo == 2 && messaggi.Count == 1))
                {
                    // Captures what the successful registration wrote into the login field; the
                    // assert below expects the new address.
                    if (passo == 2) loginCompilato = Membri.Campo<Control>(login, "txtLogin").Text;
                    passo++;
                    Membri.Clicca(login, Membri.Campo<Button>(login, "cmdRegistrati"));
                }
                else if (passo == 5) { passo++; login.Close(); }
                return false;
            });

            // The second message joins a heading and the server's duplicate-account text with a
            // newline.
            Assert.Equal("Registrazione eseguita: la password è stata inviata all'indirizzo indicato.", messaggi[0]);
            Assert.Equal(email, loginCompilato);
            Assert.Equal("Registrazione non riuscita\nUtente già registrato con questo indirizzo email", messaggi[1]);
        }

        [Fact]
        public void RecuperoPassword_DalLogin_MandaLaMailORiportaLIndirizzoSconosciuto()
        {
            ContestoDiProva.Assicura();
            var messaggi = new List<string>();
            int passo = 0;

            CRobotUi.Esegui(() => { using var f = new frmLogin(); f.MostraForm(false); }, () =>
            {
                // The confirmation box starting "Procedendo" needs Yes to go on. Result and error
                // boxes only have OK.
                if (CRobotUi.MessageBoxAperta() is Form box)
                {
                    string testo = CRobotUi.TestoMessageBox(box);
                    messaggi.Add(testo);
                    box.DialogResult = testo.StartsWith("Procedendo") ? DialogResult.Yes : DialogResult.OK;
                    return false;
                }
                var login = CRobotUi.Trova<frmLogin>();
                if (login == null) return passo == 3;
                // Step 0 asks recovery for the known account. Step 1 waits for its two boxes
                // (confirmation and result), then asks for an unknown address, which adds
                // messaggi[2] and messaggi[3].
                if (passo == 0 || (passo == 1 && messaggi.Count == 2))
                {
                    Membri.Campo<Control>(login, "txtLogin").Text = passo == 0 ? Login : "nessuno@esempio.example";
                    passo++;
                    // The label goes through the OnClick branch of Membri.Clicca.
                    Membri.Clicca(login, Membri.Campo<Control>(login, "lblHaiDimenticatoPwd"));
                }
                else if (passo == 2 && messaggi.Count == 4) { passo++; login.Close(); }
                return false;
            });

            // messaggi[2] is the second confirmation and is not checked. The index-3 message must
            // carry both the recovery-error heading and the server's unknown-address text.
            Assert.StartsWith("Procedendo ti sarà inviata una mail", messaggi[0]);
            Assert.Equal("Ti è stata inviata una mail con le istruzioni per il recupero della password", messaggi[1]);
            Assert.StartsWith("Errore durante il recupero della password:", messaggi[3]);
            Assert.Contains("Indirizzo email non registrato", messaggi[3]);
        }

        [Fact]
        public async Task TokenRifiutato_IlClientLoRinnovaERipete_RinnovoRifiutatoEUnErrore()
        {
            var app = ContestoDiProva.Assicura();
            var account = await AccountAutenticato(app);
            // The signed-in account becomes the only and active account before the licence calls.
            app.Configurazione.ListaAccountLicenza.Clear();
            app.Configurazione.ListaAccountLicenza.Add(account);
            app.Configurazione.GestioneUtenti.SetLoginAccountAttivo(account.Login);
            // The cast makes the test fail if the factory hands out another API class.
            var api = (CApiServerCrmDalriNixLab)CApiServerFactory.getCrmApiHelper();

            // An access token the server rejects. A successful call with a changed token shows the
            // client used the refresh token and repeated the request.
            account.access_token = "scaduto";
            var rinnovato = await api.GetLicenzeOAuthDalriNixLab(account, CancellationToken.None);
            Assert.True(rinnovato.IsSuccess, rinnovato.GetMessage());
            Assert.NotEqual("scaduto", account.access_token);
            Assert.True(await account.VerificaSeAutenticato());

            // With the refresh token also rejected, the call must fail and leave the stored access
            // token as it was.
            account.access_token = "scaduto";
            account.refresh_token = "revocato";
            var rifiutato = await api.GetLicenzeOAuthDalriNixLab(account, CancellationToken.None);
            Assert.True(rifiutato.Failure);
            Assert.Equal("scaduto", account.access_token);
        }

        [Fact]
        public void MenuAccount_AggiungeCambiaEMostraIDettagli()
        {
            var app = ContestoDiProva.Assicura();
            // An account with no tokens, so activating it from the menu requires a login.
            var altro = new CUtente { Login = "altro@esempio.example", Password = "Altro.2025", Nome = "Altro" };
            app.Configurazione.ListaAccountLicenza.Clear();
            app.Configurazione.ListaAccountLicenza.Add(altro);
            app.Configurazione.GestioneUtenti.SetLoginAccountAttivo(altro.Login);
            frmMain main = null;
            RadContextMenu menu = null;
            var messaggi = new List<string>();
            string dettagli = null;
            int passo = 0;

            // Reading Handle creates the window handle, which Control.BeginInvoke in Membri.Clicca
            // needs. The menu is built once here and rebuilt in later steps so its check marks
            // reflect the active account.
            CRobotUi.Esegui(() => { main = new frmMain(new CGestioneAggiornamenti(CancellationToken.None)); _ = main.Handle; menu = main.CreaMenuContestualeAccounts(); }, () =>
            {
                if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; return false; }
                if (CRobotUi.Trova<frmLogin>() is frmLogin login)
                {
                    // Adding: sign in Mario. Switching to the account with no session: cancel its login.
                    if (passo == 1)
                    {
                        passo++;
                        Membri.Campo<Control>(login, "txtLogin").Text = Login;
                        Membri.Campo<Control>(login, "txtPassword").Text = Password;
                        Membri.Clicca(login, Membri.Campo<Button>(login, "cmdLogin"));
                    }
                    else if (passo == 4) { passo++; login.Close(); }
                    else if (passo == 6) throw new InvalidOperationException("login chiesto per un account con la sessione valida");
                    return false;
                }
                if (CRobotUi.Trova<frmTestoLungo>() is frmTestoLungo testo)
                {
                    // Keeps the window title and body text together so the asserts can find the
                    // details heading and the customer name.
                    dettagli = testo.Text + "\n" + Membri.Campo<Control>(testo, "txtTesto").Text;
                    testo.Close();
                    return false;
                }
                // Nothing is clicked until the start delegate has built the menu.
                if (menu == null) return false;
                switch (passo)
                {
                    case 0:
                        // Step 0: the other account is checked as active. Choosing to add a user
                        // opens the login window handled at step 1.
                        Assert.True(Membri.Voce(menu, altro.NomeDaStampare).IsChecked);
                        passo++;
                        Membri.Clicca(main, Membri.Voce(menu, "Aggiungi un nuovo utente..."));
                        break;
                    // Step 2 waits until the sign-in of step 1 has made the seed account active.
                    // It then jumps to 4, since step 3 is not used, so the login window for the
                    // other account gets cancelled.
                    case 2 when app.Configurazione.GestioneUtenti.AccountAttivo?.Login == Login:
                        // Mario is active now: from his menu back to the other account, whose login is asked.
                        menu = main.CreaMenuContestualeAccounts();
                        Assert.True(Membri.Voce(menu, app.Configurazione.GestioneUtenti.AccountAttivo.NomeDaStampare).IsChecked);
                        passo = 4;
                        Membri.Clicca(main, Membri.Voce(menu, altro.NomeDaStampare));
                        break;
                    case 5 when messaggi.Count == 1:
                        // From the other account back to Mario, whose session holds: no login is asked.
                        app.Configurazione.GestioneUtenti.SetLoginAccountAttivo(altro.Login);
                        menu = main.CreaMenuContestualeAccounts();
                        passo++;
                        // Index 1 is the seed account, added after the other one at step 1. Any
                        // login window shown now throws at step 6.
                        Membri.Clicca(main, Membri.Voce(menu, app.Configurazione.ListaAccountLicenza[1].NomeDaStampare));
                        break;
                    // The rebuilt menu belongs to the seed account, active again without a login.
                    // From it, "Dettagli utente..." opens frmTestoLungo, which is read and closed
                    // above.
                    case 6 when app.Configurazione.GestioneUtenti.AccountAttivo?.Login == Login:
                        menu = main.CreaMenuContestualeAccounts();
                        passo++;
                        Membri.Clicca(main, Membri.Voce(menu, "Dettagli utente..."));
                        break;
                    // Ends once the details window has been read.
                    case 7 when dettagli != null:
                        return true;
                }
                return false;
            });

            // The list keeps its order: the existing account first, then the one added through the
            // menu.
            Assert.Equal(new[] { altro.Login, Login }, app.Configurazione.ListaAccountLicenza.Select(a => a.Login));
            Assert.StartsWith($"Errore durante il login dell'utente {altro.NomeDaStampare}:\nLogin annullato dall'utente", messaggi[0]);
            Assert.Equal(Login, app.Configurazione.GestioneUtenti.AccountAttivo.Login);
            Assert.Contains("Dettagli utente", dettagli);
            Assert.Contains("Studio Amministrazioni Rossi S.r.l.", dettagli);
        }
    }
}

namespace TLauncher.Tests
{
    using Npgsql;
    using DalriVex.risposte;
    using TLauncher.Configurazione;
    using TLauncher.varie.tipiSoftware;
    using TLauncher.API.moduli.crm.risposte;
    using TLauncher.Database;
    using TLauncher.varie;

    /// <summary>
    /// The licences. The stand-in server refuses every licence: these run up to its refusal and check that it
    /// is shown, or begin behind the check with a licence put in memory.
    /// </summary>
    [Collection(ContestoApplicazioneCollection.Nome)]
    public class LicenzeTests : IClassFixture<PostgresDiProva>
    {
        /// <summary>
        /// Provides the PostgreSQL server where CambiaLicenza_DelArchivio builds its archive.
        /// </summary>
        private readonly PostgresDiProva _pg;

        public LicenzeTests(PostgresDiProva pPg) { _pg = pPg; }

        // Customer of the stand-in server's seed data (stubs/servers/data/utenti.json).
        private static CCliente NuovoCliente() => new CCliente { id = "100231", nome = "Studio Amministrazioni Rossi S.r.l.", codiceLicenzaGeco = "100231", passwordLicenzaGeco = "K7F2Q9M4" };

        /// <summary>
        /// The text the server returns for every licence request. Reload messages must contain it.
        /// </summary>
        private const string Rifiuto = "Licenza rifiutata: questo server sostitutivo non rilascia, non verifica e non registra licenze.";

        /// <summary>
        /// Signs in, gives the account the server's seed customer and makes it the only active
        /// account. It returns the context and the account object itself, so tests can check its
        /// lists afterwards.
        /// </summary>
        private static async Task<(CContestoApplicazione, CUtente)> AccountConCliente()
        {
            var app = ContestoDiProva.Assicura();
            var account = await AccountTests.AccountAutenticato(app);
            account.listaClienti.Add(NuovoCliente());
            app.Configurazione.ListaAccountLicenza.Clear();
            app.Configurazione.ListaAccountLicenza.Add(account);
            app.Configurazione.GestioneUtenti.SetLoginAccountAttivo(account.Login);
            return (app, account);
        }

        [Fact]
        public async Task RicaricaDatiLicenze_DalMenuAccount_MostraIlRifiutoDelServer()
        {
            var (app, account) = await AccountConCliente();
            var messaggi = new List<string>();
            frmMain main = null;
            int passo = 0;

            CRobotUi.Esegui(() => { main = new frmMain(new CGestioneAggiornamenti(CancellationToken.None)); _ = main.Handle; }, () =>
            {
                if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; return false; }
                if (main == null) return false;
                // The post-increment makes the menu click happen on the first pass only.
                if (passo++ == 0) Membri.Clicca(main, Membri.Voce(main.CreaMenuContestualeAccounts(), "Ricarica dati licenza"));
                // Waits for the answered message and for any progress window to close, so the
                // reload has finished before the asserts read the account.
                return messaggi.Count > 0 && !Application.OpenForms.OfType<FrmProgress>().Any();
            });

            var messaggio = Assert.Single(messaggi);
            Assert.StartsWith("100231", messaggio);
            Assert.Contains(Rifiuto, messaggio);
            // The refused reload leaves the customer with no management licences.
            Assert.Empty(account.listaClienti[0].licenzeServizi.licenze_gestionali);
        }

        [Fact]
        public async Task RicaricaDatiLicenze_SessioneScaduta_DopoIlNuovoLoginRicaricaLAccountEntrato()
        {
            var (app, account) = await AccountConCliente();
            // With the refresh token rejected, the reload cannot renew the session and a login
            // window appears.
            account.refresh_token = "revocato";
            var messaggi = new List<string>();
            frmMain main = null;
            int passo = 0;

            CRobotUi.Esegui(() => { main = new frmMain(new CGestioneAggiornamenti(CancellationToken.None)); _ = main.Handle; }, () =>
            {
                if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; return false; }
                if (CRobotUi.Trova<frmLogin>() is frmLogin login)
                {
                    // Only the password is typed: the test relies on the login field already
                    // holding the account.
                    if (passo == 1)
                    {
                        passo++;
                        Membri.Campo<Control>(login, "txtPassword").Text = AccountTests.Password;
                        Membri.Clicca(login, Membri.Campo<Button>(login, "cmdLogin"));
                    }
                    return false;
                }
                if (main == null) return false;
                if (passo == 0) { passo++; Membri.Clicca(main, Membri.Voce(main.CreaMenuContestualeAccounts(), "Ricarica dati licenza")); }
                // Ends after the new login once the progress window has closed.
                return passo == 2 && !Application.OpenForms.OfType<FrmProgress>().Any();
            });

            // The account signed in again replaces the expired one: the reload is of its customers (none on this
            // server), not of the customers of the account it replaced.
            Assert.StartsWith("La sessione dell'utente", Assert.Single(messaggi));
            var entrato = app.Configurazione.GestioneUtenti.AccountAttivo;
            // The active account is a different object from the expired one; its empty customer
            // list shows the reload did not reuse the old account's customers.
            Assert.NotSame(account, entrato);
            Assert.Empty(entrato.listaClienti);
        }

        [Fact]
        public void SceltaLicenza_FraPiuLicenzeInMemoria_ScegliAnnullaONessuna()
        {
            var app = ContestoDiProva.Assicura();
            CGestoreTipiSoftware.Inizializza();
            var software = new CConfigurazioneGestionale { TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab }.Software;
            var cliente = NuovoCliente();
            // Both licences carry the product code the software looks for and differ only in
            // activation date, three years ago and one year ago.
            var vecchia = new CServizioGestionale { nome = "Vecchia", codice_crm = "G1", codice_servizio = software.GetCodiceProdottoCrm(), data_attivazione = DateTime.Today.AddYears(-3) };
            var nuova = new CServizioGestionale { nome = "Nuova", codice_crm = "G2", codice_servizio = software.GetCodiceProdottoCrm(), data_attivazione = DateTime.Today.AddYears(-1) };
            cliente.licenzeServizi.licenze_gestionali.AddRange(new[] { vecchia, nuova });
            var righe = new List<string>();
            CResult<CServizioGestionale> scelta = null, annullata = null;
            int passo = 0;

            // GetServizioLicenza is called twice in a row. Each call opens frmSceltaLicenza, so
            // the first dialog's result goes to scelta and the second's to annullata.
            CRobotUi.Esegui(() => { scelta = software.GetServizioLicenza(cliente); annullata = software.GetServizioLicenza(cliente); }, () =>
            {
                var form = CRobotUi.Trova<frmSceltaLicenza>();
                if (form == null) return passo == 2;
                var griglia = Membri.Campo<RadGridView>(form, "grdSelezione");
                // passo counts dialog passes. The first pass records the rows and confirms a
                // choice; any later pass cancels.
                if (passo++ == 0)
                {
                    righe.AddRange(griglia.Rows.Select(r => ((CServizioGestionale)r.DataBoundItem).nome));
                    // The first row starts selected, so it is unselected and the second row (the
                    // older licence, per the order asserted below) is picked.
                    griglia.Rows[0].IsSelected = false;
                    griglia.Rows[1].IsSelected = true;
                    Membri.Clicca(form, Membri.Campo<Button>(form, "cmdOk"));
                }
                else Membri.Clicca(form, Membri.Campo<Button>(form, "cmdAnnulla"));
                return false;
            });

            // The grid lists the more recent activation first.
            Assert.Equal(new[] { "Nuova", "Vecchia" }, righe);
            Assert.Same(vecchia, scelta.Data);
            Assert.Equal("Non è stata selezionata una licenza.", annullata.GetMessage());
            cliente.licenzeServizi.licenze_gestionali.Clear();
            // With no licences the call returns this message directly, so it runs outside the
            // robot with no dialog.
            Assert.StartsWith($"Il cliente '{cliente.nome}' non ha una licenza valida per il software", software.GetServizioLicenza(cliente).GetMessage());
        }

        [Fact]
        public void ModuliLicenza_SenzaLicenzaLocale_DiceCheNonCeNe()
        {
            var app = ContestoDiProva.Assicura();
            // Precondition: no local licence is loaded, which is what makes the handler below
            // answer with a message box instead of frmModuliLicenza.
            Assert.Null(app.LicenzaLocale.GetInfoLicenzaUtilizzo());
            var messaggi = new List<string>();
            CRobotUi.Esegui(() =>
            {
                using var main = new frmMain(new CGestioneAggiornamenti(CancellationToken.None));
                // Calls the private click handler directly, with the window as sender, without
                // showing the window.
                Membri.Chiama(main, "cmdMostraInfoModuloLicenze_Click", main, EventArgs.Empty);
            }, () =>
            {
                if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; }
                // The modules window must never open on any pass.
                Assert.Null(CRobotUi.Trova<frmModuliLicenza>());
                return messaggi.Count > 0;
            });
            Assert.Equal(new[] { "Nessuna licenza attiva trovata" }, messaggi);
        }

        [Fact]
        public async Task CambiaLicenza_DelArchivio_LaLicenzaRifiutataNonCambiaNulla()
        {
            var (app, account) = await AccountConCliente();
            // A static switch that stays on for the rest of the process once set here.
            CContestoApplicazione.AbilitaOperazioniAvanzate = true;
            CGestoreTipiSoftware.Inizializza();
            // A unique database name from the fixture, put straight into the SQL text, since a
            // database name cannot be a command parameter.
            string archivio = _pg.NuovoNome("tllic_geco");
            // CREATE DATABASE is run against the maintenance database because the archive does not
            // exist yet.
            Sql("postgres", $"CREATE DATABASE {archivio}");
            Sql(archivio, "CREATE TABLE anagrafica_licenze (id integer PRIMARY KEY, codice_cliente text, codice_controllo_online text)");
            // The archive's one licence row holds the customer code the gestionale was configured
            // with. The assert at the end reads it back unchanged.
            Sql(archivio, "INSERT INTO anagrafica_licenze VALUES (1, @codice, @controllo)", ("codice", "099999"), ("controllo", "VECCHIA1"));
            var gestionale = new CConfigurazioneGestionale
            {
                Descrizione = "GecoMax di prova", TipoSoftware = EnumTipoSoftware.Geco, BrandSoftware = EnumBrandSoftware.DalriNixLab,
                CartellaGestionale = Path.Combine(Path.GetTempPath(), "tllic_" + Guid.NewGuid().ToString("N")), ClienteId = "099999", LicenzaId = "099999",
            };
            Directory.CreateDirectory(gestionale.CartellaGestionale);
            // Writes the connection file into the new folder, pointing the gestionale at the
            // archive just created.
            var salvataggio = gestionale.SalvaFileConfigurazioneDB(archivio, PostgresDiProva.Utente, PostgresDiProva.Password, PostgresDiProva.Server, PostgresDiProva.Porta, "");
            Assert.True(salvataggio.Success, salvataggio.GetMessage());
            var messaggi = new List<string>();
            frmMain main = null;
            int passo = 0;

            CRobotUi.Esegui(() => { main = new frmMain(new CGestioneAggiornamenti(CancellationToken.None)); _ = main.Handle; }, () =>
            {
                if (CRobotUi.MessageBoxAperta() is Form box) { messaggi.Add(CRobotUi.TestoMessageBox(box)); box.DialogResult = DialogResult.OK; return false; }
                // Accepts whatever customer the selection window offers, on every pass it is open.
                if (CRobotUi.Trova<frmSceltaCliente>() is frmSceltaCliente sceltaCliente)
                {
                    Membri.Clicca(sceltaCliente, Membri.Campo<Button>(sceltaCliente, "cmdOk"));
                    return false;
                }
                if (CRobotUi.Trova<frmInserimentoClienteDalriNixLab>() is frmInserimentoClienteDalriNixLab inserimento)
                {
                    // Step 1 submits the customer password and step 2 waits for the refusal box
                    // before closing the form.
                    if (passo == 1)
                    {
                        passo++;
                        Membri.Campo<Control>(inserimento, "txtPasswordLicenza").Text = "K7F2Q9M4";
                        Membri.Clicca(inserimento, Membri.Campo<Button>(inserimento, "cmdSalva"));
                    }
                    else if (passo == 2 && messaggi.Count == 1) { passo++; inserimento.Close(); }
                    return false;
                }
                if (main == null) return false;
                if (passo == 0)
                {
                    passo++;
                    // The gestionale menu is built by a private method and is not shown; its entry
                    // is clicked directly.
                    var menu = (RadContextMenu)Membri.Chiama(main, "CostruisciMenuContestualeGestionali", gestionale);
                    Membri.Clicca(main, Membri.Voce(menu, "Cambia licenza..."));
                }
                return passo == 3;
            });

            // The server's refusal is shown, and nothing changes: the account, the gestionale, the archive.
            Assert.Equal(new[] { "Licenza non valida." }, messaggi);
            Assert.Single(account.listaClienti);
            Assert.Equal("099999", gestionale.LicenzaId);
            // Reads the licence back from the archive to show the refused change did not touch the
            // table.
            Assert.Equal("099999", (await gestionale.GetDatiLicenzaGestionale()).Data.CodiceCliente);

            // Behind the check, registering the licence on the account is refused too, and the refusal is returned.
            var registrazione = await new TLauncher.API.moduli.crm.CApiServerCrmDalriNixLab().SalvaLicenzaOAuthDalriNixLab(account,
                new CReqClienteDalriNixLab { codice_cliente = "100231", codice_password = "K7F2Q9M4" }, CancellationToken.None);
            Assert.False(registrazione.Esito.IsOk);
            // The refused registration comes back as HTTP 422 with the client's failed-call
            // description.
            Assert.Equal(422, (int)registrazione.HttpStatusCode);
            Assert.StartsWith("Chiamata api /licenza fallita", registrazione.Esito.descrizione);
        }

        private static void Sql(string pDatabase, string pSql, params (string, object)[] pParametri)
        {
            using var connessione = new NpgsqlConnection(PostgresDiProva.ConnectionString(pDatabase));
            connessione.Open();
            using var comando = new NpgsqlCommand(pSql, connessione);
            foreach (var (nome, valore) in pParametri) comando.Parameters.AddWithValue(nome, valore);
            comando.ExecuteNonQuery();
        }
    }
}
