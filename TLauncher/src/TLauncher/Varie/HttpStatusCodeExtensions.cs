using System.Net;

namespace TLauncher.varie
{
    public static class HttpStatusCodeExtensions
    {
        /// <summary>The numeric HTTP status (e.g. 401).</summary>
        public static int GetCode(this HttpStatusCode pStato) => (int)pStato;
    }
}
