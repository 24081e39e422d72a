namespace TLauncher.Varie.GestioneBackup
{
    /// <summary>
    /// NonDefinito is 0, so an unset backup type is recognised as undefined.
    /// </summary>
    public enum ETipoBackup
    {
        /// <summary>
        /// Valore di default, undefined
        /// </summary>
        NonDefinito = 0,

        /// <summary>
        /// Locale, configurato nel pannello del backup
        /// </summary>
        Locale = 1,

        /// <summary>
        /// Backup remoto
        /// </summary>
        Remoto = 2,
    }
}
