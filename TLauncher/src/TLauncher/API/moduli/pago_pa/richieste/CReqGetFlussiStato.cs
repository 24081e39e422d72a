/*
 * Body that FlussiStato posts to flussi/stato; both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.pago_pa.richieste
{
    public class CReqGetFlussiStato
    {
        public string chiave { get; set; }
        public List<string> codiciFlussi { get; set; } = [];
        public List<int> idFlussi { get; set; } = [];
    }
}
