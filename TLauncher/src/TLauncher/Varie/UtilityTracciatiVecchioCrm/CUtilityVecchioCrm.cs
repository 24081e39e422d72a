/*
 * Handles the pipe-delimited format used with the older CRM. It builds the reply to a privacy-data
 * upload and parses a privacy file into request objects. In that file, each "010" row starts a new
 * record and each "020" row adds another person to the most recent record. Parsing errors come
 * back as error results rather than exceptions.
 */
using TLauncher.API;
using System;
using System.Collections.Generic;
using TLauncher.Varie;
using TLauncher;
using TLauncher.API.moduli.crm;
using TLauncher.API.moduli.crm.richieste;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using System.IO;

namespace TLauncher.Varie.UtilityTracciatiVecchioCrm
{
    static class CUtilityVecchioCrm
    {
        /// <summary>
        /// The terminator is LF followed by CR, not the Windows CR LF order.
        /// </summary>
        public static readonly string A_CAPO_CRM = "\n\r";

        /// <summary>
        /// Costruisce la risposta verso il CRM principale
        /// </summary>
        public static string CostruisciRispostaUploadDatiPrivacy(codici_errori_crm_tmaxlab pErrore, string pMessaggioErrore = "")
        {
            // For example, error code 3 with message "x" gives "00|pri", the terminator, "01|3|x"
            // and the terminator again. The enum is written as its integer value.
            return "00|pri" + A_CAPO_CRM + $"01|{(int)pErrore}|{pMessaggioErrore}" + A_CAPO_CRM;
        }

        public static CResult<List<CInviaDatiPrivacyRequest_Gartevia>> ConvertiFilePrivacy(string pPercorsoFile)
        {
            try
            {
                List<CInviaDatiPrivacyRequest_Gartevia> risultato = new();
                // Lines are split on the platform newline and empty lines are dropped, so an empty
                // file yields a successful empty list.
                string[] righe = File.ReadAllText(pPercorsoFile).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                int numeroRiga = 0;
                CInviaDatiPrivacyRequest_Gartevia privacy = null;

                foreach (var item in righe)
                {
                    numeroRiga++;
                    string[] campi = item.Split('|');
                    // A line with no '|' at all makes the whole file fail.
                    if (campi.Length <= 1)
                        return new CErrorResult<List<CInviaDatiPrivacyRequest_Gartevia>>("Errore nel parsing del file: " + pPercorsoFile);

                    // Requiring "010" first guarantees that a record exists before any "020" row
                    // tries to attach to it.
                    if (numeroRiga == 1 && campi[0] != "010")
                        return new CErrorResult<List<CInviaDatiPrivacyRequest_Gartevia>>("Errore nel parsing del file: " + pPercorsoFile + " la prima riga non inizia per '010'");

                    switch (campi[0])
                    {
                        case "010":
                            // A 010 row must have exactly 28 fields (indices 0 to 27). Only field
                            // 9 and fields 15 to 27 are read.
                            if (campi.Length != 28) return new CErrorResult<List<CInviaDatiPrivacyRequest_Gartevia>>($"Errore nel parsing del file: {pPercorsoFile} la riga {numeroRiga} di tipo 010 non ha 28 campi");

                            privacy = new();
                            privacy.codice_fiscale_condominio = campi[9];

                            privacy.responsabile_trattamento = new();
                            privacy.responsabile_trattamento.titolo = campi[15];
                            privacy.responsabile_trattamento.nominativo = campi[16];
                            privacy.responsabile_trattamento.presso = campi[17];
                            privacy.responsabile_trattamento.indirizzo = campi[18];
                            privacy.responsabile_trattamento.cap = campi[19];
                            privacy.responsabile_trattamento.comune = campi[20];
                            privacy.responsabile_trattamento.provincia = campi[21];
                            privacy.responsabile_trattamento.codice_fiscale = campi[22];
                            privacy.responsabile_trattamento.piva = campi[23];
                            privacy.responsabile_trattamento.email = campi[24];
                            privacy.responsabile_trattamento.tel = campi[25];
                            privacy.responsabile_trattamento.cell = campi[26];
                            privacy.responsabile_trattamento.fax = campi[27];

                            // The record is added to the list at once. Later 020 rows change that
                            // same object through the privacy reference.
                            risultato.Add(privacy);

                            break;
                        case "020":
                            if (campi.Length != 5) return new CErrorResult<List<CInviaDatiPrivacyRequest_Gartevia>>($"Errore nel parsing del file: {pPercorsoFile} la riga {numeroRiga} di tipo 020 non ha 5 campi");

                            CAltroResponsabile ar = new CAltroResponsabile();
                            ar.nominativo = campi[1];
                            ar.ruolo = campi[2];
                            ar.note = campi[3];
                            // A non-numeric order value throws here, and the outer catch turns it
                            // into a generic error result.
                            ar.ordine = int.Parse(campi[4]);
                            // The list of other people is created on the first 020 row for each
                            // record.
                            if (privacy.altri_incaricati == null) privacy.altri_incaricati = new();
                            privacy.altri_incaricati.Add(ar);

                            break;

                    }
                }

                // Rows with any code other than 010 or 020 are skipped without error.
                return new CSuccessResult<List<CInviaDatiPrivacyRequest_Gartevia>>(risultato);
            }
            catch (Exception ex)
            {
                // The error text includes the calling function's name and the full exception.
                return new CErrorResult<List<CInviaDatiPrivacyRequest_Gartevia>>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'");
            }
        }

    }
}
