/*
 * Exercises a named-pipe server and client end to end in one process. A CNamedPipesServer on a
 * unique pipe name answers every typed request with a reply tied to it by RispondeAId. A
 * CNamedPipesClient connects and gets that reply through InviaMessaggioEAttendiRisposta, then
 * receives a message the server sends unasked through OnRicezioneMessaggio. TaskCompletionSources
 * bridge the events to the test, and Attendi bounds each wait at 10 seconds.
 */
using DalriNixCommon;
using MessaggiTrayGeco;
using MessaggiTrayGeco.ClassiDati;
using Newtonsoft.Json;
using NorriNo;
using NorriNo.ClassiEventi;
using Xunit;

namespace TLauncher.Tests
{
    public class NorriNoTests
    {
        [Fact]
        public async Task ClientGetsReplyToItsRequestAndUnsolicitedMessages()
        {
            // A new pipe name on each run, so this test never meets a pipe left by another test or
            // an earlier run.
            string nomePipe = "NorriNoTest_" + Guid.NewGuid().ToString("N");
            using var server = new CNamedPipesServer(nomePipe);
            var connesso = new TaskCompletionSource<CDatiClient>();
            server.OnClientConnesso += c => connesso.TrySetResult(c);
            server.OnMessaggioRicevuto += (messaggio, client) =>
            {
                // As the launcher does: the typed request from Dati, the reply with RispondeAId and its JSON in Dati.
                var richiesta = Utils.OttieniContenutoMessaggioTipizzato<CMsgRicTest>(messaggio);
                var risposta = new CMsgResTest { RispondeAId = messaggio.Id, Esito = new CEsitoOperazione(EsitoOperazioneEnum.Ok, "pong " + richiesta.Utente) };
                risposta.Dati = JsonConvert.SerializeObject(risposta);
                server.InviaMessaggioAClient(client.Pid, risposta);
            };
            // The pipe exists only after AvviaServer.
            Assert.False(server.IsNamedPipeOpen());
            Assert.True(server.AvviaServer().IsOk);
            Assert.True(server.IsNamedPipeOpen());

            var client = new CNamedPipesClient(nomePipe, Guid.NewGuid());
            var ricevuto = new TaskCompletionSource<CMessaggioNamedPipesBase>();
            client.OnRicezioneMessaggio += m => ricevuto.TrySetResult(m);
            Assert.True((await client.Connetti()).IsOk);
            // The pid reported on connection is read from the client-connected event, which the
            // server raises on its own.
            int pid = (await Attendi(connesso.Task)).Pid;
            // The client lives in the test process, so the server must identify it by this
            // process's id.
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id, pid);
            Assert.True(server.CheckIfClientIsConnected(pid));

            // The client waits for the message whose RispondeAId matches its request's Id, and 10
            // is the wait limit it is given.
            var esito = await client.InviaMessaggioEAttendiRisposta<CMsgResTest>(new CMsgRicTest { Utente = "LIC01" }, 10);
            Assert.True(esito.IsOk, esito.descrizione);
            Assert.Equal("pong LIC01", esito.GetdatoAggiuntivoTipizzato().Esito.descrizione);

            var chiamata = new CDatiRicezioneChiamataVoip { NumeroChiamante = "0511234567" };
            // Sent with no request behind it, so the client has to deliver it through
            // OnRicezioneMessaggio rather than as a reply.
            server.InviaMessaggioAClient(pid, new CMessaggioRicezioneChiamataVoip { Dettagli = chiamata, Dati = JsonConvert.SerializeObject(chiamata) });
            var notifica = Assert.IsType<CMessaggioRicezioneChiamataVoip>(await Attendi(ricevuto.Task));
            Assert.Equal(TipoMessaggioEnum.RicezioneChiamataVoip, notifica.Action);
            Assert.Equal("0511234567", notifica.Dettagli.NumeroChiamante);

            Assert.True((await client.Disconnetti()).IsOk);
        }

        /// <summary>
        /// Throws TimeoutException when the task has not ended within 10 seconds. Reading .Result
        /// after that does not block, although a fault would surface wrapped in AggregateException.
        /// </summary>
        private static async Task<T> Attendi<T>(Task<T> pTask) =>
            await Task.WhenAny(pTask, Task.Delay(TimeSpan.FromSeconds(10))) == pTask ? pTask.Result : throw new TimeoutException();
    }
}
