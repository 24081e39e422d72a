/*
 * Diagnostic and test actions of the main form, plus the code that loads data for a
 * management-software row and shows the running instances. EseguiDataBindingIstanzeInExec joins
 * the running instances with their configurations and binds the result to lstClientConnessi. The
 * context menu built by CostruisciMenuContestualeIstanzeInEsecuzione reads the selected row back
 * through GetIstanzaSelezionata, so the list must have been bound before any menu action can find
 * an instance. Long-running button handlers run inside FireAndForgetSafeAsync with App.LogService
 * and usually wrap their work in FrmProgress.MostraFormCancellable, which passes a cancellation
 * token and a progress reporter to the callback and returns its result. All handlers share the App
 * singletons (Configurazione, ModuloDownload, ModuloComunicazioni, LicenzaLocale).
 */
using CommandLine;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TLauncher.forms.Notifiche;
using TLauncher.Varie;
using Timer = System.Timers.Timer;
using TLauncher.varie.viewModels;
using TLauncher.varie;
using TLauncher.varie.GestioneAggiornamenti;
using System.Linq.Expressions;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie.tools;
using TLauncher.varie.download;
using DalriNixCommon;
using TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;
using TLauncher.forms;
using TLauncher.Applicazione.API.moduli.ticket;
using TLauncher.Applicazione.Varie;
using System.Net.Http;

using Telerik.WinControls.UI;

using AutoUpdaterDotNET;

using System.Net.Sockets;

using System.Net.NetworkInformation;
using System.ServiceProcess;
using TLauncher.Applicazione.Varie.WireGuard;
using TLauncher.Applicazione.Varie.Vpn.OpenVpn;
using static TLauncher.Applicazione.Varie.WireGuard.CWireGuardManager;


namespace TLauncher.forms
{
    public partial class frmMain : frmBase
    {
        /// <summary>
        /// Loads one row in two steps, a synchronous initial check and then the awaited database
        /// completion. It returns true only when both succeed. Each failure leaves the row in
        /// DatiNonCaricati with a message, and any exception is turned into an error through
        /// CUtility and gives false. Because of ConfigureAwait(false), the code after each await
        /// may run on a thread-pool thread rather than the UI thread.
        /// </summary>
        private async Task<bool> CompletaDatiAsincroniPerRiga(CDataRowGestionali riga)
        {
            try
            {
                // The row is marked as loading before any check runs, so it shows that state for
                // as long as both steps are in progress.
                riga.ImpostaStato(EnumStatoDatiGestionale.DatiInCaricamento);
                var esitoVerificaIniziale = riga.VerificaInizialeGestionale();
                if (esitoVerificaIniziale.Failure)
                {
                    // A failed initial check ends the method before the database is queried, and
                    // the check's own message is stored with Errore severity.
                    riga.ImpostaStato(EnumStatoDatiGestionale.DatiNonCaricati , EsitoOperazioneEnum.Errore  , esitoVerificaIniziale.GetMessage());
                    return false;
                }

                var esitoCompleta = await riga.CompletaConInfoProvenientiDalDB ().ConfigureAwait(false);
                if (!esitoCompleta.IsOk)
                {
                    // On a failed completion the typed error is both added to the row's error list
                    // and used for the state, with the error's own severity and full message.
                    var errore = esitoCompleta.GetdatoAggiuntivoTipizzato();
                    riga.AggiungiErroreGestionale(errore);
                    riga.ImpostaStato(EnumStatoDatiGestionale.DatiNonCaricati , errore.Severita , errore.GetMessaggioCompleto ());
                    return false;
                }

                // The row is marked available before the license check. The result of
                // VerificaLicenza is awaited but not used, so the method still returns true
                // whatever the check finds.
                riga.ImpostaStato(EnumStatoDatiGestionale.DatiDisponibili);
                await riga.VerificaLicenza().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                CUtility.CreaErroreDaEccezione (ex , "" , "" , nameof (CompletaDatiAsincroniPerRiga));
                return false;
            }
           
        }



        /// <summary>
        /// Rebuilds the connected-clients list from scratch: it clears the items, sets the details
        /// view, and binds a new list of CDataRowIstanze. SuspendLayout and ResumeLayout bracket
        /// the rebuild so the control redraws only once at the end.
        /// </summary>
        void EseguiDataBindingIstanzeInExec()
        {
            this.lstClientConnessi.SuspendLayout();
            this.lstClientConnessi.Items.Clear();
            this.lstClientConnessi.ViewType = ListViewType.DetailsView;
            this.lstClientConnessi.ShowGridLines = true;
            this.lstClientConnessi.FullRowSelect = true;
            // The null-forgiving operators assume the communications module and its named-pipes
            // server already exist when the list is refreshed. The returned IDs are compared with
            // process IDs below.
            var listaIdClients = App.ModuloComunicazioni!.NamedPipesServer!.GetIdClientConnessi ();
            // This is an inner join on ConfigId and Id. A running instance with no matching
            // configuration gets no row, and two configurations sharing one Id would produce two
            // rows for the same process. Connessa is "Sì" only when the instance's process ID is
            // among the connected named-pipe client IDs.
            var ds = App.GetIstanzeGestionaliInEsecuzione()
                     .Join(App.Configurazione.ListaConfigurazioniGestionali,
                           ic => ic.ConfigId,
                           configs => configs.Id,
                           (ic,  configs) => new CDataRowIstanze
                           {
                               Pid = ic.ProcessID,
                               Descrizione = configs.Descrizione,
                               ConfigId = configs.Id,
                               Connessa = listaIdClients.Contains (ic.ProcessID)  ? "Sì" : "No",
                           })
                     .ToList();


            // The bound items are CDataRowIstanze objects; GetIstanzaSelezionata casts
            // DataBoundItem back to this type.
            this.lstClientConnessi.DataSource = ds;
            this.lstClientConnessi.ResumeLayout ();
        }


        /// <summary>
        /// Rebuilds the connected-clients context menu. It is cleared first so that repeated calls
        /// do not stack duplicate entries. The three entries refresh the list, kill the selected
        /// instance, and bring the selected instance to the front.
        /// </summary>
        public void CostruisciMenuContestualeIstanzeInEsecuzione ()
        {
            var contextMenu = _mnuContestualeClientsNP;
            contextMenu.Items.Clear();

            AggiungiVoceMenu(contextMenu.Items, "Aggiorna", (s, e) =>
            {
                EseguiDataBindingIstanzeInExec();
            });

            AggiungiVoceMenu(contextMenu.Items , "Termina client"  , async () =>
            {
                // A failed lookup (nothing selected, or the process is no longer running) quietly
                // ends the action without a message.
                var esitoGetIstanza = GetIstanzaSelezionata();
                if(esitoGetIstanza.Failure) return;
                var (riga, istanza ) = esitoGetIstanza.Data;

                if (istanza == null) return; 


                var dr = MessageBox.Show($"ATTENZIONE:\n\nTerminare forzatamente il gestionale '{riga.Descrizione}'\n" +
                                       $"potrebbe causare la perdita di dati o interrompere\n" +
                                       $"operazioni importanti in corso.\n" +
                                       $"Questa operazione va utilizzata soltanto nel caso il gestionale non risponda.\n\n" +
                                       $"Sei sicuro di voler procedere?"
                                       , "Conferma terminazione", MessageBoxButtons.YesNo , MessageBoxIcon.Warning);
                // Only an explicit No cancels; with a YesNo box the only other answer is Yes.
                if (dr == DialogResult.No) return; 

                // The process is looked up again by the PID stored on the live instance, killed,
                // and awaited until it exits. Only then is the list rebuilt, so the refresh
                // happens after the process has ended.
                var p = System.Diagnostics.Process.GetProcessById(istanza.ProcessID);
                p.Kill();
                await p.WaitForExitAsync();
                await Task.Delay(_SpySysMenuID);
                EseguiDataBindingIstanzeInExec ();
            });

            // Uses the same selection lookup as the kill entry and calls BringWindowToFront on the
            // live instance it finds.
            AggiungiVoceMenu(contextMenu.Items, "Porta in primo piano", (s, e) => {
                var esitoGetIstanza = GetIstanzaSelezionata ();
                if (esitoGetIstanza.Failure) return;

                var (riga, istanza) = esitoGetIstanza.Data;

                if(istanza == null) return;
                istanza.BringWindowToFront();
            });


            lstClientConnessi.ContextMenuStrip = contextMenu;
        }



        /// <summary>
        /// Returns the row bound to the first selected item together with the running instance
        /// whose ProcessID equals the row's Pid. The result is an error when nothing is selected or
        /// when no running instance has that PID any more, for example after the process has exited
        /// since the last refresh. Any exception, such as a failed cast, becomes an error result
        /// carrying the exception text.
        /// </summary>
        CResult<(CDataRowIstanze riga, CIstanzaGestionale? istanza)> GetIstanzaSelezionata()
        {
            try
            {
                CDataRowIstanze?        riga = null;
                CIstanzaGestionale? istanza = null;

                if (lstClientConnessi.SelectedItems.Count > 0)
                {
                    var selItem = lstClientConnessi.SelectedItems[0];
                    riga = (CDataRowIstanze)selItem.DataBoundItem;

                    istanza = App.GetIstanzeGestionaliInEsecuzione()
                                .Where(i => i.ProcessID == riga.Pid)
                                .FirstOrDefault();
                }
                // This check also covers an empty selection, because both variables keep their
                // null starting values in that case.
                if (riga == null || istanza == null)
                    return new CErrorResult<(CDataRowIstanze riga, CIstanzaGestionale? istanza)>("Seleziona un'istanza dalla lista");

                return new CSuccessResult<(CDataRowIstanze, CIstanzaGestionale?)>((riga, istanza));
            }
            catch (Exception ex)
            {
                return new CErrorResult<(CDataRowIstanze, CIstanzaGestionale?)>($"Errore imprevisto in GetIstanzaSelezionata {ex}");
            }
        }

        /// <summary>
        /// Reapplies the form style, then sets the Telerik application theme to the theme held by
        /// the application context, so controls created afterwards pick it up too.
        /// </summary>
        private void cmdTestApplicaStile_Click(object sender, EventArgs e)
        {
            ApplicaStile();
            Telerik.WinControls.ThemeResolutionService.ApplicationThemeName = CContestoApplicazione.GetInstance().AppTheme.ThemeName;
        }

        private void cmdTestNotifica_Click(object sender, EventArgs e)
        {
            // Shows both notification kinds at once: a self-closing error notice lasting 30000 ms
            // (30 seconds) and a notice that waits for a user action and uses the Database image.
            frmNotificaScomparsa.MostraErrore("Elaborazione completata con errori", $"L'elaborazione si è conclusa con tragedie greche.... ", pDurataMillisecondi: 30000);

            frmNotificaAzioneUtente.Mostra("Alert tbox", "Ricevuto un alert grave, il disco è rotto\n\nSegnalare al più presto possibile questa anomalia alla nostra assistenza\nin quanto il problema sul disco potrebbe, se trascurato, portare alla perdita di dati importanti." , ChiaveImmagineEnum.Database , "1234");
        }

        /// <summary>
        /// Migration flow for the VPN client profiles. It runs the check, then asks for
        /// confirmation only when the client is installed and has at least one profile. It then
        /// lets the user pick profiles, terminates active connections, and migrates the chosen
        /// ones. When the client is not installed or has no profiles, no question is asked and the
        /// selection form still opens with the reported profile list. Every failure or refusal
        /// stops the flow with a message or a log warning.
        /// </summary>
        private void cmdTestMigrazioneOpenVpnConnect_Click(object sender, EventArgs e)
        {
            var esito = COpenVpnManager.Instance.EseguiCheckMigrazioneOpenVpn();
            Console.WriteLine($"Esito check migrazione OpenVPN Connect: {esito}");
            if (!esito.IsOk)
            {
                // A failed check is only logged as a warning, and nothing is shown to the user.
                App.LogService?.LogWarning( $"Esito check migrazione OpenVPN Connect terminato con errori: {esito}" );
                return;
            }
            var data = esito.GetdatoAggiuntivoTipizzato();
            if (data.OpenVpnInstallato && data.ProfiliConfigurati.Count > 0)
            {
                var dr = MessageBox.Show(App.FormPrincipale, $"Sembra che tu abbia installato OpenVpn Connect e che tu abbia {data.ProfiliConfigurati.Count} profili configurati.\n\n" +
                                                              $"Per aggiornamenti alla sicurezza di OpenVpn Connect è necessario esaminarli e migrarli a nuova configurazione\n\n" +
                                                              $"Vuoi migrare i profili trovati in {App.NomeProdotto}?",
                                                               "Migrazione profili OpenVpn Connect",
                                                               MessageBoxButtons.YesNo,
                                                               MessageBoxIcon.Question);

                if (dr != DialogResult.Yes)
                    return;
            }
            var esitoScelta = frmSelezionaElementoBase.MostraForm<frmSceltaProfiliOVpn, COpenVpnManager.COpenVpnProfilo>(esito.GetdatoAggiuntivoTipizzato().ProfiliConfigurati, "Migrazione profili 'Open Vpn Connect'", "Scegli quali profili 'Open Vpn Connect' vuoi migrare"
                , FormStartPosition.CenterParent);
            var selezionati = esitoScelta.ElementiSelezionati;

            // The dialog result is checked before the selection, so a cancelled form never reaches
            // the empty-selection message.
            if (esitoScelta.DialogResult != DialogResult.OK)
            {
                return;
            }

            if (selezionati == null || selezionati.Count == 0)
            {
                MessageBox.Show(App.FormPrincipale, "Non hai selezionato profili da migrare", "Nessun profilo selezionato", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Active connections are closed before migrating. The method name indicates it falls
            // back to elevated rights; the 4000 is passed through as given. If termination fails,
            // the method returns before any profile is touched.
            var esitoTermina = COpenVpnManager.Instance.TerminaConnessioniOpenVpnAttiveConFallbackElevazione(4000);
            if (!esitoTermina.IsOk)
            {
                MessageBox.Show(App.FormPrincipale, "Errore durante la terminazione delle connessioni OpenVpn attive: " + esitoTermina.descrizione, "Errore terminazione connessioni OpenVpn", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var esitoMigrazione = COpenVpnManager.Instance.MigraProfiliOpenVpn(selezionati);
            if (esitoMigrazione.IsOk)
            {
                // The success message reports the number of selected profiles, not a count
                // returned by the migration.
                MessageBox.Show(App.FormPrincipale, $"Migrazione completata con successo per {selezionati.Count} profili", "Migrazione completata", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(App.FormPrincipale, "Errore durante la migrazione dei profili: " + esitoMigrazione.descrizione, "Errore migrazione", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void cmdTestInvioTicket_Click(object sender, EventArgs e)
        {
            // Opens the ticket form pre-filled from the active account. Cliente is the account's
            // first client, or null when its list is empty, and group, priority and texts are
            // fixed.
            frmInvioTicket.MostraForm(new frmInvioTicket.CTicketFormConfig()
            {
                Utente = App.Configurazione.GestioneUtenti.AccountAttivo,
                Cliente = App.Configurazione.GestioneUtenti.AccountAttivo.listaClienti.FirstOrDefault(),
                Gruppo = GruppiTicketEnum.Commerciale,
                Priorita = PrioritaTicketEnum.Base,
                Titolo = "Test invio ticket da form di test",
                Oggetto = "Richiesta attivazione T-Call",
                Messaggio = "Test invio ticket da form di test\ntesto a capo\nancora una riga\n\nSaluti.",
                Allegati =
                [
                    new frmInvioTicket.CAllegatoConfig()
                    {
                        // All three attachments are required, but only this one restricts the file
                        // picker, to .pdf files.
                        Label = "Contratto firmato",
                        Hint = "PDF del contratto firmato.",
                        Obbligatorio = true,
                        FiltroEstensioni = [".pdf"]
                    },
                    new frmInvioTicket.CAllegatoConfig()
                    {
                        Label = "Documento d'identità",
                        Obbligatorio = true,
                        Hint = "Fotocopia o foto della carta d'identità, entrambi i lati"
                    },
                    new frmInvioTicket.CAllegatoConfig()
                    {
                        Label = "Ultima fattura fornitore",
                        Obbligatorio = true,
                        Hint = "Fattura recente del fornitore telefonia..."
                    },
                ]
            });
        }



        /// <summary>
        /// Sets up the VPN service named VBOX when some configuration needs it. The handler decides
        /// whether a tunnel is needed, informs the user, then runs the setup inside a cancellable
        /// progress form. Either an existing service is checked and started, or a configuration
        /// file is written and the service installed. In both cases it ends with a reachability
        /// check of the VBOX server.
        /// </summary>
        private void cmdVerificaWireGuardVBox_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                // The tunnel is needed when any configuration is of the Geco software type, has DB
                // parameters, and points its Server at CWireGuardManager.IPVBOX, compared without
                // regard to case.
                var necessitaWg = App.Configurazione.ListaConfigurazioniGestionali.Where(g => g.Software.TipoSoftware == EnumTipoSoftware.Geco &&
                                                                                         g.ParametriDB != null &&
                                                                                         g.ParametriDB.Server.Equals(CWireGuardManager.IPVBOX, StringComparison.OrdinalIgnoreCase))
                                                                           .Any();
                // When EsecuzioneDaVisualStudio is set, execution breaks into the debugger and the
                // need check is forced to true, so the setup always runs in that context.
                if (CContestoApplicazione.EsecuzioneDaVisualStudio) { Debugger.Break(); necessitaWg = true; }
                if (!necessitaWg)
                {
                    MessageBox.Show(App.FormPrincipale, "Nessun gestionale sembra essere configurato per connettersi alla VBOX, non è necessario configurare una VPN", "Informazione", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                MessageBox.Show(App.FormPrincipale, "Alcuni gestionali sono configurati per connettersi alla VBOX, è necessario configurare una VPN\n\n" +
                                                    "Verrà avviata una procedura per configurare il tool WireGuard su questo computer.\n" +
                                                    "E' possibile che in alcune fasi siano chiesti privilegi di amministratore.",
"Avviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                await FrmProgress.MostraFormCancellable(
                pTitolo: "Configurazione VPN/WireGuard per VBOX",
                pTestoProgress: "Configurazione VPN/WireGuard per VBOX",
                pPadre: App.FormPrincipale,
                pElaborazioneAsincrona: async (ct, progress) =>
                {
                    var wgMngr = CWireGuardManager.Instance;
                    // The result starts as Ok. It is replaced only when the service fails to
                    // start, when the reachability check fails, or when an exception is caught.
                    var esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "Installa VPN/Wireguard");

                    try
                    {
                        // Progress is reported as steps 1 to 7 out of 100, and both branches reuse
                        // the same step numbers.
                        progress.Report(new CProgressoElaborazione(1, 100, "Controllo se è già installato WireGuard...", ""));

                        // Both the existence and the running checks look up the service by the
                        // name "VBOX". This matches the VBOX.conf file name used in the install
                        // branch.
                        var esitoServizio = wgMngr.ServizioEsiste("VBOX");
                        if (esitoServizio.IsOk)
                        {
                            progress.Report(new CProgressoElaborazione(2, 100, "Servizio WireGuard già installato...", ""));

                            progress.Report(new CProgressoElaborazione(3, 100, "Verifico se servizio WireGuard è avviato...", ""));
                            var esitoAttivo = wgMngr.ServizioInEsecuzione("VBOX");
                            if (esitoAttivo.IsOk)
                            {
                                progress.Report(new CProgressoElaborazione(4, 100, "Servizio WireGuard in esecuzione...", ""));
                            }
                            else
                            {
                                progress.Report(new CProgressoElaborazione(4, 100, "Servizio WireGuard non in esecuzione...", ""));
                                progress.Report(new CProgressoElaborazione(5, 100, "Avvio servizio WireGuard...", ""));
                                var esitoStart = wgMngr.StartService("VBOX");
                                if (esitoStart.IsOk)
                                {
                                    progress.Report(new CProgressoElaborazione(6, 100, "Servizio WireGuard avviato con successo...", ""));
                                }
                                else
                                {
                                    progress.Report(new CProgressoElaborazione(6, 100, "Errore durante l'avvio del servizio WireGuard...", ""));
                                    esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, esitoStart.descrizione);
                                }
                            }
                        }
                        else
                        {
                            progress.Report(new CProgressoElaborazione(2, 100, "Servizio WireGuard non presente...", ""));
                            progress.Report(new CProgressoElaborazione(3, 100, "Installazione servizio WireGuard...", ""));
                            CWireGuardConfig config = new CWireGuardConfig()
                            {
                                PersistentKeepalive = 25,
                                PrivateKey = "<WIREGUARD_PRIVATE_KEY>",
                                PeerPublicKey = "GIlysG0QiCbdWKacThVimdcwoSXlwkEQ0+74fgvvtBk=",
                                Address = "10.100.0.4/32",
                                AllowedIPs = "172.19.0.0/24",
                                Endpoint = "vpn.example:51822",

                            };
                            // The configuration text is built in memory first. On failure an error
                            // box is shown from inside the progress callback, and the error is
                            // returned before any file is written.
                            var esitoFileConf = wgMngr.CreaTestoFileConf(config);
                            if (!esitoFileConf.IsOk)
                            {
                                MessageBox.Show(App.FormPrincipale, "Errore durante la creazione del file di configurazione per WireGuard: " + esitoFileConf.descrizione, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, esitoFileConf.descrizione);
                            }
                            var pathConfigFile = Path.Combine (wgMngr.FolderWireGuardLauncher , "VBOX.conf");
                            progress.Report(new CProgressoElaborazione(4, 100, "Scrittura file di configurazione WireGuard...", ""));
                            // The file must be on disk before InstallService is called, because
                            // the service is installed from this path.
                            await System.IO.File.WriteAllTextAsync(pathConfigFile, esitoFileConf.GetdatoAggiuntivoTipizzato());
                            progress.Report(new CProgressoElaborazione(4, 100, "Scrittura file di configurazione WireGuard completata...", ""));

                            progress.Report(new CProgressoElaborazione(5, 100, "Installazione servizio WireGuard...", ""));
                            var esitoInstall = await wgMngr.InstallService(pathConfigFile);
                            if (esitoInstall.IsOk)
                            {
                                progress.Report(new CProgressoElaborazione(6, 100, "Servizio WireGuard installato con successo...", ""));
                            }
                            else
                            {
                                // An install failure is only reported as progress. The returned
                                // result is then decided by the reachability check that follows.
                                progress.Report(new CProgressoElaborazione(6, 100, "Errore durante l'installazione del servizio WireGuard...", ""));
                            }
                        }
                        
                        // This runs after both branches, so an existing service is also verified.
                        // The arguments 2000 and 2 are passed as given.
                        var esitoVerificaVPN = wgMngr.VerificaRaggiungibilitaServerVbox(2000, 2);
                        if(esitoVerificaVPN.IsOk)
                        {
                            progress.Report(new CProgressoElaborazione(7, 100, "Raggiungibilità server VBOX verificata con successo...", ""));
                        }
                        else
                        {
                            progress.Report(new CProgressoElaborazione(7, 100, "Errore durante la verifica della raggiungibilità del server VBOX...", ""));
                            esito = new CEsitoOperazione(EsitoOperazioneEnum.Errore, esitoVerificaVPN.descrizione);
                        }
                        
}
                    catch (Exception ex)
                    {
                        // Exceptions are stored in the result rather than rethrown, so the
                        // progress form always receives a CEsitoOperazione.
                        esito.AssegnaEsitoDaEccezione(ex);
                    }
                    return esito;
                }
                );
            }, App.LogService);





                                                      }





        /// <summary>
        /// Installs the missing server modules of one configuration, chosen by ClienteId, keeping
        /// only the modules of type CSMPostgreSQL. It runs in a cancellable progress form and shows
        /// an error box when the result is not ok.
        /// </summary>
        private void cmdTestInstallaModuli_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {


                // FirstOrDefault gives null when no configuration has this ClienteId, and the
                // handler then stops after a message.
                var conf = App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(g => g.ClienteId == "000149");
                if (conf == null)
                {
                    MessageBox.Show("Gestionale non trovato");
                    return;
                }

                List<CModuloSoftware> moduliSw = conf.Software.GetModuliNecessari (CSoftware.TipoInstallazioneEnum.Server);
                // The filter is applied after GetModuliNecessari, so only the server-installation
                // modules of that type are passed to InstallaModuliMancanti.
                moduliSw = moduliSw.Where(m => m is CSMPostgreSQL).ToList();
                var esito = await FrmProgress.MostraFormCancellable(

                    pTitolo: "Installazione moduli software",
                    pTestoProgress: "Installazione moduli software",
                    pPadre: App.FormPrincipale,
                    pElaborazioneAsincrona: async (ct, progress) =>
                    {
                        return await CModuloSoftware.InstallaModuliMancanti(moduliSw, ct);
                    }
);
                if(!esito.IsOk)
                {
                    MessageBox.Show(App.FormPrincipale, "Errore durante l'installazione dei moduli: " + esito.descrizione, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }, App.LogService);

        }

        /// <summary>
        /// Two phases run in sequence. First a progress form, composed by
        /// CMonitorTBoxDownLoader.Componi from two callbacks, updates the monitor package and
        /// yields a CInfoMonitorTBoxFile. Then, on the UI thread, frmConfiguraMonitorTBox collects
        /// the NAT server, tenant, e-mail and customer code, and a second progress form creates the
        /// scheduled task from that data. Any failure in the first phase ends the handler before
        /// the form is shown.
        /// </summary>
        private void clickConfiguraMonitorTBox(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {

                #region aggiorna stato tbox
                DalriNixCommon.CEsitoOperazione<CInfoMonitorTBoxFile>? esitoInfoTBoxFile = await FrmProgress.MostraFormCancellable("Gestione monitor T-Box", "Aggiornamento monitor T-Box...", App.FormPrincipale, new CMonitorTBoxDownLoader().Componi(
                    async (ct, progress) =>
                    {
                        // The first callback only retrieves the information about the monitor
                        // file, using the update-source request data.
                        return await TLauncher.varie.tools.CManagerMonitorTBoxGecoInstaller.GetInstance(App.Configurazione.RequestDataSorgentiAggiornamenti , App.LogService).GetInfoFileTBox(ct);
                    },
                    async (ct, progress) =>
                    {
                        // The handler acts only on a completed download whose resource name ends
                        // with MonitorTBoxGeco.zip and whose download result is ok. It then
                        // prepares the monitor from the local file with cleaning enabled.
                        // It is attached before the download is queued and detached once the queue is empty.
                        CEsitoOperazione esitoPreparazione = null;
                        EventHandler<CDownloadCompletatoEventArgs> alTermineDownload = (sender, downloadComplRes) =>
                            {
                                // Null event arguments are ignored. For any other completed job
                                // the enqueue flag is cleared and the event is logged, whatever
                                // resource it concerns.
                                if (downloadComplRes == null) return;
                                App.ModuloDownload.ClearEnqueueEventFlag();
                                App.LogService?.LogMessage($"App.ModuloDownload.CurrentJobCompleteEvent su {downloadComplRes?.Risorsa?.nomeRisorsa ?? "nomeRisorsa null"}", Varie.Logging.EnumGravita.OK, "", "App.ModuloDownload.CurrentJobCompleteEvent");
                                // A failed download of the package is kept as the result, so it is
                                // what the callback returns if no later event replaces it.
                                if (downloadComplRes?.Risorsa?.Nome?.EndsWith(CManagerMonitorTBoxGecoInstaller.NomeFilePacchetto, StringComparison.OrdinalIgnoreCase) == true &&
                                    !downloadComplRes.EsitoDownload.IsOk)
                                    esitoPreparazione = downloadComplRes.EsitoDownload;
                                if (downloadComplRes?.Risorsa?.Nome?.EndsWith(CManagerMonitorTBoxGecoInstaller.NomeFilePacchetto, StringComparison.OrdinalIgnoreCase) == true &&
                                    downloadComplRes.EsitoDownload.IsOk)
                                {
                                    App.ModuloDownload.ClearEnqueueEventFlag();
                                    var localfileName = downloadComplRes.Risorsa?.LocalPath;
                                    // When LocalPath is null, an empty path is passed. The setup
                                    // result, successful or not, becomes the value returned once
                                    // the queue drains.
                                    var newFileRes = TLauncher.varie.tools.CManagerMonitorTBoxGecoInstaller.GetInstance (App.Configurazione.RequestDataSorgentiAggiornamenti , App.LogService).SetupMonitorTBox(localfileName ?? "", pulisci: true);
                                    esitoPreparazione = newFileRes;
                                    if (!newFileRes.IsOk)
                                    {
                                        progress.Report(new CProgressoElaborazione(1, 1, $"Errore durante la preparazione del file monitor TBox: {newFileRes.descrizione} {newFileRes.GetEsitiErrore()}"));
                                        return;
                                    }
                                    return;
                                }
                            };
                        App.ModuloDownload.CurrentJobCompleteEvent += alTermineDownload;
                        try
                        {

                        App.ModuloDownload.ClearEnqueueEventFlag();
                        // The update queues its downloads through App.CommandDownloader. If it
                        // fails, the method returns its description as an error and the polling
                        // loop never starts.
                        var esito = await TLauncher.varie.tools.CManagerMonitorTBoxGecoInstaller.GetInstance(App.Configurazione.RequestDataSorgentiAggiornamenti, App.LogService).UpdateMonitorTBoxGeco(App.CommandDownloader!, ct);
                        if (!esito.IsOk)
                            return new CEsitoOperazione<CInfoMonitorTBoxFile>(EsitoOperazioneEnum.Errore, esito.descrizione);

                        // The loop polls every 200 ms until no downloads are pending. Cancellation
                        // is checked only after each delay, so a cancel request is noticed up to
                        // 200 ms late. On cancel, all downloads are cancelled and the result is
                        // Cancellata.
                        while (App.ModuloDownload.HaveUnfinishedDownloads())
                        {
                            await Task.Delay(200);
                            if (ct.IsCancellationRequested)
                            {
                                App.ModuloDownload.CancelAll();
                                return new CEsitoOperazione<CInfoMonitorTBoxFile>(EsitoOperazioneEnum.Cancellata, "Operazione annullata dall'utente");
                            }
                            continue;
                        }
                        }
                        finally
                        {
                            // Because it sits in finally, the handler is detached on every exit:
                            // normal completion, the early returns above, or an exception.
                            App.ModuloDownload.CurrentJobCompleteEvent -= alTermineDownload;
                        }

                        // esitoPreparazione stays null when no completion event for the package
                        // arrived, for example when there was nothing to download. In that case
                        // the step counts as Ok with an empty description.
                        return esitoPreparazione ??
                            new CEsitoOperazione (EsitoOperazioneEnum.Ok , "");
                    }));

                // The handler stops when the result is missing, not ok, or has no data. A message
                // is shown only for error results, so other failures end without one.
                if (esitoInfoTBoxFile == null || !esitoInfoTBoxFile.IsOk || esitoInfoTBoxFile.GetdatoAggiuntivoTipizzato() == null)
                {
                    if (esitoInfoTBoxFile?.IsErrore == true)
                        MessageBox.Show(this, esitoInfoTBoxFile.descrizione, "Gestione monitor T-Box", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                #endregion



                var infoVolatileRes = esitoInfoTBoxFile?.GetdatoAggiuntivoTipizzato();
                // The configuration form and the message boxes below run through
                // InvokeIfNeededAsync, so they appear on the UI thread even though this code
                // follows awaits.
                await this.InvokeIfNeededAsync(async () =>
                {

                    frmConfiguraMonitorTBox frm = new frmConfiguraMonitorTBox();
                    // The information object is handed to the form and read back only after OK,
                    // because the form may change or replace it.
                    frm.InfoVolatile = infoVolatileRes;
                    frm.ShowDialog(this);
                    if (frm.DialogResult != DialogResult.OK)
                        return;

           
                    (sender as Control)?.Focus();
                    infoVolatileRes = frm.InfoVolatile;
                    if (infoVolatileRes == null)
                    {
                        MessageBox.Show("Dati volatili di configurazione mancanti");
                        return;
                    }


                    (string humanReadableNatServer, string? CodiceNatserver)
                        tupleData = (frm.txtIndirizzoNatServer.Text.Trim(), null);
                    // The NAT server field is expected as host and code separated by a colon. For
                    // example, "server:42" splits into "server" and "42", and int.Parse then
                    // stores 42 as CodiceNatServer.
                    var parti = tupleData.humanReadableNatServer.Split([':']);
                    if (parti.Length == 2)
                    {
                        tupleData.humanReadableNatServer = parti[0];
                        tupleData.CodiceNatserver = parti[1];
                    }
                    else
                        tupleData.CodiceNatserver = null;

                    //Testo fisso installazione TBOX
                    infoVolatileRes.HumanReadableNatServer = parti[0];
                    infoVolatileRes.CodiceNatServer = int.Parse (parti[1]);
                    infoVolatileRes.Tenant = frm.txtTenant.Text.Trim();
                    infoVolatileRes.EmailUtente = frm.txtEmailUtente.Text.Trim();
                    infoVolatileRes.CodiceCliente = frm.txtCodCliente.Text.Trim();
                    // The scheduled task is created from the completed information object inside a
                    // progress form, using the same installer instance as the download phase.
                    var esitoSchedTask = await FrmProgress.MostraFormCancellable(
                    pElaborazioneAsincrona: async (ct, progress) => await TLauncher.varie.tools.CManagerMonitorTBoxGecoInstaller.GetInstance(App.Configurazione.RequestDataSorgentiAggiornamenti, App.LogService).CreaConfiguraScheduledTask(infoVolatileRes),
                    pTitolo: "Configurazione attività TBoxMonitor",
                    pTestoProgress: "Configurazione attività TBoxMonitor",
                    pPadre: App.FormPrincipale);
                    if (esitoSchedTask == null || !esitoSchedTask.IsOk)
                    {
                        // The typed result tells two known failures apart: a missing task template
                        // and a failed configuration. Any other failure falls through to a message
                        // with the result's description, or "NoLog" when the result is null.
                        var enumTaskCreated = esitoSchedTask?.GetdatoAggiuntivoTipizzato().esito;
                        if (enumTaskCreated == CManagerMonitorTBoxGecoInstaller.CEsitoConfigurazioneScheduledTask.TemplateTaskNonTrovato)
                        {
                            MessageBox.Show(this, caption: "Errore", text: "File 'TemplateTaskTboxMonitor.xml' mancante nella cartella libs/schedTasks dell'applicazione");
                        }
                        else if (enumTaskCreated == CManagerMonitorTBoxGecoInstaller.CEsitoConfigurazioneScheduledTask.ConfigurazioneFallita)
                        {
                            MessageBox.Show(this, caption: "Errore", text: "Errore generico: configurazione fallita");
                        }
                        else if (esitoSchedTask == null || !esitoSchedTask.IsOk)
                        {
                            var descrizione = esitoSchedTask?.descrizione ?? "NoLog";
                            MessageBox.Show(this, caption: "Errore", text: $"Errore generico: configurazione fallita:\n\n{descrizione}");
                        }
                        return;
                    }
                }
                                                   );
            }, App.LogService);



        }

        /// <summary>
        /// Builds a CLicenzaRemotaUtilizzoProdotti from the local license and shows it in
        /// frmModuliLicenza. Without usage info it shows a message and stops. Any exception while
        /// reading the license shows the exception and skips the form.
        /// </summary>
        private void cmdMostraInfoModuloLicenze_Click(object sender, EventArgs e)
        {
            CLicenzaRemotaUtilizzoProdotti? licUtilizzo = null;
            try
            {
                var licData = App.LicenzaLocale.GetInfoLicenzaUtilizzo();
                if (licData == null)
                {
                    MessageBox.Show("Nessuna licenza attiva trovata");
                    return ;
                }

                licUtilizzo = new CLicenzaRemotaUtilizzoProdotti()
                {
                    DescrizioneModulo = licData.Descrizione,
                    IdModulo = licData.CodiceModulo.ToString(),
                    LicenseId = licData.CodicePack.ToString(),

                };
                   
                // Without a full license the period is "Demo". The support end date is the
                // original expiry, formatted with the "d" short-date pattern.
                if (App.LicenzaLocale.HasFullLicense == false)
                {
                    licUtilizzo.PeriodoLicenza = "Demo";
                    licUtilizzo.DataFineSupportoLicenza = App.LicenzaLocale.GetInfoLicenzaUtilizzo()!.ScadenzaOriginale!.Value.ToString("d");
                }
                else
                {
                    // First() takes the first active module and throws if there is none; that
                    // exception is caught below and shown as a message.
                    var modInstallato  = App.LicenzaLocale.GetModuliAttivi().First();
                    // The description set here is always overwritten just below, with "Canone" for
                    // a service module or "Perpetua" otherwise.
                    licUtilizzo.PeriodoLicenza = modInstallato.DescrizioneModulo;
                    licUtilizzo.DataFineSupportoLicenza = modInstallato.DataFineSupporto?.ToString ()??"";
                    licUtilizzo.DataFineValiditaLicenza = modInstallato.DataFineServizio?.ToString () ?? "";
                    if (modInstallato.IsServizio)
                        licUtilizzo.PeriodoLicenza = "Canone";
                    else
                        licUtilizzo.PeriodoLicenza = "Perpetua";
                }
                
                
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Errore imprevisto caricamento info da licenza locale: {ex}");
                return;
            }

            frmModuliLicenza frm = new frmModuliLicenza(licUtilizzo);
            frm.ShowDialog(this);



        }


        private void cmdRiavviaVoip_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                // The VoIP restart is awaited inside FireAndForgetSafeAsync, so the click returns
                // at once and errors go to App.LogService.
                await App.ModuloComunicazioni!.StartVoip();

            },
                                     App.LogService);
        }

        private void cmdTest_Click(object sender, EventArgs e)
        {
            Console.Write("test");

            this.FireAndForgetSafeAsync(async () =>
                                        {
                                            // The console write runs right away on the click. The
                                            // delay and the closing message run later inside the
                                            // fire-and-forget task.
                                            await Task.Delay(_SpySysMenuID);
                                            MessageBox.Show("Test completato");
                                        }, App.LogService );
        }

        private void cmdTestEccezioni_Click(object sender, EventArgs e)
        {
            this.FireAndForgetSafeAsync(async () =>
            {
                // TestEccezioni is synchronous, so the choice form and any throw for the first
                // option happen inside the async lambda passed to FireAndForgetSafeAsync.
                TestEccezioni();
            }
                    
                , App.LogService);

        }

        /// <summary>
        /// Offers three ways to raise a test exception. Option 1 throws on the calling thread,
        /// option 2 on a new background thread, and option 3 inside a discarded task. A null choice
        /// shows a message and nothing is thrown.
        /// </summary>
        private void TestEccezioni()
        {
            var scelte = new List<frmSceltaEnum.CSceltaOpzione<int>>()
            {
                new()
                {
                    Codice = 1,
                    Descrizione = "Test eccezioni standard",
                },
                new()
                {
                    Codice = 2,
                    Descrizione = "Test eccezioni background thread (Irrecuperabile)",
                },
                new()
                {
                    Codice = 3,
                    Descrizione = "Test eccezioni unobserved task (Notifica differita)",
                },

            };
            var esito = frmSceltaEnum.MostraForm<int>("Scelta tipo di test", "Scegli tipo di eccezione da testare" , scelte, scelte[0] , this );
            if (esito == null)
            {
                MessageBox.Show("Effettuare una scelta");
                return;
            }

            switch (esito.Codice)
            {
                case 1:
                    throw new InvalidOperationException($"TEST UI thread exception");

                case 2:
                    //Test eccezioni irrecuperabili da thread non UI. Il processo viene terminato
                    var thr = new Thread (() =>
                    {
                        throw new Exception("TEST background thread exception");
                    });
                    // Being a background thread only keeps the thread from holding the process
                    // open at exit; the unhandled exception it throws is not caught anywhere here.
                    thr.IsBackground = true;
                    thr.Start();

                    break;
                case 3:
                    //Test eccezioni in modalità lazy, quindi differita.
                    _ = Task.Run(async () =>
                    {
                        throw new Exception("TEST unobserved task exception - Notifica differita");
                    });

                    // Nothing observes the discarded task, so its exception surfaces only when the
                    // faulted task is finalized. Running a collection, waiting for pending
                    // finalizers, and collecting again makes that finalization, and the
                    // unobserved-exception notification, happen now instead of at some later
                    // collection.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    break;
            }


        }

        private void cmdClientNamedPipesConnessi_Click(object sender, EventArgs e)
        {
            // Shows the diagnostic status of the communications module's named-pipes server, or
            // "Non rilevato" when the status is null.
            frmEsitoConLog.MostraForm("Stato server named pipes", 
                                       "Stato server named pipes", 
                                       App.ModuloComunicazioni.GetDiagnosticStatus () ?? "Non rilevato",
                                       MessageBoxIcon.Information, 
                                       this);
        }

        private void cmdMostraStatoDati_Click(object sender, EventArgs e)
        {
           
            // Shows the configuration's debug state in the result-and-log form, with the product
            // name in the title and no owner window.
            frmEsitoConLog.MostraForm("Stato / dati " + App.NomeProdotto ,
                                     "I dati attuali sono:" , 
                                     App.Configurazione.GetStatoForDebug(),
                                     MessageBoxIcon.Information , null, true);
        }
    }

}
