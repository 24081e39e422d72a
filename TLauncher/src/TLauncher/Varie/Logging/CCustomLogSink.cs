using System;
using System.Collections.Generic;
using Serilog.Core;
using Serilog.Events;

namespace TLauncher.Varie.Logging
{
    /// <summary>
    /// Sink personalizzato per salvare i log in una lista in memoria
    /// </summary>
    public class CCustomLogSink : ILogEventSink
    {
        
        private readonly IFormatProvider _formatProvider;
        private readonly List<CEventoLog> _eventiList;

        public CCustomLogSink(List<CEventoLog> eventiList, IFormatProvider formatProvider)
        {
            _eventiList = eventiList;
            _formatProvider = formatProvider;
        }


        /// <summary>
        /// Each event is appended to the shared list passed in, which is the same instance
        /// GetCustomLog returns.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            // Ottieni le proprietà del log event
            var logEntry = new CEventoLog
            {
                Timestamp = logEvent.Timestamp.LocalDateTime,
                Level = logEvent.Level.ToString(),
                Message = logEvent.RenderMessage(_formatProvider),
                Exception = logEvent.Exception != null ? logEvent.Exception.ToString() : (logEvent.Properties.ContainsKey("Exception") ? logEvent.Properties["Exception"].ToString() : null),
                ShortMessage = logEvent.Properties.ContainsKey("ShortMessage") ? logEvent.Properties["ShortMessage"].ToString() : null,
                Category = logEvent.Properties.ContainsKey("Category") ? logEvent.Properties["Category"].ToString() : null,
            };

            // Aggiungi la voce di log alla lista in memoria
            lock (_eventiList)
            {
                _eventiList.Add(logEntry);
            }
        }

        /// <summary>
        /// Ritorna i log
        /// </summary>
        /// <returns>List CEventoLog</returns>
        public List<CEventoLog> GetCustomLog()
        {
            return _eventiList;
        }

    }
}
