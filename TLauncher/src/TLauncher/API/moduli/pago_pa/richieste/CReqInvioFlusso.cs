using MessaggiTrayGeco;

namespace TLauncher.API.moduli.pago_pa.richieste
{
    /// <summary>
    /// Classe con membri in stile camel case per la serializzazione automatica in json.
    /// Rappresenta il body da inviare per richiedere l'invio di un flusso di disposizioni.
    /// </summary>
    public class CReqInvioFlusso
    {
        /// <summary>
        /// Chiave di licenza dell'applicativo chiamante verso PagoPA
        /// </summary>
        public string chiave { get; set; }

        public string codiceFiscaleCondominio { get; set; }
        public string descrizione { get; set; }
        public List<CReqInvioFlussoPos> posizioniDebitorie { get; set; } = [];
        /// <summary>
        /// Copied unchanged from the incoming message.
        /// </summary>
        public bool doppiaConferma { get; set; }

        /// <summary>
        /// Usata per convertire il messaggio del namedpipes in un messaggio
        /// usabile nella chiamata delle API di PagoPA
        /// </summary>
        public static CReqInvioFlusso? CreaDaMessaggioNamedPipes(CMessaggioRichiestaInvioFlussoPA pMessaggio)
        {
            CContestoApplicazione mCA = CContestoApplicazione.GetInstance();

            try
            {
                CReqInvioFlusso result = new ();

                result.chiave = "";
                result.codiceFiscaleCondominio = pMessaggio.codice_fiscale_condominio;
                result.descrizione = pMessaggio.descrizione;
                result.doppiaConferma = pMessaggio.doppia_conferma;

                foreach(CDisposizionePagoPA disposizione in pMessaggio.disposizioni)
                {
                    CReqInvioFlussoPos posizione = new ();

                    // importo viene "moltiplicato per 100" perché in viene fornito in "euro" ma
                    // deve essere fornito in "centesimi di euro"
                    posizione.importo = (int)(disposizione.amount * 100);

                    posizione.dataScadenza = disposizione.dueDate;
                    posizione.descrizione = disposizione.description;
                    posizione.codiceFiscale = disposizione.taxCodeOrVATNumber;

                    // A code that is empty or shorter than 11 characters is replaced by sixteen
                    // zeros, so every position always carries a value.
                    if (string.IsNullOrEmpty(posizione.codiceFiscale) || posizione.codiceFiscale.Length < 11)
                    {
                        string codiceFiscaleVuoto = new string('0', 16);
                        posizione.codiceFiscale = codiceFiscaleVuoto;
                    }

                    posizione.nome = disposizione.name;
                    posizione.indirizzo = disposizione.address;

                    posizione.personaGiuridica = disposizione.isLegalEntity;
                    posizione.bloccaAScadenza = disposizione.switchToExpired;
                    posizione.categoria = disposizione.category;
                    posizione.identificativoPd = disposizione.clientDebtPositionId;
                    posizione.iban = disposizione.iban;
                    posizione.codicePdf = disposizione.codice_pdf;

                    // Positions keep the order of the incoming message.
                    result.posizioniDebitorie.Add(posizione);
                }

                return result;
            }
            catch (Exception ex)
            {
                mCA.LogService.LogError("CReqInvioFlussoPagoPa.CreateFromNamedPipeMessage", "", ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Classe con membri in stile camel case per la serializzazione automatica in json.
    /// Rappresenta una singola disposizione da inviare nell'invio di un flusso. 
    /// Querying di un doppio conto intestatario: https://docs.pagopa.it/API-ENTI/invio-flusso-delle-posizioni-debitorie/#doppio_conto_intestatario
    /// </summary>
    public class CReqInvioFlussoPos
    {
        /// <summary>
        /// Campo che specifica l'importo della posizione di debito singola unitaria
        /// 
        /// Campo: amount
        /// Documentazione: is required
        /// APP > Campo: importo
        /// APP > Documentazione: Obbligatorio.Intero positivo o 0.Viene indicata la caratteristica del dato quale BigDecimal, di cui viene specificata la lunghezzae.L'importo è espresso in euro.Valori ammessi : intero positivo o 0.
        /// APP > Valore esempio: 20
        /// </summary>
        public int importo { get; set; }

        /// <summary>
        /// Campo: due_date
        /// Documentazione: is required
        /// APP > Campo: data_scadenza
        /// APP > Documentazione: Obbligatorio. Formato dati: 2017-02-05.Viene indicata la caratteristica del dato quale DateTime.
        /// APP > Valore esempio: 2019-11-30
        /// </summary>
        public DateTime dataScadenza { get; set; }

        /// <summary>
        /// Campo: description
        /// Documentazione: is required
        /// APP > Campo: descrizione
        /// APP > Documentazione: Obbligatorio. E' indicata la descrizione libera (per agevolareiconfrontisuitransitieletransazioni degliutenti).Viene indicata la caratteristica del dato quale SHORT_TEXT con la specifica degli intervalli disponibili.
        /// APP > Valore esempio: Pagamento rata maggio 2020 scala UNO-OVEST
        /// </summary>
        public string? descrizione { get; set; }

        /// <summary>
        /// Campo: tax_code_or_vat_number
        /// Documentazione: is required
        /// APP > Campo: codice_fiscale
        /// APP > Documentazione: Obbligatorio. Campo in cui viene indicato il codice fiscale ovvero partita IVA dell'utente finale debitore.Viene indicata la caratteristica del dato quale SHORT_TEXT con la specifica degli intervalli disponibili.
        /// </summary>
        public string codiceFiscale { get; set; }

        /// <summary>
        /// Campo: name
        /// Documentazione: is required
        /// APP > Campo: nome
        /// APP > Documentazione: Obbligatorio. Nome e Cognome del debitore. Viene indicata la caratteristica del dato quale SHORT_TEXT con la specifica degli intervalli disponibili.
        /// </summary>
        public string nome { get; set; }

        /// <summary>
        /// Campo: address
        /// Documentazione: is required
        /// APP > Campo: indirizzo
        /// APP > Documentazione: Obbligatorio.Via,piazza ,etc .., viene indicata la caratteristica del dato quale SHORT_TEXT con la specifica degli intervalli disponibili.
        /// APP > Valore esempio: Via Mela
        /// </summary>
        public string? indirizzo { get; set; }

        /// <summary>
        /// Campo: is_legal_entity
        /// Documentazione: is required
        /// APP > Campo: persona_giuridica
        /// APP > Documentazione: Obbligatorio. Derivato dal ceampo CODICE FISCALE/PARTITA IVA della richiesta ricevuta. Considerato boolean la cui valorizzazione è conseguenza dell'UTILIZZO DELCAMPO CODICE FISCALE/PARTITA IVA CON UN VALORE DERIVATO DALL'EFFETTIVO CODICE FISCALE. Perché indica la IATA o la partita IVAe da questo dato si può discriminare pg/pf del debitore.
        /// APP > Valore esempio: true
        /// </summary>
        public bool personaGiuridica { get; set; }

        /// <summary>
        /// Campo: switch_to_expired
        /// Documentazione: is required
        /// APP > Campo: blocca_a_scadenza
        /// APP > Documentazione: Obbligatorio.Al superamento della data di scadenza il sistemainibisce ulteriori pagamenti e variazioni.
        /// APP > Valore esempio: 1
        /// </summary>
        public bool bloccaAScadenza { get; set; }

        /// <summary>
        /// Campo: categoria
        /// Documentazione: is required
        /// APP > Campo: categoria
        /// APP > Documentazione: Obbligatorio.Valori ammessi: nessuno.
        /// APP > Valore esempio: 1/2/3A/3B/3C/3D/3E
        /// </summary>
        public string categoria { get; set; }

        /// <summary>
        /// Campo: clientDebtPositionId
        /// Documentazione: is required
        /// APP > Campo: identificativo_pd
        /// APP > Documentazione: Obbligatorio.Valori ammessi:nessuno.L'identificativo univoco della posizione debitoria è assegnato dal sistema che effettua l'invio deiflussi e intreroga le posizioni debitorie. VALORE IMPORTANTE DURANTE I CONTROLLI TRAOPERAVIE E WINDOWS!
        /// APP > Valore esempio: UID6342
        /// </summary>
        public string identificativoPd { get; set; }

        /// <summary>
        /// Campo: iban
        /// Documentazione: is required
        /// APP > Campo: iban
        /// APP > Documentazione: Obbligatorio.
        /// </summary>
        public string iban { get; set; }

        /// <summary>
        /// Campo: codice_pdf
        /// Documentazione: is required
        /// APP > Campo: codice_pdf
        /// APP > Documentazione: Obbligatorio. Valore stringa ammesso: CODCBILL
        /// APP > Valore esempio: VEDGECO
        /// </summary>
        public string? codicePdf { get; set; }
    }
}
