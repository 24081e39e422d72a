namespace TLauncher.Configurazione
{
    /// <summary>The licence a gestionale's database holds: customer code and online check code.</summary>
    public class CDatiLicenzaGestionale
    {
        public string CodiceCliente { get; set; }
        public string CodiceControlloOnline { get; set; }
        public string DescrizioneLicenza { get; set; }
    }

    /// <summary>Versions and dates of a gestionale's installation and database.</summary>
    public class CDatiVersioneGestionale
    {
        public Version VersioneAttualeDB { get; set; }
        public Version VersioneIniziale { get; set; }
        public Version VersionePrecedente { get; set; }
        public DateTime DataPrimaInstallazione { get; set; }
        public DateTime DataUltimoAggiornamento { get; set; }
    }
}
