using MessaggiTrayGeco;
using Newtonsoft.Json;

namespace NorriNo
{
    public static class Utils
    {
        /// <summary>The launcher's pipes, per brand: the main one for the gestionali and the one for desktop links and scheduled tasks.</summary>
        public enum CanaliComunicazione
        {
            NPLauncherServer_Tmaxlab,
            NPLauncherServer_Gartevia,
            NPLauncherServerLinks_Tmaxlab,
            NPLauncherServerLinks_Gartevia,
        }

        /// <summary>
        /// Pipe name of a channel for the current user, e.g. "NPLauncherServer_Gartevia_mrossi": pipes are machine-wide,
        /// so two users of one machine (a terminal server) each reach their own launcher.
        /// </summary>
        public static string GetPipeName(CanaliComunicazione pCanale)
        {
            string utente = new string((Environment.UserName ?? "").Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            return $"{pCanale}_{(utente.Length > 0 ? utente : "utente")}";
        }

        /// <summary>
        /// The request carried by a message as its own type: Dati holds the JSON of the whole request (CNamedPipesClient
        /// writes it); a message without Dati is returned itself when it already is a T, else null.
        /// </summary>
        public static T OttieniContenutoMessaggioTipizzato<T>(CMessaggioNamedPipesBase pMessaggio) where T : CMessaggioNamedPipesBase =>
            string.IsNullOrEmpty(pMessaggio?.Dati) ? pMessaggio as T : JsonConvert.DeserializeObject<T>(pMessaggio.Dati);
    }
}
