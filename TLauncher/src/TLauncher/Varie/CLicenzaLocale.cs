namespace TLauncher.varie
{
    /// <summary>
    /// The licence of the launcher's own modules held on this PC. This installation holds none: no licence data,
    /// no full licence, no active module.
    /// </summary>
    public class CLicenzaLocale
    {
        /// <summary>The licence in use; null when this PC holds none.</summary>
        public CInfoLicenzaUtilizzo GetInfoLicenzaUtilizzo() => null;

        public bool HasFullLicense => false;

        public List<CModuloLicenza> GetModuliAttivi() => new List<CModuloLicenza>();

        public class CInfoLicenzaUtilizzo
        {
            public string Descrizione { get; set; }
            public int CodiceModulo { get; set; }
            public int CodicePack { get; set; }
            public DateTime? ScadenzaOriginale { get; set; }
        }

        public class CModuloLicenza
        {
            public string DescrizioneModulo { get; set; }
            public DateTime? DataFineSupporto { get; set; }
            public DateTime? DataFineServizio { get; set; }
            public bool IsServizio { get; set; }
        }
    }

    /// <summary>The licence of a module as the licence window shows it.</summary>
    public class CLicenzaRemotaUtilizzoProdotti
    {
        public string DescrizioneModulo { get; set; }
        public string IdModulo { get; set; }
        public string LicenseId { get; set; }
        public string PeriodoLicenza { get; set; }
        public string DataFineSupportoLicenza { get; set; }
        public string DataFineValiditaLicenza { get; set; }
    }
}
