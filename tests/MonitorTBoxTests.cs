/*
 * Checks that the T-Box client turns report lines into alerts. The test listens on a free loopback
 * port and lets CTBoxConnectionTCP connect to it. It writes one JSON line in which disk sdb has
 * health 0 and waits for the critical alert on disk.smart.sdb. It then writes the same line with
 * health 2 and waits for the Ok alert that resolves it. Two TaskCompletionSources carry the alerts
 * from the client's callback to the test, and EntroSecondi bounds every wait at 20 seconds, so a
 * missing alert fails the test instead of hanging it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using TLauncher.Applicazione.MonitorPrestazioni;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// T-Box monitoring: a TBox endpoint made in the test on a free port of 127.0.0.1 writes the launcher's
    /// report lines; the launcher's T-Box client and alert engine must raise the disk alert and then its resolution.
    /// </summary>
    public class MonitorTBoxTests
    {
        /// <summary>
        /// The client is built for this address, and GetLogPath uses it to find the folder that
        /// holds the saved alert states.
        /// </summary>
        private const string Ip = "127.0.0.1";

        /// <summary>
        /// One report line with sda at health 2 and sdb at pSaluteDisco. The test sends 0 for the
        /// fault and 2 for the recovery, and every other field stays the same, such as memory at
        /// 35.
        /// </summary>
        private static string Riga(int pSaluteDisco) =>
            "{\"ip\":\"" + Ip + "\",\"up\":\"1 days, 2:03\",\"cpu\":12,\"temp\":40,\"iow\":0,\"iow_w\":0,\"mem\":35,\"disk\":50," +
            "\"ping\":\"ok\",\"pools\":{\"rpool\":\"ONLINE\"},\"disks\":{\"sda\":2,\"sdb\":" + pSaluteDisco + "}," +
            "\"lxc\":{\"c101\":{\"r\":1,\"u\":1.5,\"m\":4.0,\"i\":\"10.0.0.101\"}}}";

        [Fact]
        public async Task UnDiscoGuastoSegnalatoDallaTBoxFaScattareLAllarme()
        {
            ContestoDiProva.Assicura();

            // The alert engine restores the saved alert states of the address: start from none.
            string cartella = CTBoxConnectionManager.GetLogPath(Ip);
            // Any current_state.json left by an earlier run would be restored, so the sdb alert
            // could start from a state other than none.
            if (File.Exists(Path.Combine(cartella, "current_state.json")))
                File.Delete(Path.Combine(cartella, "current_state.json"));

            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint and
            // handed to the client.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int porta = ((IPEndPoint)server.LocalEndpoint).Port;

            // RunContinuationsAsynchronously keeps the test's awaiting code from running inline
            // inside the client's onAlert callback.
            var guasto = new TaskCompletionSource<CTBoxAlert>(TaskCreationOptions.RunContinuationsAsynchronously);
            var risolto = new TaskCompletionSource<CTBoxAlert>(TaskCreationOptions.RunContinuationsAsynchronously);
            var connessione = new CTBoxConnectionTCP(Ip,
                onData: (ip, dati) => { },
                onAlert: (ip, allarme) =>
                {
                    // Only the SMART alert of sdb counts, and any other alert id is ignored.
                    // TrySetResult is used so that a repeated alert does not throw.
                    if (allarme.id != "disk.smart.sdb") return;
                    if (allarme.Severity == TBoxSeverity.Critical) guasto.TrySetResult(allarme);
                    else if (allarme.Severity == TBoxSeverity.Ok) risolto.TrySetResult(allarme);
                },
                port: porta);

            try
            {
                // Not awaited, because the client must keep running its connection while the test
                // accepts it and writes lines.
                _ = connessione.StartAsync();
                // The accept is bounded too, so a client that never connects fails the test after
                // 20 seconds.
                using var client = await server.AcceptTcpClientAsync().EntroSecondi(20);
                // UTF8Encoding(false) writes no byte-order mark, so the first byte the client
                // reads is the line's opening brace.
                using var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));

                // Each report is one line ended by \n, and FlushAsync is needed because
                // StreamWriter buffers what it writes.
                await writer.WriteAsync(Riga(0) + "\n");
                await writer.FlushAsync();
                var allarme = await guasto.Task.EntroSecondi(20);
                Assert.Equal(TBoxSeverity.Critical, allarme.Severity);
                Assert.Contains("Stato dischi", allarme.Message);
                // Besides the alert, the connection's overall health and its parsed data must
                // reflect the same line.
                Assert.Equal(TBoxSeverity.Critical, connessione.StatoSalute);
                Assert.Equal(2, connessione.LastData.Disks["sda"]);
                // The memory state's text is built with the same F1 format, so 35 gives one
                // decimal place.
                Assert.Equal($"RAM: {35:F1}%", connessione.CurrentAlertStates.Single(s => s.Id == "system.memory").LastValue);

                await writer.WriteAsync(Riga(2) + "\n");
                await writer.FlushAsync();
                var risoluzione = await risolto.Task.EntroSecondi(20);
                Assert.Contains("risolto", risoluzione.Message);
                Assert.Equal(TBoxSeverity.Ok, connessione.StatoSalute);
            }
            finally
            {
                // Stopped in finally, so a failing assertion still ends the client and releases
                // the listening port.
                await connessione.StopAsync();
                server.Stop();
            }
        }
    }

    internal static class AttesaConLimite
    {
        /// <summary>The task's result, or a failure when it does not end within pSecondi.</summary>
        public static async Task<T> EntroSecondi<T>(this Task<T> pCompito, int pSecondi)
        {
            // Task.WhenAny completes with whichever task ends first, and a win for the delay means
            // a timeout. The original task is not cancelled and keeps running.
            if (await Task.WhenAny(pCompito, Task.Delay(TimeSpan.FromSeconds(pSecondi))) != pCompito)
                throw new TimeoutException($"Nessun risultato entro {pSecondi} secondi");
            // Awaiting the finished task rethrows its own exception unwrapped, instead of the
            // AggregateException that .Result would throw.
            return await pCompito;
        }
    }
}
