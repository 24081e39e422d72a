/*
 * Base response fields, all set to empty strings by the constructor so none starts null.
 */
using Newtonsoft.Json;

namespace TLauncher.API.responses
{
    public class CResponseApiBase
    {
        public string errore { get; set; }

        public string code { get; set; }

        public string description { get; set; }

        public string messaggio { get; set; }

        /// <summary>
        /// Depends only on errore: null or "" gives true, any text gives false, whatever code or
        /// description hold.
        /// </summary>
        public bool IsOk { get => string.IsNullOrEmpty(errore); }

        public CResponseApiBase()
        {
            errore = "";
            code = "";
            description = "";
            messaggio = "";
        }
    }
}
