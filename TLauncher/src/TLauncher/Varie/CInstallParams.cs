using System.Net.NetworkInformation;
using TLauncher.GestioneUtenti;
using DalriNixCommon;
using DalriVex.risposte;

namespace TLauncher.Varie
{
    /// <summary>
    /// Rappresenta i parametri per l'installazione o il recupero di un servizio gestionale.
    /// </summary>
    public class CInstallParams
    {
        /// <summary>
        /// Codice del software gestionale nel CRM.
        /// </summary>
        public string codiceCrmSw { get; set; }
        /// <summary>
        /// Informazioni del servizio gestionale dal CRM.
        /// </summary>
        public CServizioGestionale servizio { get; set; }
        /// <summary>
        /// Informazioni del cliente.
        /// </summary>
        public CCliente cliente { get; set; }
    }
}
