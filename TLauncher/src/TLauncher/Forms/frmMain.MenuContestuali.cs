/*
 * Builds the right-click menus of the main launcher form and holds the handlers those menus fire.
 * The menus cover each installed management program, the VoIP client, the licensed accounts and
 * connectivity. It also holds the routines that reload configuration, switch accounts and download
 * licence data. Program-menu handlers find their target in the clicked item's Tag and do nothing
 * when it is not a CConfigurazioneGestionale. Long-running handlers go through
 * FireAndForgetSafeAsync with App.LogService, so their failures are logged instead of thrown to
 * the UI. App.Configurazione, App._monitorManager and _viewGestionali.ListaGestionali are the
 * state the handlers share.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TLauncher.Configurazione;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using static TLauncher.forms.CEstensioniTelerik;
using System.Numerics;
using TLauncher.GestioneUtenti;
using TLauncher.API;
using TLauncher.Applicazione.API;
using TLauncher.API.moduli.crm;
using TLauncher.varie.viewModels;
using Telerik.WinControls.UI;
using System.Net.NetworkInformation;
using TLauncher.Varie;
using TLauncher.forms.userControls;
using LorbeLor;
using TLauncher;
using TLauncher.Applicazione.MonitorPrestazioni;
using DalriNixCommon;

namespace TLauncher.forms
{
    public partial class frmMain : frmBase
    {
        #region menu contestuali

        /// <summary>
        /// Builds the context menu for one management program. Items are appended in the order
        /// written, and some appear only under conditions: brand, advanced-operations flag, VoIP
        /// configurations, debugging. If any step throws, the exception is logged and the menu is
        /// returned holding only the items added before the failure.
        /// </summary>
        private RadContextMenu CostruisciMenuContestualeGestionali(CConfigurazioneGestionale pGestionale)
        {
            //------------------------------------------------------------------------------------------
            void AggiungiVoceMenuGestionale(RadItemCollection pItems, string pTesto, EventHandler pEvento)
            {
                // Local helper that binds pGestionale, so every item added through it is tied to
                // the same program object.
                AggiungiVoceMenu(pItems, pTesto, pEvento, pGestionale);
            }
            //------------------------------------------------------------------------------------------
            var rcm = new RadContextMenu();
            //------------------------------------------------------------------------------------------
            try
            {
                AggiungiVoceMenuGestionale(rcm.Items, "Avvia...", AvviaGestionale_Click);
                AggiungiVoceMenuGestionale(rcm.Items, "Rinomina...(F2)", RinominaGestionale_Click);
                AggiungiVoceMenuGestionale(rcm.Items, "Imposta come 'Gestionale predefinito'", ImpostaGestionalePredefinito_Click);
                AggiungiVoceMenuGestionale(rcm.Items, "Elimina...(CANC)", EliminaGestionale_Click);

                AggiungiVoceMenuSeparator(rcm.Items);

                AggiungiVoceMenuGestionale(rcm.Items, "Verifica aggiornamento...", VerificaAggiornamentoGestionale_Click);
                AggiungiVoceMenuGestionale(rcm.Items, "Esegui aggiornamento...", EseguiAggiornamentoGestionale_Click);
                AggiungiVoceMenuGestionale(rcm.Items, "Crea collegamento sul desktop", CreaCollegamentoDesktop_Click);
                AggiungiVoceMenuGestionale(rcm.Items, "Apri cartella...", ApriCartella_Click);

                // "Cambia licenza" needs both conditions: the DalriNixLab brand and the
                // advanced-operations flag.
                if (App.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                {
                    if (CContestoApplicazione.AbilitaOperazioniAvanzate)
                    {
                        AggiungiVoceMenuGestionale(rcm.Items, "Cambia licenza...", CambiaLicenzaGestionale_Click);
                    }
                }

                // The VoIP section, with its leading separator, is added only when at least one
                // VoIP configuration exists.
                if (App.Configurazione.ListaVoipConfig.Count > 0)
                {
                    AggiungiVoceMenuSeparator(rcm.Items);

                    AggiungiVoceMenuGestionale(rcm.Items, "Associa client VoIP", AssociaAlCentralino_Click);
                    AggiungiVoceMenuGestionale(rcm.Items, "Dissocia client VoIP", DissociaDaCentralino_Click);
                }

                AggiungiVoceMenuSeparator(rcm.Items);

                AggiungiVoceMenuGestionale(rcm.Items, "Parametri di connessione archivio...", ConfiguraParametriDb_Click);
                // Connection listing and Vacuum/Analyze are hidden unless advanced operations are
                // enabled. Backup and restore are always present.
                if (CContestoApplicazione.AbilitaOperazioniAvanzate)
                {
                    AggiungiVoceMenuGestionale(rcm.Items, "Mostra connessioni attive db...", MostraConnessioni_Click);
                    AggiungiVoceMenuGestionale(rcm.Items, "Manutenzione db (Vacuum/Analyze)...", EseguiVacuumAnalyze_Click);
                }
                AggiungiVoceMenuGestionale(rcm.Items, "Effettua il backup dell'archivio...", EffettuaBackup_Click);
                AggiungiVoceMenuGestionale(rcm.Items, "Effettua il ripristino da un backup...", EffettuaRestoreDb_Click);

                AggiungiVoceMenuSeparator(rcm.Items);

                AggiungiVoceMenuGestionale(rcm.Items, "Imposta credenziali accesso...", ImpostaCredenzialiAccesso_Click);

                if (CContestoApplicazione.AbilitaOperazioniAvanzate)
                {
                    AggiungiVoceMenuGestionale(rcm.Items, "Migrazione archivio in V-Box...", MigrazioneVBox_Click);
                    AggiungiVoceMenuGestionale(rcm.Items, "Check samba vbox...", clickCheckSambaVbox);
                    AggiungiVoceMenuGestionale(rcm.Items, "Copia settings.ini di default...", clickCopiaSettingsIniDefault);

                    // This check is nested, so the test item needs both advanced operations and
                    // execution from Visual Studio.
                    if (CContestoApplicazione.EsecuzioneDaVisualStudio)
                    {
                        AggiungiVoceMenuGestionale(rcm.Items, "Test gestionale...", clickTestGestionale);
                    }
                }

                // This check is independent of the advanced-operations flag.
                if (CContestoApplicazione.isDebugging)
                {
                    AggiungiVoceMenuGestionale(rcm.Items, "Test copia files migrazione V-Box...", MigrazioneVBoxFiles_Click);
                }

                AggiungiVoceMenuSeparator(rcm.Items);

                // Parent item of a submenu. It has no click handler and is added with the
                // three-argument overload, without the program.
                RadMenuItem monitorMenu = AggiungiVoceMenu(rcm.Items, "Monitoraggio prestazioni gestionale", null);
                // The label reflects the monitoring state when the menu is built.
                // clickAttivaFermaMonitoraggio checks the state again on click, so the action
                // follows the current state even if the label is stale.
                var monitoraggioAttivo = App._monitorManager.IsMonitorAttivo(pGestionale);
                AggiungiVoceMenuGestionale(monitorMenu.Items, monitoraggioAttivo ? "Ferma monitoraggio" : "Attiva monitoraggio", clickAttivaFermaMonitoraggio);
                AggiungiVoceMenuGestionale(monitorMenu.Items, "Consulta storico prestazioni...", clickConsultaStoricoPrestazioni);
                AggiungiVoceMenuGestionale(monitorMenu.Items, "Apri log storico prestazioni...", clickApriStoricoPrestazioni);

                RadMenuItem tBoxMenu = AggiungiVoceMenu(rcm.Items, "Monitoraggio prestazioni T-Box", null);
                // T-Box monitoring counts as active whenever TBoxIp is non-empty. The lambda
                // resolves the program from the sender at click time and runs the state change in
                // the background.
                var tbAttivo = !string.IsNullOrEmpty(pGestionale.TBoxIp);
                AggiungiVoceMenuGestionale(tBoxMenu.Items, tbAttivo ? "Ferma monitoraggio TBox" : "Attiva monitoraggio TBox", (s, e) => this.FireAndForgetSafeAsync(() => CambiaStatoMonitorTBox(GetGestionaleMenuContestuale(s)), App.LogService));
                AggiungiVoceMenuGestionale(tBoxMenu.Items, "Configura monitor T-Box...", clickConfiguraMonitorTBox);
                // This entry goes on the top-level menu, not inside either monitoring submenu.
                AggiungiVoceMenuGestionale(rcm.Items, "Prestazioni in tempo reale...", clickApriPrestazioniRealTime);
            }
            catch (Exception ex)
            {
                App.LogService.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'");
            }

            return rcm;
        }

        /// <summary>
        /// Returns the program stored in the menu item's Tag. It returns null when the sender is
        /// not a RadMenuItem or the Tag holds another type, and every caller in this file stops on
        /// null.
        /// </summary>
        private CConfigurazioneGestionale GetGestionaleMenuContestuale(object pSender)
        {
            if (pSender is RadMenuItem rmi &&
                rmi.Tag is CConfigurazioneGestionale gestionale)
            {
                return gestionale;
            }

            return null;
        }

        /// <summary>
        /// Toggles performance monitoring for the clicked program. When monitoring is off, it asks
        /// for a sampling interval before starting. When monitoring is on, it stops.
        /// </summary>
        private void clickAttivaFermaMonitoraggio(object sender, EventArgs e)
        {
            var gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null)
                return;

            if (!App._monitorManager.IsMonitorAttivo(gestionale))
            {
                // The dialog starts at "60". The validator returns a tuple of (valid, value,
                // message). Only integers of 20 or more are accepted, and non-numeric text gets
                // the same message as values that are too small.
                var intervalloSec = frmChiediValore.MostraForm("Intervallo campionamento",
                                                               "Intervallo campionamento (in secondi)",
                                                               "60",
                                                               (s) =>
                                                               {
                                                                   if (int.TryParse(s, out int q))
                                                                   {
                                                                       if (q >= 20)
                                                                           return (true, q, null);
                                                                       else
                                                                           return (false, null, $"Il numero deve essere maggiore di 20 secondi.");
                                                                   }
                                                                   else
                                                                   {
                                                                       return (false, null, $"Il numero deve essere maggiore di 20 secondi.");
                                                                   }
                                                               },
                                                               this
                                                               );

                // Monitoring starts only when the dialog hands back an int. Any other result
                // leaves monitoring off. For example, entering 60 starts sampling every 60 ×
                // _MillisecondiSecondo.
                if (intervalloSec is int secondi)
                {
                    int campionamentoInMillisecondi = secondi * CConstantiPortale._MillisecondiSecondo;

                    App._monitorManager.AvviaMonitoraggio(gestionale, campionamentoInMillisecondi);
                }
            }
            else
            {
                App._monitorManager.FermaMonitoraggio(gestionale, true);
            }

            // Runs after either branch, and also after a cancelled dialog, so the row's appearance
            // always matches the monitor state again.
            ucElencoAggiornamenti.AggiornaAspetto(GetDataRowFromGestionale(gestionale));
        }

        /// <summary>
        /// Opens the live performance window for the clicked program without blocking the menu
        /// click.
        /// </summary>
        private void clickApriPrestazioniRealTime(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                var gestionale = GetGestionaleMenuContestuale(sender);
                if (gestionale == null)
                    return;

                await frmPrestazioni.MostraForm(gestionale, TipoMonitoraggioEnum.RealTime);
            }, App.LogService);
        }

        /// <summary>
        /// Same flow as the real-time view, but opens the window in historical mode.
        /// </summary>
        private void clickConsultaStoricoPrestazioni(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                var gestionale = GetGestionaleMenuContestuale(sender);
                if (gestionale == null)
                    return;

                await frmPrestazioni.MostraForm(gestionale, TipoMonitoraggioEnum.Storico);
            }, App.LogService);
        }

        /// <summary>
        /// Opens the program's performance-log folder in Explorer. If the folder does not exist
        /// yet, nothing happens and no message is shown.
        /// </summary>
        private void clickApriStoricoPrestazioni(object sender, EventArgs e)
        {
            var gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null)
                return;

            var dir = CMonitorPrestazioniManager.GetPathLogSubDir(gestionale);
            if (Directory.Exists(dir))
            {
                _ = Process.Start("explorer.exe", dir);
            }
        }

        /// <summary>
        /// Builds a one-item menu whose only action restarts the VoIP switchboard connection.
        /// </summary>
        public RadContextMenu CreaMenuContestualeVoip()
        {
            RadContextMenu rcm = new RadContextMenu();
            var mnuRiavviaConnessioneVoip = new RadMenuItem("Riavvia connessione centralino VoIP...");
            mnuRiavviaConnessioneVoip.Click -= cmdRiavviaVoip_Click;
            mnuRiavviaConnessioneVoip.Click += cmdRiavviaVoip_Click;
            rcm.Items.Add(mnuRiavviaConnessioneVoip);
            return rcm;
        }

        /// <summary>
        /// Builds the account menu. It returns null when no account is active. Otherwise it lists
        /// one item per licensed account, then "add user", a separator, and the actions for the
        /// active account.
        /// </summary>
        public RadContextMenu CreaMenuContestualeAccounts()
        {
            var utente = App.Configurazione.GestioneUtenti.AccountAttivo;
            if (utente == null)
                return null;

            RadContextMenu rcm = new RadContextMenu();

            //lista account
            var listaAccount = App.Configurazione.ListaAccountLicenza;
            foreach (var account in listaAccount)
            {
                // A null display name becomes an empty label instead of failing.
                RadMenuItem rmi = new RadMenuItem(account.NomeDaStampare ?? "");
                ApplicaStileUtenteCorrente(rmi, account);
                // Each lambda captures the current iteration's account, because foreach gives a
                // fresh variable per iteration. Each item therefore switches to its own account.
                EventHandler eh = (s, e) => cambiaAccount_Click(s, e, "", account);
                rmi.Click -= eh;
                rmi.Click += eh;
                // Evaluated when the menu is built, not when clicked. Switching is disabled for
                // every account while any management program instance is running.
                bool vistaMultipleLicenzeAbilitata = App.GetIstanzeGestionaliInEsecuzione().Count == 0;
                rmi.Enabled = vistaMultipleLicenzeAbilitata;
                rcm.Items.Add(rmi);
            }

            RadMenuItem rmiAggiungi = new RadMenuItem("Aggiungi un nuovo utente...");
            rmiAggiungi.Click -= MnuAggiungiAccount_Click;
            rmiAggiungi.Click += MnuAggiungiAccount_Click;
            rcm.Items.Add(rmiAggiungi);

            rcm.Items.Add(new RadMenuSeparatorItem());

            AggiungiVociMenuAccount(utente, rcm);
            return rcm;

            // Marks only the active account: it is checked, drawn in the theme's main colour and
            // in bold. Other items keep default styling.
            void ApplicaStileUtenteCorrente(RadMenuItem rmi, CUtente k)
            {
                rmi.IsChecked = App.Configurazione.GestioneUtenti.IsAccountAttivo(k);
                if (rmi.IsChecked)
                {
                    rmi.ForeColor = App.Configurazione.TemaDistributore.ColorePrincipale;
                    rmi.Font = new Font(rmi.Font, FontStyle.Bold);
                }
            }
        }

        /// <summary>
        /// Static, so it can be built without a form instance. Clicking "Verifica..." reruns the
        /// general connectivity check on the main form, and its boolean result is ignored.
        /// </summary>
        public static RadContextMenu CreaMenuContestualeConnettivita()
        {
            RadContextMenu rcm = new RadContextMenu();
            var mnuVerifica = new RadMenuItem("Verifica...");
            mnuVerifica.Click += (sender, e) =>
            {
                App.FormPrincipale.FireAndForgetSafeAsync(async () =>
                {
                    await App.GestoreConnettivita.AggiornaStatoGenerale();
                }, App.LogService);
            };

            rcm.Items.Add(mnuVerifica);
            return rcm;
        }

        #endregion

        #region app functions

        /// <summary>
        /// Reloads the configuration and rebuilds the form. Layout is suspended for the whole
        /// refresh and resumed in finally, whether the refresh succeeds, fails or throws. A
        /// configuration load failure is shown to the user and returned. An unexpected exception is
        /// only returned as an error result.
        /// </summary>
        private CResult<bool> RefreshDati()
        {
            try
            {
                SuspendLayout();

                // Captured before the reload so the same user can be made active again afterwards.
                var currentAccount = App.Configurazione.GestioneUtenti.AccountAttivo;

                var esitoCaricamento = App.CaricaConfigurazione();
                if (esitoCaricamento.Failure)
                {
                    var msg = $"Errore durante il caricamento della configurazione:\n" + esitoCaricamento.GetMessage();
                    _ = MessageBox.Show(msg, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return new CErrorResult<bool>(msg);
                }

                //assicura l'utente corrente
                App.Configurazione.GestioneUtenti.SetLoginAccountAttivo(currentAccount.Login);

                // After the active user is restored, the list, menus, PC and user info, user
                // button and theme are rebuilt in that order.
                AggiornaDatiListaGestionaliCompleta();

                CostruisciMenuContestuali();
                AggiornaInfoPcEUtenteLoggato();

                btnUtente.ImpostaStileUtenteGoogle(currentAccount);

                ApplicaTemaTelerik();

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return new CErrorResult<bool>($"Errore imprevisto in {CUtility.GetFunzioneChiamante()} : {ex}");
            }
            finally
            {
                ResumeLayout(false);
            }
        }

        /// <summary>
        /// Refreshes the tokens of the currently active account behind a progress window. On
        /// failure it shows the error and asks the user to pick an account again. If that choice
        /// also fails, the application is forced to exit.
        /// </summary>
        private void refreshToken_Click(object sender, EventArgs e, string message, CUtente account)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                var api = CApiServerFactory.getCrmApiHelper();

                var accountAttivo = App.Configurazione.GestioneUtenti.AccountAttivo;
                var accessTokenAttuale = CGestioneUtenti.GetAccessToken(accountAttivo);
                var refreshTokenAttuale = CGestioneUtenti.GetRefreshToken(accountAttivo);
                // The progress callback turns a refresh failure into a generic-error outcome, so
                // only IsOk and descrizione are read afterwards.
                var esito = await FrmProgress.MostraForm<CEsitoOperazione>("", "Refresh token...", this, async () =>
                {
                    var authTokensResult = await api.DoRefreshToken(accountAttivo, accessTokenAttuale, refreshTokenAttuale);
                    if (authTokensResult.Failure)
                        return CEsitoOperazione.CreaEsitoErrore(authTokensResult.GetMessage(), DalriNixCommon.TipoErroreEnum.ERRORE_GENERICO);

                    return CEsitoOperazione.CreaEsitoOK(true);
                });

                if (esito.IsOk)
                {
                    _ = MessageBox.Show($"Token aggiornato", "Refresh token", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    _ = MessageBox.Show(esito.descrizione, "Refresh token", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    var esitoLogin = await App.SceltaUtente();
                    if (esitoLogin.Failure)
                    {
                        _ = MessageBox.Show(esitoLogin.GetMessage(), "Errore login", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        App.UscitaForzata();
                    }
                }
            }, App.LogService);
        }

        /// <summary>
        /// Fetches the account identified by message from the CRM API and shows it in a long-text
        /// window. The window also shows the grants found in the account's access-token payload, as
        /// indented JSON.
        /// </summary>
        private void dettagliAccount_Click(object sender, EventArgs e, string message, CUtente account)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                var api = CApiServerFactory.getCrmApiHelper();
                var accessToken = CGestioneUtenti.GetAccessToken(account);

                var esito = await FrmProgress.MostraForm<CCoreAccount>("", "Prelievo dettagli account...", this, async () =>
                {
                    // On API failure an empty CCoreAccount is used, so the window still opens,
                    // showing empty details next to the token grants.
                    var authTokensResult = await api.getAccount(message, accessToken);
                    if (authTokensResult.Failure) 
                        return new CCoreAccount();
                    
                    return authTokensResult.Data;
                });

                var stringaVisualizzazione = $"Generalità\n\n{DorretiaCodificaCrm.CreaCodificaPerVisualizzazione(esito)}\n\nGruppi\n\n{JsonConvert.SerializeObject(CGestioneUtenti.GetAccessTokenAsJwt(account).Payload.Grants, Formatting.Indented)}";
                _ = frmTestoLungo.MostraForm($"Dettagli utente {message}", stringaVisualizzazione, this);
            }, App.LogService);
        }

        /// <summary>
        /// Returns false after warning the user when the general connectivity check fails. Callers
        /// use it to stop before any call to the authentication server.
        /// </summary>
        private static async Task<bool> VerificaConnettivitaOAuth()
        {
            if (!await App.GestoreConnettivita.AggiornaStatoGenerale())
            {
                _ = MessageBox.Show($"In questo momento non è possibile\ncontattare il server di autenticazione.\n\nVerificare la connettività di rete.", "Verifica connettività", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Downloads licence data again for the active account. It first refreshes the session,
        /// forcing a new login if the refresh fails. It then rebuilds menus, saves configuration
        /// and list, and reruns the V-Box check. It returns false only when there is no user,
        /// connectivity is missing or the login fails.
        /// </summary>
        private async Task<bool> RicaricaDatiLicenze()
        {
            var utente = App.Configurazione.GestioneUtenti.AccountAttivo;
            if (utente == null)
            {
                _ = MessageBox.Show("Non esistono utenti autenticati.", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!await VerificaConnettivitaOAuth())
                return false;

            var api = CApiServerFactory.getCrmApiHelper();
            var accessToken = CGestioneUtenti.GetAccessToken(utente);
            var refreshToken = CGestioneUtenti.GetRefreshToken(utente);
            var esitoRefresh = await api.DoRefreshToken(utente, accessToken, refreshToken);
            if (esitoRefresh.Failure)
            {
                // Connectivity is checked again after a failed refresh, so a network outage ends
                // here instead of being reported as an expired session.
                if (!await VerificaConnettivitaOAuth())
                    return false;

                var msg = $"La sessione dell'utente {utente.NomeDaStampare}\n" +
                          $"è scaduta.\n\n" +
                          $"E' necessario effettuare un nuovo login.";

                _ = MessageBox.Show(msg, "Sessione scaduta", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // After a successful new login, execution falls through to the licence download
                // for the account signed in now, which replaced this one in the account list.
                var resLogin = App.EffettuaLogin(utente, true);
                if (resLogin.Failure)
                {
                    _ = MessageBox.Show(resLogin.GetMessage(), "Errore login", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                utente = resLogin.Data;
            }

            var esito = await FrmProgress.MostraForm<CResult<bool>>("", "Prelievo dati licenze...", this, async () =>
            {
                return await App.OttieniServiziClienti(utente);
            });
            // A failed download is only shown. The menus, configuration save and list refresh
            // still run, and the method still returns true.
            if (esito.Failure)
                _ = MessageBox.Show(esito.GetMessage(), "Prelievo dati licenze", MessageBoxButtons.OK, MessageBoxIcon.Error);

            CostruisciMenuContestuali();

            App.Configurazione.Save();

            AggiornaDatiListaGestionaliCompleta();
            AggiornaInfoPcEUtenteLoggato();

            // Both V-Box flags are cleared so the following check runs again instead of being
            // skipped as already done.
            _vBoxVerificaInCorso = false;
            _vBoxWizardEseguito = false;
            await VerificaSeVpnNecessariaOWizardMigrazione();
            return true;
        }

        /// <summary>
        /// Runs the modal licence reload in the background, with errors sent to the log.
        /// </summary>
        private void ricaricaLicenze_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                await RicaricaDatiLicenzeModale();
            }, App.LogService);
        }

        /// <summary>
        /// Makes the given account active across the application. A new login is required when the
        /// configuration demands it on every switch, when forzaLogin is set, or when the account is
        /// no longer authenticated. Only after that does the account become active, the UI refresh,
        /// the client services download, and the Samba credentials get set.
        /// </summary>
        private async Task<CResult<bool>> CambiaAccount(CUtente account, bool forzaLogin = false)
        {
            try
            {
                var accountAutenticato = await account.VerificaSeAutenticato();
                if (App.Configurazione.ChiediLoginSeCambioUtente || forzaLogin || !accountAutenticato)
                {
                    var loginResult = App.EffettuaLogin(account, true);
                    if (loginResult.Failure)
                    {
                        return new CErrorResult<bool>($"Errore durante il login dell'utente {account.NomeDaStampare}:\n{loginResult.GetMessage()}");
                    }
                }

                //imposta l'utente corrente/dati tenant in tutta l'app
                App.Configurazione.GestioneUtenti.SetLoginAccountAttivo(account.Login);

                AggiornaInfoPcEUtenteLoggato();
                btnUtente.ImpostaStileUtenteGoogle(account);
                AggiornaDatiListaGestionaliCompleta();

                // The outcome of the services download is not checked. The switch still reports
                // success afterwards.
                await App.OttieniServiziClienti(account);                
                App.ImpostaCredenzialiWindowsSamba(account);
                return new CSuccessResult<bool>( true);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                return CUtility.CreaErroreDaEccezione<bool>(ex);
            }
        }

        /// <summary>
        /// Switches to the captured account in the background and shows a message box if the switch
        /// fails.
        /// </summary>
        private void cambiaAccount_Click(object sender, EventArgs e, string message, CUtente account)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                var esitoCambioAccount = await CambiaAccount(account);
                if (esitoCambioAccount.Failure)
                {
                    _ = MessageBox.Show(esitoCambioAccount.GetMessage(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }, App.LogService);
        }

        /// <summary>
        /// Adds a new user: it checks connectivity, then logs in with no preset account. A failed
        /// or cancelled login is only logged in debug mode. On success it downloads the new user's
        /// services and refreshes the list.
        /// </summary>
        private void MnuAggiungiAccount_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                if (!await VerificaConnettivitaOAuth())
                    return;

                var loginResult = App.EffettuaLogin(null, false);

                if (loginResult.Failure)
                {
                    App.LogIfDebugging(loginResult.GetMessage());
                    return;
                }

                var utente = loginResult.Data;

                await App.OttieniServiziClienti(utente);

                AggiornaDatiListaGestionaliCompleta();
            }, App.LogService);
        }

        /// <summary>
        /// Installs the CSoftware stored in the clicked item's Tag. Right-button clicks, and
        /// senders that are not menu items tagged with CSoftware, are ignored.
        /// </summary>
        private void InstallaNuovoSoftware_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                var msea = e as MouseEventArgs;
                if (msea != null && msea.Button == MouseButtons.Right)
                    return;

                if (sender is not RadMenuItem rmi)
                    return;

                if (rmi.Tag is not CSoftware software)
                    return;

                await InstallaSoftware(software);
            }, App.LogService);
        }

        /// <summary>
        /// Checks launcher updates, passing false, then checks program updates, and only then
        /// rebinds the list, so it shows the results of the check.
        /// </summary>
        private void MnuVerificaAggiornamenti_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                VerificaEdEseguiAggiornamentiLauncher(false);
                await VerificaAggiornamentiGestionali();
                ucElencoAggiornamenti.SetDataSource(_viewGestionali.ListaGestionali);
            }, App.LogService);
        }

        private void MnuAddGestionale_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                await AggiungiGestionaleEsistente();
            }, App.LogService);
        }

        #endregion

        #region menu contestuale gestionali

        /// <summary>
        /// Finds the list row for a program by matching CartellaGestionale. It takes the first
        /// match and returns null when no row has that folder.
        /// </summary>
        private CDataRowGestionali? GetDataRowFromGestionale(CConfigurazioneGestionale gestionale)
        {
            return _viewGestionali.ListaGestionali.Where(r => r.CartellaGestionale == gestionale.CartellaGestionale).FirstOrDefault();
        }

        /// <summary>
        /// Starts the clicked program on its own thread. It does nothing when the item has no
        /// program, no matching row exists, or the row's licence is not valid.
        /// </summary>
        private void AvviaGestionale_Click(object sender, EventArgs e)
        {
            var gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null) return;

            var vistaGestionale = GetDataRowFromGestionale(gestionale);
            if (vistaGestionale == null) return;

            if (!vistaGestionale.LicenzaValida)
                return;

            App.AvviaGestionaleInThread(gestionale);
        }

        /// <summary>
        /// Renames a program. The dialog is prefilled with its description, or with its database
        /// name when the description is empty; that name is null if there are no DB parameters.
        /// </summary>
        private void RinominaGestionale(CConfigurazioneGestionale gestionale)
        {
            var nomeAttuale = "";
            if (string.IsNullOrEmpty(gestionale.Descrizione))
            {
                nomeAttuale = gestionale.ParametriDB?.Database;
            }
            else
            {
                nomeAttuale = gestionale.Descrizione;
            }

            var risultatoDialog = frmInputBox.MostraForm("Rinomina", "Inserisci il nuovo nome del gestionale", nomeAttuale, this);

            // Cancelling the dialog leaves the shortcut, configuration and list row untouched.
            if (risultatoDialog.NoScelta)
                return;

            var nuovoNome = risultatoDialog.input;

            // The desktop shortcut is renamed while Descrizione still holds the old name. The new
            // name is stored only after that.
            gestionale.RinominaCollegamentoSuDesktop(nuovoNome);

            gestionale.Descrizione = nuovoNome;
            // The configuration is saved and the list reordered. Then the matching row gets the
            // new description and its change is notified so the grid redraws.
            _viewGestionali.SalvaConfigurazioneEOrdinaListaGestionali();

            var vG = _viewGestionali.ListaGestionali.Where(r => r.CartellaGestionale == gestionale.CartellaGestionale).FirstOrDefault();
            vG.Descrizione = gestionale.Descrizione;

            NotificaAggiornamentoARigaList(vG, "");
        }

        private void RinominaGestionale_Click(object sender, EventArgs e)
        {
            var gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null) return;

            RinominaGestionale(gestionale);
        }

        /// <summary>
        /// Creates a desktop shortcut for a program. With chiediConferma true, it runs only if the
        /// user answers Yes and then reports success. With chiediConferma false, risposta stays
        /// None, but eseguiCreazione is still true, so it runs without any message on success.
        /// </summary>
        public static void CreaCollegamentoDesktop(string descrizione, CConfigurazioneGestionale gestionale, bool chiediConferma)
        {
            var risposta = DialogResult.None;

            if (chiediConferma)
                risposta = MessageBox.Show("Vuoi creare un collegamento sul desktop per avviare il gestionale?", "Collegamento sul desktop", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            bool eseguiCreazione = risposta == DialogResult.Yes || !chiediConferma;
            if (eseguiCreazione)
            {
                // An empty descrizione triggers a name prompt, prefilled with the program
                // description or "". Cancelling the prompt aborts creation.
                if (string.IsNullOrEmpty(descrizione))
                {
                    var risultatoDialog = frmInputBox.MostraForm("Crea collegamento", "Inserisci un nome per il collegamento sul desktop", gestionale.Descrizione ?? "", App.FormPrincipale);

                    if (risultatoDialog.NoScelta)
                        return;
                    descrizione = risultatoDialog.input;
                }

                var creaCollegamentoResult = gestionale.CreaCollegamentoDesktop(descrizione);
                if (creaCollegamentoResult.Failure)
                {
                    // A creation failure is always shown, whatever the value of chiediConferma.
                    _ = MessageBox.Show("Errore durante la creazione del collegamento sul desktop: " + creaCollegamentoResult.GetMessage(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (chiediConferma)
                    _ = MessageBox.Show("Collegamento sul desktop creato con successo", "Informazione", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Passes an empty name and no confirmation: the user is always asked for a shortcut name,
        /// and no success message follows.
        /// </summary>
        private void CreaCollegamentoDesktop_Click(object sender, EventArgs e)
        {
            var gestionale = GetGestionaleMenuContestuale(sender);
            if (gestionale == null) return;

            CreaCollegamentoDesktop("", gestionale, false);
        }

        #endregion
    }
}
