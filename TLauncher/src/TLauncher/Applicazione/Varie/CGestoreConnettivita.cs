using System.Net.Http;
using System.Net.NetworkInformation;
using TLauncher.varie;

namespace TLauncher.Applicazione.Varie;

/// <summary>
/// Keeps the state of the connection to the internet and to the sign-in server, as the REST clients see it, and
/// checks it anew on request.
/// </summary>
public class CGestoreConnettivita
{
    private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

    public CStatoConnettivita StatoConnettivita { get; private set; } = new CStatoConnettivita(true, true);

    /// <summary>The outcome of a call to the sign-in server: reached or not.</summary>
    public void AggiornaStatoConnettivitaOAuth(bool pRaggiungibile) =>
        StatoConnettivita = new CStatoConnettivita(pRaggiungibile || NetworkInterface.GetIsNetworkAvailable(), pRaggiungibile);

    /// <summary>The user's data were just downloaded: their cache date is now.</summary>
    public static void AggiornaDataCacheOAuth() => App.Configurazione.data_versione_cache = DateTime.Now;

    /// <summary>Checks the network and the sign-in server again; true when both answer.</summary>
    public async Task<bool> AggiornaStatoGenerale()
    {
        bool oauth = await ServerRaggiungibile(App.Configurazione.Ambiente.UrlOAuth);
        AggiornaStatoConnettivitaOAuth(oauth);
        return StatoConnettivita.TuttoOK;
    }

    private static async Task<bool> ServerRaggiungibile(string pUrl)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            using var risposta = await client.GetAsync(pUrl);
            return true;
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is UriFormatException || ex is InvalidOperationException)
        {
            App.LogService.LogWarning($"Server '{pUrl}' non raggiungibile: {ex.Message}");
            return false;
        }
    }
}
