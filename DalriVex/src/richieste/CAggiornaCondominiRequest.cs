/*
 * XML request body under a "root" element: a licence id, an update flag, the licence, and the
 * condominiums written as "condomini"/"condominio" elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DalriVex.richieste
{
    [XmlRoot("root")]
    public class CAggiornaCondominiRequest
    {
        public int licenza_id { get; set; }
        public bool aggiorna { get; set; }
        public CLicenza licenza { get; set; }
        [XmlArray("condomini")]
        [XmlArrayItem("condominio")]
        public List<CCondominio_Invio> condomini { get; set; }
    }
}
