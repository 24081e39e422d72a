// Stand-in for a management program ("gestionale") that talks to the launcher over NorriNo, and NorriNo's example:
// it connects to the launcher's pipe, sends one request given on its command line, prints the reply, then prints
// whatever the launcher sends it until it is stopped (Ctrl+C).
using DalriNixCommon;
using MessaggiTrayGeco;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorriNo;

namespace GestionaleStandIn
{
    /// <summary>Any reply: the envelope's fields plus every field of the typed reply, kept as they came.</summary>
    public class CRispostaGrezza : CMessaggioNamedPipesBase
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Campi { get; set; } = new Dictionary<string, JToken>();
    }

    public static class Program
    {
        private const string Uso =
            "Uso: GestionaleStandIn --marchio DalriNixLab|Gartevia [--links] [--pipe NOME] [--utente CODICE] [--password PWD]\n" +
            "                         [--ambiente-test] [--attesa SECONDI] [--una-volta] [AZIONE [JSON]]\n" +
            "     GestionaleStandIn --elenco\n" +
            "AZIONE: un membro di TipoMessaggioEnum (es. Test, RichiestaLicenza, RichiestaDurc); JSON: i campi della richiesta,\n" +
            "es. RichiestaDurc \"{\\\"applicativo\\\":\\\"G\\\",\\\"cod_fiscale\\\":[\\\"80012345678\\\"]}\".";

        public static int Main(string[] args)
        {
            try { return EseguiAsync(args).GetAwaiter().GetResult(); }
            catch (Exception ex) { Console.Error.WriteLine(ex.Message); return 2; }
        }

        private static async Task<int> EseguiAsync(string[] args)
        {
            var opzioni = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var posizionali = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--")) { posizionali.Add(args[i]); continue; }
                string nome = args[i].Substring(2);
                bool conValore = nome is "marchio" or "pipe" or "utente" or "password" or "attesa";
                opzioni[nome] = conValore && i + 1 < args.Length ? args[++i] : "";
            }
            if (opzioni.ContainsKey("elenco")) { StampaElenco(); return 0; }
            if (!opzioni.TryGetValue("pipe", out string nomePipe) && !opzioni.TryGetValue("marchio", out _)) { Console.Error.WriteLine(Uso); return 1; }
            nomePipe ??= Utils.GetPipeName(Canale(opzioni["marchio"], opzioni.ContainsKey("links")));
            int attesa = opzioni.TryGetValue("attesa", out string s) ? int.Parse(s) : 30;

            var fine = new TaskCompletionSource<bool>();
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; fine.TrySetResult(true); };
            var client = new CNamedPipesClient(nomePipe, Guid.NewGuid());
            client.OnRicezioneMessaggio += m => Console.WriteLine($"[ricevuto] {m}\n{Formatta(m.Dati)}");
            CEsitoOperazione connessione = await client.Connetti();
            if (!connessione.IsOk) { Console.Error.WriteLine($"Connessione a '{nomePipe}' non riuscita: {connessione.descrizione}"); return 1; }
            Console.WriteLine($"Connesso a '{nomePipe}' (PID {System.Diagnostics.Process.GetCurrentProcess().Id})");

            if (posizionali.Count > 0)
            {
                var richiesta = CreaRichiesta(posizionali[0], posizionali.Count > 1 ? posizionali[1] : null);
                if (opzioni.TryGetValue("utente", out string utente)) richiesta.Utente = utente;
                if (opzioni.TryGetValue("password", out string password)) richiesta.Password = password;
                if (opzioni.ContainsKey("ambiente-test")) richiesta.UsaAmbienteTest = true;
                Console.WriteLine($"[inviato] {richiesta}");
                var invio = client.InviaMessaggioEAttendiRisposta<CRispostaGrezza>(richiesta, attesa);
                if (await Task.WhenAny(invio, fine.Task) != invio) { await client.Disconnetti(); return 0; }
                var esito = invio.Result;
                Console.WriteLine($"[risposta] {(esito.IsOk ? "OK" : "ERRORE " + esito.descrizione)}");
                if (esito.GetdatoAggiuntivoTipizzato() is CRispostaGrezza risposta)
                    Console.WriteLine(JsonConvert.SerializeObject(risposta, Formatting.Indented));
                if (opzioni.ContainsKey("una-volta")) { await client.Disconnetti(); return esito.IsOk ? 0 : 3; }
            }

            Console.WriteLine("In ascolto dei messaggi del launcher (Ctrl+C per uscire)");
            await fine.Task;
            await client.Disconnetti();
            return 0;
        }

        private static Utils.CanaliComunicazione Canale(string pMarchio, bool pLinks) => pMarchio.ToLowerInvariant() switch
        {
            "gartevia" => pLinks ? Utils.CanaliComunicazione.NPLauncherServerLinks_Gartevia : Utils.CanaliComunicazione.NPLauncherServer_Gartevia,
            "dalrinixlab" or "tmaxlab" => pLinks ? Utils.CanaliComunicazione.NPLauncherServerLinks_Tmaxlab : Utils.CanaliComunicazione.NPLauncherServer_Tmaxlab,
            _ => throw new ArgumentException($"Marchio '{pMarchio}' sconosciuto: DalriNixLab o Gartevia"),
        };

        /// <summary>The contract's class for the action (the one whose constructor sets it), filled from the JSON.</summary>
        private static CMessaggioNamedPipesBase CreaRichiesta(string pAzione, string pJson)
        {
            if (!Enum.TryParse(pAzione, true, out TipoMessaggioEnum azione))
                throw new ArgumentException($"Azione '{pAzione}' sconosciuta (--elenco le mostra)");
            var tipo = ClassiRichiesta().FirstOrDefault(c => c.Azione == azione).Tipo ?? typeof(CMessaggioNamedPipesBase);
            var richiesta = (CMessaggioNamedPipesBase)Activator.CreateInstance(tipo);
            if (!string.IsNullOrEmpty(pJson)) JsonConvert.PopulateObject(pJson, richiesta);
            richiesta.Action = azione;
            return richiesta;
        }

        private static IEnumerable<(TipoMessaggioEnum Azione, Type Tipo)> ClassiRichiesta() =>
            typeof(CMessaggioNamedPipesBase).Assembly.GetTypes()
                .Where(t => typeof(CMessaggioNamedPipesBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (Azione: ((CMessaggioNamedPipesBase)Activator.CreateInstance(t)).Action, Tipo: t))
                .Where(c => c.Azione != TipoMessaggioEnum.NonDefinito && c.Tipo != typeof(CMessaggioRispostaHello));

        private static void StampaElenco()
        {
            var classi = ClassiRichiesta().ToDictionary(c => c.Azione, c => c.Tipo);
            foreach (TipoMessaggioEnum azione in Enum.GetValues(typeof(TipoMessaggioEnum)))
            {
                if (!classi.TryGetValue(azione, out var tipo)) { Console.WriteLine(azione); continue; }
                var campi = tipo.GetProperties().Where(p => p.DeclaringType != typeof(CMessaggioNamedPipesBase)).Select(p => $"{p.Name}: {p.PropertyType.Name}");
                Console.WriteLine($"{azione} ({tipo.FullName}) {string.Join(", ", campi)}");
            }
        }

        private static string Formatta(string pDati)
        {
            try { return JToken.Parse(pDati ?? "").ToString(Formatting.Indented); }
            catch { return pDati; }
        }
    }
}
