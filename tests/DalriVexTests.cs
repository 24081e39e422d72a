/*
 * Builds one sample licence record in memory and checks two things. First, the record survives a
 * round trip through both positional text writers and the one reader. Second, the expiry check
 * sorts a service into active, grace or expired by its tolerance. The sample nests a service, a
 * condominium and that condominium's service under a single licence, so the reader has to rebuild
 * the whole tree.
 */
using DalriNixCommon;
using DalriVex.risposte;
using Xunit;

namespace TLauncher.Tests
{
    public class DalriVexTests
    {
        /// <summary>
        /// Each call builds a fresh object graph, so the two conversions in the round-trip test
        /// never share objects. The condominium service points back at its own condominium, and its
        /// extra data is JSON text.
        /// </summary>
        static CDatiLicenzeServizi DatiDiEsempio()
        {
            var dati = new CDatiLicenzeServizi { codice_risposta = 1, ragione_sociale = "Studio Rossi", situazione_contabile = 2, id_societa = 7 };
            var licenza = new CServizioGestionale
            {
                codice_servizio = "GECO", data_attivazione = new DateTime(2024, 5, 2, 10, 30, 0), anno_validita = 1,
                data_scadenza = new DateTime(2025, 5, 2), attivo = true, rivenditore = "R1", giorni_tolleranza = 15, contratto = true,
            };
            licenza.servizi.Add(new CServizioNonCondominiale { codice_servizio = "VOIP", data_attivazione = new DateTime(2024, 1, 1), anno_validita = 1, data_scadenza = new DateTime(2025, 1, 1), attivo = true });
            var condominio = new CCondominio { codice_fiscale = "80012345678", nome_condominio = "Cond. Aurora" };
            condominio.servizi_condomini.Add(new CServizioCondominio
            {
                condominio = condominio, codice_servizio = "CU", data_attivazione = new DateTime(2024, 2, 1), anno_validita = 2024,
                data_scadenza = new DateTime(2025, 2, 1), attivo = true, fattura_a_condominio = true,
                dati_aggiuntivi = "{\"generazione_file\":true,\"invio_file\":false,\"anno_fiscale\":2024}",
            });
            licenza.condomini.Add(condominio);
            dati.licenze_gestionali.Add(licenza);
            return dati;
        }

        [Fact]
        public void LicenceDataWrittenToPositionalTextIsReadBack()
        {
            // The two writers share one reader: each text is parsed by the same
            // DaFormatoGestionale, so that method must accept both layouts.
            foreach (var testo in new[] { DatiDiEsempio().ConvertiInTracciatoVecchio(), DatiDiEsempio().ConversioneTracciatoPosizionalePerGartevia() })
            {
                var letto = CDatiLicenzeServizi.DaFormatoGestionale(testo);

                Assert.Equal("Studio Rossi", letto.ragione_sociale);
                Assert.Equal(7, letto.id_societa);
                var licenza = Assert.Single(letto.licenze_gestionali);
                Assert.Equal("GECO", licenza.codice_servizio);
                // The activation value has hours and minutes, so both layouts must keep the time
                // of day and not just the date.
                Assert.Equal(new DateTime(2024, 5, 2, 10, 30, 0), licenza.data_attivazione);
                Assert.Equal(15, licenza.giorni_tolleranza);
                Assert.Contains(licenza.servizi, s => s.codice_servizio == "VOIP");
                var condominio = Assert.Single(licenza.condomini);
                Assert.Equal("Cond. Aurora", condominio.nome_condominio);
                var servizio = Assert.Single(condominio.servizi_condomini);
                Assert.Equal("CU", servizio.codice_servizio);
                Assert.True(servizio.fattura_a_condominio);
                // The raw text of both layouts must contain this exact fragment.
                Assert.Contains("04|1|0|2024", testo);
            }
        }

        [Fact]
        public void ExpiryCheckTellsActiveGraceAndExpired()
        {
            // The tolerance is 10 days. An expiry 3 days ahead is active, 3 days ago is inside the
            // grace period, and 30 days ago is past it. Offsets of several days keep each case
            // well clear of the moment DateTime.Now is read.
            var servizio = new CServizioNonCondominiale { giorni_tolleranza = 10, data_scadenza = DateTime.Now.AddDays(3) };
            var attivo = servizio.VerificaScadenza();
            Assert.Equal(EsitoOperazioneEnum.nonSpecificato, attivo.esito);
            Assert.StartsWith("Il servizio è attivo", attivo.descrizione);

            servizio.data_scadenza = DateTime.Now.AddDays(-3);
            var inTolleranza = servizio.VerificaScadenza();
            Assert.Equal(EsitoOperazioneEnum.warning, inTolleranza.esito);
            Assert.Contains("tolleranza 10 giorni", inTolleranza.descrizione);

            servizio.data_scadenza = DateTime.Now.AddDays(-30);
            var scaduto = servizio.VerificaScadenza();
            Assert.Equal(EsitoOperazioneEnum.info, scaduto.esito);
            // The reported expiry is the due date plus the tolerance: 30 days ago plus 10 days
            // gives a date 20 days ago.
            Assert.StartsWith("Il servizio è scaduto il " + servizio.data_scadenza.AddDays(10).ToString("dd/MM/yyyy"), scaduto.descrizione);
        }
    }
}
