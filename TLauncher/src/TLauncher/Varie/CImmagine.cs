/*
 * Describes the launcher's images as data. A common base holds the key, format and file names,
 * including a white-label alternative. Each subclass fixes Tipo to its own format in both
 * constructors and adds a property for the loaded object of the matching kind: Image, RadSvgImage
 * or Icon.
 */
using System.Drawing;
using Telerik.WinControls;

namespace TLauncher.Varie
{
    /// <summary>
    /// Carries no loaded content itself; the subclass decides which object type holds it.
    /// </summary>
    public abstract class CImmagine
    {
        public ChiaveImmagineEnum Chiave { get; set; }
        public TipoImmagineEnum Tipo { get; set; }
        public string NomeFile { get; set; }
        public string NomeFileWhiteLabel { get; set; }
    }

    public class CImmaginePng : CImmagine
    {
        public Image Immagine { get; set; }

        public CImmaginePng()
        {
            Tipo = TipoImmagineEnum.Png;
        }

        /// <summary>
        /// NomeFileWhiteLabel defaults to null when only the normal file is given. The
        /// parameterless constructor leaves both names null.
        /// </summary>
        public CImmaginePng(string pNomeFile, string pNomeFileWhiteLabel = null)
        {
            Tipo = TipoImmagineEnum.Png;
            NomeFile = pNomeFile;
            NomeFileWhiteLabel = pNomeFileWhiteLabel;
        }
    }

    public class CImmagineGif : CImmagine
    {
        public Image Immagine { get; set; }

        public CImmagineGif()
        {
            Tipo = TipoImmagineEnum.Gif;
        }

        public CImmagineGif(string pNomeFile, string pNomeFileWhiteLabel = null)
        {
            Tipo = TipoImmagineEnum.Gif;
            NomeFile = pNomeFile;
            NomeFileWhiteLabel = pNomeFileWhiteLabel;
        }
    }

    public class CImmagineSvg : CImmagine
    {
        /// <summary>
        /// Holds a Telerik SVG image instead of a System.Drawing object, unlike the other
        /// subclasses.
        /// </summary>
        public RadSvgImage Svg { get; set; }

        public CImmagineSvg()
        {
            Tipo = TipoImmagineEnum.Svg;
        }

        public CImmagineSvg(string pNomeFile, string pNomeFileWhiteLabel = null)
        {
            Tipo = TipoImmagineEnum.Svg;
            NomeFile = pNomeFile;
            NomeFileWhiteLabel = pNomeFileWhiteLabel;
        }
    }

    public class CImmagineIco : CImmagine
    {
        /// <summary>
        /// Kept as an Icon rather than an Image, so it can be used where an icon is expected.
        /// </summary>
        public Icon Icona { get; set; }

        public CImmagineIco()
        {
            Tipo = TipoImmagineEnum.Ico;
        }

        public CImmagineIco(string pNomeFile, string pNomeFileWhiteLabel = null)
        {
            Tipo = TipoImmagineEnum.Ico;
            NomeFile = pNomeFile;
            NomeFileWhiteLabel = pNomeFileWhiteLabel;
        }
    }
}
