namespace TLauncher.Configurazione
{
    /// <summary>
    /// Azioni che può intraprendere il launcher
    /// quando quando riceve una richiesta
    /// di chiamata voip
    /// </summary>
    public enum EnumAzioneChiamataVoip
    {
        /// <summary>
        /// Mostra soltanto la notifica di chiamata voip
        /// </summary>
        MostraSoloNotifica = 0,

        /// <summary>
        /// Apre la scheda del cliente quando viene ricevuta una chiamata
        /// </summary>
        ApriGestionale = 10,

        /// <summary>
        /// Values go in steps of 10, so new actions can be inserted between existing ones.
        /// </summary>
        EffettuaChiamataAPI = 20,

        EseguireScript = 30,
    }


}
