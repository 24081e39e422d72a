/*
 * One error entry from the PagoPA API. It has fields for a validation-style shape (type, loc, msg,
 * input, ctx) and for a codice/descrizione/dettagli shape, and ToString renders only the
 * validation fields.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.pago_pa.risposte
{
    public class CErrorDettaglioPagoPA
    {
        public string type { get; set; }
        public List<object> loc { get; set; }

        /// <summary>
        /// Questo campo viene costruito ad hoc dal framework PagoPa
        /// riportando la spiegazione dell'errore nella validazione
        /// dei dati forniti.
        /// </summary>
        public string msg { get; set; }

        public string input { get; set; }
        public CContextPagoPA ctx { get; set; }

        public string codice { get; set; }
        public string descrizione { get; set; }
        public string dettagli { get; set; }

        /// <summary>
        /// Example: msg 'field required', input 'x', ctx.expected 'int' and loc ['body', 0] give
        /// Errore:'field required' - Dato errato:'x' - Valore atteso:'int' - Dettagli ulteriori:
        /// 'body' '0'. A null ctx or loc drops its part.
        /// </summary>
        public override string ToString()
        {
            string result = $"Errore:'{msg}' - Dato errato:'{input}'";

            if(ctx != null)
            {
                result = result + $" - Valore atteso:'{ctx.expected}'";
            }

            if(loc != null)
            {
                result += $" - Dettagli ulteriori:";
            
                foreach(object element in loc)
                {
                    result += $" '{element}'";
                }
            }

            return result;
        }
    }

    public class CContextPagoPA
    {
        public string expected { get; set; }
    }
}
