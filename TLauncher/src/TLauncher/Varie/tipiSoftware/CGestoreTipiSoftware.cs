/*
 * Builds a static catalogue of the launchable programs (executable name, uninstaller, default
 * folder, configuration file, icons and download URLs) and answers lookups over it. Inizializza
 * clears and refills SoftwareGestiti, then calls RicostruisciCache. RicostruisciCache fills four
 * dictionaries: by type, brand and white-label flag; by type for DalriNixLab entries; by brand and
 * white-label flag; and by executable name. Every lookup except IsSoftwareGestito and
 * GetNomignoloSw reads those dictionaries directly, and those two go through one of them, so
 * nothing is found before Inizializza runs. Lookups that depend on the current brand or
 * white-label setting read it from CContestoApplicazione on each call, so a configuration change
 * takes effect without rebuilding.
 */
using TLauncher.Varie;
using Telerik.WinControls;

using TLauncher.Configurazione;
using TLauncher.varie.viewModels;

namespace TLauncher.varie.tipiSoftware;

public static class CGestoreTipiSoftware
{
    /// <summary>
    /// Filled only by Inizializza. The lookup methods read the caches built from this list, so
    /// entries added here later are not found until the caches are rebuilt, which only Inizializza
    /// does.
    /// </summary>
    public static readonly List<CSoftware> SoftwareGestiti = new();

    /// <summary>
    /// Pixel size used for both width and height of every icon loaded in Inizializza.
    /// </summary>
    private static readonly int _dimensioneIcona = 72;

    /// <summary>
    /// Filled with TryAdd, so on a duplicate key the first entry in list order wins. With the
    /// current list, (Geco, DalriNixLab, false) gives GecoMax and (Geco, DalriNixLab, true) gives
    /// GestioneCondominiale.
    /// </summary>
    private static readonly Dictionary<(EnumTipoSoftware Tipo, EnumBrandSoftware Brand, bool WhiteLabel), CSoftware> _cacheSoftwareByTipoBrandWhiteLabel = new();
    /// <summary>
    /// One entry per type: the first DalriNixLab entry in list order, whatever its white-label
    /// flag. For example, Geco maps to the GecoMax entry, because it is added before
    /// GestioneCondominiale.
    /// </summary>
    private static readonly Dictionary<EnumTipoSoftware, CSoftware> _cacheSoftwareTMaxByTipo = new();
    /// <summary>
    /// Holds every entry for a brand and white-label pair, in list order. For example,
    /// (DalriNixLab, false) holds GecoMax and Caronte.
    /// </summary>
    private static readonly Dictionary<(EnumBrandSoftware Brand, bool WhiteLabel), List<CSoftware>> _cacheSoftwareByBrandWhiteLabel = new();
    /// <summary>
    /// The comparer is case-insensitive, so "caronte.EXE" finds the Caronte entry.
    /// </summary>
    private static readonly Dictionary<string, CSoftware> _cacheSoftwareByNomeEseguibile = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Inizializza la struttura dati che mappa i software gestiti e la relativa configurazione
    /// di ogni singolo software, comprese la caption delle pagine in cui è posizionato il prodotto
    /// e i siti di riferimento.
    /// </summary>
    public static void Inizializza()
    {
        var pApp = CContestoApplicazione.GetInstance();

        // Production download bases. The DalriNixLab base also serves the Melreno, Nadir and
        // CysaTix products below; only the Gartevia products use the second base.
        string urlMasterTMax = CAmbiente.GetUrl(EnumBrandSoftware.DalriNixLab, AmbienteEnum.Produzione, TipoUrlEnum.Download);
        string urlMasterGartevia = CAmbiente.GetUrl(EnumBrandSoftware.Gartevia, AmbienteEnum.Produzione, TipoUrlEnum.Download);

        // Clearing first makes a repeated call rebuild the catalogue instead of appending
        // duplicates.
        SoftwareGestiti.Clear();

        // The order of these Add calls matters, because it decides which entry wins in the
        // first-match caches built by RicostruisciCache.
        SoftwareGestiti.Add(new CSoftwareGeco()
        {
            TipoSoftware = EnumTipoSoftware.Geco,
            BrandSoftware = EnumBrandSoftware.DalriNixLab,
            NomeEseguibile = "Geco2010.exe",
            NomeUninstallExe = "uninstall.exe",
            DefaultCartellaEsegubile = "GeCoMax",
            NomeFileConfigurazione = "MSInfoXMLIni.xml",
            Descrizione = "GecoMax",
            Icona = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaGeco, _dimensioneIcona, _dimensioneIcona),
            IconaCloud = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaGecoCloud, _dimensioneIcona, _dimensioneIcona),
            NomeFileIco = ChiaveImmagineEnum.GecoIco,
            UrlAutoUpdaterNet = "",
            UrlSetupExe = CUtility.ComponiUrl(urlMasterTMax, "SetupGeCoMax.exe"),
        });

        // The setup name is chosen from ModalitaSky as it is at the time Inizializza runs. With
        // IconaCloud null, GetIconaSvg returns null for a VBox configuration of this product.
        SoftwareGestiti.Add(new CSoftwareGeco()
        {
            TipoSoftware = EnumTipoSoftware.Geco,
            BrandSoftware = EnumBrandSoftware.Gartevia,
            NomeEseguibile = "QuiCondominio.exe",
            NomeUninstallExe = "uninstall.exe",
            DefaultCartellaEsegubile = "Qui Condominio",
            NomeFileConfigurazione = "MSInfoXMLIni.xml",
            Descrizione = "Qui Condominio",
            Icona = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaQuiCondominio, _dimensioneIcona, _dimensioneIcona),
            IconaCloud = null,
            NomeFileIco = ChiaveImmagineEnum.QuiCondominioIco,
            UrlAutoUpdaterNet = "",
            UrlSetupExe = CUtility.ComponiUrl(urlMasterGartevia, CContestoApplicazione.ModalitaSky ? "SetupQuiCondominioCloud.exe" : "SetupQuiCondominio.exe"),
        });

        // WhiteLabel true means GetSoftware(CConfigurazioneGestionale) finds this entry only while
        // AbilitaWhiteLabel is on. It reuses the Geco icon and the DalriNixLab download base.
        SoftwareGestiti.Add(new CSoftwareGeco()
        {
            TipoSoftware = EnumTipoSoftware.Geco,
            BrandSoftware = EnumBrandSoftware.DalriNixLab,
            NomeEseguibile = "GestioneCondominiale.exe",
            NomeUninstallExe = "uninstall.exe",
            DefaultCartellaEsegubile = "GestioneCondominiale",
            NomeFileConfigurazione = "MSInfoXMLIni.xml",
            Descrizione = "GestioneCondominiale",
            Icona = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaGeco, _dimensioneIcona, _dimensioneIcona),
            IconaCloud = null,
            NomeFileIco = ChiaveImmagineEnum.GecoIco,
            UrlAutoUpdaterNet = "",
            UrlSetupExe = CUtility.ComponiUrl(urlMasterTMax, "SetupGestioneCondominiale.exe"),
            WhiteLabel = true,
        });

        // Caronte-type entries have no configuration file and use unins000.exe. The update URL is
        // a folder under the base, and the setup executable sits inside that same folder.
        SoftwareGestiti.Add(new CSoftwareCaronte()
        {
            TipoSoftware = EnumTipoSoftware.Caronte,
            BrandSoftware = EnumBrandSoftware.DalriNixLab,
            NomeEseguibile = "Caronte.exe",
            NomeUninstallExe = "unins000.exe",
            DefaultCartellaEsegubile = "Caronte",
            NomeFileConfigurazione = "",
            Descrizione = "Caronte",
            Icona = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaCaronte, _dimensioneIcona, _dimensioneIcona),
            IconaCloud = null,
            NomeFileIco = ChiaveImmagineEnum.CaronteIco,
            UrlAutoUpdaterNet = CUtility.ComponiUrl(urlMasterTMax, "caronte"),
            UrlSetupExe = CUtility.ComponiUrl(urlMasterTMax, "caronte", "SetupCaronte.exe")
        });

        SoftwareGestiti.Add(new CSoftwareCaronte()
        {
            TipoSoftware = EnumTipoSoftware.Caronte,
            BrandSoftware = EnumBrandSoftware.Melreno,
            NomeEseguibile = "CityService.exe",
            NomeUninstallExe = "unins000.exe",
            DefaultCartellaEsegubile = "CityService",
            NomeFileConfigurazione = "",
            Descrizione = "CityService",
            Icona = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaCityService, _dimensioneIcona, _dimensioneIcona),
            IconaCloud = null,
            NomeFileIco = ChiaveImmagineEnum.CityServiceIco,
            UrlAutoUpdaterNet = CUtility.ComponiUrl(urlMasterTMax, "cityservice"),
            UrlSetupExe = CUtility.ComponiUrl(urlMasterTMax, "cityservice", "SetupCityService.exe")
        });

        SoftwareGestiti.Add(new CSoftwareCaronte()
        {
            TipoSoftware = EnumTipoSoftware.Caronte,
            BrandSoftware = EnumBrandSoftware.Nadir,
            NomeEseguibile = "SferaMaxService.exe",
            NomeUninstallExe = "unins000.exe",
            DefaultCartellaEsegubile = "SferaMaxService",
            NomeFileConfigurazione = "",
            Descrizione = "SferaMaxService",
            Icona = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaSferaService, _dimensioneIcona, _dimensioneIcona),
            IconaCloud = null,
            NomeFileIco = ChiaveImmagineEnum.SferaServiceIco,
            UrlAutoUpdaterNet = CUtility.ComponiUrl(urlMasterTMax, "SferaMaxService"),
            UrlSetupExe = CUtility.ComponiUrl(urlMasterTMax, "SferaMaxService", "SetupSferaMaxService.exe")
        });

        SoftwareGestiti.Add(new CSoftwareCaronte()
        {
            TipoSoftware = EnumTipoSoftware.Caronte,
            BrandSoftware = EnumBrandSoftware.CysaTix,
            NomeEseguibile = "Valore24Service.exe",
            NomeUninstallExe = "unins000.exe",
            DefaultCartellaEsegubile = "Valore24Service",
            NomeFileConfigurazione = "",
            Descrizione = "Valore24Service",
            Icona = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaValoreCondominio, _dimensioneIcona, _dimensioneIcona),
            IconaCloud = null,
            NomeFileIco = ChiaveImmagineEnum.ValoreCondominioIco,
            UrlAutoUpdaterNet = CUtility.ComponiUrl(urlMasterTMax, "Valore24Service"),
            UrlSetupExe = CUtility.ComponiUrl(urlMasterTMax, "Valore24Service", "SetupValore24Service.exe")
        });

        SoftwareGestiti.Add(new CSoftwareCaronte()
        {
            TipoSoftware = EnumTipoSoftware.Caronte,
            BrandSoftware = EnumBrandSoftware.Gartevia,
            NomeEseguibile = "QuiCondominioHub.exe",
            NomeUninstallExe = "unins000.exe",
            DefaultCartellaEsegubile = "QuiCondominioHub",
            NomeFileConfigurazione = "",
            Descrizione = "QuiCondominioHub",
            Icona = CImageManager.CaricaERedimSvgNoEsito(ChiaveImmagineEnum.IconaQuiCondominioHub, _dimensioneIcona, _dimensioneIcona),
            IconaCloud = null,
            NomeFileIco = ChiaveImmagineEnum.QuiCondominioHubIco,
            UrlAutoUpdaterNet = CUtility.ComponiUrl(urlMasterGartevia, "QuiCondominioHub"),
            UrlSetupExe = CUtility.ComponiUrl(urlMasterGartevia, "QuiCondominioHub", "SetupQuiCondominioHub.exe")
        });

        // Must run after all the Add calls, so that the caches describe the full list.
        RicostruisciCache();
    }

    /// <summary>
    /// Empties all four dictionaries, then refills them in a single pass over SoftwareGestiti, in
    /// list order.
    /// </summary>
    private static void RicostruisciCache()
    {
        _cacheSoftwareByTipoBrandWhiteLabel.Clear();
        _cacheSoftwareTMaxByTipo.Clear();
        _cacheSoftwareByBrandWhiteLabel.Clear();
        _cacheSoftwareByNomeEseguibile.Clear();

        foreach (var sw in SoftwareGestiti)
        {
            var key = (sw.TipoSoftware, sw.BrandSoftware, sw.WhiteLabel);
            _cacheSoftwareByTipoBrandWhiteLabel.TryAdd(key, sw);

            // The ContainsKey check keeps the first DalriNixLab entry of each type instead of
            // throwing on the second one.
            if (sw.BrandSoftware == EnumBrandSoftware.DalriNixLab && !_cacheSoftwareTMaxByTipo.ContainsKey(sw.TipoSoftware))
            {
                _cacheSoftwareTMaxByTipo.Add(sw.TipoSoftware, sw);
            }

            var brandKey = (sw.BrandSoftware, sw.WhiteLabel);
            // Lists are created only when a pair is first seen. A brand and white-label pair with
            // no entries therefore has no key, and GetSoftwareGestitiDalBrand returns an empty
            // list for it.
            if (!_cacheSoftwareByBrandWhiteLabel.TryGetValue(brandKey, out var lista))
            {
                lista = new List<CSoftware>();
                _cacheSoftwareByBrandWhiteLabel.Add(brandKey, lista);
            }
            lista.Add(sw);

            _cacheSoftwareByNomeEseguibile.TryAdd(sw.NomeEseguibile, sw);
        }
    }

    /// <summary>
    /// VBox configurations get IconaCloud, which only the GecoMax entry sets; for them every other
    /// product yields null. A failed lookup also yields null.
    /// </summary>
    public static RadSvgImage GetIconaSvg(CConfigurazioneGestionale gestionale)
    {
        var result = GetSoftware(gestionale);

        if (gestionale.IsVbox)
            return result.Success ? result.Data.IconaCloud : null;

        return result.Success ? result.Data.Icona : null;
    }

    public static CResult<CSoftware> GetSoftware(CDataRowGestionali pRiga)
    {
        return GetSoftware(pRiga.GetGestionaleFromRiga());
    }

    /// <summary>
    /// The white-label part of the key comes from the current application setting, not from the
    /// configuration passed in. With AbilitaWhiteLabel on, Geco/DalriNixLab resolves to
    /// GestioneCondominiale, while Gartevia Geco is not found, because it has no white-label entry.
    /// </summary>
    public static CResult<CSoftware> GetSoftware(CConfigurazioneGestionale pGestionale)
    {
        try
        {
            var app = CContestoApplicazione.GetInstance();

            _cacheSoftwareByTipoBrandWhiteLabel.TryGetValue((pGestionale.TipoSoftware, pGestionale.BrandSoftware, app.Configurazione.AbilitaWhiteLabel), out var software);

            if (software == null)
            {
                return new CErrorResult<CSoftware>($"Software non trovato nei tipi software:" +
                                                    $" {pGestionale.TipoSoftware} - {pGestionale.BrandSoftware}");
            }

            return new CSuccessResult<CSoftware>(software);
        }
        catch (Exception ex)
        {
            // Any exception becomes an error result instead of propagating; for example, a null
            // pGestionale throws NullReferenceException when the key is built.
            return new CErrorResult<CSoftware>($"Errore imprevisto durante" +
                                                $" {nameof(CGestoreTipiSoftware)}.{nameof(GetSoftware)}: {ex}");
        }
    }

    /// <summary>
    /// Only the file name part is matched, so the result does not depend on brand or white-label
    /// settings. For example, "C:\x\CityService.exe" gives (Caronte, Melreno), while an unknown
    /// name gives NonDefinito for both values.
    /// </summary>
    public static (EnumTipoSoftware tipoSoftware, EnumBrandSoftware brandSoftware) GetTipoSoftware(string pPathEseguibile)
    {
        string nomeEseguibile = Path.GetFileName(pPathEseguibile);

        _cacheSoftwareByNomeEseguibile.TryGetValue(nomeEseguibile, out var result);

        if (result == null)
            return (tipoSoftware: EnumTipoSoftware.NonDefinito, brandSoftware: EnumBrandSoftware.NonDefinito);

        return (tipoSoftware: result.TipoSoftware, brandSoftware: result.BrandSoftware);
    }

    /// <summary>
    /// Ignores brand and white-label and returns only DalriNixLab entries. For example, Caronte
    /// gives Caronte.exe, while a type with no DalriNixLab entry gives an error result.
    /// </summary>
    public static CResult<CSoftware> GetSoftware(EnumTipoSoftware pTipoSofware)
    {
        try
        {
            _cacheSoftwareTMaxByTipo.TryGetValue(pTipoSofware, out var software);

            if (software == null)
            {
                return new CErrorResult<CSoftware>($"Software non trovato nei tipi software:" +
                                                    $" {pTipoSofware}");
            }

            return new CSuccessResult<CSoftware>(software);
        }
        catch (Exception ex)
        {
            return new CErrorResult<CSoftware>($"Errore imprevisto durante" +
                                                $" {nameof(CGestoreTipiSoftware)}.{nameof(GetSoftware)}: {ex}");
        }
    }

    /// <summary>
    /// Restituisce la lista dei software del brand attuale.
    /// </summary>
    public static List<CSoftware> GetSoftwareGestitiDalBrand()
    {
        // The brand comes from the distributor theme, and the white-label flag from the
        // configuration.
        var app = CContestoApplicazione.GetInstance();

        var tema = app.Configurazione.TemaDistributore;

        if (_cacheSoftwareByBrandWhiteLabel.TryGetValue((tema.Brand, app.Configurazione.AbilitaWhiteLabel), out var lista))
        {
            // Returns a copy, so callers can change the list without altering the cache.
            return new List<CSoftware>(lista);
        }

        return new List<CSoftware>();
    }

    /// <summary>
    /// Costruisce una stringa che elenca i nomi eseguibili del software
    /// gestito dal brand attuale.
    /// </summary>
    public static string GetFilterPerAperturaOpenFileDialog()
    {
        // Produces the "label|patterns" format of a file dialog filter, with exact executable
        // names as patterns. For example, (DalriNixLab, false) gives "Gestionali
        // disponibili|Geco2010.exe;Caronte.exe". An empty brand list leaves nothing after the bar.
        var listaSoftware = GetSoftwareGestitiDalBrand();

        List<string> listaNomiSw = new(listaSoftware.Count);
        foreach (var sw in listaSoftware)
            listaNomiSw.Add(sw.NomeEseguibile);

        var nomeSw = string.Join(";", listaNomiSw);

        return $"Gestionali disponibili|{nomeSw}";
    }

    /// <summary>
    /// Restituisce true se il nome eseguibile passato come parametro
    /// è presente nella lista dei softwware gestiti.
    /// </summary>
    public static bool IsSoftwareGestito(string pNomeEseguibile)
    {
        // Unlike GetTipoSoftware, this looks only at the current brand and white-label list, and
        // compares the whole argument without stripping a path, so "C:\x\Caronte.exe" does not
        // match.
        foreach (var sw in GetSoftwareGestitiDalBrand())
        {
            if (sw.NomeEseguibile.Equals(pNomeEseguibile, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    public static string GetNomignoloSw(string pNomeEseguibile)
    {
        // Same matching as IsSoftwareGestito. Returns the entry's Descrizione, or null when the
        // name is not in the current brand list.
        foreach (var sw in GetSoftwareGestitiDalBrand())
        {
            if (sw.NomeEseguibile.Equals(pNomeEseguibile, StringComparison.OrdinalIgnoreCase))
            {
                return sw.Descrizione;
            }
        }

        return null;
    }
}
