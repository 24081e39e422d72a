using System.Drawing;

namespace TLauncher.Varie.Logging
{
    /// <summary>
    /// Log
    /// </summary>
    public class CEventoLog
    {
        /// <summary>
        /// Data ed ora dell'evento
        /// </summary>
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Livello dell'evento: verbose, debug, information, warning, error, fatal
        /// </summary>
        public string Level { get; set; }
        /// <summary>
        /// Messaggio dell'evento
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Eccezione associata all'evento di log
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Messaggio breve dell'evento (per apparire nella ToolBar delle notifiche)
        /// </summary>
        public string ShortMessage { get; set; }
        /// <summary>
        /// Categoria dell'evento ('Autenticazione','Update','API')
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// Ibnterpreta il livello del log e ritorna l'icona giusta
        /// </summary>
        public Image Icona
        {
            get
            {
                Image result = null;

                // Level is expected to be a Serilog level name; a null Level throws here.
                switch (Level.ToLowerInvariant())
                {
                    // Each read builds a new 24x24 bitmap; nothing is cached between reads.
                    case "information": result = CImageManager.ResizeImage_Old(SystemIcons.Information.ToBitmap(), 24, 24); break;
                    case "error": result = CImageManager.ResizeImage_Old(SystemIcons.Error.ToBitmap(), 24, 24); break;
                    case "warning": result = CImageManager.ResizeImage_Old(SystemIcons.Warning.ToBitmap(), 24, 24); break;
                    case "fatal": result = CImageManager.ResizeImage_Old(SystemIcons.Error.ToBitmap(), 24, 24); break;
                    case "debug": result = CImageManager.ResizeImage_Old(SystemIcons.Question.ToBitmap(), 24, 24); break;
                    case "verbose": result = CImageManager.ResizeImage_Old(SystemIcons.Asterisk.ToBitmap(), 24, 24); break;
                    // An unrecognized level gives a null icon.
                    default: break;
                }

                return result;
            }

        }


    }
}
