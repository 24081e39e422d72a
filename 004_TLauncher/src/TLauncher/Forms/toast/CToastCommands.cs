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

        public static string ValoreStringa(this EnumToastActions valore)
        {
            return valore.ToString();
        }
        /// <summary>
        /// Only actions with an entry here can be resolved; NuovaNotizia and None have none, so
        /// GetCommand returns null for them.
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
            // Stays null when no key matches, including for a null or differently cased action
            // string, so callers must check for null.
            IToastCommand retVal = null;
            foreach (KeyValuePair<EnumToastActions, CAzioneBase> keyValue in commands)
            {
                // Matching uses the enum member name, not its numeric value, so the toast must
                // carry "ChiamataVoip" rather than "20".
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
        protected string _json;

        public virtual string GetChiaveToast()
        {
            return EnumToastActions.None.ValoreStringa();
        }

        /// <summary>
        /// async void: callers cannot await completion or observe exceptions thrown after the first
        /// await.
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
                // An empty or null payload yields an error result instead of a null success.
                if (string.IsNullOrEmpty(_json))
                {
                    return new CErrorResult<T>("Json vuoto");
                }
                return new CSuccessResult<T>(JsonConvert.DeserializeObject<T>(_json));
            }
            catch (Exception ex)
            {
                // Malformed JSON is turned into an error result rather than propagating the
                // exception.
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
            // Stores the payload in _json so OttieniDatiJson can read it later.
            base.Execute(json);
            // A null or empty json gives a null res, and a missing RispostaPerGestionale throws on
            // the next check; neither is caught here.
            CDatiTrovatiPerGestionale res = JsonConvert.DeserializeObject<CDatiTrovatiPerGestionale>(json);
            CContestoApplicazione ctx = CContestoApplicazione.GetInstance();

            // Without at least one contact the call is only logged: no softphone is started and no
            // reply is sent.
            if (res.RispostaPerGestionale.Anagrafiche == null || res.RispostaPerGestionale.Anagrafiche.Count == 0)
            {
                ctx.LogService.LogError("Arrivata richiesta di aprire gestionale per chiamate voip, ma la lista di anagrafiche è vuota: '" + json + "'");
                return;
            }

            //Se è stata settata l'App gestionale (chiamata), la apro
            Configurazione.CConfigurazioneClientVoip configurazioneClientVoip = ctx.Configurazione.ListaVoipConfig.FirstOrDefault(x => x.Id == res.ConfigVoipID);
            // An unknown ConfigVoipID also stops before the reply message is sent.
            if (configurazioneClientVoip == null)
            {
                ctx.LogService.LogError($"Configurazione Voip con id '{res.ConfigVoipID}' non trovata!!");
                return;
            }

            // The softphone is optional; the reply is still sent when it is not configured.
            if (!string.IsNullOrEmpty(configurazioneClientVoip.SoftPhoneApp))
            {
                System.Diagnostics.Process.Start(configurazioneClientVoip.SoftPhoneApp);
            }

            //Mando il messaggio di risposta
            await ctx.ModuloComunicazioni.InviaMessaggioRicezioneChiamataVoip(res);
        }
    }
    public class CComandoToastGenerico : CAzioneBase
    {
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

        public override void Execute(string json)
        {
            // The json payload is ignored and _json is never set for this command.
            CContestoApplicazione.GetInstance().FormPrincipale.MostraForm(true);
        }
    }

}
