/*
 * Empty base for per-wizard state, held in CWizardEngine.Stato and subclassed.
 */
namespace TLauncher.Applicazione.Forms.Wizard
{
    class CWizardState
    {
    }
}
