using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TLauncher;
using TLauncher.Configurazione;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.Varie.Logging;
using CSoftwareGeco = TLauncher.varie.tipiSoftware.CSoftwareGeco;
using EnumTipoSoftware = TLauncher.varie.tipiSoftware.EnumTipoSoftware;
using DalriNixCommon;
using TLauncher.Applicazione.Varie.WireGuard;

namespace TLauncher.Applicazione.Varie;

internal sealed class CGestionaleLaunchService
{
    private readonly CContestoApplicazione _app;

    public CGestionaleLaunchService(CContestoApplicazione app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    //metodo principale per avviare un gestionale in simultanea
    public async Task AvviaGestionaleInThreadCoreAsync(CConfigurazioneGestionale gestionale)
    {
        var eVerifiche = await TLauncher.forms.FrmProgress.MostraForm<CEsitoOperazione>("", "Verifiche...",  _app.FormPrincipale, async () =>
        {
            var lOk = await VerifichePreLancioGestionale(gestionale);
            return lOk ? new CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.EsitoOk, "Verifiche superate") :
                         new CEsitoOperazione(DalriNixCommon.EsitoOperazioneEnum.ErroreLogico, "Verifiche non superate"); 
        }, true);

        await _app.FormPrincipale.AggiornaConfigurazioneGestionale(gestionale);
        
        if (!eVerifiche.IsOk) return; 

        var currentUser = _app.Configurazione.GestioneUtenti.AccountAttivo;
        if (currentUser == null)
        {
            MessageBox.Show("Non è stato possibile individuare l'utente attivo.\nImpossibile avviare il gestionale.", "Attenzione",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // solo se il software prevede login il gestionale, verifico se ho le credenziali di login appropriate
        var ogSalvate = currentUser.GetOpzioniGestionale( gestionale );
        if (ogSalvate.LoginSoftware.IsEmpty() || ogSalvate.LoginSoftware.ricorda == false )
        {
            if (gestionale.Software.PrevedeLoginAvvio == true )
            {
                var lOk = frmLoginGestionale.MostraForm(gestionale, ogSalvate.LoginSoftware);
                if (!lOk) return;
                _app.Configurazione.Save();
            }
        }

        // cancello le opzioni gestionali inutili
        currentUser.PulisciOpzioniGestionali();

        _app.LogService.LogMessage("Avvio del gestionale "  + gestionale.GetPathGestionale(), EnumGravita.OK);
       
        await Task.Run(() => EseguiGestionale(gestionale, currentUser));
    }

    public async Task<bool> VerifichePreLancioGestionale(CConfigurazioneGestionale gestionale)
    {
        try
        {

            var esitoInstallato = gestionale.VerificaSeInstallato();
            if (esitoInstallato.Failure)
            {
                MessageBox.Show(esitoInstallato.GetMessage(), "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            
            var istanze = _app.GetIstanzeInEsecuzione(gestionale);
            if (istanze.Count > 0)
            {
                if (gestionale.Software.TipoSoftware == EnumTipoSoftware.Geco)
                {
                    // su geco non mi viene impedito di lanciare piu' istanze della stessa Versione (con un messaggio di warning si)
                    var cRes = MessageBox.Show("Il gestionale è già in esecuzione\n\n" + "Vuoi avviarne un'altra istanza ?",
                        "Avvio istanze multiple", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (cRes != DialogResult.Yes)
                    {
                        istanze.FirstOrDefault()?.BringWindowToFront();
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("Il gestionale è già in esecuzione.", "Avvio istanze multiple",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    istanze.FirstOrDefault()?.BringWindowToFront();
                    return false;
                }
            }

            // notifico se il motore database della macchina è aggiornato
            var esito = await gestionale.Software.NotificaAggiornamentoMotoreDbNecessario(gestionale);
            if (!esito.IsOk)
            {
                if (MessageBox.Show(esito.descrizione 
                        + "\n\nVuoi contattarci per richiedere un intervento ?", 
                        "Consiglio aggiornamento motore database", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    _app.ApriDashBoard(_app.Configurazione.GestioneUtenti.AccountAttivo, gestionale);
                }
            }

            // effettuo attività e verifiche sulla configurazione del database del gestionale solo se geco
            // se il software del gestionale è di tipologia diversa, accedo direttamente e non faccio verifiche
            if (gestionale.Software.TipoSoftware != EnumTipoSoftware.Geco)
            {
                return true;
            }

            // verifica stato connessione archivio gestionale
            var rDb = await gestionale.VerificaDB();
            if (rDb.Failure)
            {
                MessageBox.Show("Impossibile effettuare le verifiche preliminari sull'archivio: " + rDb.GetMessage(),
                    "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            var verificaDB = rDb.Data;
            
            var statiNecessitanoConfigurazione = new StatoVerificaDBEnum[]
            {
                StatoVerificaDBEnum.NonConfigurato, StatoVerificaDBEnum.NonRaggiungibile
            };

            // verifico se necessaria una variazione della configurazione del gestionale per allinearlo alla vbox
            var AdattaVBoxPerAccesso = false;
            var reinnestaDBPerAccesso = false;

            var utente = _app.Configurazione.GestioneUtenti.AccountAttivo;
            DalriVex.risposte.CServizioVBOX? servizioVBox = null;
            var eservizioVBox = utente.GetServizioVBox(gestionale);
            if (eservizioVBox.IsOk)
            {
                servizioVBox = eservizioVBox.GetdatoAggiuntivoTipizzato();
                // se la vbox è in config, devo controllare l'ip
                if (servizioVBox.statoVboxEnum == DalriVex.risposte.StatoVboxEnum.configurata
                    && gestionale.ParametriDB.Server != servizioVBox.ip_db)
                {
                    AdattaVBoxPerAccesso = true;
                }
                else if (verificaDB.statoVerifica == StatoVerificaDBEnum.NonRaggiungibile //archivio non raggiungibile
                         && gestionale.ParametriDB.Server == servizioVBox.ip_db) //e la connessione è verso la vbox
                {
                    reinnestaDBPerAccesso = true;
                }
            }


            if (AdattaVBoxPerAccesso)
            {

                await ImpostaParametriConnessionePerVBox(gestionale, null);

            }

            // se necessario effettuo conf gestionale
            else if (statiNecessitanoConfigurazione.Contains( verificaDB.statoVerifica))
            {
                //se devo reinnestare trovo solo questo errore, segnalo di fare vpn e poi deve rieseguire il gestionale.
                if (reinnestaDBPerAccesso && servizioVBox != null)
                {
                    MessageBox.Show("Necessario avviare la connessione Vpn con V-Box.", "Attenzione",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    var cPath = _app.Configurazione.Ambiente.OpenVpnConnectPath;
                    Process.Start(cPath);
                    return false;
                }

                // verifica se necessario collegare vpn verso la vbox
                var esitoWireGuard = await CWireGuardManager.Instance.CheckWireguardVpnVbox(gestionale, () =>
                {
                    var cRisposta = MessageBox.Show("Il gestionale necessita connessione vpn " +
                        "ma il software \"WireGuard\" per la " +
                        "connessione VPN alla VBox non risulta installato\n\n" +
                        "Adesso sarà eseguita l'installazione del software necessario.\n" +
                        "E' possibile che durante l'installazione " +
                        "siano richiesti privilegi elevati.\n\n" +
                        "Vuoi proseguire con la configurazione della VPN ?",
                        "WireGuard Vpn", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    return cRisposta;
                }, _app.FormPrincipale);

                if (esitoWireGuard.GetdatoAggiuntivoTipizzato().MustRecheckDbAccess == true)
                {
                    await Task.Delay(2000);
                    rDb = await gestionale.VerificaDB();
                    if (rDb.Failure)
                    {
                        MessageBox.Show("Impossibile effettuare le verifiche preliminari sull'archivio: " + rDb.GetMessage(),
                            "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    verificaDB = rDb.Data;
                }

                // se ancora necessario, viene proposta la configurazione del gestionale
                if (statiNecessitanoConfigurazione.Contains( verificaDB.statoVerifica) == true) // rivalutazione
                {
                    // non raggiungibile
                    if (verificaDB.statoVerifica == StatoVerificaDBEnum.NonRaggiungibile)
                    {
                        var cRes = MessageBox.Show(verificaDB.Messaggio + "\n\nVuoi rivedere la configurazione del gestionale?",
                            "Attenzione", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (cRes != DialogResult.Yes) return false;
                    }
                    else
                    {
                        var cRes = MessageBox.Show(verificaDB.Messaggio + "\n\nPremere OK per proseguire con la configurazione del gestionale.",
                            "Attenzione", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (cRes != DialogResult.OK) return false;
                    }
            
                
                    var datiForm = new CConfiguraDbVModel();
                    datiForm.InizializzaDaGestionale(gestionale); 
                
                    var rFrm = frmConfiguraDb.MostraForm(datiForm, frmConfiguraDb.EnumTipoLancioFrmConfiguraDB.Gestionale);
               
                    // annullamento senza ulteriori elaborazioni
                    if (rFrm.DialogResult != DialogResult.OK) return false;
                
                    // dopo la configurazione conteniamo se eseguire il gestionale, o tornare in elenco per permettere altre attività
                    return rFrm.EseguiGestionale;
                }

               
            }
            // Installazione e configurazione senza V-Box
            else if (verificaDB.statoVerifica == StatoVerificaDBEnum.Vuoto)
            {
                if (
                    MessageBox.Show(verificaDB.Messaggio + "\n\nProseguendo sarà creato l'archivio del gestionale, prosegui?",
                        "Attenzione", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return false;
                
                gestionale.SalvaFileConfigurazioneDB(verificaDB.ParametriDB.Database, verificaDB.ParametriDB.User, verificaDB.ParametriDB.Password,
                    verificaDB.ParametriDB.Server, verificaDB.ParametriDB.Port, CSoftwareGeco.XMLCONFIG_PRIMA_INSTALLAZIONE);
                
            }
                
            
            // verifiche versioni per gestionali con versione dinamica e non in installazione ed almeno con controllo attivo
            var statiVersioneCheckNecessaria = new StatoVerificaDBEnum[]
            {
                StatoVerificaDBEnum.NonConfigurato,
                StatoVerificaDBEnum.Vuoto,
                StatoVerificaDBEnum.NonRaggiungibile,
                StatoVerificaDBEnum.Inesistente,
                StatoVerificaDBEnum.MancanoDatiLicenza,
            };
            
            if (gestionale.Software.ControlloVersionePrimaDiLanciare == true && 
                statiVersioneCheckNecessaria.Contains(verificaDB.statoVerifica) == false) 
            {
                var resultVersioni = await gestionale.GetDatiVersioneGestionale();
                if (resultVersioni.Failure)
                {
                    MessageBox.Show(resultVersioni.GetMessage(), "Errore in verifica versioni", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (await CVersionsHelper.VerificaSePossoEseguire(gestionale) == false)
                {
                    MessageBox.Show($"Impossibile avviare il gestionale:\n\n{gestionale}\n\n"
                        + $"La versione attuale dell'installazione ({gestionale.VersioneEseguibile.ToString()})\n"
                        + $"non è compatibile con la versione del database ({resultVersioni.Data.VersioneAttualeDB.ToString()})\n\n"
                        + $"E' necessario aggiornare il gestionale.", "Errore in verifica versioni",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            
            // verifiche autorizzazioni (solo se il gestionale è lato che ha codice cliente, esempio no CrmAdmin)
            var rLicenza = await gestionale.GetDatiLicenzaGestionale();
            if (rLicenza.Success && gestionale.DatiLicenzaGestionale != null &&  gestionale.DatiLicenzaGestionale.CodiceCliente != null)
            {
                var ePuoUsareGestionale = utente.PuoUsareGestionale(gestionale);
                if (!ePuoUsareGestionale.IsOk)
                {
                    var cMsg = ePuoUsareGestionale.listaSottoEsiti.Select(x => x.descrizione).Aggregate((acc, desc) => acc + "\n" + desc);
                    MessageBox.Show("Impossibile avviare il gestionale:\n\n" + gestionale.Descrizione + "\n\n" + cMsg,
                                    "Errore autorizzazione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            
            // in caso di geco verifico se il .dll del parser di geco è aggiornato, se no lo aggiorna
            // previene errori di versioni non allineare tra la dll locale e le richieste http di geco
            await AggiornaDllSeNecessarioAsync(gestionale);
            
            // fine verifiche
            return true;

        }
        catch (Exception e)
        {
            var cMsg = $"Errore imprevisto in '{CUtility.GetFunzioneChiamante(nameof(VerifichePreLancioGestionale))}' - '{e}'";
            _app.LogService.LogError(cMsg );
            MessageBox.Show(cMsg, "Errore in verifiche preliminari avvio gestionale",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    
    }
    
    // imposta come VPN act il server V-Box la config ad esso associata
    public async Task ImpostaParametriConnessionePerVBox(CConfigurazioneGestionale gestionale, IProgress<int>? progress)
    {
        // verifico se il gestionale in oggetto ha il servizio V-Box
        var utente = _app.Configurazione.GestioneUtenti.AccountAttivo;
        var eservizioVBox = utente.GetServizioVBox(gestionale);
        if (eservizioVBox.IsOk)
        {
            var servizioVBox = eservizioVBox.GetdatoAggiuntivoTipizzato();

            var risposta = MessageBox.Show("Il gestionale ha il servizio V-Box\n" + 
                "Vuoi impostare automaticamente i parametri di connessione all'archivio in V-Box?", "Configurazione V-Box",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            
            if (risposta != DialogResult.Yes) return;

            gestionale.SalvaFileConfigurazioneDB(servizioVBox.nome_db, utente.LoginVBox, utente.Password, servizioVBox.ip_db, CUtility.PORTA_DB_VBOX.ToString(),
                            CSoftwareGeco.XMLCONFIG_MODIFICACONNESSIONE_ESISTENTE);
                
            // salvo le credenziali di accesso alla condivisione di rete xml
            var eCred = utente.SalvaCredenzialiWindowsVBox(servizioVBox);
            if (!eCred.IsOk)
            {
                _app.LogService.LogError("Impossibile impostare credenziali windows.\n" + eCred.GetEsitiErrore());
                return;
            }

            // attività gestibili solo da account frutta di server redirect
            if (CContestoApplicazione.ModalitaSky == false ) 
            {
                    
                // effettuo verifica disponibilità vpn tool
                var rOpenVpnConnectInstallato = await CUtility.VerificaSeOpenVpnConnectInstallato( _app, progress);
                if (!rOpenVpnConnectInstallato.IsOk) 
                {
                    MessageBox.Show("Software 'OpenVpn Connect' non installato.", "Verifica strumenti vpn",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                        
                // attesa connessione vpn con timeout
                var rVpn = await CUtility.WaitForVpnAsync( _app, servizioVBox, 120 );
                    
                if (!rVpn.IsOk) 
                {
                    MessageBox.Show("Impossibile procedere perchè il server V-Box non è accessibile.", "Verifica strumenti vpn", 
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

            }
        }
        
    }
    public async Task<CResult<CIstanzaGestionale>> WaitForIstanceInExec(CConfigurazioneGestionale gestionale, int pTimeoutSeconds = 60)
    {
        var startTime = DateTime.Now;

        CIstanzaGestionale? istanza;

        while (true)
        {
            // Attesa breve per non intasare CPU, ad es. 10 ms
            await Task.Delay(10);

            
            var istanze = _app.GetIstanzeInEsecuzione(gestionale);
            
            // Controllo se la pipe ha un client connesso
            if (istanze.Count > 0)
            {
                istanza = istanze.FirstOrDefault();
                if (_app.ModuloComunicazioni.NamedPipesServer.CheckIfClientIsConnected( istanza.ProcessID))
                {
                    // Lascio il tempo all'istanza di inizializzare la pipe server
                    await Task.Delay(10000);
                    return new CSuccessResult<CIstanzaGestionale>( istanza );
                }
            }
            
            // controllo timeout
            var elapsed = DateTime.Now - startTime;
            if (elapsed > TimeSpan.FromSeconds(pTimeoutSeconds))
            {
                break;
            }
        }

        // Se sono uscito perché scaduto il timeout:
        return new CErrorResult<CIstanzaGestionale>($"Timeout ({pTimeoutSeconds} secondi) " + 
                                                $"in attesa che il gestionale {gestionale} " +
                                                $"si sia avviato e che sia pronto a ricevere messaggi");

    }


    // effettua l'avvio del gestionale e ne gestisce il monitoraggio
    private async Task EseguiGestionale(CConfigurazioneGestionale pConfig, CUtente utente)
    {
        // il percorso completo all'eseguibile del gestionale
        var cPath = pConfig.GetPathGestionale();
        var cWorkingDirectory = System.IO.Path.GetDirectoryName(cPath);

        // prepara l'avvio del processo esterno
        var process = new Process();
        process.StartInfo.FileName = cPath;
        process.StartInfo.WorkingDirectory = cWorkingDirectory;
        process.StartInfo.Arguments = await pConfig.Software.GetArgumentsCommandLine(Guid.Empty, pConfig, utente);
        process.EnableRaisingEvents = true; // -> abilita il campo 'HasExited'

        // associa funzione gestione event uscita processo
        process.Exited += Process_Exited;

        _app.LogService.LogMessage("Avvio gestionale:" + pConfig.Descrizione + " con parametri:" + process.StartInfo.Arguments, EnumGravita.OK);

        // start e verifico che ok
        if (!process.Start())
        {
            _app.LogService.LogError("Errore durante l'avvio del gestionale " + pConfig.GetPathGestionale());
            return;
        }

        // rammento il Process ID
        var nProcessId = process.Id;

        // aggiungo la istanza del gestionale in avvio
        var cIstanza = new CIstanzaGestionale
        {
            ProcessID = nProcessId,
            ConfigId = pConfig.Id
        };
        _app.AggiungiAGestionaliInEsecuzione(cIstanza);
        cIstanza?.BringWindowToFront();

        // attendo chiusura del gestionale
        await Task.Run(() => process.WaitForExit());

        // rimuovo il processo da quelli in avvio
        _app.GetIstanzeGestionaliInEsecuzione().RemoveAll(c => c.ProcessID == nProcessId);

        // aggiorno la configurazione del gestionale
        await _app.FormPrincipale.AggiornaConfigurazioneGestionale(pConfig );
    }

    // la gestione dell'uscita di un gestione
    private void Process_Exited(object sender, EventArgs e )
    {
        _app.LogService.LogMessage("Il gestionale è stato chiuso", EnumGravita.OK);
    }
    
    
    /// <summary>
    /// Verifica se esiste una nuova versione della DLL GecoWebScraping.dll rispetto a quella locale.
    /// Se sì, scarica e sostituisce la vecchia versione nella cartella del gestionale.
    /// </summary>
    public async Task AggiornaDllSeNecessarioAsync(CConfigurazioneGestionale gestionale)
    {
        try
        {
            string percorsoDll = System.IO.Path.Combine(gestionale.CartellaGestionale,"GecoWebScraping.dll");
            string urlVersioneRemota = "https://download.example/versioni/ultima_versione_dll_ade.txt";
            string urlDownloadDll = "https://download.example/versioni/GecoWebScraping.dll";

            if (!File.Exists(percorsoDll))
            {
                _app.LogService.LogWarning("DLL non trovata: " + percorsoDll);
                return;
            }

            // Ottieni la versione locale
            System.Reflection.AssemblyName nome = System.Reflection.AssemblyName.GetAssemblyName(percorsoDll);
            Version versioneLocale = nome.Version;

            using HttpClient httpClient = new();
            
            // Ottieni la versione remota
            string versioneRemotaStr = await httpClient.GetStringAsync(urlVersioneRemota);
            if (!Version.TryParse(versioneRemotaStr.Trim(), out Version versioneRemota))
            {
                _app.LogService.LogWarning("Impossibile interpretare la versione remota: " + versioneRemotaStr);
                return;
            }

            // Confronta versioni
            if (versioneRemota > versioneLocale)
            {
                _app.LogService.LogMessage($"Trovata nuova versione della DLL: {versioneRemota} (locale: {versioneLocale})", 
                    EnumGravita.Testing);

                // Scarica la nuova versione
                byte[] nuovaDll = await httpClient.GetByteArrayAsync(urlDownloadDll);

                // Copia la vecchia dentro un backup per sicurezza
                System.IO.File.Copy( percorsoDll, percorsoDll + ".bak", true);

                // Sovrascrivi
                await File.WriteAllBytesAsync(percorsoDll, nuovaDll);

                _app.LogService.LogMessage($"DLL aggiornata con successo a versione {versioneRemota}", EnumGravita.Testing);
            }
            else
            {
                _app.LogService.LogMessage("La DLL è già aggiornata.", EnumGravita.Testing);
            }
        }
        catch (Exception ex)
        {
            _app.LogService.LogError($"Errore durante l'aggiornamento della DLL: {ex}");
        }
    }

}
