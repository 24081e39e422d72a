namespace TLauncher.GestioneUtenti
{
    /// <summary>
    /// Values are spaced out; Admin is 900 and User is 10.
    /// </summary>
    public enum EnumRuoloUtente
    {
        NonDefinito = 0,
        User = 10,

        /// <summary>
        /// Accesso a funzionalità di amministrazione del launcher
        /// </summary>
        Admin = 900
    }
}
