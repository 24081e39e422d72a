/*
 * One notice: web id, date, title, type, highlight flag and end date.
 */
using System;

namespace DalriVex.risposte
{
    public class CAvvisiResponse
    {
        public int id_web { get; set; }
        public DateTime data { get; set; }
        public string titolo { get; set; }
        public string tipo { get; set; }
        public bool in_evidenza { get; set; }
        public DateTime data_fine { get; set; }
    }
}
