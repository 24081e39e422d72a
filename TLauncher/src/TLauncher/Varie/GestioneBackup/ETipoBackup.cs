namespace TLauncher.Varie.GestioneBackup
{
    /// <summary>
    /// NonDefinito is 0, so an unset backup type is recognised as undefined. Offline and Online are
    /// the spellings of the pipe messages for Locale and Remoto.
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
        Offline = Locale,

        /// <summary>
        /// Backup remoto: il file prodotto in locale viene inviato al server dei backup
        /// </summary>
        Remoto = 2,
        Online = Remoto,

        /// <summary>
        /// Backup locale e copia sul server remoto (--BackupType 2)
        /// </summary>
        Entrambi = 3,
    }
}
