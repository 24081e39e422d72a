/*
 * Models condominiums, their services and licences, and converts a CDatiLicenzeServizi graph to
 * and from a pipe-separated, line-based text format. DaFormatoGestionale reads in two passes. The
 * first pass takes the gestionale licences. The second takes the other services, condominium
 * services and extra data, which the Aggiungi methods attach to every licence, merging by tax code
 * and service code. ConvertiInTracciatoVecchio and ConversioneTracciatoPosizionalePerGartevia
 * write the reverse: a 00 line, a 01 line, each licence with its services, then for each
 * condominium service code a summary 02 header followed by its 03 records and any 04 extras.
 * Reading and writing share the static separator, terminator and date formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalriNixCommon;

namespace DalriVex.risposte
{
    /// <summary>
    /// The Aggiungi methods key a condominium by codice_fiscale. A new instance starts active, not
    /// archived and editable, with an empty address, info and service list, so services can be
    /// added without null checks.
    /// </summary>
    public class CCondominio
    {

        public string condominio_id { get; set; }
        public string codice_fiscale { get; set; }
        public string nome_condominio { get; set; }
        public bool attivo { get; set; } = true;
        public bool archiviato { get; set; } = false;
        public bool modificabile { get; set; } = true;
        public CCondominioIndirizzo indirizzo { get; set; } = new CCondominioIndirizzo();
        public CCondominioInfo info { get; set; } = new CCondominioInfo();
        public List<CServizioCondominio> servizi_condomini { get; set; } = new List<CServizioCondominio>();
    }
    /// <summary>
    /// Postal address of a condominium; lat and lng are kept as strings, not numbers.
    /// </summary>
    public class CCondominioIndirizzo
    {
        public string presso { get; set; }
        public string cap { get; set; }
        public string via { get; set; }
        public string civico { get; set; }
        public string comune { get; set; }
        public string codice_catastale_comune { get; set; }
        public string nazione { get; set; }
        public string localita { get; set; }
        public string provincia { get; set; }
        public string lat { get; set; }
        public string lng { get; set; }
    }

    public class CCondominioInfo
    {
        public String Iban { get; set; }
        public string tipo { get; set; }
        public List<Object> Edifici { get; set; }
        public string RappresentanteFiscale { get; set; }
    }

    /// <summary>
    /// Base for the extra data of a condominium service. The base form writes an empty string, and
    /// each subclass writes a 04 record that DaFormatoGestionale tells apart by its field count.
    /// </summary>
    public class CDatiAggiuntiviBase
    {
        public virtual String ConvertiFormatoGestionale()
        {
            return "";
        }
    }

    public class CDatiAggiuntiviFiscali : CDatiAggiuntiviBase
    {
        public Boolean generazione_file { get; set; }
        public Boolean invio_file { get; set; }
        public int anno_fiscale { get; set; }
        /// <summary>
        /// Writes four fields with booleans as 1/0. For example, generazione_file true and
        /// invio_file false give "04|1|0|" followed by anno_fiscale.
        /// </summary>
        public override string ConvertiFormatoGestionale()
        {
            return "04|" + string.Format("{0}|", generazione_file ? 1 : 0) + string.Format("{0}|", invio_file ? 1 : 0) + string.Format("{0}", anno_fiscale);
        }
    }

    public class CDatiAggiuntiviGecoOnline : CDatiAggiuntiviBase
    {
        public Int32 numero_utenti { get; set; }
        public override String ConvertiFormatoGestionale()
        {
            // Writes two fields only; for example, numero_utenti 5 gives "04|5". The reader maps a
            // two-field 04 line to this class.
            return "04|" + String.Format("{0}", numero_utenti);
        }
    }

    public class CListinoResponse
    {
        public string codice_servizio { get; set; }
        public int importo { get; set; }
        /// <summary>
        /// Writes a price-list line; for example, codice_servizio "X" and importo 150 give
        /// "01|X|150". Because importo is an int, no decimal part is ever written.
        /// </summary>
        public string ConvertiFormatoGestionale()
        {
            return "01|" + codice_servizio + "|" + String.Format("{0}", importo);
        }
    }

    /// <summary>
    /// Base of responses that carry an outcome. Successo starts false and AggiungiErrore never
    /// changes it, so the caller sets the flag separately from the errors. Errori starts as an
    /// empty list, so AggiungiErrore works on a new instance.
    /// </summary>
    public class CRispostaConEsito
    {

        public Boolean Successo { get; set; }
        public void AggiungiErrore(String codice, String descrizione)
        {
            Errori.Add(new CErrore() { codice = codice, descrizione = descrizione });
        }
        public List<CErrore> Errori { get; set; } = new List<CErrore>();
    }

    public class CErrore
    {

        public String codice { get; set; }
        public String descrizione { get; set; }
    }

    /// <summary>
    /// Holds the fields shared by every service kind. ConvertiInTracciatoVecchio returns an empty
    /// string here, and each subclass writes its own record layout.
    /// </summary>
    public abstract class CServizioBase
    {
        public String codice_servizio { get; set; }
        public string nome { get; set; }
        public DateTime data_attivazione { get; set; }
        public int anno_validita { get; set; }
        public DateTime data_scadenza { get; set; }
        public bool attivo { get; set; }
        public bool bloccato { get; set; }
        public bool fattura_a_condominio { get; set; }
        public String codice_crm { get; set; }
        public Object info { get; set; }
        public CServizioConfigurazione configurazione { get; set; }
        public bool assegnato { get; set; }
        public bool sospeso { get; set; }
        public String versione_minima { get; set; }
        /// <summary>
        /// Number of days after data_scadenza during which VerificaScadenza reports a warning
        /// instead of plain expiry.
        /// </summary>
        public int giorni_tolleranza { get; set; }
        public bool contratto { get; set; }
        public bool acconto { get; set; }
        public bool saldo { get; set; }
        public string rivenditore { get; set; }

        public virtual String ConvertiInTracciatoVecchio()
        {
            return "";
        }

        /// <summary>
        /// Classifies the service against the current local time. Before data_scadenza, esito stays
        /// nonSpecificato with an "active" text. Past it but within giorni_tolleranza days, esito
        /// is warning. Beyond that, esito is info. Any exception is folded into the result by
        /// AssegnaEsitoDaEccezione instead of being thrown.
        /// </summary>
        public CEsitoOperazione VerificaScadenza()
        {
            CEsitoOperazione risultato = new CEsitoOperazione(EsitoOperazioneEnum.nonSpecificato, "Verifica scadenza servizio");
            try
            {
                var dataOdierna = DateTime.Now;

                // The comparison includes the time of day. A scadenza read from a "yyyy-MM-dd"
                // field is midnight at the start of that day, so any later moment that day is
                // already past it.
                if (dataOdierna > data_scadenza)
                {
                    // il servizio è in qualche modo scaduto. Vediamo come.
                    DateTime dataScadenzaAllungata = data_scadenza.AddDays(giorni_tolleranza);

                    // Example: with tolleranza 5, three days past scadenza gives warning and six
                    // days past gives info. Exactly five days past is still a warning because the
                    // test is <=.
                    if (dataOdierna <= dataScadenzaAllungata)
                    {
                        // il servizio è scaduto ma rientra nella tolleranza
                        risultato.esito = EsitoOperazioneEnum.warning;
                        risultato.descrizione = "Il servizio è scaduto ma è ancora attivo fino a " + dataScadenzaAllungata.ToString("dd/MM/yyyy") + String.Format(" (tolleranza {0} giorni).", giorni_tolleranza) ;


                    }
                    else
                    {
                        // il servizio è proprio scaduto
                        risultato.esito = EsitoOperazioneEnum.info;
                        // The date shown is the end of tolerance, data_scadenza plus
                        // giorni_tolleranza, not data_scadenza itself.
                        risultato.descrizione = "Il servizio è scaduto il " + dataScadenzaAllungata.ToString("dd/MM/yyyy") + "." ;

                    }

                }
                else
                {
                    // Only the text is set here; esito keeps the nonSpecificato value given at
                    // construction.
                    risultato.descrizione = "Il servizio è attivo. (Scadenza " + data_scadenza.ToString("dd/MM/yyyy") + ")" ;

                }

            }
            catch (Exception e)
            {
                risultato.AssegnaEsitoDaEccezione(e, "");
            }
            return risultato;
        }


    }

    /// <summary>
    /// A service bound to one condominium. Its record is the 03 line, which reads the condominium's
    /// tax code and name through the condominio back-reference.
    /// </summary>
    public class CServizioCondominio : CServizioBase
    {
        /// <summary>
        /// The back-reference is kept out of JSON, because serializing it would recurse from
        /// condominium to service and back. After JSON deserialization it is null until
        /// AggiungiServizioCondominio sets it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public CCondominio condominio { get; set; }
        public String id { get; set; }
        public String prodotto_id { get; set; }
        public String versione_prodotto_id { get; set; }
        public String cliente_id { get; set; }
        public String condominio_id { get; set; }
        public String cf_amministratore { get; set; }
        public String dati_aggiuntivi { get; set; }


        /// <summary>
        /// Requires condominio to be set. The field order matches case "03" in DaFormatoGestionale:
        /// tax code, name, service code, activation, validity year, expiry, then attivo and
        /// fattura_a_condominio as 1/0. The closing "||" adds two empty trailing fields, which the
        /// reader ignores. Activation carries microseconds and expiry is date-only, both in
        /// invariant culture.
        /// </summary>
        public override string ConvertiInTracciatoVecchio()
        {
            string resposta =
                "03|" +
                condominio.codice_fiscale + "|" +
                condominio.nome_condominio + "|" +
                codice_servizio + "|" +
                data_attivazione.Formatta(CDatiLicenzeServizi._formatoDataAttivazione) + "|" +
                string.Format("{0}|", anno_validita) +
                data_scadenza.Formatta(CDatiLicenzeServizi._formatoDataScadenza) + "|" +
                string.Format("{0}|", attivo ? 1 : 0) +
                string.Format("{0}||", fattura_a_condominio ? 1 : 0);
            return resposta;

        }

    }


    /// <summary>
    /// Licence limits. ToString renders, for example, condomini_max 50 and postazioni_max 3 as
    /// "licenza da 50 condomini e 3 postazioni".
    /// </summary>
    public class CServizioConfigurazione
    {
        public int condomini_max { get; set; }
        public int postazioni_max { get; set; }

        public override string ToString()
        {
            return $"licenza da {condomini_max} condomini e {postazioni_max} postazioni";
        }
    }

    /// <summary>
    /// A gestionale licence that owns the customer's non-condominium services and condominiums.
    /// OttieniServiziGestionali creates one for each 02 line whose code is listed by
    /// GetCodiciServiziGestionali.
    /// </summary>
    public class CServizioGestionale : CServizioBase
    {

        public List<CServizioNonCondominiale> servizi { get; set; } = new List<CServizioNonCondominiale>();
        public List<CCondominio> condomini { get; set; } = new List<CCondominio>();
        public String id { get; set; }
        public String versione_prodotto_id { get; set; }
        public String descrizione_versione { get; set; }
        public String cliente_id { get; set; }

        /// <summary>
        /// Writes the 13-field 02 layout plus a closing separator, the same layout
        /// CServizioNonCondominiale writes. The readers take fields 1 to 12 in this order, and only
        /// the service code decides which class a line becomes.
        /// </summary>
        public override string ConvertiInTracciatoVecchio()
        {
            string resposta =
                "02|" +
                codice_servizio + "|" +
                data_attivazione.Formatta(CDatiLicenzeServizi._formatoDataAttivazione) + "|" +
                string.Format("{0}|", anno_validita) +
                data_scadenza.Formatta(CDatiLicenzeServizi._formatoDataScadenza) + "|" +
                string.Format("{0}|", attivo ? 1 : 0) +
                rivenditore + "|" +
                string.Format("{0}|", sospeso ? 1 : 0) +
                versione_minima + "|" +
                string.Format("{0}|", giorni_tolleranza) +
                string.Format("{0}|", contratto ? 1 : 0) +
                string.Format("{0}|", acconto ? 1 : 0) +
                string.Format("{0}|", saldo ? 1 : 0);
            return resposta;
        }

        public String DescrizionePerUtente()
        {
            // Uses invariant-culture dates, activation first, as "code - yyyy-MM-dd - yyyy-MM-dd";
            // the time of day is dropped.
            return codice_servizio + " - " + data_attivazione.Formatta("yyyy-MM-dd") + " - " + data_scadenza.Formatta("yyyy-MM-dd");
        }
    }

    /// <summary>
    /// A customer service not tied to a condominium; AggiungiServizioNonCondominiale adds the same
    /// instance to every gestionale licence.
    /// </summary>
    public class CServizioNonCondominiale : CServizioBase
    {
        public string id { get; set; }
        public string prodotto_id { get; set; }
        public string versione_prodotto_id { get; set; }
        public string cliente_id { get; set; }
        public string dati_aggiuntivi { get; set; }

        /// <summary>
        /// Same layout as the gestionale record, so case "02" can read either. Booleans are written
        /// as 1/0, and a null rivenditore or versione_minima becomes an empty field.
        /// </summary>
        public override string ConvertiInTracciatoVecchio()
        {
            string resposta =
                "02|" +
                codice_servizio + "|" +
                data_attivazione.Formatta(CDatiLicenzeServizi._formatoDataAttivazione) + "|" +
                string.Format("{0}|", anno_validita) +
                data_scadenza.Formatta(CDatiLicenzeServizi._formatoDataScadenza) + "|" +
                string.Format("{0}|", attivo ? 1 : 0) +
                rivenditore + "|" +
                string.Format("{0}|", sospeso ? 1 : 0) +
                versione_minima + "|" +
                string.Format("{0}|", giorni_tolleranza) +
                string.Format("{0}|", contratto ? 1 : 0) +
                string.Format("{0}|", acconto ? 1 : 0) +
                string.Format("{0}|", saldo ? 1 : 0);
            return resposta;
        }

    }

    /// <summary>
    /// Adds connection and state details; none of these extra fields enter the inherited 02 record.
    /// </summary>
    public class CServizioVBOX : CServizioNonCondominiale
    {
        public int id_vbox { get; set; }
        public string ip_db { get; set; }
        public string nome_db { get; set; }
        public string ip_samba { get; set; }
        public string samba { get; set; }
        public bool cloud { get; set; }
        public string configurata { get; set; } // "da_configurare", "in_configurazione", "configurata".
        public bool scaduta { get; set; }
        /// <summary>
        /// Derived from configurata by a case-sensitive match against the enum member names, and
        /// kept out of JSON so only the string travels. Null, empty or any other text maps to
        /// non_definito.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public StatoVboxEnum statoVboxEnum
        {
            get
            {
                if (String.IsNullOrEmpty(configurata)) return StatoVboxEnum.non_definito;
                else if (configurata == StatoVboxEnum.da_configurare.ToString()) return StatoVboxEnum.da_configurare;
                else if (configurata == StatoVboxEnum.in_configurazione.ToString()) return StatoVboxEnum.in_configurazione;
                else if (configurata == StatoVboxEnum.configurata.ToString()) return StatoVboxEnum.configurata;
                else return StatoVboxEnum.non_definito;
            }
        }
        /// <summary>Shared folder that replaces \\ip_samba\samba when set (a setting of the launcher).</summary>
        [Newtonsoft.Json.JsonIgnore] public string PercorsoSambaImpostato { get; set; }
        /// <summary>
        /// A set PercorsoSambaImpostato wins. Otherwise the path is built from host and share, so
        /// ip_samba "srv" and samba "dati" give \\srv\dati; null if either part is missing. As a
        /// public getter it appears in JSON output but is not read back.
        /// </summary>
        public string PercorsoSamba
        {
            get
            {
                if (!string.IsNullOrEmpty(PercorsoSambaImpostato)) return PercorsoSambaImpostato;
                if (string.IsNullOrEmpty(ip_samba) || string.IsNullOrEmpty(samba)) return null;
                return @"\\" +ip_samba + @"\" + samba;
            }
        }

    }

    /// <summary>
    /// Root of one customer's licence data: the 01 header values, the licences, and the text
    /// conversions in both directions.
    /// </summary>
    public class CDatiLicenzeServizi
    {
        public string id { get; set; }
        public int codice_risposta { get; set; }
        public string ragione_sociale { get; set; }
        public List<CServizioGestionale> licenze_gestionali { get; set; } = new List<CServizioGestionale>();
        public DateTime data_versione_cache { get; set; }
        public int id_societa { get; set; }
        public int situazione_contabile { get; set; }
        /// <summary>
        /// The writers use these formats, while the readers use DateTime.Parse with no format, so
        /// the written text must stay parseable by it.
        /// </summary>
        public static string _formatoDataAttivazione = "yyyy-MM-dd HH:mm:ss.ffffff";
        public static string _formatoDataScadenza = "yyyy-MM-dd";
        public static readonly String _separatore = "|";
        /// <summary>
        /// Lines are split on Environment.NewLine, so text carrying a different line ending is not
        /// split into lines when read.
        /// </summary>
        public static readonly String _terminatore = Environment.NewLine;


        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text, since TryParse leaves 0 in
        /// the out value on failure. For example, "12" gives 12 and "1x" gives 0. A caller cannot
        /// tell a real 0 from a failed parse.
        /// </summary>
        public static int LeggiCampoInt(String pTesto)
        {
            int risultato = 0;
            try
            {
                bool riuscito = Int32.TryParse(pTesto, out risultato);
                if (!riuscito)
                {
                    //  Anomalia. Il campo da convertire non è tipizzato come un numero intero. ;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return risultato;
        }

        /// <summary>
        /// Collects each condominium service code once across all licences. The same condominium
        /// can sit in several licences, so the set removes the repeats.
        /// </summary>
        List<String> EstraiServiziDistinti()
        {
            HashSet<String> codiciServiziPresenti = new HashSet<string>();

            foreach (var licenzaGestionale in licenze_gestionali)
            {
                foreach (var condominio in licenzaGestionale.condomini)
                {

                    foreach (var serviziCondominio in condominio.servizi_condomini)
                    {
                        codiciServiziPresenti.Add(serviziCondominio.codice_servizio);
                    }



                }
            }

            return codiciServiziPresenti.ToList();

        }

        // Metodo temporaneo per estrarre la lista dei servizi condominiali che devono comparire nell'output
        private List<string> EstraiTuttiCodiciServiziCondominiali()
        {
            // Same collection as EstraiServiziDistinti, used by
            // ConversioneTracciatoPosizionalePerGartevia.
            var serviziCondominiali = new HashSet<string>();

            foreach (var licenzaGestionale in this.licenze_gestionali)
            {
                foreach (var condominio in licenzaGestionale.condomini)
                {
                    foreach (var servizioCondominio in condominio.servizi_condomini)
                    {
                        serviziCondominiali.Add(servizioCondominio.codice_servizio);
                    }
                }
            }

            return serviziCondominiali.ToList();
        }

        /// <summary>
        /// Summarizes all condominium services with one code into a single 02 header. It takes the
        /// earliest activation, the largest validity year, the latest expiry, active if any service
        /// is active, and the smallest rivenditore by string order. For example, two services with
        /// anno_validita 1 and 2, one of them active, give anno 2 and attivo 1.
        /// </summary>
        private string CostruisciTestataServizioCondominioGartevia(string pCodiceServizio)
        {
            // Testata og_vers: 02|CS|2024-05-02 23:59:59.000000|1|2025-05-02|1|||5|1|1|1|

            var record_servizi = this.licenze_gestionali
                .SelectMany(l => l.condomini)
                .SelectMany(c => c.servizi_condomini)
                .Where(s => s.codice_servizio == pCodiceServizio).ToList();

            // When nothing matches, it pauses an attached debugger and returns "", and the caller
            // then writes nothing for this code.
            if (record_servizi.Count == 0)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                return string.Empty;
            }

            var data_attivazione = record_servizi.Min(s => s.data_attivazione);
            var anno_validita = record_servizi.Max(s => s.anno_validita);
            var data_scadenza = record_servizi.Max(s => s.data_scadenza);
            var attivo = record_servizi.Any(s => s.attivo);

            // Enumerable.Min on strings skips nulls and returns null if all are null, which writes
            // an empty field.
            var rivenditore = record_servizi.Min(s => s.rivenditore);

            // The remaining header fields are constants: sospeso 0, versione_minima empty,
            // tolleranza 0, and contratto, acconto and saldo 1.
            var sospeso = false;
            var versione_minima = "";
            var giorni_tolleranza = 0;
            var contratto = true;
            var acconto = true;
            var saldo = true;

            return $"02|{pCodiceServizio}|{data_attivazione.Formatta(_formatoDataAttivazione)}|{anno_validita}|" +
                   $"{data_scadenza.Formatta(CDatiLicenzeServizi._formatoDataScadenza)}|{(attivo ? 1 : 0)}|{rivenditore}|{(sospeso ? 1 : 0)}|" +
                   $"{versione_minima}|{giorni_tolleranza}|{(contratto ? 1 : 0)}|{(acconto ? 1 : 0)}|{(saldo ? 1 : 0)}|";
        }

        /// <summary>
        /// Writes the same structure as ConvertiInTracciatoVecchio but without de-duplication. A
        /// non-condominium service shared by n licences is written n times, and each 03 record
        /// repeats once per licence holding its condominium. Any exception replaces the whole
        /// output with "Errore " and the exception text.
        /// </summary>
        public string ConversioneTracciatoPosizionalePerGartevia()
        {
            string risposta = "";
            try
            {
                risposta += "00" + _terminatore;
                // The 01 fields follow the order case "01" reads them; a null ragione_sociale
                // becomes an empty field.
                risposta += "01" + _separatore + this.codice_risposta + _separatore + this.ragione_sociale + _separatore + this.situazione_contabile + _separatore + this.id_societa + _terminatore;

                foreach (var licenzaGestionale in this.licenze_gestionali)
                {
                    risposta += licenzaGestionale.ConvertiInTracciatoVecchio() + _terminatore;
                    foreach (var serviziNonCondominiale in licenzaGestionale.servizi)
                    {
                        risposta += serviziNonCondominiale.ConvertiInTracciatoVecchio() + _terminatore;
                    }
                }

                // Metodo temporaneo per estrarre la lista dei servizi condominiali che devono comparire nell'output
                var serviziCondominiali = this.EstraiTuttiCodiciServiziCondominiali();

                // Cerca tutti i condomini anche duplicati e riporta in testa i servizi relativi
                foreach (var codServCond in serviziCondominiali)
                {
                    // Costruisci testata servizio del condominio agendo sul campo rivenditore e date
                    var testataServCond = this.CostruisciTestataServizioCondominioGartevia(codServCond);
                    if (!string.IsNullOrEmpty(testataServCond))
                    {
                        risposta += testataServCond + _terminatore;
                        foreach (var condominio in this.licenze_gestionali
                                     .SelectMany(l => l.condomini)
                                     .SelectMany(c => c.servizi_condomini)
                                     .Where(s => s.codice_servizio == codServCond).ToList())
                        {
                            risposta += condominio.ConvertiInTracciatoVecchio() + _terminatore;

                            // A 04 line follows only when dati_aggiuntivi is non-null and the code
                            // is in ServiziFiscali or ServiziOnline. The list decides which class
                            // the JSON is read into; a code in neither list gets no 04 line.
                            if (condominio.dati_aggiuntivi != null)
                            {
                                if (ServiziFiscali().Contains(condominio.codice_servizio))
                                {
                                    var datiAggiuntivi = Newtonsoft.Json.JsonConvert.DeserializeObject<CDatiAggiuntiviFiscali>(condominio.dati_aggiuntivi);
                                    risposta += datiAggiuntivi.ConvertiFormatoGestionale() + _terminatore;
                                }

                                if (ServiziOnline().Contains(condominio.codice_servizio))
                                {
                                    var datiAggiuntivi = Newtonsoft.Json.JsonConvert.DeserializeObject<CDatiAggiuntiviGecoOnline>(condominio.dati_aggiuntivi);

                                    risposta += datiAggiuntivi.ConvertiFormatoGestionale() + _terminatore;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                risposta = $"Errore {e}";
            }

            return risposta;
        }

        /// <summary>
        /// Codes whose dati_aggiuntivi are read as CDatiAggiuntiviFiscali; a new list is built on
        /// every call.
        /// </summary>
        public static List<String> ServiziFiscali()
        {
            List<String> risultato = new List<string>();
            risultato.Add("770");
            risultato.Add("CS");
            risultato.Add("CU");
            risultato.Add("CIR");
            return risultato;
        }

        /// <summary>
        /// Codes whose dati_aggiuntivi are read as CDatiAggiuntiviGecoOnline.
        /// </summary>
        public static List<String> ServiziOnline()
        {
            List<String> risultato = new List<string>();
            risultato.Add("ONL");
            return risultato;
        }

        /// <summary>
        /// Same summary as CostruisciTestataServizioCondominioGartevia, used by
        /// ConvertiInTracciatoVecchio.
        /// </summary>
        String CostruisciTestataServizio(String pCodiceServizio)
        {
            var serviziCondomini = licenze_gestionali.SelectMany(l => l.condomini).SelectMany(c => c.servizi_condomini).Where(s => s.codice_servizio == pCodiceServizio).ToList();
            // ConvertiInTracciatoVecchio passes only codes taken from these same services, so this
            // branch is not reached from there.
            if (!serviziCondomini.Any())
            {
                return string.Empty;
            }
            var dataAttivazione = serviziCondomini.Min(s => s.data_attivazione);
            var annoValidita = serviziCondomini.Max(s => s.anno_validita);
            var dataScadenza = serviziCondomini.Max(s => s.data_scadenza);
            var inAttivita = serviziCondomini.Any(s => s.attivo);
            var rivenditore = serviziCondomini.Min(s => s.rivenditore);
            var sospeso = false;
            var versioneMinima = "";
            int giorniTolleranza = 0;
            var contratto = true;
            var acconto = true;
            var saldo = true;
            string resposta =
                "02|" +
                pCodiceServizio + "|" +
                dataAttivazione.Formatta(_formatoDataAttivazione) + "|" +
                string.Format("{0}|", annoValidita) +
                dataScadenza.Formatta(_formatoDataScadenza) + "|" +
                string.Format("{0}|", inAttivita ? 1 : 0) +
                rivenditore + "|" +
                string.Format("{0}|", sospeso ? 1 : 0) +
                versioneMinima + "|" +
                string.Format("{0}|", giorniTolleranza) +
                string.Format("{0}|", contratto ? 1 : 0) +
                string.Format("{0}|", acconto ? 1 : 0) +
                string.Format("{0}|", saldo ? 1 : 0);
            return resposta;
        }

        /// <summary>
        /// Produces the layout DaFormatoGestionale parses. It writes the 00 and 01 lines, each
        /// licence with its services, then for each code a summary header and its 03 records, each
        /// followed by an optional 04 line. Any exception replaces the output with "Errore " and
        /// the exception text.
        /// </summary>
        public String ConvertiInTracciatoVecchio()
        {
            var risposta = "";
            try
            {
                risposta += "00" + _terminatore; // Testata tracciato.
                risposta += String.Format("01{0}{1}{2}{3}{4}{5}{6}{7}{8}", _separatore, codice_risposta, _separatore, ragione_sociale, _separatore, situazione_contabile, _separatore, id_societa, _terminatore);
                // No class here overrides equality, so the set compares references. The shared
                // instance that AggiungiServizioNonCondominiale puts in every licence is therefore
                // written once.
                var serviziScritti = new HashSet<CServizioNonCondominiale>();
                foreach (var licenzaGestionale in licenze_gestionali)
                {
                    risposta += licenzaGestionale.ConvertiInTracciatoVecchio() + _terminatore;

                    foreach (var servizioNonCondominiale in licenzaGestionale.servizi)
                    {
                        if (serviziScritti.Add(servizioNonCondominiale))
                            risposta += servizioNonCondominiale.ConvertiInTracciatoVecchio() + _terminatore;
                    }
                }

                var serviziDistinti = EstraiServiziDistinti();
                foreach (var codiceServizio in serviziDistinti)
                {
                    // On reading back, DaFormatoGestionale treats this header like any
                    // non-gestionale 02 line and creates a CServizioNonCondominiale from it.
                    risposta += CostruisciTestataServizio(codiceServizio) + _terminatore;

                    // Distinct also compares references, so a service reached through several
                    // licences via a shared condominium is written once. Separate instances with
                    // equal data both remain.
                    var condoviniPerQuestoServizio = licenze_gestionali.SelectMany(l => l.condomini).SelectMany(c => c.servizi_condomini).Where(s => s.codice_servizio == codiceServizio).Distinct().ToList();

                    foreach (var condominio in condoviniPerQuestoServizio)
                    {
                        risposta += condominio.ConvertiInTracciatoVecchio() + _terminatore;
                        if (condominio.dati_aggiuntivi != null)
                        {
                            if (ServiziFiscali().Contains(condominio.codice_servizio))
                            {

                                var parametriFiscali = Newtonsoft.Json.JsonConvert.DeserializeObject<CDatiAggiuntiviFiscali>(condominio.dati_aggiuntivi);
                                risposta += parametriFiscali.ConvertiFormatoGestionale() + _terminatore;
                            }
                            if (ServiziOnline().Contains(condominio.codice_servizio))
                            {
                                var parametriOnline = Newtonsoft.Json.JsonConvert.DeserializeObject<CDatiAggiuntiviGecoOnline>(condominio.dati_aggiuntivi);
                                risposta += parametriOnline.ConvertiFormatoGestionale() + _terminatore;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {

                risposta = String.Format("Errore {0}", e);
            }

            return risposta;
        }

        /// <summary>
        /// Codes that mark a 02 line as a gestionale licence. OttieniServiziGestionali takes such
        /// lines and case "02" of DaFormatoGestionale skips them.
        /// </summary>
        List<String> GetCodiciServiziGestionali()
        {
            return new List<string>() { "GECO", "CAR" };
        }

        /// <summary>
        /// First reading pass: each 02 line with a gestionale code becomes a CServizioGestionale,
        /// and all other lines are ignored. A matching line with fewer than 13 fields or an
        /// unparseable date throws, since nothing here catches it.
        /// </summary>
        public List<CServizioGestionale> OttieniServiziGestionali(String testo)
        {
            List<CServizioGestionale> risultato = new List<CServizioGestionale>();

            // RemoveEmptyEntries drops blank lines, including the empty piece after the final
            // terminator.
            String[] tracciato = testo.Split(new[] { _terminatore }, StringSplitOptions.RemoveEmptyEntries);

            int conta = 0;
            conta = 0;
            foreach (var riga in tracciato)
            {
                conta++;
                if (riga == null) { continue; }
                String[] campi = riga.Split(new[] { _separatore }, StringSplitOptions.None);
                if (campi == null) { continue; }
                if (campi[0] != "02") continue;    // Record del servizio generico.
                if (!GetCodiciServiziGestionali().Contains(campi[1])) continue;
                var gestionale = new CServizioGestionale();
                gestionale.codice_servizio = campi[1];
                gestionale.data_attivazione = DateTime.Parse(campi[2]);
                gestionale.anno_validita = LeggiCampoInt(campi[3]);
                gestionale.data_scadenza = DateTime.Parse(campi[4]);
                gestionale.attivo = campi[5] == "1";
                gestionale.rivenditore = campi[6];
                gestionale.sospeso = campi[7] == "1";
                gestionale.versione_minima = campi[8];
                gestionale.giorni_tolleranza = LeggiCampoInt(campi[9]);
                gestionale.contratto = campi[10] == "1";
                gestionale.acconto = campi[11] == "1";
                gestionale.saldo = campi[12] == "1";

                // Licences keep text order, and later Aggiungi calls visit them in this order.
                risultato.Add(gestionale);
            }
            return risultato;
        }



        /// <summary>
        /// Adds the same instance to each licence; with no licences the service is dropped.
        /// </summary>
        public void AggiungiServizioNonCondominiale(CServizioNonCondominiale pServizio)
        {
            foreach (var licenzaGestionale in licenze_gestionali)
            {
                licenzaGestionale.servizi.Add(pServizio);
            }
        }

        /// <summary>
        /// Adds pCondominio to every licence that has no condominium with the same codice_fiscale.
        /// For example, if it is already in A but not in B, it is added only to B, so A and B then
        /// hold different instances for one tax code.
        /// </summary>
        public void AggiungiCondominio(CCondominio pCondominio)
        {
            foreach (var licenzaGestionale in licenze_gestionali)
            {
                var condominio = licenzaGestionale.condomini.FirstOrDefault(c => c.codice_fiscale == pCondominio.codice_fiscale);
                if (condominio == null)
                {
                    licenzaGestionale.condomini.Add(pCondominio);
                }
            }
        }

        /// <summary>
        /// For each licence, finds the condominium by tax code and attaches pServizio unless that
        /// condominium already has a service with the same code. When licences share one
        /// condominium instance, later licences find the service already attached and add nothing.
        /// </summary>
        public void AggiungiServizioCondominio(CCondominio pCondominio, CServizioCondominio pServizio)
        {
            foreach (var licenzaGestionale in licenze_gestionali)
            {
                var condominio = licenzaGestionale.condomini.FirstOrDefault(c => c.codice_fiscale == pCondominio.codice_fiscale);
                if (condominio == null)
                {
                    // Returns as soon as one licence lacks the condominium, so later licences are
                    // not visited.
                    return;
                }
                var servizio = condominio.servizi_condomini.FirstOrDefault(s => s.codice_servizio == pServizio.codice_servizio);
                if (servizio == null)
                {
                    // The back-reference points to the stored condominium, which may be an earlier
                    // instance with the same tax code rather than pCondominio. The 03 record takes
                    // its name from here.
                    pServizio.condominio = condominio;
                    condominio.servizi_condomini.Add(pServizio);
                }
            }
        }

        /// <summary>
        /// Looks up the stored service by tax code and service code, not by the pServizio
        /// reference, so the extras reach the kept service even when pServizio was a duplicate that
        /// was not attached. A missing condominium or service stops the loop.
        /// </summary>
        public void AggiungiDatiAggiuntivi(CCondominio pCondominio, CServizioCondominio pServizio, CDatiAggiuntiviBase pDatiAggiuntivi)
        {
            foreach (var licenzaGestionale in licenze_gestionali)
            {
                var condominio = licenzaGestionale.condomini.FirstOrDefault(c => c.codice_fiscale == pCondominio.codice_fiscale);
                if (condominio == null)
                {
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    return;
                }
                var servizio = condominio.servizi_condomini.FirstOrDefault(s => s.codice_servizio == pServizio.codice_servizio);
                if (servizio == null)
                {
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    return;
                }
                // Null extras are stored as an empty string, not as null.
                if (pDatiAggiuntivi == null)
                {
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    servizio.dati_aggiuntivi = "";
                    return;
                }
                // SerializeObject writes the runtime subclass's properties. The writers later read
                // the JSON back as the class chosen by the service code.
                servizio.dati_aggiuntivi = Newtonsoft.Json.JsonConvert.SerializeObject(pDatiAggiuntivi);
            }
        }

        /// <summary>
        /// The gestionale licences must exist before the second pass, because every other record is
        /// attached to each of them. With none, the later records are dropped and only a console
        /// warning is written. Across lines it keeps the last 03 condominium and service, which a
        /// following 04 line applies to, so a 04 line must come after a 03.
        /// </summary>
        public static CDatiLicenzeServizi DaFormatoGestionale(String testo)
        {
            var risultato = new CDatiLicenzeServizi();
            String[] tracciato = testo.Split(new[] { _terminatore }, StringSplitOptions.RemoveEmptyEntries);
            int conta = 0;
            risultato.licenze_gestionali = risultato.OttieniServiziGestionali(testo);
            if (risultato.licenze_gestionali.Count == 0)
            {
                System.Console.WriteLine("Anomalia! è un cliente senza gestionali???");
            }
            CCondominio condominio = null;
            CServizioCondominio servizioCondominio = null;
            conta = 0;
            foreach (var riga in tracciato)
            {
                conta++;
                if (riga == null) { continue; }
                String[] campi = riga.Split(new[] { _separatore }, StringSplitOptions.None);
                if (campi == null) { continue; }
                // Field 0 is the record type. A line with too few fields for its type throws
                // IndexOutOfRangeException out of this method.
                switch (campi[0])
                {
                    case "00":  // Testata tracciato.
                        continue;
                    case "01":  // Il campo in posizione 2 è il codice risposta; se vale 1 seguono ragione sociale, situazione contabile e id società.
                        {
                            risultato.codice_risposta = LeggiCampoInt(campi[1]);
                            // With any other codice_risposta the remaining 01 fields are not read
                            // and keep their defaults.
                            if (risultato.codice_risposta == 1)
                            {
                                risultato.ragione_sociale = campi[2];
                                risultato.situazione_contabile = LeggiCampoInt(campi[3]);
                                risultato.id_societa = LeggiCampoInt(campi[4]);
                            }
                        }
                        continue;
                    case "02":  // Record del servizio generico.
                        // Gestionale lines were taken in the first pass and are skipped here.
                        // Every other 02 line, including the summary headers written before 03
                        // records, becomes a non-condominium service.
                        if (risultato.GetCodiciServiziGestionali().Contains(campi[1])) continue;
                        CServizioNonCondominiale servizio = new CServizioNonCondominiale();
                        servizio.codice_servizio = campi[1];
                        servizio.data_attivazione = DateTime.Parse(campi[2]);
                        servizio.anno_validita = LeggiCampoInt(campi[3]);
                        servizio.data_scadenza = DateTime.Parse(campi[4]);
                        servizio.attivo = campi[5] == "1";
                        servizio.rivenditore = campi[6];
                        servizio.sospeso = campi[7] == "1";
                        servizio.versione_minima = campi[8];
                        servizio.giorni_tolleranza = LeggiCampoInt(campi[9]);
                        servizio.contratto = campi[10] == "1";
                        servizio.acconto = campi[11] == "1";
                        servizio.saldo = campi[12] == "1";

                        risultato.AggiungiServizioNonCondominiale(servizio);

                        continue;
                    case "03":  // Servizio di un condominio: in posizione 2 il codice fiscale, in 3 la descrizione del condominio, poi i dati del servizio.
                        // A fresh instance is made for each 03 line, but AggiungiCondominio keeps
                        // it only where no condominium with this tax code exists. Several 03 lines
                        // with one tax code therefore merge their services into one condominium.
                        condominio = new CCondominio();
                        condominio.condominio_id = "";
                        condominio.codice_fiscale = campi[1];
                        condominio.nome_condominio = campi[2];
                        risultato.AggiungiCondominio(condominio);

                        servizioCondominio = new CServizioCondominio();
                        servizioCondominio.codice_servizio = campi[3];
                        servizioCondominio.data_attivazione = DateTime.Parse(campi[4]);
                        servizioCondominio.anno_validita = LeggiCampoInt(campi[5]);
                        servizioCondominio.data_scadenza = DateTime.Parse(campi[6]);
                        servizioCondominio.attivo = campi[7] == "1";
                        servizioCondominio.fattura_a_condominio = campi[8] == "1";
                        // A later 03 line with the same tax code and service code is ignored by
                        // AggiungiServizioCondominio.
                        risultato.AggiungiServizioCondominio(condominio, servizioCondominio);
                        continue;

                    case "04":
                        {
                            CDatiAggiuntiviBase datiAggiuntivi = null;

                            // The type is chosen by field count, matching the writers: "04|n" has
                            // 2 fields (online) and "04|a|b|y" has 4 (fiscal). A 3-field line
                            // leaves null, which AggiungiDatiAggiuntivi stores as an empty string.
                            if (campi.Length == 2)
                            {
                                datiAggiuntivi = new CDatiAggiuntiviGecoOnline()
                                {
                                    numero_utenti = LeggiCampoInt(campi[1]),
                                };
                            }
                            else if (campi.Length >= 4)
                            {
                                datiAggiuntivi = new CDatiAggiuntiviFiscali()
                                {
                                    generazione_file = campi[1] == "1",
                                    invio_file = campi[2] == "1",
                                    anno_fiscale = LeggiCampoInt(campi[3]),
                                };
                            }
                            else
                            {
                                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                            }
                            risultato.AggiungiDatiAggiuntivi(condominio, servizioCondominio, datiAggiuntivi);
                        }
                        continue;
                    default:
                        continue;

                }
            }


            return risultato;
        }

    }

}
