/*
 * Response models: CVersioneSoftwareClienteResp adds version details to the base response fields,
 * with strings defaulting to empty, and CFileToDelete is one entry in the list from the
 * files-to-delete call.
 */
using Newtonsoft.Json;
using TLauncher.API.responses;

namespace TLauncher.API.moduli.aggiornamenti.risposte
{
    public class CVersioneSoftwareClienteResp : CResponseApiBase
    {
        public string versione { get; set; } = "";

        public string tipo_versione { get; set; } = "";

        public string max_major_minor_release { get; set; } = "";

        public string SetupUrl  { get; set; } = "";
    }

    public class CFileToDelete
    {
      public string name {  get; set; }
      public string type {  get; set; }
    }
}
