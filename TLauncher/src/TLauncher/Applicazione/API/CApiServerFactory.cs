using TLauncher;
using TLauncher.Applicazione.API.moduli.gestione_backup;
using TLauncher.Applicazione.API.moduli.postalizzazione;
using TLauncher.Applicazione.API.moduli.privacy;
using TLauncher.Applicazione.API.moduli.ticket;

namespace TLauncher.Applicazione.API
{
    /// <summary>
    /// Factory che produce l'api server appropriato a seconda del brand scelto.
    /// </summary>
    public static class CApiServerFactory
    {
        /// <summary>
        /// Restituisce il gestore api del modulo crm appropriato a seconda del brand.
        /// </summary>
        /// <returns>Restituisce il gestore api del modulo crm.</returns>
        public static TLauncher.API.moduli.crm.IApiCrm getCrmApiHelper()
        {
            CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            // The brand is read from the configuration on every call, so a brand change takes
            // effect on the next call without restarting the application.
            if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.Gartevia)
                return new TLauncher.API.moduli.crm.CApiServerCrmGartevia();
            else if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.crm.CApiServerCrmDalriNixLab();

            // Any brand other than the two above reaches this point, so a new brand must be added
            // here or every crm call fails with this exception.
            throw new NotImplementedException(
                $"In '{TLauncher.varie.CUtility.GetFunzioneChiamante()}' " +
                $"per il brand '{contesto.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api crm appropriato.");
        }

        /// <summary>
        /// Restituisce il gestore api del modulo fatturazione appropriato a seconda del brand.
        /// </summary>
        /// <returns>Restituisce il gestore api del modulo fatturazione.</returns>
        public static TLauncher.API.moduli.fatturazione.IApiFatturazione getFatturazioneApiHelper()
        {
            CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.Gartevia)
                return new TLauncher.API.moduli.fatturazione.CApiServerFatturazioneGartevia();
            else if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.fatturazione.CApiServerFatturazioneDalriNixLab();

            // Reached for every brand without a billing client. The message names the calling
            // function and the brand so the log shows which module is missing.
            throw new NotImplementedException(
                $"In '{TLauncher.varie.CUtility.GetFunzioneChiamante()}' " +
                $"per il brand '{contesto.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api fatturazione appropriato.");

        }
        /// <summary>
        /// Restituisce il gestore api del modulo DURC appropriato a seconda del brand.
        /// </summary>
        /// <returns>Restituisce il gestore api del modulo DURC.</returns>
        public static TLauncher.API.moduli.durc.IApiDurc getDurcApiHelper()
        {
            CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.Gartevia)
                return new TLauncher.API.moduli.durc.CApiServerDurcGartevia();
            else if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.durc.CApiServerDurcDalriNixLab();

            // Any brand not handled above fails here. A caller that does not catch
            // NotImplementedException will stop on the first request for a DURC client.
            throw new NotImplementedException(
                $"In '{TLauncher.varie.CUtility.GetFunzioneChiamante()}' " +
                $"per il brand '{contesto.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api durc appropriato.");
        }

        /// <summary>
        /// Restituisce il gestore api del modulo Aggiornamenti appropriato a seconda del brand.
        /// </summary>
        /// <returns>Restituisce il gestore api del modulo Aggiornamenti.</returns>
        public static TLauncher.API.moduli.crm.IApiAggiornamenti GetApiAggiornamenti()
        {
            CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.Gartevia)
                return new TLauncher.API.moduli.aggiornamenti.CApiServerAggiornamentiGartevia();
            else if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.aggiornamenti.CApiServerAggiornamentiDalriNixLab();

            // Same rule as the other factories: a brand added to the enum needs its own branch
            // here too.
            throw new NotImplementedException(
                $"In '{TLauncher.varie.CUtility.GetFunzioneChiamante()}' " +
                $"per il brand '{contesto.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api aggiornamenti appropriato.");
        }

        /// <summary>
        /// Restituisce il gestore api del modulo PagoPA. Non c'è bisogno di implementare i vari brand perchè quella funzionalità
        /// è accessibile solo dalle tmaxlab.
        /// </summary>
        /// <returns>Restituisce il gestore api del modulo PagoPA.</returns>
        public static TLauncher.API.moduli.pago_pa.IApiPagoPA getPagoPAApiHelper(bool pAmbienteStaging = false)
        {
            // Staging always uses the fixed address and ignores the configured one. Only the
            // production address comes from the environment configuration.
            return new TLauncher.API.moduli.pago_pa.CApiServerPagoPA(pAmbienteStaging == false ? CContestoApplicazione.GetInstance().Configurazione.Ambiente.UrlServerApiPagoPA : "https://apipagopa-staging.example/", pAmbienteStaging);
        }

        /// <summary>
        /// Restituisce il gestore api del modulo Fiscali. Non c'è bisogno di implementare i vari brand perchè quella funzionalità
        /// è accessibile solo dalle tmaxlab.
        /// </summary>
        /// <returns>Restituisce il gestore api del modulo Fiscali.</returns>
        public static API.moduli.fiscali.IApiFiscali getFiscaliApiHelper(bool pAmbienteStaging = false)
        {
            CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            // Only DalriNixLab has a fiscal client. Gartevia also reaches the exception below, even
            // though both brands are supported by the other modules.
            if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new TLauncher.API.moduli.fiscali.CApiServerFiscaliDalriNixLab();

            throw new NotImplementedException(
                $"In '{TLauncher.varie.CUtility.GetFunzioneChiamante()}' " +
                $"per il brand '{contesto.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api fiscali appropriato.");
        }

        /// <summary>
        /// Restituisce il gestore api del modulo backup. Non c'è bisogno di implementare i vari brand perchè quella funzionalità
        /// è accessibile solo dalle tmaxlab.
        /// </summary>
        /// <returns>Restituisce il gestore api del modulo backup.</returns>
        public static TLauncher.API.moduli.gestione_backup.IApiBackup getBackupApiHelper(bool pAmbienteStaging = false)
        {
            CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            // The pAmbienteStaging parameter does not affect the choice. Only the brand decides,
            // and only DalriNixLab gets a client.
            if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new API.moduli.gestione_backup.CApiServerBackupDalriNixLab();

            throw new NotImplementedException(
                $"In '{TLauncher.varie.CUtility.GetFunzioneChiamante()}' " +
                $"per il brand '{contesto.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api backup appropriato.");
        }

        /// <summary>
        /// This factory does not look at the brand or at pAmbienteStaging, so every brand gets the
        /// same postal client.
        /// </summary>
        public static API.moduli.postalizzazione.IApiPostalizzazione getPostalizzazioneApiHelper(bool pAmbienteStaging = false)
        {
            CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            return new CApiPostalizzazione();
        }



        /// <summary>
        /// An Gartevia privacy client exists, but this factory does not return it for that brand.
        /// </summary>
        internal static API.moduli.privacy.IApiPrivacy getPrivacyApiHelper()
        {
       CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.Gartevia)
            {
                // With a debugger attached, execution stops here before the exception is thrown.
                // Without one, only the exception is seen.
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw new NotImplementedException("Non implementato");
            }
            else if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new API.moduli.privacy.CApiServerPrivacyDalriNixLab();

            // The message says "crm" even though this is the privacy factory, so don't search the
            // logs by module name alone.
            throw new NotImplementedException(
                $"In '{TLauncher.varie.CUtility.GetFunzioneChiamante()}' " +
                $"per il brand '{contesto.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api crm appropriato.");
        }

        internal static API.moduli.ticket.IApiTicket getTicketApiHelper()
        {
            CContestoApplicazione contesto = CContestoApplicazione.GetInstance();

            // Gartevia stops the debugger and throws, so only DalriNixLab can open tickets.
            if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.Gartevia)
            {
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                throw new NotImplementedException("Non implementato");
            }
            else if (contesto.Configurazione.TemaDistributore.Brand == TLauncher.varie.tipiSoftware.EnumBrandSoftware.DalriNixLab)
                return new API.moduli.ticket.CApiServerTicketDalriNixLab();

            throw new NotImplementedException(
                $"In '{TLauncher.varie.CUtility.GetFunzioneChiamante()}' " +
                $"per il brand '{contesto.Configurazione.TemaDistributore.Brand}' impossibile ottenere il gestore Api appropriato.");
        }
    }
}
