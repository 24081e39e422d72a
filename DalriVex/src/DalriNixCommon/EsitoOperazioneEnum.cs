namespace DalriNixCommon
{
    /// <summary>
    /// Outcome of an operation, ordered by severity: a higher value is a worse outcome. The parts of the
    /// program spell the same outcome in several ways; those spellings share one value.
    /// </summary>
    public enum EsitoOperazioneEnum
    {
        nonSpecificato = 0, None = nonSpecificato, NESSUNO = nonSpecificato,
        Ok = 1, OK = Ok, EsitoOk = Ok, ESITO_OK = Ok, successo = Ok, EsitoPositivo = Ok, OperazioneRiuscita = Ok,
        OperazioneSicuramenteOK = Ok, Completata = Ok, ER_IN_ELABORAZIONE = Ok,
        SenzaModifiche = 2,
        nessunRisultato = 3,
        InProgramma = 4, in_corso = InProgramma,
        info = 5,
        Cancellata = 6, ER_INTERROTTO_UTENTE = Cancellata,
        Warning = 7, Warn = Warning, warning = Warning, Avviso = Warning, Avvertimento = Warning, Attenzione = Warning,
        attenzione = Warning, completato_trovato_errori = Warning,
        NonAttiva = 8,
        DatoNonAutorizzato = 9,
        Errore = 10, ERRORE = Errore, ERROR = Errore, errore = Errore, ErroreGenerico = Errore, ER_ERRORE = Errore,
        ER_GENERICO = Errore, KO = Errore, Ko = Errore, NonOk = Errore, ESITO_KO = Errore, ESITO_NEGATIVO = Errore,
        EsitoNegativo = Errore, fallito = Errore, FallitaPerStati = Errore, ErroreLogico = Errore,
        BliccatoLogicamente = Errore, ERRORE_SERVER_RISPOSTA_NON_VALIDA = Errore,
        DB_CONN = 11,
        FallitoForzaChiudiProgramma = 12,
        /// <summary>An installation or update running on a row: above every outcome.</summary>
        Operazione_In_Corso_Installazione = 100,
    }

    /// <summary>Kind of error carried by an outcome; the spellings of "no error" share one value.</summary>
    public enum TipoErroreEnum
    {
        Nessuno = 0, NessunErrore = Nessuno, NoErrore = Nessuno, NoErrori = Nessuno, NonErrore = Nessuno, NO = Nessuno,
        NON_DEFINITO = Nessuno, NORMALE = Nessuno,
        Generico = 1, ERRORE_GENERICO = Generico, Errore = Generico,
        Applicativo = 2, APPLICATIVO = Applicativo,
        APIError = 3,
        DENIED_ACRONYM = 4,
        AnnullaOperazione = 5,
    }
}
