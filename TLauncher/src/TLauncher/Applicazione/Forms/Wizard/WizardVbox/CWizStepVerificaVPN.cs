/*
 * Each phase writes an orange progress line to the page label, and its outcome is added in green
 * or red. The returned result becomes the step's EsitoElaborazione through OnEnterStep, so only a
 * successful check lets the Next handler move on. A missing service makes the step return an error
 * without attempting the connection check.
 */
using System.Threading.Tasks;
using Telerik.WinControls.UI;
using DalriNixCommon;
using TLauncher.Applicazione.Forms.wizard;
using TLauncher.varie;

namespace TLauncher.Applicazione.Forms.Wizard.WizardVbox
{
    /// <summary>
    /// Step that reads the V-Box service of the wizard's user and gestionale and waits for the V-Box to answer
    /// (60 s): its result lets the user go on.
    /// </summary>
    class CWizStepVerificaVPN : CStepWizard
    {
        public CWizStepVerificaVPN(WizardPage pPaginaStepWizard, RadLabel pEtichettaTesto) : base(pPaginaStepWizard, pEtichettaTesto)
        {
        }
        public override async Task<CEsitoOperazione> Elaborazione()
        {
            AggiornaLabelConEsito("Ottieni dati servizio VBOX...", ColoriMessaggiEnum.orange);
            // With no engine, or a state that is not a CWizardVboxState, the cast yields null, so
            // eServizio is null and the step fails.
            var stato = _engine?.Stato as CWizardVboxState;
            var eServizio = stato?._utente?.GetServizioVBox(stato._gestionale);
            if (eServizio == null || !eServizio.IsOk)
            {
                AggiornaLabelConEsito("Impossibile ottenere i dati del servizio V-Box", ColoriMessaggiEnum.red);
                return new CEsitoOperazione(EsitoOperazioneEnum.Errore, "Impossibile ottenere i dati del servizio V-Box");
            }

            AggiornaLabelConEsito("Verifica connessione V-BOX...", ColoriMessaggiEnum.orange);
            // Passes the service's typed additional data and the limit 60 to the wait.
            var esito = await CUtility.WaitForVpnAsync(CContestoApplicazione.GetInstance(), eServizio.GetdatoAggiuntivoTipizzato(), 60);
            AggiornaLabelConEsito(esito.IsOk ? "Connessione V-BOX verificata con successo." : esito.GetEsitiErrore(),
                esito.IsOk ? ColoriMessaggiEnum.green : ColoriMessaggiEnum.red);
            // Returned unchanged, so its IsOk is exactly what CanProceed will report.
            return esito;
        }
    }
}
