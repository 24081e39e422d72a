/*
 * Holds an in-memory list of administrator records, each with a tax code, a name, a licence code
 * and the condominiums it manages, which other code reads through the public static field. Each
 * initializer empties the shared list and refills it, so the one that ran last decides its
 * contents. Until either runs, the list is empty.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.pago_pa
{
    public static class CPagoPA_AuthKeys
    {
        /// <summary>
        /// Created empty when the type loads; only the two initializers below fill it.
        /// </summary>
        public static List<CCAmministratorePagoPA_Test> datiTest = new List<CCAmministratorePagoPA_Test>();

        public class CCAmministratorePagoPA_Test
        {
            public string cf { get; set; }
            public string nominativo { get; set; }
            public string codice_licenza { get; set; }
            /// <summary>
            /// Defaults to an empty list, so a record built without condominiums still has a
            /// non-null collection.
            /// </summary>
            public List<CCondominioPagoPA_Test> condomini { get; set; } = new List<CCondominioPagoPA_Test>();
        }

        public class CCondominioPagoPA_Test
        {
            public string nome { get; set; }
            public string codice_fiscale { get; set; }
        }

        public static void Inizializza()
        {
            // Clearing first means repeated calls leave exactly one administrator instead of
            // piling up duplicates.
            datiTest.Clear();

            datiTest.Add(new CCAmministratorePagoPA_Test
            {
                cf = "00000000000",
                codice_licenza = "<LICENSE_KEY_PRODUCTION_TEST>",
                nominativo = "Example Software srl",
                condomini = new List<CCondominioPagoPA_Test>()
                {
                    new CCondominioPagoPA_Test {
                        nome = "Example Software Srl",
                        codice_fiscale = "00000000000"
                    }
                }
            });
        }

        public static void InizializzaStaging()
        {
            // Same reset as the other initializer. Afterwards the list holds two administrators,
            // and the second one manages two condominiums.
            datiTest.Clear();

            datiTest.Add(new CCAmministratorePagoPA_Test
            {
                cf = "BNCLCU80A01A000X",
                codice_licenza = "<LICENSE_KEY_STAGING_1>",
                nominativo = "Bianchi Luca",
                condomini = new System.Collections.Generic.List<CCondominioPagoPA_Test>()
                {
                    new CCondominioPagoPA_Test {
                        nome = "DEMO UNO-ALFA",
                        codice_fiscale = "12345678901"
                    }
                }
            });
            
            datiTest.Add(new CCAmministratorePagoPA_Test
            {
                cf = "NRIGLI70A41A000Y",
                codice_licenza = "<LICENSE_KEY_STAGING_2>",
                nominativo = "Neri Giulia",
                condomini = new System.Collections.Generic.List<CCondominioPagoPA_Test>()
                {
                    new CCondominioPagoPA_Test {
                        nome = "DEMO DUE-BETA",
                        codice_fiscale = "12345678902"
                    },
                    new CCondominioPagoPA_Test {
                        nome = "DEMO DUE-GAMMA",
                        codice_fiscale = "12345678903"
                    }
                }
            });
        }
    }
}
