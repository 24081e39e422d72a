/*
 * Defines the outcome type for starting a process; the two-argument constructor always sets the
 * error type to TipoErroreEnum.Nessuno.
 */
using TLauncher;
using TLauncher.varie;
using DalriNixCommon;

namespace TLauncher.Applicazione.Varie;

public class CEsitoAvvioProcesso : CEsitoOperazione<CProcessHelper.CAvvioComandoEsternoResult>
{
    public CEsitoAvvioProcesso(EsitoOperazioneEnum pEsito, string pDescrizione) 
        : base(pEsito, TipoErroreEnum.Nessuno, pDescrizione)
    {}
    public CEsitoAvvioProcesso()
    {}
}
