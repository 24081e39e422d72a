/*
 * Part of the main window that removes, reconfigures and registers installed software entries kept
 * in the application configuration. EliminaGestionale asks for confirmation and can also
 * uninstall. It then deletes the desktop shortcut and the matching configuration entries,
 * refreshes the list and saves it. CambiaStatoMonitorTBox switches TBox monitoring on or off for a
 * Geco installation by reading and saving the global launcher parameters in that installation's
 * database. CreaGestionaleDaInstallazione turns a finished installation into a configuration entry
 * for the logged-in account. AggiornaConfigurazioneGestionale marks a row as not loaded and
 * completes its asynchronous data again.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog.Context;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie.viewModels;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;
using WindowsShortcutFactory;

namespace TLauncher.forms
{
	public partial class frmMain : frmBase
	{
		public delegate void CambioStatoAggiornamentiHandler();
		private async Task EliminaGestionale(CConfigurazioneGestionale? gestionale, bool pAncheDisinstalla = false)
		{
			if(gestionale == null) return;

			// Declining this first confirmation stops everything; the uninstall question is asked
			// only after it, and only when pAncheDisinstalla is true.
			if(MessageBox.Show("Eliminare da " + App.NomeProdotto + " la configurazione del gestionale\n\n'" + gestionale.Descrizione + "'\n\n" +
			                   "Installato in " + gestionale.PercorsoCompletoGestionale + "\n\nConfermi?",
				   "Conferma eliminazione", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
			{
				return;
			}
			if(pAncheDisinstalla && MessageBox.Show("Sei proprio sicuro di voler disinstallare il gestionale "+gestionale.Software.Descrizione+
					" da windows?\n\nNel caso in cui volessi nuovamente utilizzare questo software dovrai installarlo nuovamente.","Disinstallazione definitiva gestionale",
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning ) == DialogResult.Yes)
			{
				var risultato = await gestionale.DisinstallaGestionale();
				// A failed uninstall is reported, but the configuration is still removed below.
				if (risultato.Failure)
				{
					MessageBox.Show($"Errore durante la disinstallazione del gestionale '{gestionale.Descrizione}'\n\n{risultato.GetMessage()}",
						"Errore disinstallazione", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			gestionale.EliminaCollegamentoSuDesktop();
			var riga = _viewGestionali.ListaGestionali.Where(r => r.CartellaGestionale == gestionale.CartellaGestionale).FirstOrDefault();
			// Entries are matched on both folder and software type, so other software in the same
			// folder is kept; every entry with that pair is removed.
			App.Configurazione.ListaConfigurazioniGestionali.RemoveAll(g => g.CartellaGestionale == gestionale.CartellaGestionale && g.Software.TipoSoftware == gestionale.Software.TipoSoftware);
			// The list is refreshed from the configuration before it is saved and sorted.
			AggiornaDatiListaGestionaliCompleta();
			_viewGestionali.SalvaConfigurazioneEOrdinaListaGestionali();
		}
		private async Task CambiaStatoMonitorTBox(CConfigurazioneGestionale? pGestionaleImpostato)
		{
			if(pGestionaleImpostato == null) return;
			// Only Geco supports the monitor; other types return before the try, so their row is
			// not refreshed.
			if(pGestionaleImpostato.Software.TipoSoftware != EnumTipoSoftware.Geco)
			{
				MessageBox.Show(App.FormPrincipale, $"Il monitoraggio TBox non è attualmente disponibile per il software {pGestionaleImpostato.Software.Descrizione}", "Informazione", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			try
			{
				var risultato = pGestionaleImpostato.Software.OttieniParametriConnessioneDB(pGestionaleImpostato);
				if(risultato.Failure)
				{
					App.LogService?.LogError($"Errore nel leggere i parametri di connessione del gestionale: {risultato.GetMessage()}");
					return;
				}
				// Connects to the installation's own database, where the global launcher
				// parameters are stored.
				var db = new CDatabase(risultato.Data.getConnectionString());
				var risultatoParametri = await db.GetParametriGlobaliLauncher();
				if(risultatoParametri.Failure)
				{
					App.LogService?.LogError($"Errore nel leggere i parametri globali del launcher: {risultatoParametri.GetMessage()}");
					return;
				}
				CParametriLauncherGlobali? parametri = risultatoParametri.Data;
				// With no stored parameters a new default object is used, and its
				// MonitorTBox.Abilita decides the branch below.
				if(parametri == null)
				{
					parametri = new CParametriLauncherGlobali();
				}
				// Enabled monitoring is switched off: the flag is cleared and saved, the
				// installation's TBox IP is blanked, and the connection to the stored IP is
				// stopped.
				if(parametri.MonitorTBox.Abilita)
				{
					parametri.MonitorTBox.Abilita = false;
					pGestionaleImpostato.TBoxIp = "";
					await db.SalvaParametriGlobaliLauncher(parametri);
					await TLauncher.Applicazione.MonitorPrestazioni.CTBoxConnectionManager.Instance.StopConnectionAsync(parametri.MonitorTBox?.IpServizioMonitoraggio);
				}
				else
				{
					// Otherwise the user is asked for the monitoring service IP, prefilled with
					// the stored one; the validator rejects empty or malformed addresses.
					var input = frmInputBox.MostraForm("Monitor TBox", "Inserisci Ip servizio monitoraggio", parametri?.MonitorTBox?.IpServizioMonitoraggio, App.FormPrincipale, false,
					ip =>
					{
						if (string.IsNullOrEmpty(ip))
						{
							return new CErrorResult<bool>("L'indirizzo IP è obbligatorio.");
						}
						return CUtility.IsValidIpAddress(ip) ? new CSuccessResult<bool>(true) : new CErrorResult<bool>("L'indirizzo IP inserito non è valido.");
					});
					// Only when the user confirms is the IP stored, monitoring enabled in the
					// database and the TBox monitor started.
					if (!input.NoScelta)
					{
						parametri.MonitorTBox.IpServizioMonitoraggio = input.input.ToString();
						parametri.MonitorTBox.Abilita = true;
						pGestionaleImpostato.TBoxIp = input.input.ToString();
						await db.SalvaParametriGlobaliLauncher(parametri);
						await App._monitorManager.AvviaMonitoraggioTBox();
					}
				}
			}
			finally
			{
				// Runs on every exit from the try, including the early returns on read failures,
				// so the row is always reloaded.
				await AggiornaConfigurazioneGestionale(pGestionaleImpostato);
			}
		}

		internal static async Task<CResult<CConfigurazioneGestionale>> CreaGestionaleDaInstallazione(varie.tipiSoftware.CSoftware sw, string pPathToInstall, Varie.CInstallParams installParams)
		{
			try
			{
				// The software type builds the configuration from the install path and parameters;
				// on failure its message is passed back.
				var risultatoCreazione = sw.CreaConfigurazioneGestionaleDaInstallazioneSw(pPathToInstall, installParams);
				if(risultatoCreazione.Failure)
				{
					return new CErrorResult<CConfigurazioneGestionale>(risultatoCreazione.GetMessage());
				}
				var risultatoAccount = App.Configurazione.GestioneUtenti.GetAccountAttivo();
				if(risultatoAccount.Failure)
				{
					return new CErrorResult<CConfigurazioneGestionale>("Impossibile ottenere l'account attualmente loggato.");
				}

				CUtente account = risultatoAccount.Data;
				CConfigurazioneGestionale? result = risultatoCreazione.Data;

				// aggiungo (se non già presente) il gestionale installato
				App.Configurazione.AggiungiGestionale(result, account);
				// A desktop shortcut named after the entry's description is created for it.
				frmMain.CreaCollegamentoDesktop(result.Descrizione, result, false);

				return new CSuccessResult<CConfigurazioneGestionale>(result);
				 
			}
			catch (Exception ex)
			{
				// Any exception from the steps above becomes an error result instead of
				// propagating.
				return CUtility.CreaErroreDaEccezione<CConfigurazioneGestionale>(ex);
			}			
		}

		public async Task AggiornaConfigurazioneGestionale(CConfigurazioneGestionale pGestionale)
		{
			// Rows are matched by Id; with no matching row nothing is reloaded.
			var riga = _viewGestionali.ListaGestionali.FirstOrDefault(riga => riga.Id == pGestionale.Id);
			if(riga != null)
			{
				riga.StatoDati = EnumStatoDatiGestionale.DatiNonCaricati;
				// StatoDati is reset before CompletaDatiAsincroni runs, so this row is in the
				// not-loaded state when the data are completed; the call cannot be cancelled.
				await CompletaDatiAsincroni(CancellationToken.None);
				try
				{
					// Errors while notifying the list are logged, not thrown.
					NotificaAggiornamentoARigaList(riga, "");
				}
				catch(Exception ex)
				{
					App.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante()} {ex}");
				}
			}
		}
	}
}
