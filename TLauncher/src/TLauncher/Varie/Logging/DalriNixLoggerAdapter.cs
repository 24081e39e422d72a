/*
 * Forwards the postal-dispatch library's info, warning and error log calls to the launcher's
 * CLoggerHelper, tagging each with the source "Postalizzazione".
 */
namespace TLauncher.Varie.Logging
{
    /// <summary>The launcher's log as the logger that the postal-dispatch library writes to.</summary>
    public class DalriNixLoggerAdapter : Postalizzazione.IPostalizzazioneLogger
    {
        private readonly CLoggerHelper _logger;

        public DalriNixLoggerAdapter(CLoggerHelper pLogger) => _logger = pLogger;

        public void LogInfo(string messaggio) => _logger.LogMessage(messaggio, "Postalizzazione");

        public void LogWarning(string messaggio) => _logger.LogWarning(messaggio, "Postalizzazione");

        /// <summary>
        /// The exception, null by default, goes through unchanged beside the message.
        /// </summary>
        public void LogError(string messaggio, Exception eccezione = null) => _logger.LogError(messaggio, eccezione, "Postalizzazione");
    }
}
