/*
 * Converts licence data between an object tree and a text of newline-separated lines whose
 * pipe-separated fields start with a record tag. DaFormatoGestionale first turns GECO and CAR 02
 * lines into licences via OttieniServiziGestionali, then reads every line: 01 fills the header,
 * other 02 lines become services of every licence, 03 adds a condominium with one service, and 04
 * attaches extra data to the latest 03 service. ConversioneTracciatoPosizionalePerGartevia writes
 * 00, 01, each licence and its services, then per condominium service code a merged 02 header
 * followed by its 03 and 04 lines. Aggiungi methods only touch existing licences, so licences must
 * be loaded first.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace DalriVex.risposte
{
    // Ritornati dalla verifica partner/gestionali
    public class CDatiLicenzeServizi
    {
        // Campi risposta online
        public string id { get; set; }

        // Campi risposta API CRM
        public int codice_risposta { get; set; }

        /// <summary>
        /// Read from the 01 line only when codice_risposta is 1, otherwise they keep their
        /// defaults; they are written back in this order after codice_risposta.
        /// </summary>
        public string ragione_sociale { get; set; }
        public DateTime data_versione_cache { get; set; }
        public int id_societa { get; set; }
        public int situazione_contabile { get; set; }

        /// <summary>
        /// Starts empty, and while it stays empty every Aggiungi method does nothing and the output
        /// has no licence or condominium lines.
        /// </summary>
        public List<CServizioGestionale> licenze_gestionali { get; set; } = new List<CServizioGestionale>();

        /// <summary>
        /// Six fractional digits, used for the activation stamps in 02 and 03 lines; Formatta
        /// applies the invariant culture, so the output does not depend on the machine's locale.
        /// </summary>
        public static readonly string _formatoDataAttivazione = @"yyyy-MM-dd HH:mm:ss.ffffff";

        public static readonly string _formatoDataScadenza = @"yyyy-MM-dd";

        public static readonly string _separatore = "|";

        /// <summary>
        /// The writer and both parsers use this exact string, so text read here must use the
        /// running platform's line ending to split into lines.
        /// </summary>
        public static readonly string _terminatore = Environment.NewLine;

        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text, because TryParse sets its
        /// output to 0 on failure: "12" gives 12 and "abc" gives 0.
        /// </summary>
        public static int LeggiCampoInt(string pTesto)
        {
            int valore = 0;
            try
            {
                Int32.TryParse(pTesto, out valore);
            }
            catch (Exception e)
            {
                throw;
            }

            return valore;
        }

        // Metodo temporaneo per estrarre la lista dei servizi condominiali che devono comparire nell'output
        private List<string> EstraiTuttiCodiciServiziCondominiali()
        {
            // The set keeps each code once, so two condomini with CS still yield a single CS entry
            // and therefore a single header.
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
        /// Codes whose stored 04 data is read back as CDatiAggiuntiviFiscali when the output is
        /// written.
        /// </summary>
        public static List<string> ServiziFiscali()
        {
            return new List<string> { "770", "CS", "CU", "CIR" };
        }

        /// <summary>
        /// Code whose stored 04 data is read back as CDatiAggiuntiviGecoOnline.
        /// </summary>
        public static List<string> ServiziOnline()
        {
            return new List<string> { "ONL" };
        }

        /// <summary>
        /// Merges every condominium service with the given code, across all licences, into one 02
        /// line with the same 13-field layout as a licence line.
        /// </summary>
        private string CostruisciTestataServizioCondominioGartevia(string pCodiceServizio)
        {
            // Testata og_vers: 02|CS|2024-05-02 23:59:59.000000|1|2025-05-02|1|||5|1|1|1|

            var record_servizi = this.licenze_gestionali
                .SelectMany(l => l.condomini)
                .SelectMany(c => c.servizi_condomini)
                .Where(s => s.codice_servizio == pCodiceServizio).ToList();

            // With no match it returns an empty string, which the caller treats as skipping this
            // code; when a debugger is attached it breaks here first.
            if (record_servizi.Count == 0)
            {
                if (Debugger.IsAttached) Debugger.Break();
                return string.Empty;
            }

            // Takes the earliest activation, the highest anno_validita and the latest expiry, and
            // counts as active if any record is active; with two records, the later of their two
            // expiry dates is written.
            var data_attivazione = record_servizi.Min(s => s.data_attivazione);
            var anno_validita = record_servizi.Max(s => s.anno_validita);
            var data_scadenza = record_servizi.Max(s => s.data_scadenza);
            var attivo = record_servizi.Any(s => s.attivo);

            // Smallest rivenditore by the default string comparison; Min skips nulls and returns
            // null only when every value is null.
            var rivenditore = record_servizi.Min(s => s.rivenditore);

            // The remaining fields are constant: sospeso 0, an empty versione_minima, tolleranza
            // 0, and contratto, acconto and saldo all 1.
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
        /// Builds the text in a fixed order: the 02 headers for condominium services come after
        /// every licence block, and each header is followed by its own 03 lines.
        /// </summary>
        public string ConversioneTracciatoPosizionalePerGartevia()
        {
            string risposta = "";
            try
            {
                risposta += "00" + _terminatore;
                // Header line: codice_risposta 1, ragione_sociale X, situazione_contabile 0 and
                // id_societa 42 give 01|1|X|0|42.
                risposta += "01" + _separatore + this.codice_risposta + _separatore + this.ragione_sociale + _separatore + this.situazione_contabile + _separatore + this.id_societa + _terminatore;

                // Each licence line is followed by its own services; a service added through
                // AggiungiServizioNonCondominiale sits in every licence, so it is written under
                // each of them.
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
                    // An empty header means no record matched, and the whole block for that code,
                    // its 03 lines included, is left out.
                    if (!string.IsNullOrEmpty(testataServCond))
                    {
                        risposta += testataServCond + _terminatore;
                        // Uses the same filter as the header, so the header and these 03 lines
                        // describe the same records; each 03 line reads codice_fiscale and name
                        // through the service's condominio back-reference.
                        foreach (var condominio in this.licenze_gestionali
                                     .SelectMany(l => l.condomini)
                                     .SelectMany(c => c.servizi_condomini)
                                     .Where(s => s.codice_servizio == codServCond).ToList())
                        {
                            risposta += condominio.ConvertiInTracciatoVecchio() + _terminatore;

                            // A 04 line follows only when dati_aggiuntivi is set; the stored JSON
                            // is read into the class picked by the service code, and codes in
                            // neither list get no 04 line.
                            if (condominio.dati_aggiuntivi != null)
                            {
                                if (ServiziFiscali().Contains(condominio.codice_servizio))
                                {
                                    var datiAggiuntivi = JsonConvert.DeserializeObject<CDatiAggiuntiviFiscali>(condominio.dati_aggiuntivi);
                                    risposta += datiAggiuntivi.ConvertiFormatoGestionale() + _terminatore;
                                }

                                if (ServiziOnline().Contains(condominio.codice_servizio))
                                {
                                    var datiAggiuntivi = JsonConvert.DeserializeObject<CDatiAggiuntiviGecoOnline>(condominio.dati_aggiuntivi);

                                    risposta += datiAggiuntivi.ConvertiFormatoGestionale() + _terminatore;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure replaces the whole text, including lines already built, with Errore
                // followed by the exception text.
                risposta = $"Errore {e}";
            }

            return risposta;
        }

        /// <summary>
        /// GECO and CAR mark licence-level lines: OttieniServiziGestionali keeps only these codes
        /// and DaFormatoGestionale skips them.
        /// </summary>
        private static List<string> GetCodiciServiziGestionali()
        {
            return new List<string>() { "GECO", "CAR" };
        }

        /// <summary>
        /// Makes one CServizioGestionale per 02 line with a GECO or CAR code and ignores all other
        /// lines; fields 1 to 12 map in order to code, activation, anno_validita, expiry, attivo,
        /// rivenditore, sospeso, versione_minima, giorni_tolleranza, contratto, acconto and saldo,
        /// and a flag is true only for exactly 1.
        /// </summary>
        public static List<CServizioGestionale> OttieniServiziGestionali(string testo)
        {
            var risposta = new List<CServizioGestionale>();

            // RemoveEmptyEntries drops blank lines, including the empty piece after a trailing
            // terminator.
            var righe = testo.Split(new[] { _terminatore }, StringSplitOptions.RemoveEmptyEntries);
            int idx = 0;

            idx = 0;
            foreach (var rigaCorrente in righe)
            {
                idx++;

                if (rigaCorrente == null)
                {
                    continue;
                }


                var parties = rigaCorrente.Split(new[] { _separatore }, StringSplitOptions.None);
                if (parties == null)
                {
                    continue;
                }

                // Service/Powers: 02|||01||GECO||2020-01-01|2020|2026-01-31|1||||||||||||
                if (parties[0] == "02")
                {
                    if (!GetCodiciServiziGestionali().Contains(parties[1]))
                    {
                        continue;
                    }

                    var servizio = new CServizioGestionale();
                    servizio.codice_servizio = parties[1];
                    // DateTime.Parse throws on an unreadable date, and a line with fewer than 13
                    // fields throws on indexing; either exception leaves this method, while bad
                    // numbers just read as 0.
                    servizio.data_attivazione = DateTime.Parse(parties[2]);
                    servizio.anno_validita = LeggiCampoInt(parties[3]);
                    servizio.data_scadenza = DateTime.Parse(parties[4]);
                    servizio.attivo = (parties[5] == "1");
                    servizio.rivenditore = parties[6];
                    servizio.sospeso = (parties[7] == "1");
                    servizio.versione_minima = parties[8];
                    servizio.giorni_tolleranza = LeggiCampoInt(parties[9]);
                    servizio.contratto = (parties[10] == "1");
                    servizio.acconto = (parties[11] == "1");
                    servizio.saldo = (parties[12] == "1");

                    risposta.Add(servizio);
                }
            }

            return risposta;
        }

        /// <summary>
        /// Adds the same instance to every licence's servizi without checking whether the service
        /// is already there; with no licences it does nothing.
        /// </summary>
        public void AggiungiServizioNonCondominiale(CServizioNonCondominiale pServizio)
        {
            foreach (var licenzaGestionale in this.licenze_gestionali)
            {
                licenzaGestionale.servizi.Add(pServizio);
            }
        }

        /// <summary>
        /// Adds the condominium to each licence that has none with the same codice_fiscale; all
        /// licences that take it share the same instance, and a later duplicate is dropped in
        /// favour of the first.
        /// </summary>
        public void AggiungiCondominio(CCondominio pCondominio)
        {
            foreach (var licenzaGestionale in this.licenze_gestionali)
            {
                var verificaEsistenza = licenzaGestionale.condomini.FirstOrDefault(c => c.codice_fiscale == pCondominio.codice_fiscale);
                if (verificaEsistenza == null)
                {
                    licenzaGestionale.condomini.Add(pCondominio);
                }
            }
        }

        /// <summary>
        /// Looks the condominium up by codice_fiscale, so the service lands on the stored object
        /// rather than on pCondominio, and adds it unless that condominium already has a service
        /// with the same code. It returns at the first licence lacking the condominium;
        /// DaFormatoGestionale calls AggiungiCondominio just before, so each licence has it by
        /// then.
        /// </summary>
        public void AggiungiServizioCondominio(CCondominio pCondominio, CServizioCondominio pServizio)
        {
            foreach (var licenzaGestionale in this.licenze_gestionali)
            {
                var verificaCondominio = licenzaGestionale.condomini.FirstOrDefault(c => c.codice_fiscale == pCondominio.codice_fiscale);
                if (verificaCondominio == null)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    return;
                }

                var verificaServizio = verificaCondominio.servizi_condomini.FirstOrDefault(s => s.codice_servizio == pServizio.codice_servizio);
                if (verificaServizio == null)
                {
                    // Back-reference that CServizioCondominio.ConvertiInTracciatoVecchio uses to
                    // write codice_fiscale and name.
                    pServizio.condominio = verificaCondominio;

                    verificaCondominio.servizi_condomini.Add(pServizio);
                }
            }
        }

        /// <summary>
        /// Aggiunge i dati aggiuntivi al servizio del condominio; chiama Debugger.Break in caso di problemi
        /// </summary>
        public void AggiungiDatiAggiuntivi(CCondominio pCondominio, CServizioCondominio pServizio, CDatiAggiuntiviBase pDatiAggiuntivi)
        {
            // Uses the same lookups as AggiungiServizioCondominio; the data is stored as JSON text
            // on the stored service with that code, which may be a different object from
            // pServizio, and ConversioneTracciatoPosizionalePerGartevia reads it back.
            foreach (var licenzaGestionale in this.licenze_gestionali)
            {
                var verificaCondominio = licenzaGestionale.condomini.FirstOrDefault(c => c.codice_fiscale == pCondominio.codice_fiscale);
                if (verificaCondominio == null)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    return;
                }

                var verificaServizio = verificaCondominio.servizi_condomini.FirstOrDefault(s => s.codice_servizio == pServizio.codice_servizio);
                if (verificaServizio == null)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    return;
                }

                // Null data stores an empty string and returns without visiting the later
                // licences.
                if (pDatiAggiuntivi == null)
                {
                    if (Debugger.IsAttached) Debugger.Break();

                    verificaServizio.dati_aggiuntivi = "";
                    return;
                }
                else
                {
                    verificaServizio.dati_aggiuntivi = JsonConvert.SerializeObject(pDatiAggiuntivi);
                }
            }
        }

        /// <summary>
        /// Da tracciato semplificato
        /// </summary>
        public static CDatiLicenzeServizi DaFormatoGestionale(string testo)
        {
            var risposta = new CDatiLicenzeServizi();

            var righe = testo.Split(new[] { _terminatore }, StringSplitOptions.RemoveEmptyEntries);
            int idx = 0;

            // Licences are parsed first so the Aggiungi calls below have targets; without a GECO
            // or CAR 02 line only the 01 fields survive and every other 02, 03 and 04 line is
            // dropped.
            risposta.licenze_gestionali = OttieniServiziGestionali(testo);

            // State carried across lines: each 04 line applies to the condominium and service of
            // the most recent 03 line, so a 04 line must follow its 03.
            CCondominio condominioCorrente = null;
            CServizioCondominio servizioCondominioCorrente = null;

            idx = 0;
            foreach (var rigaCorrente in righe)
            {
                idx++;

                if (rigaCorrente == null)
                {
                    continue;
                }

                var parties = rigaCorrente.Split(new[] { _separatore }, StringSplitOptions.None);
                if (parties == null)
                {
                    continue;
                }
                // Unknown tags match no case, and the line is skipped.
                switch (parties[0])
                {
                    case "00":
                        continue;
                    case "01":
                        risposta.codice_risposta = LeggiCampoInt(parties[1]);
                        // Any other response code stops reading this line and leaves
                        // ragione_sociale, situazione_contabile and id_societa at their defaults.
                        if (risposta.codice_risposta != 1)
                        {
                            continue;
                        }
                        risposta.ragione_sociale = parties[2];
                        risposta.situazione_contabile = LeggiCampoInt(parties[3]);
                        risposta.id_societa = LeggiCampoInt(parties[4]);
                        continue;
                    case "02":
                        // Escludo gestionali cliente
                        if (GetCodiciServiziGestionali().Contains(parties[1]))
                        {
                            continue;
                        }
                        var servizio = new CServizioNonCondominiale();
                        servizio.codice_servizio = parties[1];
                        servizio.data_attivazione = DateTime.Parse(parties[2]);
                        servizio.anno_validita = LeggiCampoInt(parties[3]);
                        servizio.data_scadenza = DateTime.Parse(parties[4]);
                        servizio.attivo = (parties[5] == "1");
                        servizio.rivenditore = parties[6];
                        servizio.sospeso = (parties[7] == "1");
                        servizio.versione_minima = parties[8];
                        servizio.giorni_tolleranza = LeggiCampoInt(parties[9]);
                        servizio.contratto = (parties[10] == "1");
                        servizio.acconto = (parties[11] == "1");
                        servizio.saldo = (parties[12] == "1");

                        risposta.AggiungiServizioNonCondominiale(servizio);

                        continue;
                    case "03":
                        // Condo: 03|codice fiscale|nome condominio|CS|2022-05-03 23:59:59.000000|1|2025-05-03|1|1
                        var condominio = new CCondominio { condominio_id = "", codice_fiscale = parties[1], nome_condominio = parties[2] };
                        condominioCorrente = condominio;
                        // If a condominium with this codice_fiscale is already stored, this object
                        // is not added, but the service below still reaches the stored one through
                        // the codice_fiscale lookup.
                        risposta.AggiungiCondominio(condominio);

                        var servcond = new CServizioCondominio();
                        servcond.codice_servizio = parties[3];
                        servcond.data_attivazione = DateTime.Parse(parties[4]);
                        servcond.anno_validita = LeggiCampoInt(parties[5]);
                        servcond.data_scadenza = DateTime.Parse(parties[6]);
                        servcond.attivo = (parties[7] == "1");
                        servcond.fattura_a_condominio = (parties[8] == "1");

                        servizioCondominioCorrente = servcond;
                        risposta.AggiungiServizioCondominio(condominio, servcond);
                        continue;
                    case "04":
                        // 04|0|0|0|0|0

                        CDatiAggiuntiviBase datiAggiuntiviCondo = null;

                        // The field count picks the type: 04|5 has 2 parts and gives numero_utenti
                        // 5; 04|1|0|7 has 4 parts and gives a fiscal record; 3 parts match
                        // neither, so null is passed and an empty string is stored.
                        if (parties.Length == 2)
                        {
                            datiAggiuntiviCondo = new CDatiAggiuntiviGecoOnline()
                            {
                                numero_utenti = LeggiCampoInt(parties[1])
                            };
                        }
                        else if (parties.Length >= 4)
                        {
                            datiAggiuntiviCondo = new CDatiAggiuntiviFiscali()
                            {
                                generazione_file = (parties[1] == "1"),
                                invio_file = (parties[2] == "1"),
                                anno_fiscale = LeggiCampoInt(parties[3])
                            };
                        }
                        else
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                        }

                        risposta.AggiungiDatiAggiuntivi(condominioCorrente, servizioCondominioCorrente, datiAggiuntiviCondo);

                        continue;
                }
            }

            return risposta;
        }
    }
}
