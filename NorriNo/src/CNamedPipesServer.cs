using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using DalriNixCommon;
using H.Formatters;
using H.Pipes;
using H.Pipes.Args;
using MessaggiTrayGeco;
using Newtonsoft.Json;
using NorriNo.ClassiEventi;

namespace NorriNo
{
    /// <summary>
    ///   Named pipe in modalità "Server" (the launcher's end): any number of CNamedPipesClient connect to it. It answers
    ///   their Hello itself (OnClientConnecting decides whether a client is accepted), knows every client by the PID of
    ///   its process and passes every other message to OnMessaggioRicevuto; replies and notices go out by PID.
    /// </summary>
    public class CNamedPipesServer : IDisposable
    {
        private readonly string _nomePipe;
        private PipeServer<CMessaggioNamedPipesBase> _server;
        private readonly ConcurrentDictionary<PipeConnection<CMessaggioNamedPipesBase>, CDatiClient> _client = new ConcurrentDictionary<PipeConnection<CMessaggioNamedPipesBase>, CDatiClient>();

        /// <summary>Requests not answered yet: request Id -> connection that sent it, so that a reply goes back to that
        /// connection even when one process holds more than one client.</summary>
        private readonly ConcurrentDictionary<Guid, PipeConnection<CMessaggioNamedPipesBase>> _richiesteInAttesa = new ConcurrentDictionary<Guid, PipeConnection<CMessaggioNamedPipesBase>>();
        private DateTime? _avviatoIl;
        private long _ricevuti, _inviati;

        /// <summary>A client's Hello was accepted.</summary>
        public event Action<CDatiClient> OnClientConnesso;
        /// <summary>An accepted client went away.</summary>
        public event Action<CDatiClient> OnClientDisconnesso;
        /// <summary>A message other than Hello arrived; it runs on the connection's reading thread.</summary>
        public event Action<CMessaggioNamedPipesBase, CDatiClient> OnMessaggioRicevuto;
        /// <summary>An exception was caught; the second argument says where (pipe or client).</summary>
        public event Action<CDatiEccezione, string> OnVerificataEccezione;
        /// <summary>Asked for every Hello: a result that is not OK refuses the client with its text.</summary>
        public event Func<CDatiClient, CEsitoOperazione> OnClientConnecting;
        public event Action<string> OnLogEvent;

        public CNamedPipesServer(string pPipeName)
        {
            _nomePipe = pPipeName;
        }

        public string GetPipeName() => _nomePipe;

        /// <summary>True when a server (of this or another process) already answers on the pipe name.</summary>
        public bool IsNamedPipeOpen()
        {
            try
            {
                using (var sonda = new NamedPipeClientStream(".", _nomePipe)) sonda.Connect(300);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public CEsitoOperazione AvviaServer()
        {
            try
            {
                if (_server?.IsStarted == true)
                    return CEsitoOperazione.CreaEsitoErrore($"Server named pipes '{_nomePipe}' già avviato", TipoErroreEnum.NO);

                _server = new PipeServer<CMessaggioNamedPipesBase>(_nomePipe, new NewtonsoftJsonFormatter());
                _server.ClientConnected += _server_ClientConnected;
                _server.ClientDisconnected += _server_ClientDisconnected;
                _server.MessageReceived += _server_MessageReceived;
                _server.ExceptionOccurred += (s, e) => SegnalaEccezione(e.Exception, "Server named pipes", _nomePipe);
                _server.StartAsync().GetAwaiter().GetResult();
                _avviatoIl = DateTime.Now;
                Logga($"Server named pipes '{_nomePipe}' avviato");
                return CEsitoOperazione.CreaEsitoOK(null);
            }
            catch (Exception ex)
            {
                return CEsitoOperazione.CreaEsitoErrore($"Impossibile avviare il server named pipes '{_nomePipe}': {ex.Message}", TipoErroreEnum.NO);
            }
        }

        /// <summary>Closes the pipe and every client's connection.</summary>
        public void Dispose()
        {
            _server?.StopAsync().GetAwaiter().GetResult();
            _avviatoIl = null;
        }

        /// <summary>
        ///   Sends a message to the client process pPid. A reply (RispondeAId set) goes to the connection that sent the
        ///   request; any other message to every connection of that process. Throws when no client has that PID.
        /// </summary>
        public void InviaMessaggioAClient(int pPid, CMessaggioNamedPipesBase pMessaggio)
        {
            var destinatari = new List<PipeConnection<CMessaggioNamedPipesBase>>();
            if (pMessaggio.RispondeAId != Guid.Empty && _richiesteInAttesa.TryRemove(pMessaggio.RispondeAId, out var richiedente)
                && richiedente.IsConnected && _client.TryGetValue(richiedente, out var datiRichiedente) && datiRichiedente.Pid == pPid)
                destinatari.Add(richiedente);
            else
                destinatari.AddRange(_client.Where(c => c.Value.Pid == pPid && c.Key.IsConnected).Select(c => c.Key));

            if (destinatari.Count == 0)
                throw new InvalidOperationException($"Nessun client con PID {pPid} connesso al server named pipes '{_nomePipe}'");

            foreach (var connessione in destinatari)
                Scrivi(connessione, pMessaggio);
        }

        /// <summary>PIDs of the processes whose clients are connected and accepted.</summary>
        public List<int> GetIdClientConnessi() =>
            _client.Where(c => c.Value.Connesso && c.Key.IsConnected).Select(c => c.Value.Pid).Distinct().ToList();

        public bool CheckIfClientIsConnected(int pPid) => GetIdClientConnessi().Contains(pPid);

        public string GetDiagnosticStatus()
        {
            var testo = new StringBuilder();
            testo.AppendLine($"Server named pipes '{_nomePipe}': " + (_avviatoIl.HasValue ? $"avviato il {_avviatoIl:dd/MM/yyyy HH:mm:ss}" : "non avviato"));
            testo.AppendLine($"Messaggi ricevuti: {Interlocked.Read(ref _ricevuti)}, inviati: {Interlocked.Read(ref _inviati)}, richieste senza risposta: {_richiesteInAttesa.Count}");
            var connessi = _client.Where(c => c.Key.IsConnected).OrderBy(c => c.Key.Id).ToList();
            testo.AppendLine($"Client connessi: {connessi.Count}");
            foreach (var c in connessi)
                testo.AppendLine($" - {c.Value}, dal {c.Value.DataConnessione:dd/MM/yyyy HH:mm:ss}" + (c.Value.Connesso ? "" : " (senza Hello)"));
            return testo.ToString();
        }

        private void _server_ClientConnected(object sender, ConnectionEventArgs<CMessaggioNamedPipesBase> e)
        {
            var dati = NuoviDatiClient(e.Connection);
            _client[e.Connection] = dati;
            Logga($"Connessione aperta: {dati}");
        }

        private void _server_ClientDisconnected(object sender, ConnectionEventArgs<CMessaggioNamedPipesBase> e)
        {
            foreach (var richiesta in _richiesteInAttesa.Where(r => r.Value == e.Connection).ToList())
                _richiesteInAttesa.TryRemove(richiesta.Key, out _);
            if (!_client.TryRemove(e.Connection, out var dati)) return;
            Logga($"Connessione chiusa: {dati}");
            if (dati.Connesso)
                Esegui(() => OnClientDisconnesso?.Invoke(dati), "Disconnessione del client", dati);
        }

        private void _server_MessageReceived(object sender, ConnectionMessageEventArgs<CMessaggioNamedPipesBase> e)
        {
            var messaggio = e.Message;
            if (messaggio == null) return;
            Interlocked.Increment(ref _ricevuti);
            var dati = _client.GetOrAdd(e.Connection, NuoviDatiClient);

            if (messaggio.Action == TipoMessaggioEnum.Hello)
            {
                Esegui(() => RispondiHello(e.Connection, dati, messaggio), "Risposta al messaggio di Hello", dati);
                return;
            }
            if (messaggio.RispondeAId == Guid.Empty && messaggio.Action != TipoMessaggioEnum.Ok)
                _richiesteInAttesa[messaggio.Id] = e.Connection;
            Esegui(() => OnMessaggioRicevuto?.Invoke(messaggio, dati), $"Elaborazione del messaggio {messaggio}", dati);
        }

        /// <summary>Hello carries the client's id in Dati; the reply (a CMessaggioRispostaHello, also as JSON in Dati) accepts or refuses it.</summary>
        private void RispondiHello(PipeConnection<CMessaggioNamedPipesBase> pConnessione, CDatiClient pDati, CMessaggioNamedPipesBase pHello)
        {
            if (Guid.TryParse(pHello.Dati, out var idClient))
                pDati.IdClient = idClient;

            CEsitoOperazione esito = OnClientConnecting?.Invoke(pDati) ?? CEsitoOperazione.CreaEsitoOK(null);
            var risposta = new CMessaggioRispostaHello { RispondeAId = pHello.Id, Errore = !esito.IsOk, MessaggioErrore = esito.IsOk ? "" : esito.descrizione };
            risposta.Dati = JsonConvert.SerializeObject(risposta);
            Scrivi(pConnessione, risposta);

            if (!esito.IsOk)
            {
                Logga($"Client rifiutato: {pDati} ({esito.descrizione})");
                pConnessione.DisconnectAsync();
                return;
            }
            bool primoHello = !pDati.Connesso;
            pDati.Connesso = true;
            Logga($"Client connesso: {pDati}");
            if (primoHello)
                OnClientConnesso?.Invoke(pDati);
        }

        private void Scrivi(PipeConnection<CMessaggioNamedPipesBase> pConnessione, CMessaggioNamedPipesBase pMessaggio)
        {
            var scrittura = pConnessione.WriteAsync(pMessaggio);
            if (Task.WhenAny(scrittura, Task.Delay(TimeSpan.FromSeconds(10))).GetAwaiter().GetResult() != scrittura)
                throw new TimeoutException($"Timeout nell'invio del messaggio {pMessaggio} sulla connessione {pConnessione.Name}");
            scrittura.GetAwaiter().GetResult();
            Interlocked.Increment(ref _inviati);
        }

        private static CDatiClient NuoviDatiClient(PipeConnection<CMessaggioNamedPipesBase> pConnessione)
        {
            string nomeProcesso;
            try { nomeProcesso = Process.GetProcessById(pConnessione.ProcessId).ProcessName; }
            catch { nomeProcesso = "processo non trovato"; }
            return new CDatiClient { Pid = pConnessione.ProcessId, NomeProcesso = nomeProcesso, NomeConnessione = pConnessione.Name };
        }

        private void Esegui(Action pAzione, string pContesto, CDatiClient pDati)
        {
            try { pAzione(); }
            catch (Exception ex) { SegnalaEccezione(ex, pContesto, pDati.ToString()); }
        }

        private void SegnalaEccezione(Exception pEccezione, string pContesto, string pOrigine)
        {
            Logga($"Eccezione ({pContesto}, {pOrigine}): {pEccezione}");
            try { OnVerificataEccezione?.Invoke(new CDatiEccezione { Messaggio = pEccezione.Message, Contesto = pContesto, Exception = pEccezione }, pOrigine); }
            catch { }
        }

        private void Logga(string pTesto)
        {
            try { OnLogEvent?.Invoke(pTesto); }
            catch { }
        }
    }
}
