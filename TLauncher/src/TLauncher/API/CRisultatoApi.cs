/*
 * Carries the outcome of an API call whose payload type T derives from CResponseApiBase: an
 * outcome object, a list of parsed responses, network and success flags, and the raw HTTP status,
 * body, content type and bytes. Failure reads only Esito, not IsSuccess. The ImpostaErrore
 * overloads mark the result as an error and return it for chaining.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;
using TLauncher.API.responses;
using TLauncher.varie;
using DalriNixCommon;

namespace TLauncher.API
{
    public class CRisultatoApi<T> where T : CResponseApiBase, new()
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione(EsitoOperazioneEnum.None);            // "Esito": { "esito": "OK" | "Warning" | "Errore", "descrizione": string, "errore": null }
        public List<T> RispostaAPI { get; set; } = new List<T>();

        public bool ErroreDiRete { get; set; } // c'è stato un problema di rete (nessuna risposta)

        public bool IsSuccess { get; set; } // quando nessuna delle risposte sopra mi indica problemi

        public bool Failure => !Esito.IsOk;

        public string GetMessage() => Esito.descrizione;

        public override string ToString()
        {
            // Content is cut to its first 100 characters and "..." is always appended, so a
            // 40-character body shows in full plus "...", while a null or empty body shows N/A.
            return $"CRisultatoApi<{typeof(T).Name}>: " +
                $"IsSuccess={IsSuccess}, " +
                $"ErroreDiRete={ErroreDiRete}, " +
                $"HttpStatusCode={(int)HttpStatusCode} ({HttpStatusCode}), " +
                $"Esito={Esito}, " +
                $"ContentType={ContentType}, " +
                $"Content={(string.IsNullOrEmpty(Content) ? "N/A" : Content[..Math.Min(Content.Length, 100)] + "...")}, " +
                $"RispostaAPI.Count={RispostaAPI.Count}";
        }

        public T GetRispostaAPISingola()
        {
            // An empty list gives null, and with several responses only the first is returned.
            if (RispostaAPI.Count == 0) return null;
            return RispostaAPI[0];
        }

        public HttpStatusCode HttpStatusCode { get; set; }
        public string Content { get; set; } = "";
        public string ContentType { get; set; } = "";
        public byte[] RawBytes { get; set; }

        /// <summary>
        /// RispostaAPI is not copied because its element type differs. Esito is assigned by
        /// reference, so a later ImpostaErrore on either result changes the other's outcome too.
        /// </summary>
        public void CopiaCampiDa<TAltro>(CRisultatoApi<TAltro> sorgente) where TAltro : CResponseApiBase, new()
        {
            ErroreDiRete = sorgente.ErroreDiRete;
            IsSuccess = sorgente.IsSuccess;
            Esito = sorgente.Esito;
            Content = sorgente.Content;
            HttpStatusCode = sorgente.HttpStatusCode;
            ContentType = sorgente.ContentType;
            RawBytes = sorgente.RawBytes;
        }

        public CRisultatoApi<T> ImpostaErrore(string pMessaggio)
        {
            // The existing Esito object is changed in place rather than replaced.
            Esito.esito = EsitoOperazioneEnum.Errore;
            Esito.descrizione = pMessaggio;
            IsSuccess = false;
            return this;
        }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, and CUtility turns the
        /// exception into the message text.
        /// </summary>
        public CRisultatoApi<T> ImpostaErrore(Exception ex, string messaggioBreve = "", string categoria = "", [CallerMemberName] string caller = "")
        {
            string pErrore = CUtility.CostruisceErrorePerEccezione(ex, messaggioBreve, categoria, caller);

            return ImpostaErrore(pErrore);
        }
    }
}
