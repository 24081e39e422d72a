/*
 * Each member has an explicit number, and the numbers run from 0 to 50 with no gaps. A new member
 * therefore needs its own number, because inserting a member does not shift the others.
 */
namespace TLauncher.Varie
{
    /// <summary>
    /// Prefissi delle chiavi delle immagini
    /// nel resource file
    /// </summary>
    public enum ChiaveImmagineEnum
    {
        NonDefinita                 = 0,
        /// <summary>
        /// This is an alias with the same value 0. When ToString is called on a value that several
        /// names share, .NET returns one of those names without saying which.
        /// </summary>
        NessunValore                = NonDefinita,

        /// <summary>
        /// An empty image for each image format: PNG, SVG and ICO.
        /// </summary>
        ImmagineVuotaPng            = 1,
        ImmagineVuotaSvg            = 2,
        ImmagineVuotaIco            = 3,


        Logo                        = 4,
        LogoDistributore            = 5,
        HamburgerMenu               = 6,
        TelefonoNormale				= 7,
        TelefonoNormaleSmall		= 8,
        TelefonoDisconnesso			= 9,
        TelefonoSquilla				= 10,
        PhoneCall					= 11,
        SplashScreen				= 12,
        IconaInfoRigaGestionali	    = 13,
        Errore						= 14,
        Avviso						= 15,
        Successo					= 16,

        IconaGeco					= 17,
        IconaGecoCloud				= 18,
        IconaQuiCondominio			= 19,
        IconaCaronte				= 20,
        IconaCityService			= 21,
        IconaSferaService			= 22,
        IconaValoreCondominio		= 23,
        IconaQuiCondominioHub		= 24,
        IconaTrayApp				= 25,

        /// <summary>
        /// ICO variants of the Icona entries from 17 to 25. IconaGecoCloud and IconaTrayApp have no
        /// Ico counterpart.
        /// </summary>
        GecoIco                     = 26,
        QuiCondominioIco            = 27,
        CaronteIco                  = 28,
        CityServiceIco              = 29,
        SferaServiceIco             = 30,
        ValoreCondominioIco         = 31,
        QuiCondominioHubIco         = 32,
        Occhio                      = 33,
        OcchioBarrato               = 34,
        AggiornaDatiLicenze         = 35,
        AssistenzaRemota            = 36,

        VBox = 37,
        VBox_Small = 38,
        Connessione_Verde = 39,
        Connessione_Arancio = 40,
        Connessione_Rossa = 41,

        MonitorPrestazioni = 42,

        /// <summary>
        /// Database
        /// </summary>
        Database = 43,
		Stella = 44,
       

        /// <summary>
        /// Versione Da Aggiornare
        /// </summary>
        TBoxVerde = 45,

        /// <summary>
        /// Versione Da Installare
        /// </summary>
        TBoxGialla = 46,

        /// <summary>
        /// Versione Server NON COMPATIBILE
        /// </summary>
        TBoxRossa = 47,

        /// <summary>
        /// Cestino at 50 is the highest value, so the next new key would be 51.
        /// </summary>
        Upload = 48,
        Croce = 49,
        Cestino = 50,

    }
}
