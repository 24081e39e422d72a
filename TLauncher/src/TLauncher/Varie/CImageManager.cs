/*
 * Maps each image key to a file under the executable's Tema\Immagini folder and loads PNG/GIF, SVG
 * and ICO images from there on demand, keeping each loaded object in a per-key cache. The four
 * typed getters all go through one generic loader. It checks the cache, resolves the file name
 * from the static map, and either loads the file or stores null when the file is absent. The
 * Carica methods wrap those getters, adding result objects or resizing. The map and cache are
 * static and shared by all callers, and AbilitaWhiteLabel rewrites file names in the map in place.
 * Two checks compare the map with the folder contents and show a message listing any mismatch.
 */
using System.Drawing;
using TLauncher.GestioneUtenti;
using DalriNixCommon;
using Telerik.WinControls;
using System.IO;
using Telerik.WinControls.Primitives;
using System.Windows.Forms;
using TLauncher.varie;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace TLauncher.Varie
{
    /// <summary>
    /// Keeps two static dictionaries. One is a fixed map from key to file description, whose
    /// NomeFile can later be swapped by AbilitaWhiteLabel. The other is a cache from key to loaded
    /// object, typed as object so that PNG, SVG and ICO values can share it.
    /// </summary>
    public static class CImageManager
    {
        //CONFIGURAZIONE STATICA
        private static readonly Dictionary<ChiaveImmagineEnum, CImmagine> ImageFileNames = new()
        {
            { ChiaveImmagineEnum.ImmagineVuotaPng, new CImmaginePng("ImmagineVuota.png", null) },
            { ChiaveImmagineEnum.Logo, new CImmaginePng("Logo.png", "ImmagineVuota.png") },
            { ChiaveImmagineEnum.LogoDistributore, new CImmaginePng("LogoDistributore.png", "ImmagineVuota.png") },
            { ChiaveImmagineEnum.HamburgerMenu, new CImmaginePng("hamburger_menu.png", null) },
            { ChiaveImmagineEnum.PhoneCall, new CImmaginePng("phone-call.png", null) },
            { ChiaveImmagineEnum.SplashScreen, new CImmaginePng("splash.png", "ImmagineVuota.png") },
            { ChiaveImmagineEnum.IconaInfoRigaGestionali, new CImmaginePng("info.png", null) },
            { ChiaveImmagineEnum.Errore, new CImmaginePng("StatoErrore48.png", null) },
            { ChiaveImmagineEnum.Avviso, new CImmaginePng("StatoWarning48.png", null)},
            { ChiaveImmagineEnum.Successo, new CImmaginePng("StatoSuccesso48.png", null)},
            { ChiaveImmagineEnum.Occhio, new CImmaginePng("occhio.png", null)},
            { ChiaveImmagineEnum.OcchioBarrato, new CImmaginePng("occhio_barrato.png", null)},
            { ChiaveImmagineEnum.AggiornaDatiLicenze, new CImmaginePng("aggiorna_licenze.png", null)},
            { ChiaveImmagineEnum.AssistenzaRemota, new CImmaginePng("assistenza_remota.png", null)},
            { ChiaveImmagineEnum.Connessione_Verde, new CImmaginePng("connessione_verde.png", null)},
            { ChiaveImmagineEnum.Connessione_Arancio, new CImmaginePng("connessione_arancio.png", null)},
            { ChiaveImmagineEnum.Connessione_Rossa, new CImmaginePng("connessione_rosso.png", null)},
            { ChiaveImmagineEnum.MonitorPrestazioni, new CImmaginePng("monitor.png", null)},
            { ChiaveImmagineEnum.Database, new CImmaginePng("database.png", null)},
            { ChiaveImmagineEnum.TBoxVerde, new CImmaginePng("tbox-verde.png", null)},
            { ChiaveImmagineEnum.TBoxGialla, new CImmaginePng("tbox-gialla.png", null)},
            { ChiaveImmagineEnum.TBoxRossa, new CImmaginePng("tbox-rossa.png", null)},
            { ChiaveImmagineEnum.Upload, new CImmaginePng("upload.png", null)},
            { ChiaveImmagineEnum.Croce, new CImmaginePng("croce.png", null)},
            { ChiaveImmagineEnum.Cestino, new CImmaginePng("cestino.png", null)},

            //SVG
            { ChiaveImmagineEnum.ImmagineVuotaSvg, new CImmagineSvg("ImmagineVuota.svg", null) },
            { ChiaveImmagineEnum.IconaGeco, new CImmagineSvg("geco.svg", "ImmagineVuota.svg") },
            { ChiaveImmagineEnum.IconaGecoCloud, new CImmagineSvg("geco_cloud.svg", "ImmagineVuota.svg") },
            { ChiaveImmagineEnum.IconaQuiCondominio, new CImmagineSvg("qui-condominio.svg", "ImmagineVuota.svg") },
            { ChiaveImmagineEnum.IconaCaronte, new CImmagineSvg("caronte.svg", "ImmagineVuota.svg") },
            { ChiaveImmagineEnum.IconaCityService, new CImmagineSvg("city-service.svg", "ImmagineVuota.svg") },
            { ChiaveImmagineEnum.IconaSferaService, new CImmagineSvg("sfera-service.svg", "ImmagineVuota.svg") },
            { ChiaveImmagineEnum.IconaValoreCondominio, new CImmagineSvg("valore-condominio-servizi.svg", "ImmagineVuota.svg") },
            { ChiaveImmagineEnum.IconaQuiCondominioHub, new CImmagineSvg("quicondominiohub.svg", "ImmagineVuota.svg") },

            //Gif
            { ChiaveImmagineEnum.TelefonoNormale, new CImmagineGif("telefono_normale.gif", null)},
            { ChiaveImmagineEnum.TelefonoNormaleSmall, new CImmagineGif("telefono_normale_small.gif", null)},
            { ChiaveImmagineEnum.TelefonoDisconnesso, new CImmagineGif("telefono_disconnesso.gif", null)},
            { ChiaveImmagineEnum.TelefonoSquilla, new CImmagineGif("telefono_squilla.gif", null)},
            { ChiaveImmagineEnum.VBox, new CImmagineGif("vbox.gif", null)},
            { ChiaveImmagineEnum.VBox_Small, new CImmagineGif("vbox_small.gif", null)},
            
            //Stella
            { ChiaveImmagineEnum.Stella, new CImmaginePng("star.gif", null)},
            
            //Icone
            { ChiaveImmagineEnum.ImmagineVuotaIco, new CImmagineIco("ImmagineVuota.ico", null) },
            { ChiaveImmagineEnum.IconaTrayApp, new CImmagineIco("IconaTrayApp32x32.ico", "ImmagineVuota.ico") },
            { ChiaveImmagineEnum.GecoIco, new CImmagineIco("geco.ico", "ImmagineVuota.ico") },
            { ChiaveImmagineEnum.QuiCondominioIco, new CImmagineIco("qui-condominio.ico", "ImmagineVuota.ico") },
            { ChiaveImmagineEnum.CaronteIco, new CImmagineIco("caronte.ico", "ImmagineVuota.ico") },
            { ChiaveImmagineEnum.CityServiceIco, new CImmagineIco("city-service.ico", "ImmagineVuota.ico") },
            { ChiaveImmagineEnum.SferaServiceIco, new CImmagineIco("sfera-service.ico", "ImmagineVuota.ico") },
            { ChiaveImmagineEnum.ValoreCondominioIco, new CImmagineIco("valore-condominio-servizi.ico", "ImmagineVuota.ico") },
            { ChiaveImmagineEnum.QuiCondominioHubIco, new CImmagineIco("quicondominiohub.ico", "ImmagineVuota.ico") },

        };

        //CONFIGURAZIONE DINAMICA
        private static readonly Dictionary<ChiaveImmagineEnum, object> ImageCache = new();

        // Metodo Helper pattern per caricare immagini
        private static T LoadImage<T>(ChiaveImmagineEnum imageKey, Func<string, T> loadFunc, Func<T> createEmptyImageFunc)
        {
            // A cache hit returns at once even when the stored value is null because the file was
            // missing at first load, so a file added later is not seen until ClearCache. The cast
            // to T means a key must be read back through a getter of the same type; reading an
            // icon key through GetPngImage would throw InvalidCastException.
            if (ImageCache.TryGetValue(imageKey, out var cachedImage))
                return (T)cachedImage;

            // Keys with no entry in the map end in the ArgumentException below instead of a null
            // result.
            if (ImageFileNames.TryGetValue(imageKey, out var fileName))
            {
                // The path is rebuilt on every cache miss from the current NomeFile, so a name
                // changed by AbilitaWhiteLabel takes effect only for keys not yet cached.
                string imagePath = Path.Combine(GetPathImmagini(), fileName.NomeFile);
                if (File.Exists(imagePath))
                {
                    // If loadFunc throws on an unreadable or corrupt file, the exception reaches
                    // the caller and nothing is cached, so the next call tries the file again.
                    var imgCaricata = loadFunc(imagePath);
                    ImageCache[imageKey] = imgCaricata;
                    return imgCaricata;
                }
                else
                {
                    // All three empty-image factories return null, so a missing file leaves a
                    // cached null for this key.
                    var image = createEmptyImageFunc();
                    ImageCache[imageKey] = image;
                    return image;
                }
            }
            else
            {
                throw new ArgumentException($"Immagine non supportata/trovata: {imageKey}");
            }
        }

        /// <summary>
        /// Loads through Image.FromFile, exactly like GetGifImage, so either getter decodes any
        /// raster file that GDI+ accepts.
        /// </summary>
        public static Image GetPngImage(ChiaveImmagineEnum imageKey)
        {
            return LoadImage(imageKey, Image.FromFile, CreateEmptyImage);
        }
        public static Image GetGifImage(ChiaveImmagineEnum imageKey)
        {
            return LoadImage(imageKey, Image.FromFile, CreateEmptyImage);
        }
        /// <summary>
        /// Loads through the Telerik RadSvgImage.FromFile reader; a missing file yields null.
        /// </summary>
        public static RadSvgImage GetSvgImage(ChiaveImmagineEnum imageKey)
        {
            return LoadImage(imageKey, RadSvgImage.FromFile, CreateEmptySvgImage);
        }
        /// <summary>
        /// Loads through the Icon constructor, which reads the .ico from the path; a missing file
        /// yields null.
        /// </summary>
        public static Icon GetIcoImage(ChiaveImmagineEnum imageKey)
        {
            return LoadImage(imageKey, filePath => new Icon(filePath), CreateEmptyIcon);
        }

        /// <summary>
        /// A null image (mapped key, missing file) becomes an error result saying the image was not
        /// found. An unmapped key or a load failure is caught and returned as an error naming the
        /// calling function and the exception text.
        /// </summary>
        public static CResult<Image?> CaricaImmagine(ChiaveImmagineEnum imageKey)
        {
            try
            {
                Image? image = GetPngImage(imageKey);
                if (image == null)
                {
                    return new CErrorResult<Image?>($"Immagine '{imageKey}' non trovata");
                }
                else
                {
                    return new CSuccessResult<Image?>(image);
                }
            }
            catch (System.Exception ex)
            {
                return new CErrorResult<Image?>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' {ex}");
            }
        }

        /// <summary>
        /// The image is not null-checked here. A missing file makes ResizeImage throw
        /// ArgumentNullException, which the catch turns into an error result. Each call returns a
        /// new bitmap that is not cached, so the caller owns it. The default size is 52 by 52
        /// pixels.
        /// </summary>
        public static CResult<Image?> CaricaERidimensionaImmagine(ChiaveImmagineEnum imageKey, int pLarghezza = 52, int pAltezza = 52)
        {
            try
            {
                Image? image = GetPngImage(imageKey);
                return new CSuccessResult<Image?>(ResizeImage(image, pLarghezza, pAltezza));
            }
            catch (System.Exception ex)
            {
                return new CErrorResult<Image?>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' {ex}");
            }
        }

        /// <summary>
        /// Returns null both for a missing file and for any exception, so the caller cannot tell
        /// the two apart. On success it returns a resized clone, never the cached instance.
        /// </summary>
        public static RadSvgImage? CaricaERedimSvgNoEsito(ChiaveImmagineEnum imageKey, int pLarghezza = 52, int pAltezza = 52)
        {
            try
            {
                RadSvgImage? image = GetSvgImage(imageKey);
                if (image == null)
                {
                    return null;
                }
                else
                {
                    return ResizeImageSvg(image, pLarghezza, pAltezza);
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Draws with default Graphics settings and no wrap mode, in contrast to the high-quality
        /// path used by ResizeImage.
        /// </summary>
        public static Image? ResizeImage_Old(Image image, int width, int height)
        {
            Bitmap resizedImage = new Bitmap(width, height);

            using (Graphics g = Graphics.FromImage(resizedImage)) g.DrawImage(image, 0, 0, width, height);

            return resizedImage;
        }
        
        /// <summary>
        /// Stretches the whole source to exactly width by height without keeping the aspect ratio.
        /// For example, a 100x50 source drawn at 52x52 is shrunk to 0.52 horizontally and enlarged
        /// to 1.04 vertically. A zero or negative size makes the Bitmap constructor throw
        /// ArgumentException. The source image is left undisposed, since it may be the cached
        /// instance.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));

            var areaDestinazione = new Rectangle(0, 0, width, height);
            // 32bppArgb keeps the alpha channel, so transparent areas of PNG icons stay
            // transparent after resizing.
            var immagineRidimensionata = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            // Copying the source DPI keeps the result's resolution metadata the same as the
            // original's.
            immagineRidimensionata.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var graphics = Graphics.FromImage(immagineRidimensionata))
            {
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                
                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY mirrors the source past its edges, so the bicubic filter samples
                    // real pixels at the borders instead of empty ones. This avoids a faint halo
                    // around the resized image.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    // Maps the full source rectangle, in pixels, onto the destination rectangle at
                    // the origin.
                    graphics.DrawImage(image, areaDestinazione, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return immagineRidimensionata;
        }

        /// <summary>
        /// A null input passes straight through. The clone keeps the cached SVG at its original
        /// size, and each call produces a new object.
        /// </summary>
        public static RadSvgImage? ResizeImageSvg(RadSvgImage? image, int width, int height)
        {
            if (image is null)
                return image;
            var res = (RadSvgImage)image.Clone();
            res.Height = height;
            res.Width = width;
            
            return res;
        }
        
        /// <summary>
        /// Returns null, as do the other two empty factories; LoadImage caches that null for the
        /// key.
        /// </summary>
        private static Image CreateEmptyImage()
        {
            return null;
        }

        private static RadSvgImage? CreateEmptySvgImage()
        {
            return null;
        }

        private static Icon CreateEmptyIcon()
        {
            return null;
        }

        /// <summary>
        /// Disposes every cached object that implements IDisposable, then empties the cache.
        /// Callers receive the cached instances themselves, so any image they still hold is
        /// disposed too. Cached nulls fail the pattern test and are skipped.
        /// </summary>
        public static void ClearCache()
        {
            foreach (var image in ImageCache.Values)
            {
                if (image is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            ImageCache.Clear();
        }

        /// <summary>
        /// Checks each enum value except NessunValore. The result starts as OK and becomes ERRORE
        /// at the first problem, with one sub-result per problem: either a key with no map entry or
        /// a mapped file missing from disk. For example, if only connessione_rosso.png is absent,
        /// one sub-result names Connessione_Rossa with its full path.
        /// </summary>
        public static CEsitoOperazione VerificaCheTutteLeImmaginiSianoPresenti()
        {
            CEsitoOperazione aRet = new CEsitoOperazione(EsitoOperazioneEnum.OK);

            var immaginiDaVerificare = Enum.GetValues<ChiaveImmagineEnum>();
            foreach (var imageKey in immaginiDaVerificare)
            {
                if (imageKey == ChiaveImmagineEnum.NessunValore)
                    continue;

                if (ImageFileNames.TryGetValue(imageKey, out var fileName))
                {
                    string imagePath = Path.Combine(GetPathImmagini(), fileName.NomeFile);

                    if (!File.Exists(imagePath))
                    {
                        // set errore nell'esito
                        aRet.esito = EsitoOperazioneEnum.ERRORE;
                        aRet.listaSottoEsiti.Add(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Immagine: '{imageKey}' file non trovato: {imagePath}"));
                    }
                }
                else
                {
                    aRet.esito = EsitoOperazioneEnum.ERRORE;
                    aRet.listaSottoEsiti.Add(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Non è stato definito dove trovare l'immagine: {imageKey}"));
                }
            }

            return aRet;
        }

        /// <summary>
        /// Works in the other direction from the check above: it reports files in the images folder
        /// that no key maps to.
        /// </summary>
        public static CEsitoOperazione VerificaImmaginiSuDiscoMaNonDefinite()
        {
            CEsitoOperazione aRet = new CEsitoOperazione(EsitoOperazioneEnum.OK);

            // Configura la directory delle immagini
            string directory = GetPathImmagini();

            // GetFiles lists only files directly in the folder, not subfolders. A missing folder
            // throws DirectoryNotFoundException, which is not caught here.
            string[] arrayImg = Directory.GetFiles(directory);

            foreach (var img in arrayImg)
            {

                string imageFileName = Path.GetFileName(img);

                bool imagineTrovata = false;
                // For each file on disk, scans every mapped key and stops at the first match. The
                // comparison is exact, case-sensitive equality with the current NomeFile, so
                // Logo.PNG on disk against Logo.png in the map is reported.
                var immaginiDaVerificare = Enum.GetValues<ChiaveImmagineEnum>();
                foreach (var imageKey in immaginiDaVerificare)
                {
                    if (imageKey == ChiaveImmagineEnum.NessunValore)
                        continue;

                    if (ImageFileNames.TryGetValue(imageKey, out var fileName))
                    {
                        var imageMapping = fileName;
                        if (imageMapping.NomeFile == imageFileName)
                        {
                            imagineTrovata = true;
                            break;
                        }
                    }
                }

                if (!imagineTrovata)
                {
                    aRet.esito = EsitoOperazioneEnum.ERRORE;
                    aRet.listaSottoEsiti.Add(new CEsitoOperazione(EsitoOperazioneEnum.ERRORE, $"Immagine non definita: " + imageFileName));
                }
            }

            return aRet;
        }

        /// <summary>
        /// The message is the top-level description, or a fallback text when it is empty, then a
        /// blank line, then one line per sub-result. Nothing is shown when every image is present.
        /// </summary>
        public static void CheckImmagini()
        {
            CEsitoOperazione eVerImmagini = VerificaCheTutteLeImmaginiSianoPresenti();
            // report errore
            if (eVerImmagini.IsErrore)
            {
                string sMsgErrore = "";
                if (!string.IsNullOrEmpty(eVerImmagini.descrizione))
                    sMsgErrore += eVerImmagini.descrizione;
                else
                    sMsgErrore += "Errori in verifica presenza immagini dell'applicazione.";

                sMsgErrore += "\n\n";

                foreach (var subErrore in eVerImmagini.listaSottoEsiti)
                {
                    sMsgErrore = sMsgErrore + subErrore.descrizione + "\n";
                }

                CUtility.MostraMessaggioSenzaAndareACapo("Errore verifica immagini", sMsgErrore);
            }
        }

        /// <summary>
        /// Builds its message the same way as CheckImmagini. An exception from a missing folder in
        /// VerificaImmaginiSuDiscoMaNonDefinite passes through to the caller.
        /// </summary>
        public static void CheckImmaginiSuDiscoMaNonDefinite()
        {

            CEsitoOperazione eVerImmaginiDiSuDiscoNonDefinite = VerificaImmaginiSuDiscoMaNonDefinite();

            if (eVerImmaginiDiSuDiscoNonDefinite.IsErrore)
            {

                string sMsgErrore = "";
                if (!string.IsNullOrEmpty(eVerImmaginiDiSuDiscoNonDefinite.descrizione))
                    sMsgErrore += eVerImmaginiDiSuDiscoNonDefinite.descrizione;
                else
                    sMsgErrore += "Errori in verifica presenza immagini su disco ma non definite nell'applicazione.";

                sMsgErrore += "\n\n";

                foreach (var subErrore in eVerImmaginiDiSuDiscoNonDefinite.listaSottoEsiti)
                {
                    sMsgErrore = sMsgErrore + subErrore.descrizione + "\n";
                }

                CUtility.MostraMessaggioSenzaAndareACapo("Errore verifica immagini", sMsgErrore);
            }

        }

        //Immagini
        public static string GetPathImmagini()
        {
            // Based on the executable's folder rather than the current working directory, so the
            // result does not change with how the program is started.
            return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Tema", "Immagini");
        }

        /// <summary>
        /// Returns the full path when the mapped file exists, an empty string when it is mapped but
        /// missing, and throws for an unmapped key. It reads the disk directly and never touches
        /// the cache.
        /// </summary>
        public static string GetPathIconaPerCollegamentoDesktop(ChiaveImmagineEnum imageKey)
        {
            string sRet = "";
            if (ImageFileNames.TryGetValue(imageKey, out var fileName))
            {
                string imagePath = Path.Combine(GetPathImmagini(), fileName.NomeFile);
                if (File.Exists(imagePath))
                {
                    sRet = imagePath;
                }
            }
            else
            {
                throw new ArgumentException($"Immagine non supportata/trovata: {imageKey}");
            }
            return sRet;
        }
        
        /// <summary>
        /// Overwrites NomeFile with NomeFileWhiteLabel for each entry whose white-label name is not
        /// null or empty; other entries keep their name. The cache is not cleared, so keys already
        /// loaded keep the old image until ClearCache. Calling it again changes nothing further.
        /// </summary>
        public static void AbilitaWhiteLabel()
        {
            var imageKeys = Enum.GetValues<ChiaveImmagineEnum>();
            foreach (var imageKey in imageKeys)
            {
                if (ImageFileNames.TryGetValue(imageKey, out var fileName))
                {
                    if (!string.IsNullOrEmpty(fileName.NomeFileWhiteLabel))
                    {
                        fileName.NomeFile = fileName.NomeFileWhiteLabel;
                    }
                }
            }
        }
    }
}
