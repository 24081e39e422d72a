using System;

namespace TLauncher.Database
{
    /// <summary>
    /// Enum utilizzato per capire se lo stack voip è stato squillato e poi ripreso
    /// oppure se è stato preso senza squillo
    /// </summary>
    public enum EnumTipoChiamataVoip
    {
        //Arrivato chiamata su stack voip
        Squillo = 10,

        /// <summary>
        /// The call was answered; Squillo means it rang first.
        /// </summary>
        Risposta = 20,
    }
}
