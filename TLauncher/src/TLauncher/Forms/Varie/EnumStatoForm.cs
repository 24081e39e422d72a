using System;

namespace TLauncher.Forms.Varie
{
    /// <summary>
    /// Enum che indica lo stato in cui inviare la form
    /// </summary>
    public enum EnumStatoForm
    {
        /// <summary>
        /// Inserimento is 0, so a form opens in insert mode unless told otherwise.
        /// </summary>
        Inserimento = 0,
        Modifica = 1,
        Visualizzazione = 2
    }
}
