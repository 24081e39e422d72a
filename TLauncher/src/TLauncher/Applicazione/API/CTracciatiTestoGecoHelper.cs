/*
 * Two private row shapes for Geco text responses, each with a fixed row code ("00" or "01") and an
 * empty service name by default.
 */
using MessaggiTrayGeco;
using System.Text.Json;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher.Applicazione.API
{
    internal class CTracciatiTestoGecoHelper
    {
        public CTracciatiTestoGecoHelper() { }

     

        private class CGecoResRigaDiControllo
        {
            public string CodiceRiga = "00";
            public string NomeServizio = "";
        }

        private class CGecoResRigaRisultatoChiamata
        {
            public string CodiceRiga = "01";
            public string NomeServizio = "";
        }
    }
}
