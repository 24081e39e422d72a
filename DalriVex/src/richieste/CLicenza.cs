namespace DalriVex.richieste
{
    /// <summary>The licence named in the condominiums file that a gestionale writes (element "licenza").</summary>
    public class CLicenza
    {
        public string codice { get; set; }
        public string password { get; set; }
    }

    /// <summary>One condominium of that file (element "condominio"), sent as it is read.</summary>
    public class CCondominio_Invio
    {
        public string codice_condominio { get; set; }
        public string codice_fiscale { get; set; }
        public string nome_condominio { get; set; }
        public bool attivo { get; set; } = true;
        public bool archiviato { get; set; }
        public risposte.CCondominioIndirizzo indirizzo { get; set; }
    }
}
