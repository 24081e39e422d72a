namespace TLauncher.forms.userControls
{
    /// <summary>
    /// Gestisce le azioni che è possibile
    /// eseguire tramite pulsanti nella riga
    /// della listview di riepilogo contenuta
    /// nel pannello sinistro
    /// </summary>
    public enum EnumAzioniSuRigaListView
    {
        /// <summary>
        /// Aggiorna is 0, so it is the default action.
        /// </summary>
        Aggiorna            = 0,
        Apri                = 1,
        ApriMenuContestuale = 2,
        NoteRilascioPdf		= 3
    }
}
