namespace TLauncher.forms.userControls
{
    /// <summary>
    /// Event data of UcElencoAggiornamenti for an action on a row (Riga, Azione, Versione): the same data as
    /// CAzioneSuGestionaleEventArgs, under the name that list uses.
    /// </summary>
    public class CEventArgsAzioneSuGestionale : CAzioneSuGestionaleEventArgs
    {
    }
}
