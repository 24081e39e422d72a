/*
 * Maps toast action names to command objects and runs them. GetCommand matches the incoming action
 * string against the enum member names in the static commands map and returns the registered
 * object, or null. A command's Execute first stores the raw JSON through CAzioneBase.Execute, then
 * reads it with OttieniDatiJson, which wraps the deserialized payload or any failure in a CResult.
 * Each action has one shared instance in the map, so _json holds the last payload given to that
 * instance. The VoIP command looks up its voip configuration, optionally starts a softphone and
 * sends the reply through ModuloComunicazioni.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TLauncher.Comunicazioni;
using TLauncher.forms.toast.interfacce;
using TLauncher.varie;

namespace TLauncher.forms.toast
{
    public static class CToastCommands
    {
        public static readonly string C_KEY_TIPONOTIFICA = "tipo_notifica";
        public static readonly string C_KEY_JSON_DATA = "json";

        /// <summary>
        /// Gives the member name, not the number: EnumToastActions.ChiamataVoip becomes
        /// "ChiamataVoip", not "20". GetCommand matches on this form.
        /// </summary>
        public static string ValoreStringa(this EnumToastActions valore)
        {
            return valore.ToString();
        }
        /// <summary>
        /// Only three actions are registered. None and NuovaNotizia have no entry, so GetCommand
        /// returns null for them.
        /// </summary>
        public static Dictionary<EnumToastActions, CAzioneBase> commands { get; set; } = new Dictionary<EnumToastActions, CAzioneBase>()
        {
            { EnumToastActions.ChiamataVoip, new CApriGestionaleSuChiamataVoip() },
            { EnumToastActions.Generica, new CComandoToastGenerico() },
            { EnumToastActions.ApriListaAggiornamenti, new CComandoApriListaAggiornamenti() }
        };

        /// <summary>
        /// Ritorna il comando in base all'azione presente in toast
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IToastCommand GetCommand(string action)
        {
            IToastCommand retVal = null;
            foreach (KeyValuePair<EnumToastActions, CAzioneBase> keyValue in commands)
            {
                // The comparison is exact and case-sensitive, so "chiamatavoip" or "20" matches
                // nothing and null is returned. Callers must handle that.
                if (keyValue.Key.ValoreStringa() == action)
                {
                    retVal = keyValue.Value;
                    break;
                }
            }
            return retVal;
        }
    }
    public class CAzioneBase : IToastCommand
    {
        /// <summary>
        /// Written by Execute and read by OttieniDatiJson, so it must be set before the payload is
        /// read.
        /// </summary>
        protected string _json;

        /// <summary>
        /// CComandoToastGenerico does not override this, so its key is also "None".
        /// </summary>
        public virtual string GetChiaveToast()
        {
            return EnumToastActions.None.ValoreStringa();
        }

        /// <summary>
        /// Only stores the payload. Awaiting an already completed task finishes synchronously, so
        /// _json is set by the time a subclass's base.Execute call returns.
        /// </summary>
        public virtual async void Execute(string json)
        {
            _json = json;
            await Task.CompletedTask;
        }


        /// <summary>
        /// Ottiene i dati da tostring, nel caso qualcosa andasse storto, viene resituito un CErrorResult
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public virtual CResult<T> OttieniDatiJson<T>() where T : class
        {
            try
            {
                // A null or empty payload is rejected without deserializing. The text "null" still
                // succeeds with a null Data.
                if (string.IsNullOrEmpty(_json))
                {
                    return new CErrorResult<T>("Json vuoto");
                }
                return new CSuccessResult<T>(JsonConvert.DeserializeObject<T>(_json));
            }
            catch (Exception ex)
            {
                // Deserialization exceptions come back as an error result instead of propagating.
                return CUtility.CreaErroreDaEccezione<T>(ex);
            }

        }
    }

    public class CApriGestionaleSuChiamataVoip : CAzioneBase
    {
        public override string GetChiaveToast()
        {
            return EnumToastActions.ChiamataVoip.ValoreStringa();
        }

        public async override void Execute(string json)
        {
            // async void: whatever goes wrong is logged here, since nobody can await it.
            try
            {
                // Expected failures arrive as a failed result and are logged. Only unexpected
                // exceptions reach the catch.
                var esito = await EseguiAsync(json);
                if (esito.Failure)
                {
                    CContestoApplicazione.GetInstance()?.LogService.LogError(esito.GetMessage());
                }
            }
            catch (Exception ex)
            {
                CContestoApplicazione.GetInstance()?.LogService.LogError($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}': {ex.Message}", ex: ex);
            }
        }

        /// <summary>
        /// The work of Execute, awaitable: the payload is a CDatiTrovatiPerGestionale; the softphone of its line is
        /// started (when configured) and the call handed to its gestionale.
        /// </summary>
        public async Task<CResult<bool>> EseguiAsync(string json)
        {
            // Must come first, so that _json holds this payload before OttieniDatiJson reads it.
            base.Execute(json);
            var dati = OttieniDatiJson<CDatiTrovatiPerGestionale>();
            // Data can be null even on success, for example when the payload is the JSON literal
            // null.
            if (dati.Failure || dati.Data == null)
            {
                return new CErrorResult<bool>("Dati della chiamata voip non leggibili: '" + json + "' " + dati.GetMessage());
            }
            CDatiTrovatiPerGestionale res = dati.Data;
            CContestoApplicazione ctx = CContestoApplicazione.GetInstance();

            if (res.RispostaPerGestionale?.Anagrafiche == null || res.RispostaPerGestionale.Anagrafiche.Count == 0)
            {
                return new CErrorResult<bool>("Arrivata richiesta di aprire gestionale per chiamate voip, ma la lista di anagrafiche è vuota: '" + json + "'");
            }

            //Se è stata settata l'App gestionale (chiamata), la apro
            Configurazione.CConfigurazioneClientVoip configurazioneClientVoip = ctx.Configurazione.ListaVoipConfig.FirstOrDefault(x => x.Id == res.ConfigVoipID);
            // ConfigVoipID must equal the Id of an entry in ListaVoipConfig. If ids repeat, the
            // first match is used.
            if (configurazioneClientVoip == null)
            {
                return new CErrorResult<bool>($"Configurazione Voip con id '{res.ConfigVoipID}' non trovata!!");
            }

            // The softphone is optional; the reply is still sent when it is not configured, or
            // when it cannot be started.
            if (!string.IsNullOrEmpty(configurazioneClientVoip.SoftPhoneApp))
            {
                try
                {
                    System.Diagnostics.Process.Start(configurazioneClientVoip.SoftPhoneApp);
                }
                catch (Exception ex)
                {
                    ctx.LogService.LogWarning($"Avvio del softphone '{configurazioneClientVoip.SoftPhoneApp}' non riuscito: {ex.Message}");
                }
            }

            // This is checked after the softphone start, so the softphone may already be open when
            // the reply cannot be sent.
            if (ctx.ModuloComunicazioni == null)
            {
                return new CErrorResult<bool>("Modulo comunicazioni non avviato");
            }

            //Mando il messaggio di risposta
            return await ctx.ModuloComunicazioni.InviaMessaggioRicezioneChiamataVoip(res);
        }
    }
    public class CComandoToastGenerico : CAzioneBase
    {
        /// <summary>
        /// Stores the payload and does nothing else.
        /// </summary>
        public override void Execute(string json)
        {
            base.Execute(json);
        }
    }
    public class CComandoApriListaAggiornamenti : CAzioneBase
    {
        public override string GetChiaveToast()
        {
            return EnumToastActions.ApriListaAggiornamenti.ValoreStringa();
        }

        /// <summary>
        /// Does not call base.Execute, so the payload is ignored and _json stays unset.
        /// </summary>
        public override void Execute(string json)
        {
            var formPrincipale = CContestoApplicazione.GetInstance()?.FormPrincipale;
            // Returns silently when there is no application context or main form, or when the form
            // is disposed.
            if (formPrincipale == null || formPrincipale.IsDisposed) return;
            formPrincipale.UpdateThreadSafe(() => formPrincipale.MostraForm(true));
        }
    }

}
