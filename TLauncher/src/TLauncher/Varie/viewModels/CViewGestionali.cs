/*
 * Holds the rows shown for the configured programs and keeps their display order in step with the
 * saved configuration. LoadDataRowsFromConfiguration builds a new list sorted by Ordine, with
 * every row marked as having no loaded data. SalvaConfigurazioneEOrdinaListaGestionali writes each
 * row's current position back as Ordine and saves the configuration.
 */
using TLauncher.Configurazione;
using System.ComponentModel;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.Varie;

namespace TLauncher.varie.viewModels;

/// <summary>
/// Responsabile dei dati usati dalla view.
/// </summary>
public class CViewGestionali
{
    private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

    /// <summary>
    /// Loading replaces this instance instead of clearing it. A binding that still holds the
    /// earlier ListaGestionali object keeps its old rows, so ListaGestionali must be read again
    /// after loading.
    /// </summary>
    private BindingList<CDataRowGestionali> _listaGestionali = new();
    public BindingList<CDataRowGestionali> ListaGestionali => _listaGestionali;


    public CViewGestionali()
    {
    }

    #region MetodiPubblici

    public CResult<bool> LoadDataRowsFromConfiguration()
    {
        try
        {
            _listaGestionali = new BindingList<CDataRowGestionali>();

            var accountConfigurato = App.Configurazione.GestioneUtenti.AccountAttivo;

            foreach (var configurazione in App.Configurazione.ListaConfigurazioniGestionali.OrderBy(x => x.Ordine))
            {
                // A row whose construction throws is logged and skipped, so the remaining rows
                // still load and the method still reports success.
                try
                {
                    _listaGestionali.Add(new CDataRowGestionali(configurazione)
                    {
                        StatoDati = EnumStatoDatiGestionale.DatiNonCaricati,
                    });
                }
                catch (Exception ex)
                {
                    App.LogService.LogError($"Errore durante il tentativo di aggiungere il gestionale " +
                            $"'{configurazione.Descrizione}' nella funzione '{CUtility.GetFunzioneChiamante()}': {ex}");
                }
            }
        }
        catch (Exception ex)
        {
            return new CErrorResult<bool>($"Errore durante il caricamento dati " +
                                            $"dei gestionali installati: {ex}");
        }

        return new CSuccessResult<bool>(true);
    }

    /// <summary>
    ///      Questo metodo salva l'ordine attuale delle configurazioni dei gestionali, 
    ///      senza ricaricare lo stato o la lista dei file.
    /// </summary>
    public CResult<bool> SalvaConfigurazioneEOrdinaListaGestionali()
    {
        // The position of each row in the current list becomes its Ordine. For rows A, B, C the
        // orders become 0, 1, 2, which LoadDataRowsFromConfiguration later sorts by.
        try
        {
            for (int i = 0; i < _listaGestionali.Count; i++)
            {
                // Rows are matched to configurations by Id. A row with no match is skipped, and
                // any configuration without a row keeps its old Ordine.
                var configurazione = App.Configurazione.ListaConfigurazioniGestionali
                    .Where(x => x.Id == _listaGestionali[i].Id)
                    .FirstOrDefault();
                if (configurazione != null)
                    configurazione.Ordine = i;
            }

            // Saved once, after all Ordine values are set. If saving throws, the result is an
            // error, but the new Ordine values remain in memory.
            App.Configurazione.Save();

            return new CSuccessResult<bool>(true);
        }
        catch (Exception ex)
        {
            return new CErrorResult<bool>($"Errore durante il salvataggio delle configurazioni dei gestionali: {ex}");
        }
    }

    #endregion MetodiPubblici
}
