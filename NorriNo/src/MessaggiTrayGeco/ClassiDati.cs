namespace MessaggiTrayGeco.ClassiDati
{
    /// <summary>An incoming call for a gestionale: the caller and the records it found for the number.</summary>
    public class CDatiRicezioneChiamataVoip
    {
        public string NumeroChiamante { get; set; }
        public string DescrizioneChiamante { get; set; }
        public List<CDatiRicezioneChiamataAnagrafica> Anagrafiche { get; set; } = new List<CDatiRicezioneChiamataAnagrafica>();
    }

    public class CDatiRicezioneChiamataAnagrafica
    {
        public int IdAnagrafica { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string RagioneSociale { get; set; }
    }

    /// <summary>DURC answer, per supplier (tax code): the request's outcome and the document.</summary>
    public class CRispostaDurcAPI
    {
        public List<CRichiedentiDurcApi> richiedenti { get; set; } = new List<CRichiedentiDurcApi>();
    }

    public class CRichiedentiDurcApi
    {
        public string cf { get; set; }
        public CDatiRichiestaDurc richiesta { get; set; } = new CDatiRichiestaDurc();
    }

    public class CDatiRichiestaDurc
    {
        public int esito { get; set; }
        public string data_richiesta { get; set; }
        public CDatiDurc durc { get; set; } = new CDatiDurc();
    }

    public class CDatiDurc
    {
        public string file { get; set; }
        public string data_scadenza { get; set; }
        public string nome_file { get; set; }
    }
}
