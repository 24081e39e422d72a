/*
 * Wraps a list of CErrorDettaglioPagoPA entries under the key detail.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    public class CResValidationError
    {
        public List<CErrorDettaglioPagoPA> detail { get; set; }

    }
}
