using System.Text;

namespace DalriNixCommon
{
    /// <summary>Outcome of an operation: level, kind of error, text, an additional datum and sub-outcomes.</summary>
    public class CEsitoOperazione
    {
        public EsitoOperazioneEnum esito { get; set; }
        public TipoErroreEnum codiceErrore { get; set; }
        public string CodiceErroreString { get; set; }
        public string identificativo { get; set; }
        public string descrizione { get; set; }
        public object datoAggiuntivo { get; set; }
        public List<CEsitoOperazione> listaSottoEsiti { get; set; } = new List<CEsitoOperazione>();

        public CEsitoOperazione() : this(EsitoOperazioneEnum.nonSpecificato, TipoErroreEnum.Nessuno, "") { }
        public CEsitoOperazione(EsitoOperazioneEnum esito) : this(esito, TipoErroreEnum.Nessuno, "") { }
        public CEsitoOperazione(EsitoOperazioneEnum esito, string descrizione) : this(esito, TipoErroreEnum.Nessuno, descrizione) { }
        public CEsitoOperazione(EsitoOperazioneEnum esito, TipoErroreEnum tipoErrore, string descrizione = "")
        {
            this.esito = esito;
            this.codiceErrore = tipoErrore;
            this.descrizione = descrizione;
        }

        public bool IsOk => esito == EsitoOperazioneEnum.Ok;
        public bool IsErrore => esito >= EsitoOperazioneEnum.Errore;

        public static CEsitoOperazione CreaEsitoOK(object datoAggiuntivo = null) =>
            new CEsitoOperazione(EsitoOperazioneEnum.Ok) { datoAggiuntivo = datoAggiuntivo };

        public static CEsitoOperazione CreaEsitoErrore(string descrizione, TipoErroreEnum tipoErrore = TipoErroreEnum.Generico) =>
            new CEsitoOperazione(EsitoOperazioneEnum.Errore, tipoErrore, descrizione);

        public void AssegnaEsito(EsitoOperazioneEnum esito, TipoErroreEnum tipoErrore, string descrizione)
        {
            this.esito = esito;
            this.codiceErrore = tipoErrore;
            this.descrizione = descrizione;
        }

        public void AssegnaEsitoDaEccezione(Exception ex, string contesto = "")
        {
            AssegnaEsito(EsitoOperazioneEnum.Errore, TipoErroreEnum.Generico,
                string.IsNullOrEmpty(contesto) ? ex.Message : contesto + ": " + ex.Message);
        }

        /// <summary>Takes level, kind of error and text of another outcome.</summary>
        public void AssegnaEsitoDaAltraOperazione(CEsitoOperazione altro) => AssegnaEsito(altro.esito, altro.codiceErrore, altro.descrizione);

        /// <summary>
        /// Adds a sub-outcome. An operation is as bad as its worst part: a sub-outcome of a worse level gives this one
        /// its level and text; with pAssumiEsito the sub-outcome's level and text become this one's whatever they are.
        /// </summary>
        public void AggiungiSottoEsito(CEsitoOperazione sottoEsito, bool pAssumiEsito = false)
        {
            listaSottoEsiti.Add(sottoEsito);
            if (pAssumiEsito || sottoEsito.esito > esito)
                AssegnaEsitoDaAltraOperazione(sottoEsito);
        }

        /// <summary>The texts of this outcome and of its sub-outcomes that are errors, one a line.</summary>
        public string GetEsitiErrore()
        {
            var testo = new StringBuilder();
            if (IsErrore && !string.IsNullOrEmpty(descrizione)) testo.AppendLine(descrizione);
            foreach (var sotto in listaSottoEsiti.Where(s => s.IsErrore))
                testo.AppendLine(sotto.GetEsitiErrore().TrimEnd());
            return testo.ToString().TrimEnd();
        }

        public override string ToString() => $"{esito}: {descrizione}";
    }

    /// <summary>Outcome whose additional datum has the type T.</summary>
    public class CEsitoOperazione<T> : CEsitoOperazione
    {
        public CEsitoOperazione() { }
        public CEsitoOperazione(EsitoOperazioneEnum esito) : base(esito) { }
        public CEsitoOperazione(EsitoOperazioneEnum esito, string descrizione) : base(esito, descrizione) { }
        public CEsitoOperazione(EsitoOperazioneEnum esito, TipoErroreEnum tipoErrore, string descrizione = "") : base(esito, tipoErrore, descrizione) { }

        public T GetdatoAggiuntivoTipizzato() => datoAggiuntivo is T dato ? dato : default;

        public static CEsitoOperazione<T> CreaEsitoOK(T datoAggiuntivo) =>
            new CEsitoOperazione<T>(EsitoOperazioneEnum.Ok) { datoAggiuntivo = datoAggiuntivo };

        public static new CEsitoOperazione<T> CreaEsitoErrore(string descrizione, TipoErroreEnum tipoErrore = TipoErroreEnum.Generico) =>
            new CEsitoOperazione<T>(EsitoOperazioneEnum.Errore, tipoErrore, descrizione);
    }
}
