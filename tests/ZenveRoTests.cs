/*
 * Tests a SIP client's registration, incoming call and hang-up against a UDP registrar that runs
 * in-process on loopback. MiniCentralino answers REGISTER with a digest challenge, checks the MD5
 * response, and learns the client's address from Contact; its INVITE and BYE then go to that
 * address. Each test awaits TaskCompletionSources that are completed by client events or by the
 * registrar's receive loop, and Entro bounds every wait. Order matters: registration must succeed
 * before inviting, and the client's 180 must arrive before BYE can be sent.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using LorbeLor;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>CZenveRo registers on a minimal registrar on 127.0.0.1, reports a call and its end, unregisters.</summary>
    public class ZenveRoTests
    {
        [Fact]
        public async Task Registrazione_chiamata_fine_e_deregistrazione()
        {
            using var centralino = new MiniCentralino("segreta201");
            using var voip = centralino.Telefono("segreta201");
            var chiamata = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var fine = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            voip.OnRicezioneChiamata += (chiamante, chiamato) => chiamata.TrySetResult($"{chiamante.Numero}>{chiamato.Numero}");
            voip.OnFineChiamata += () => fine.TrySetResult(true);

            // Registration comes first because only a successful REGISTER sets the endpoint that
            // Invita sends to.
            var esito = await Entro(voip.EffettuaRegistrazione());
            Assert.True(esito.Success, esito.Description);
            centralino.Invita("0612345678");
            Assert.Equal("0612345678>201", await Entro(chiamata.Task));
            await centralino.Riaggancia();
            Assert.True(await Entro(fine.Task));
            voip.ChiudiRegistrazione();
            // Closing sends a REGISTER with Expires 0, which must pass the digest check again
            // before the registrar completes Deregistrazione.
            Assert.Equal("0", await Entro(centralino.Deregistrazione.Task));
        }

        [Fact]
        public async Task Password_errata_registrazione_fallita()
        {
            using var centralino = new MiniCentralino("segreta201");
            using var voip = centralino.Telefono("sbagliata");
            var esito = await Entro(voip.EffettuaRegistrazione());
            Assert.False(esito.Success);
            // A wrong password produces a mismatched digest, so the registrar answers 403
            // Forbidden.
            Assert.Equal(ErrorCode.RegistrationFailed, esito.ErrorCode);
        }

        static async Task<T> Entro<T>(Task<T> task)
        {
            // If the delay finishes first, WhenAny returns the delay task and Assert.Same fails,
            // so a hung step fails after 15 seconds instead of blocking the test.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(15000)));
            return await task;
        }

        /// <summary>Registrar of extension 201 (digest realm "test") on a free UDP port of 127.0.0.1, reached as outbound proxy.</summary>
        sealed class MiniCentralino : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS pick a free port, and Porta reads it back.
            /// </summary>
            readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            readonly string _password;
            readonly TaskCompletionSource<string> _squilla = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly TaskCompletionSource<string> Deregistrazione = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            /// <summary>
            /// Set only by a REGISTER that got 200 OK; Invita and Riaggancia send to it.
            /// </summary>
            IPEndPoint _telefono;
            string Porta => ((IPEndPoint)_udp.Client.LocalEndPoint).Port.ToString();

            public MiniCentralino(string password)
            {
                _password = password;
                _ = Task.Run(Ascolta);
            }

            /// <summary>
            /// Passes this registrar's loopback address and port in both places, so all of the
            /// client's traffic reaches the listener.
            /// </summary>
            public CZenveRo Telefono(string password) =>
                new CZenveRo("201", "127.0.0.1", Porta, "201", password, Serilog.Core.Logger.None, true, "127.0.0.1", Porta, 60);

            public void Invita(string numero) => Invia(Richiesta("INVITE", numero, 1, null));

            /// <summary>
            /// Waits for the client's 180 to learn its To tag, then sends BYE with the same
            /// Call-ID, CSeq 2 and that tag, so the client can match it to the call.
            /// </summary>
            public async Task Riaggancia() => Invia(Richiesta("BYE", "0612345678", 2, await Entro(_squilla.Task)));

            public void Dispose() => _udp.Close();

            string Richiesta(string metodo, string numero, int cseq, string toTag) =>
                $"{metodo} sip:201@{_telefono} SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:{Porta};branch=z9hG4bK{metodo}\r\n" +
                $"From: <sip:{numero}@127.0.0.1>;tag=c1\r\nTo: <sip:201@127.0.0.1>{(toTag == null ? "" : ";tag=" + toTag)}\r\n" +
                $"Call-ID: chiamata-1\r\nCSeq: {cseq} {metodo}\r\nMax-Forwards: 70\r\nContent-Length: 0\r\n\r\n";

            void Invia(string testo) => _udp.Send(Encoding.UTF8.GetBytes(testo), Encoding.UTF8.GetByteCount(testo), _telefono);

            async Task Ascolta()
            {
                while (true)
                {
                    UdpReceiveResult r;
                    // Dispose closes the socket, which makes ReceiveAsync throw and ends the loop.
                    try { r = await _udp.ReceiveAsync(); } catch { return; }
                    string m = Encoding.UTF8.GetString(r.Buffer);
                    if (m.StartsWith("SIP/2.0 180")) _squilla.TrySetResult(Regex.Match(H(m, "To"), "tag=([^;]+)").Groups[1].Value);
                    if (!m.StartsWith("REGISTER")) continue;
                    string auth = H(m, "Authorization");
                    string Par(string nome) => Regex.Match(auth, nome + "=\"?([^\",]+)").Groups[1].Value;
                    // The first REGISTER has no Authorization and gets 401 with a fixed nonce. The
                    // retry is compared against
                    // MD5(MD5(201:test:password):n0nce:MD5(REGISTER:uri)), which is digest without
                    // qop; a mismatch gets 403.
                    string stato = auth == null ? "401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"test\", nonce=\"n0nce\", algorithm=MD5"
                        : Par("response") != Md5(Md5($"201:test:{_password}") + ":n0nce:" + Md5("REGISTER:" + Par("uri"))) ? "403 Forbidden"
                        : $"200 OK\r\nContact: {H(m, "Contact")};expires={H(m, "Expires")}";
                    if (stato.StartsWith("200"))
                    {
                        var contatto = Regex.Match(H(m, "Contact"), @"@([\d.]+):(\d+)");
                        _telefono = new IPEndPoint(IPAddress.Parse(contatto.Groups[1].Value), int.Parse(contatto.Groups[2].Value));
                        if (H(m, "Expires") == "0") Deregistrazione.TrySetResult("0");
                    }
                    // Echoes Via, From, Call-ID and CSeq so the client can pair the reply with its
                    // request, and appends tag r1 to To.
                    string risposta = $"SIP/2.0 {stato}\r\nVia: {H(m, "Via")}\r\nFrom: {H(m, "From")}\r\nTo: {H(m, "To")};tag=r1\r\n" +
                        $"Call-ID: {H(m, "Call-ID")}\r\nCSeq: {H(m, "CSeq")}\r\nContent-Length: 0\r\n\r\n";
                    _udp.Send(Encoding.UTF8.GetBytes(risposta), risposta.Length, r.RemoteEndPoint);
                }
            }

            /// <summary>
            /// Takes a header's value from the start of its line up to the CR, ignoring case, and
            /// returns null if the header is absent; that null is how a missing Authorization is
            /// detected.
            /// </summary>
            static string H(string messaggio, string nome) =>
                Regex.Match(messaggio, "^" + nome + @":\s*(.*?)\r$", RegexOptions.Multiline | RegexOptions.IgnoreCase) is { Success: true } h ? h.Groups[1].Value : null;

            static string Md5(string testo)
            {
                using var md5 = MD5.Create();
                // Lowercase hex, the form a digest response is compared in.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(testo)).Select(b => b.ToString("x2")));
            }
        }
    }
}
