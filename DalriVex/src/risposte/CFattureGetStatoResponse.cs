/*
 * Shapes a status response as a list of per-invoice records, each with type, date, number,
 * identifiers, a status with its date, and notes.
 */
using System;
using System.Collections.Generic;

namespace DalriVex.risposte
{
    public class CFattureGetStatoResponse
    {
        /// <summary>
        /// Starts as an empty list, so a new response has no entries rather than null.
        /// </summary>
        public List<CFatturaStato> fatture_stato { get; set; } = new List<CFatturaStato>();

    }
    public class CFatturaStato
    {
        public String? tipo { get; set; }
        public DateTime data { get; set; }
        /// <summary>
        /// Held as an int here, while CFattura holds numero as a string.
        /// </summary>
        public int numero { get; set; }
        public String? cf { get; set; }
        public String? stato { get; set; }
        public DateTime data_stato { get; set; }
        public String? note { get; set; }
        public String? id_fattura { get; set; }
        public String? piva { get; set; }
    }

}
