/*
 * Supplies the launcher's branding: colours built on each read from fixed HTML hex codes, plus
 * settable texts, theme name, info URL, login requirement and tray tooltip. Several colour getters
 * check Brand and switch to a second palette only for Gartevia, while the rest return one value
 * for any brand. Nothing is cached, so changing Brand after construction changes every
 * brand-dependent colour read afterwards.
 */
using System.Drawing;
using TLauncher.varie.tipiSoftware;

namespace TLauncher.Configurazione
{
    public class CTemaDistributore
    {
        /// <summary>
        /// Same default as ColoreElementi, so the two match for non-Gartevia brands and differ only
        /// under Gartevia.
        /// </summary>
        public System.Drawing.Color ColoreBandaFooter1
        {
            get
            {
                Color retValue = ColorTranslator.FromHtml("#1597A5");
                // Gartevia has its own footer palette; every other brand value gets the default.
                if (Brand == EnumBrandSoftware.Gartevia)
                    retValue = ColorTranslator.FromHtml("#7EB4DB");

                return retValue;
            }
        }

        public System.Drawing.Color ColoreBandaFooter2
        {
            get
            {
                Color retValue = ColorTranslator.FromHtml("#6FB0B9");
                if (Brand == EnumBrandSoftware.Gartevia)
                    retValue = ColorTranslator.FromHtml("#134E6C");

                return retValue;
            }
        }

        public System.Drawing.Color ColoreSfondoTooltip
        {
            get
            {
                return ColorTranslator.FromHtml("#FDFDF5");
            }
        }

        public System.Drawing.Color ColoreSfondo
        {
            get
            {
                return ColorTranslator.FromHtml("#F9F9F9");
            }
        }

        /// <summary>
        /// Fixed for any brand, unlike ColoreSfondoAggiornamento, which follows Brand.
        /// </summary>
        public System.Drawing.Color ColoreBordoBottoneAggiornamento
        {
            get
            {
                return ColorTranslator.FromHtml("#008695");
            }
        }

        /// <summary>
        /// Same code as ColoreSfondo, so only the selected state, with its darker grey, differs
        /// from the background colour.
        /// </summary>
        public System.Drawing.Color ColoreSfondoGestionaleNonSelezionato
        {
            get
            {
                return ColorTranslator.FromHtml("#F9F9F9");
            }
        }

        public System.Drawing.Color ColoreSfondoGestionaleSelezionato
        {
            get
            {
                return ColorTranslator.FromHtml("#ECECEC");
            }
        }

        public System.Drawing.Color ColoreBandaSuperiore
        {
            get
            {
                Color retValue = ColorTranslator.FromHtml("#E2EFEF");
                if (Brand == EnumBrandSoftware.Gartevia)
                    retValue = ColorTranslator.FromHtml("#D8E2EC");

                return retValue;
            }
        }

        public System.Drawing.Color ColoreElementi
        {
            get
            {
                Color retValue = ColorTranslator.FromHtml("#1597A5");
                if (Brand == EnumBrandSoftware.Gartevia)
                    retValue = ColorTranslator.FromHtml("#4B84C6");

                return retValue;
            }
        }

        public System.Drawing.Color ColoreElementiDisabilitati
        {
            get
            {
                return ColorTranslator.FromHtml("#D3D3D3");
            }
        }

        public System.Drawing.Color ColorePrincipale
        {
            get
            {
                // The default main colour equals the Gartevia first footer colour, and the Gartevia
                // main colour equals its second footer colour, so recolouring one of these may
                // need the matching one changed.
                Color retValue = ColorTranslator.FromHtml("#7EB4DB");
                if (Brand == EnumBrandSoftware.Gartevia)
                    retValue = ColorTranslator.FromHtml("#134E6C");

                return retValue;
            }
        }

        /// <summary>
        /// Shares its default with ColoreBandaSuperiore, but the two diverge under Gartevia, so
        /// editing one default may need the other changed too.
        /// </summary>
        public System.Drawing.Color ColorePannelli
        {
            get
            {
                Color retValue = ColorTranslator.FromHtml("#E2EFEF");
                if (Brand == EnumBrandSoftware.Gartevia)
                    retValue = ColorTranslator.FromHtml("#C6D0D8");

                return retValue;
            }
        }

        /// <summary>
        /// A named system colour rather than a hex code, and the same for any brand.
        /// </summary>
        public System.Drawing.Color ColoreErrori
        {
            get
            {
                return Color.Red;
            }
        }

        public System.Drawing.Color ColoreSfondoAggiornamentoTuttiPc
        {
            get
            {
                // Fixed yellow for any brand, unlike ColoreSfondoAggiornamento.
                return ColorTranslator.FromHtml("#FFEB3B");
            }
        }

        public System.Drawing.Color ColoreSfondoAggiornamento
        {
            get
            {
                // Delegates to ColoreElementi instead of holding its own code, so it follows that
                // property's brand switch and any later change to it.
                return ColoreElementi;
            }
        }

        /// <summary>
        /// Read by every brand-dependent colour getter, and left unset it holds the enum's default
        /// value.
        /// </summary>
        public EnumBrandSoftware Brand { get; set; }

        public string Nome { get; set; }

        public string Titolo { get; set; }

        public string NomeTemaTelerik { get; set; }

        public string TestoLogo1 { get; set; }

        public string TestoLogo2 { get; set; }

        public string UrlInfo { get; set; }

        public bool PrevedeLogin { get; set; }

        public string TestoToolTipTrayApp { get; set; }

        /// <summary>
        /// Leaves every string property null and PrevedeLogin false until they are set.
        /// </summary>
        public CTemaDistributore() { }
    }
}
