/*
 * Appends account menu entries to the container the caller passes: details, an optional token
 * refresh, dashboard access, remote assistance, then a separator and a license reload. Entries
 * tied to the account capture it in click lambdas.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows.Forms;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;
using TLauncher.varie.viewModels;
using DalriNixCommon;
using TLauncher.Applicazione.MonitorPrestazioni;
using WindowsShortcutFactory;
using TLauncher.GestioneUtenti;
using TLauncher.Applicazione.Varie;
using TLauncher.varie;
using TLauncher.Configurazione;
using System.ServiceProcess;
using TLauncher.Applicazione.Varie.tipiSoftware;
using TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;
using Telerik.WinControls;

namespace TLauncher.forms
{
    public partial class frmMain : frmBase
    {
        /// <summary>
        /// The container is reached through dynamic, so any object whose Items collection has an
        /// Add method works; one without it throws a runtime binder exception at the first Add.
        /// </summary>
        private void AggiungiVociMenuAccount(CUtente account, object pDoveAggiungere)
        {
            RadMenuItem menuDettagli = new RadMenuItem("Dettagli utente...");
            menuDettagli.Click += (s, e) => dettagliAccount_Click(s, e, "", account);
            ((dynamic)pDoveAggiungere).Items.Add(menuDettagli);
            
            // The flag is read only when the menu is built, so changing it later leaves an
            // existing menu unchanged.
            if (CContestoApplicazione.AbilitaOperazioniAvanzate)
            {
                RadMenuItem menuRefreshToken = new RadMenuItem("Refresh token...");
                menuRefreshToken.Click += (s, e) => refreshToken_Click(s, e, "", account);
                ((dynamic)pDoveAggiungere).Items.Add(menuRefreshToken);
            }

            RadMenuItem menuDashboard = new RadMenuItem("Accedi alla dashboard...");
            menuDashboard.Click += (s, e) => App.ApriDashBoard(account, null, null);
            ((dynamic)pDoveAggiungere).Items.Add(menuDashboard);

            RadMenuItem menuAssistenza = new RadMenuItem("Chiedi assistenza remota...");
            // This handler and the license reload handler receive no account, so they act the same
            // for any account.
            menuAssistenza.Click += BtnAssistenzaRemota_Click;
            ((dynamic)pDoveAggiungere).Items.Add(menuAssistenza);

            ((dynamic)pDoveAggiungere).Items.Add(new RadMenuSeparatorItem());

            RadMenuItem menuRicaricaDatiLicenza = new RadMenuItem("Ricarica dati licenza");
            menuRicaricaDatiLicenza.Click += ricaricaLicenze_Click;
            ((dynamic)pDoveAggiungere).Items.Add(menuRicaricaDatiLicenza);
        }
    }
}
