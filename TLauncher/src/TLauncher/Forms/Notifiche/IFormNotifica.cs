using System;
using System.Windows.Forms;

namespace TLauncher.forms.Notifiche
{
    /// <summary>
    /// Rappresenta un contratto generico affinche una form
    /// possa leggere le caratteristiche di visualizzazione
    /// standard dell'applicazione Q-Launcher
    /// </summary>
    public interface IFormNotifica
    {
        /// <summary>
        /// Utilizzato per filtrare la notifica nel
        /// servizio NotificheService. Non è possibile
        /// avere 2 notifiche con la stessa chiave.
        /// la chiave deve essere univoca, es: NotificaAvvio$123
        /// 
        /// </summary>
        public object ChiaveUnivoca { get; }

        /// <summary>
        /// Apre la form
        /// </summary>
        public void Show();

        /// <summary>
        /// Chiude la form
        /// </summary>
        public void Close();

        /// <summary>
        /// Gestisce la chiusura della form
        /// da chiamare prima della Close()
        /// </summary>
        public event FormClosedEventHandler FormClosed;

        /// <summary>
        /// Durata della form in millisecondi
        /// </summary>
        public int DurataMillisecondi { get; set; }

        /// <summary>
        /// Rappresenta la modalità con cui viene
        /// visualizzata la notifica
        /// </summary>
        public Boolean DebugMode { get; set; }

        /// <summary>
        /// Gestisce la chiusura della form
        /// in caso di click su un elemento della
        /// form stessa
        /// </summary>
        public Boolean ChiusuraSuClick { get; set; }

        /// <summary>
        /// Aggiorna il contenuto della form
        /// </summary>
        public void Refresh();

    }
}
