using DalriVex;
using System;
using TLauncher;
using TLauncher.varie;

namespace TLauncher.Applicazione.Varie;

/// <summary>
/// Snapshot delle capacità di rete/autenticazione rilevate al momento dei test.
/// </summary>
public class CStatoConnettivita
{
    protected static CContestoApplicazione App => CContestoApplicazione.GetInstance();
    /// <summary>
    /// True se risulta raggiungibile almeno un host pubblico (es. 8.8.8.8 o 1.1.1.1)
    /// </summary>
    public bool InternetRaggiungibile { get; }

    /// <summary>
    /// True se risulta raggiungibile il server di autenticazione OAuth2 previsto
    /// </summary>
    public bool OAuthRaggiungibile { get; }

    /// <summary>
    /// True se sia la connessione a Internet sia OAuth2 sono disponibili.
    /// </summary>
    public bool TuttoOK => InternetRaggiungibile && OAuthRaggiungibile;

    /// <summary>
    /// Ctoer per creare uno stato di connettività a partire dai risultati dei test.
    /// </summary>
    /// <param name="internet">Raggiungibilità di almeno un host internet</param>
    /// <param name="oauth">Raggiungibilità del server OAuth2</param>
    public CStatoConnettivita(bool internet, bool oauth)
    {
        InternetRaggiungibile = internet;
        OAuthRaggiungibile = oauth;
    }

    /// <summary>
    /// Messaggio fornito all'utente per descrivere l'attuale stato della connettività come avviso di stato generale 
    /// nella maschera iniziale (finestra principale del launcher)
    /// </summary>
    public string GetMessaggioPerUtenteMainForm()
    {
        string msg;
        // The four branches cover every combination of the two flags, so msg is always assigned.
        if (!InternetRaggiungibile && !OAuthRaggiungibile)
        {
            msg = "Sei offline.\n" +
                  "Internet non raggiungibile.\n" +
                  "Autenticazione non disponibile.";
        }
        else if (!InternetRaggiungibile) // oauth disponibile in questo if
        {
            msg = "Sei offline.\n" +
                  "Internet non raggiungibile.\n" +
                  "Alcune funzionalità potrebbero non essere disponibili.";
        }
        else if (!OAuthRaggiungibile) // internet disponibile in questo if
        {
            msg = "Connessione Internet OK.\n" +
                  "Attenzione: il server di autenticazione " +
                   $"'{App.Configurazione.Ambiente.UrlOAuth}'" +
                   " non è raggiungibile.\n" +
                   "Non sarà possibile autenticarsi o rinnovare il login.";
        }
        else// entrambe abilitate
        {
            msg = "Connessione ad Internet e autenticazione disponibili.";
        }

        msg = msg + Environment.NewLine + Environment.NewLine;
        msg += "Data ultima sincronizzazione dati utente: " +
               App.Configurazione.data_versione_cache.Formatta("dd/MM/yyyy HH:mm:ss", true, "Data non disponibile");

        msg += Environment.NewLine;
        // Assumes a logged-in account: AccountAttivo and its listaClienti are dereferenced with no
        // null check.
        foreach (var cliente in App.Configurazione.GestioneUtenti.AccountAttivo.listaClienti)
        {
            msg += Environment.NewLine;
            msg = msg + "Data ultima sincronizzazione dati cliente '" +
                   cliente.ToString() + "'  " +
                   cliente.licenzeServizi?.data_versione_cache.Formatta("dd/MM/yyyy HH:mm:ss", true, "Data non disponibile");
        }

        return msg;
    }
}
