using H.Pipes;
using H.Pipes.Args;
using MessaggiTrayGeco;
using System;
using System.Reflection;
using System.Threading.Tasks;
using DalriNixCommon;
using H.Formatters;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Threading;

namespace NorriNo
{
    /// <summary>
    ///   Classe che permette di usare un Named Pipe in modalità "Client" e quindi di comunicare con il "server"
    /// </summary>
    public class CNamedPipesClient
    {
        /// <summary>
        ///   Nome della Pipe (resta sempre uguale se si connette due volte, il canale si effettua sempre sullo stesso nome pipe)
        /// </summary>
        private string _nomePipe;

        /// <summary>
        ///  Id univoco del client, ogni istanza della classe client ha il suo ID
        /// </summary>
        private Guid _id;

        /// <summary>
        ///  Oggetto "Client Pipe" per comunicazione Named Pipes
        /// </summary>
        private PipeClient<CMessaggioNamedPipesBase> _client;

        /// <summary>
        ///  Se viene sollevata, segnala che il server NamePipe ha ricevuto un messaggio
        /// </summary>
        public event Action<CMessaggioNamedPipesBase> OnRicezioneMessaggio;

        /// <summary>
        /// Lista dei messaggi per i quali è stato chiesto una risposta attendendo il messaggio di risposta
        /// </summary>
        private ConcurrentDictionary<Guid, TaskCompletionSource<CMessaggioNamedPipesBase>> dictMessaggiRichiesteInSospeso = new ConcurrentDictionary<Guid, TaskCompletionSource<CMessaggioNamedPipesBase>>();

        /// <summary>
        ///  Contesto di sincronizzazione che ci permette di essere eseguiti all'interno del Thread Principale, sentinella!! necessario se si vuole modificare da thread esterni indipendenti una proprtietà della finestra principale WPF.
        /// </summary>
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;
        public CNamedPipesClient(string pPipeName, Guid pIdClient)
        {
            _client = null;

            //Salviamo il nome della pipe e l'ID del client in campi privati
            _nomePipe = pPipeName;
            _id = pIdClient;

            // This replaces the field initializer's value, so _syncContext is never null.
            _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        /// <summary>
        ///  Aggancia gli eventi del client
        /// </summary>
        private void AgganciaEventiClient()
        {
            // Removing each handler before adding it makes repeated calls safe for the same
            // _client: each handler stays attached once and never runs twice.
            _client.MessageReceived -= _client_MessageReceived;
            _client.MessageReceived += _client_MessageReceived;

            _client.Disconnected -= _client_Disconnected;
            _client.Disconnected += _client_Disconnected;

            _client.Connected -= _client_Connected;
            _client.Connected += _client_Connected;

            _client.ExceptionOccurred -= _client_ExceptionOccurred;
            _client.ExceptionOccurred += _client_ExceptionOccurred;
        }

        /// <summary>
        ///   Sgancia gli eventi del client (per la dispose del metodo)
        /// </summary>
        private void SganciaEventiClient()
        {
            _client.MessageReceived -= _client_MessageReceived;

            _client.Disconnected -= _client_Disconnected;

            _client.Connected -= _client_Connected;

            _client.ExceptionOccurred -= _client_ExceptionOccurred;
        }

        private void Logga(string pTesto)
        {
        }

        /// <summary>
        ///  Parttendo dall'id di un messaggio inviato dal client verso il server, aspetta la risposta da parte del server dello stesso messaggio ritornato in risposta, deserealizza il contentuto dei messaggi base come da specifica, ritorna un task con il risultato del messaggio
        /// </summary>
        /// <typeparam name="T">Classe a cui castare il risultato in .DATI</typeparam>
        /// <param name="pMessaggio"></param>
        /// <param name="pTimeoutInSecondi"></param>
        /// <returns></returns>
        public async Task<CEsitoOperazione<T>> InviaMessaggioEAttendiRisposta<T>(CMessaggioNamedPipesBase pMessaggio, int pTimeoutInSecondi = 30) where T : CMessaggioNamedPipesBase
        {
            try
            {
                // Crea il TaskCompletionSource per gestire la risposta
                var tcs = new TaskCompletionSource<CMessaggioNamedPipesBase>();
                // A second send with the same Id replaces the earlier entry, so only the newest
                // caller can receive the reply for that Id.
                dictMessaggiRichiesteInSospeso[pMessaggio.Id] = tcs;

                //Trasformiamo in Json il contentuto della prorpietà .Dati
                if (pMessaggio.Action != TipoMessaggioEnum.Hello)
                {
                    // For every action except Hello, Dati is overwritten with the JSON of the
                    // whole message, Dati included. The Hello message keeps its client id as plain
                    // text in Dati.
                    pMessaggio.Dati = Newtonsoft.Json.JsonConvert.SerializeObject(pMessaggio);
                }

                // Invia il messaggio
                var taskInvioMessaggio = _client.WriteAsync(pMessaggio);


                // Attendi il completamento o il timeout
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(1));
                // The write gets a fixed one second, whatever pTimeoutInSecondi says; the error
                // text still reports pTimeoutInSecondi, so a message of "Timeout di 30 secondi"
                // can come from a write that stopped after one second.
                var completedTask = await Task.WhenAny(taskInvioMessaggio, timeoutTask).ConfigureAwait(false);

                // On a timeout return the entry stays in dictMessaggiRichiesteInSospeso; a late
                // reply still removes it and completes a task that nobody awaits.
                if (completedTask != taskInvioMessaggio)
                    return CEsitoOperazione<T>.CreaEsitoErrore($"Timeout di {pTimeoutInSecondi} secondi. Messaggio: {pMessaggio}", TipoErroreEnum.NO);

                //Attendiamo la risposta a quello che abbiamo inviato (o il timeout se non arriva)
                var taskAttesaRisposta = tcs.Task;

                // The TaskCompletionSource is registered under pMessaggio.Id before the write, so
                // a reply that arrives before this await still finds its entry and completes the
                // task.
                completedTask = await Task.WhenAny(taskAttesaRisposta, Task.Delay(TimeSpan.FromSeconds(pTimeoutInSecondi))).ConfigureAwait(false);

                // The pending entry is removed only when a reply arrives, in ProcessMessage, never
                // on this timeout path.
                if (completedTask != taskAttesaRisposta)
                    return CEsitoOperazione<T>.CreaEsitoErrore($"Timeout di {pTimeoutInSecondi} secondi. Messaggio: {pMessaggio}", TipoErroreEnum.NO);

                //Se il task di completion è andato a buon fine, ritorniamo i risultati
                CMessaggioNamedPipesBase risposta = taskAttesaRisposta.Result;

                CEsitoOperazione<T> esito = new CEsitoOperazione<T>();

                // The reply's Dati is expected to hold the JSON of a T. If Dati is null or not
                // valid JSON, the exception is caught below and becomes an error result.
                T messaggioTipizzato = JsonConvert.DeserializeObject<T>(risposta.Dati);

                esito.datoAggiuntivo = messaggioTipizzato;

                // Error and MessaggioErrore are read from the outer reply, not from the
                // deserialized T. The typed payload is attached in both the OK and the error case.
                if (risposta.Errore)
                {
                    esito.esito = EsitoOperazioneEnum.Errore;
                    esito.descrizione = risposta.MessaggioErrore;
                }
                else
                {
                    esito.esito = EsitoOperazioneEnum.OK;
                }

                return esito;
            }
            catch (Exception ex)
            {
                return CEsitoOperazione<T>.CreaEsitoErrore($"Errore imprevisto in '{MethodBase.GetCurrentMethod()}' - '{ex}'", TipoErroreEnum.NO);
            }
        }

        public async Task<CEsitoOperazione> Connetti()
        {
            try
            {
                // A client that exists but is disconnected gets replaced by a new PipeClient here,
                // without its events being unhooked first.
                if (_client != null && _client.IsConnected)
                {
                    return CEsitoOperazione.CreaEsitoErrore("Client già connesso", TipoErroreEnum.NO);
                }
                // The server "." means the pipe is opened on the local machine only.
                _client = new PipeClient<CMessaggioNamedPipesBase>(_nomePipe, ".", formatter: new NewtonsoftJsonFormatter());

                AgganciaEventiClient();

                //Creiamo un task di prova di connessione
                var connectTask = _client.ConnectAsync();

                // Aspetta il completamento o il timeout
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(2));

                // The connection attempt gets two seconds. If it takes longer, the client stays
                // built and its events stay hooked, but an error is returned.
                var completedTask = await Task.WhenAny(connectTask, timeoutTask);

                if (completedTask == connectTask)
                {
                    //I connessi ad una pipe vanno comunicati con un messaggio di Hello, così da prendersi due id, uno del server e uno del client
                    //Inviamo il messaggio di "Hello", che rappresenta l'invio del proprio ID al server
                    CEsitoOperazione<CMessaggioRispostaHello> esitoInvioHello = await InviaMessaggioEAttendiRisposta<CMessaggioRispostaHello>(new CMessaggioNamedPipesBase() { Action = TipoMessaggioEnum.Hello, Dati = _id.ToString()}, 30);

                    if (!esitoInvioHello.IsOk)
                        return CEsitoOperazione.CreaEsitoErrore("Errore durante l'invio del messaggio di 'Hello', motivo: " + esitoInvioHello.descrizione, TipoErroreEnum.NO);

                    CMessaggioRispostaHello rispostaHello = esitoInvioHello.GetdatoAggiuntivoTipizzato();
                    // Checking the typed payload's own Errore flag catches a refusal even when the
                    // outer result is OK.
                    if (rispostaHello.Errore)
                        return CEsitoOperazione.CreaEsitoErrore("Impossibile connettersi con la tray app, motivo: " + rispostaHello.MessaggioErrore, TipoErroreEnum.NO);

                    return CEsitoOperazione.CreaEsitoOK(null);
                }
                else
                {
                    return CEsitoOperazione.CreaEsitoErrore("Impossibile connettersi con la tray app", TipoErroreEnum.NO);
                }
            }
            catch (Exception ex)
            {
                return CEsitoOperazione<CMessaggioNamedPipesBase>.CreaEsitoErrore($"Errore imprevisto in '{MethodBase.GetCurrentMethod()}' - '{ex}'", TipoErroreEnum.NO);
            }
            finally
            {
            }
        }

        public async Task<CEsitoOperazione> Disconnetti()
        {
            try
            {
                //Operazioni di dispose del client
                if (_client == null || !_client.IsConnected)
                {
                    return new CEsitoOperazione(EsitoOperazioneEnum.Avviso, TipoErroreEnum.NO, "Client già disconnesso");
                }
                // Events are unhooked only after the disconnect completes, so the Disconnected
                // handler still runs for this disconnect.
                await _client.DisconnectAsync();

                SganciaEventiClient();

                return CEsitoOperazione.CreaEsitoOK(null);
            }
            catch (Exception ex)
            {
                return CEsitoOperazione<CMessaggioNamedPipesBase>.CreaEsitoErrore($"Errore imprevisto in '{MethodBase.GetCurrentMethod()}' - '{ex}'", TipoErroreEnum.NO);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Evento che gestisce le eccezioni generate nel client
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void _client_ExceptionOccurred(object sender, ExceptionEventArgs args)
        {
            this.Logga($"Eccezione nel client: {args.Exception.Message}");
        }

        private void _client_Connected(object sender, ConnectionEventArgs<CMessaggioNamedPipesBase> e)
        {
            this.Logga("Connesso al server");
        }

        private void _client_Disconnected(object sender, ConnectionEventArgs<CMessaggioNamedPipesBase> e)
        {
            this.Logga("Disconnesso dal server");
        }

        /// <summary>
        /// Gestisce i messaggi ricevuti nel client
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void _client_MessageReceived(object sender, ConnectionMessageEventArgs<CMessaggioNamedPipesBase> args)
        {
            // MessageReceived fires on a pipe thread. Posting to the context captured at
            // construction makes replies and OnRicezioneMessaggio run on the creator's thread, for
            // example the WPF UI thread. With no context at construction, the default one queues
            // the work to the thread pool.
            _syncContext.Post(_ =>
            {
                ProcessMessage(args.Message);
            }, null);
        }

        private void ProcessMessage(CMessaggioNamedPipesBase message)
        {
            this.Logga("Messaggio ricevuto dal server: " + message?.ToString());


            //Verifica se il messaggio seve come risposta ad altri inputs
            Guid idMessaggioRispostoEArrivato = message.RispondeAId;

            //controllo se è un messaggio di risposta
            if (dictMessaggiRichiesteInSospeso.TryRemove(idMessaggioRispostoEArrivato, out var tcs))
            {
                // SetResult runs only once per entry, because TryRemove hands the entry to a
                // single caller.
                tcs.SetResult(message); //Ritorna il risultato alla chiamata che ha inviato precedentemente il messaggio, e quindi continua a farla eseguire il programma dopo esser rimasta in attesa, la chiamata inviata si aspetta una risposta quindi questo messaggio la aggancia e la fa continuare
                return;
            }
            else
            {
                //Continua con le operazioni del caso
                OnRicezioneMessaggio?.Invoke(message);
                return;
            }

        }
    }
}
