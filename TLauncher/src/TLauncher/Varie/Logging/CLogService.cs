using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TLauncher.Varie.Logging
{

    /// <summary>
    /// Si occupa di gestire il log dell'applicazione
    /// </summary>
    public class CLogService
    {
        private string _separatorePerFormattazione = Environment.NewLine;

        private static CContestoApplicazione App { get { return CContestoApplicazione.GetInstance(); } }

        private static string GetCallerInfo(string memberName, string sourceFilePath, int sourceLineNumber)
        {
            string result = "";
            try
            {
                string stackTrace = "";

                // The stack trace is captured only when the configuration enables it, since
                // walking the stack on every log call costs time.
                if (App.Configurazione != null && App.Configurazione.IncludiStackTraceNeiLog)
                {
                    var st = new StackTrace(true);
                    var righe = st.ToString()
                                  .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                  .Where(line => !line.Contains("in System.")) // escludo stacktrace della sistema
                                  .ToList();

                    stackTrace = string.Join("\n", righe);

                }

                result = $"Dettagli chiamante:\n" +
                    $"SourceFilePath: '{sourceFilePath}'\n" +
                    $"MemberName: '{memberName}'\n" +
                    $"SourceLineNumber: '{sourceLineNumber}'\n\n\n" +
                    $"StackTrace: '{stackTrace}'";

            }
            catch (Exception)
            {
                // se non riesco a catturare info sul chiamante pazienza
            }

            return result;
        }

        /// <summary>
        /// Scrive un messaggio in un file di log in sola apppedning
        /// </summary>
        /// <param name="message">Messaggio</param>
        /// <param name="gravita">Gravita del log</param>
        /// <param name="messaggioBreve">messaggio breve per l'elemento della lista da gestire nella classe pa-CGestioneLogFormTray</param>
        /// <param name="categoria">Categoria dell'errore 'Autenticazione','Update','API' ecc.</param>
        /// <param name="memberName">Non metterlo - Lasciare il valore di default: mi dice il nome del chiamante (Metodo)</param>
        /// <param name="sourceFilePath">Non metterlo - Lasciare il valore di default: mi dice il percorso file in cui viene eseguita la funzione</param>
        /// <param name="sourceLineNumber">>Non metterlo - Lasciare il valore di default: mi dice la linea del file</param>
        public void LogMessage(string message, EnumGravita gravita = EnumGravita.OK, string messaggioBreve = "", string categoria = "", [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            LogMessageInternal(message, gravita, messaggioBreve, null, categoria, GetCallerInfo(memberName, sourceFilePath, sourceLineNumber));
        }

        public void LogDatabaseMessage(string message, EnumGravita gravita, string messaggioBreve = "", string categoria = "", [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            LogMessageInternal(message, gravita, messaggioBreve, null, categoria, GetCallerInfo(memberName, sourceFilePath, sourceLineNumber));
        }

        /// <summary>
        /// Scrive un messaggio di errore in un file di log in sola apppedning
        /// </summary>
        /// <param name="message">Messaggio</param>
        /// <param name="ex">Exception. Se l'errore è causato da una Exception mi riporta lo stacktrace</param>
        /// <param name="messaggioBreve">messaggio breve</param>
        /// <param name="categoria">Categoria dell'errore 'Autenticazione','Update','API' ecc.</param>
        /// <param name="memberName">Non metterlo - Lasciare il valore di default: mi dice il nome del chiamante (Metodo)</param>
        /// <param name="sourceFilePath">Non metterlo - Lasciare il valore di default: mi dice il percorso file in cui viene eseguita la funzione</param>
        /// <param name="sourceLineNumber">>Non metterlo - Lasciare il valore di default: mi dice la linea del file</param>
        public void LogError(string message, string messaggioBreve = "", Exception ex = null, string categoria = "", [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            LogMessageInternal(message, EnumGravita.Error, messaggioBreve, ex, categoria, GetCallerInfo(memberName, sourceFilePath, sourceLineNumber));
        }

        /// <summary>
        /// Scrive un messaggio di warning in un file di log in sola apppedning
        /// </summary>
        /// <param name="message">Messaggio</param>
        /// <param name="messaggioBreve">Messaggio breve</param>
        /// <param name="categoria">Categoria dell'errore 'Autenticazione','Update','API' ecc.</param>
        /// <param name="memberName">Non metterlo - Lasciare il valore di default: mi dice il nome del chiamante (Metodo)</param>
        /// <param name="sourceFilePath">Non metterlo - Lasciare il valore di default: mi dice il percorso file in cui viene eseguita la funzione</param>
        /// <param name="sourceLineNumber">>Non metterlo - Lasciare il valore di default: mi dice la linea del file</param>
        public void LogWarning(string message, string messaggioBreve = "", string categoria = "", [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            LogMessageInternal(message, EnumGravita.Warning, messaggioBreve, null, categoria, GetCallerInfo(memberName, sourceFilePath, sourceLineNumber));
        }
        
        /// <summary>
        /// Scrive un messaggio di testing cioè che parte solo in debugging
        /// </summary>
        public void LogTesting(string message, string messaggioBreve = "", string categoria = "Test", [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (CContestoApplicazione.isDebugging)
                LogMessageInternal(message, EnumGravita.Testing, messaggioBreve, null, categoria, GetCallerInfo(memberName, sourceFilePath, sourceLineNumber));
        }

        private static void TogliCaratteriSpeciali(ref string testo)
        {
            // Replaces each CR and LF with a space, so the length of the text does not change.
            testo = testo.Replace("\n", " ").Replace("\r", " ");
        }

        private static bool LogAttivo(EnumGravita gravita)
        {
            // Errors are always logged; other severities are logged only when advanced operations
            // or logging are enabled.
            return CContestoApplicazione.AbilitaOperazioniAvanzate || (App.Configurazione != null && App.Configurazione.AbilitaLog) || gravita == EnumGravita.Error;
        }
              
        private void LogMessageInternal(string message, EnumGravita gravita, string messaggioBreve = "", Exception ex = null, string categoria = "", string dettagliChiamante = "")
        {
            if (!LogAttivo(gravita))
                return;

            ILogger logger = Log.Logger;

            if (!string.IsNullOrEmpty(dettagliChiamante))
                message = message + _separatorePerFormattazione + _separatorePerFormattazione + dettagliChiamante;
            
            switch (gravita)
            {
                case EnumGravita.OK:
                case EnumGravita.Highligh:
                    logger.ForContext("ShortMessage", messaggioBreve).ForContext("Category", categoria).ForContext("Exception", ex).Information(message);
                    break;
                case EnumGravita.Warning:
                // Testing entries use the Warning level, which keeps them visible when lower
                // levels are filtered.
                case EnumGravita.Testing:
                    logger.ForContext("ShortMessage", messaggioBreve).ForContext("Category", categoria).ForContext("Exception", ex).Warning(message);
                    break;
                case EnumGravita.Error:
                    logger.ForContext("ShortMessage", messaggioBreve).ForContext("Category", categoria).ForContext("Exception", ex).Error(message);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restituisce la lista dei log
        /// </summary>
        /// <returns>Lista dei log sotto forma di oggetti CEventoLog</returns>
        public List<CEventoLog> GetLog()
        {
            // Returns the program-wide list itself, not a copy, so later log entries show up in
            // it.
            return Program.CustomLog;
        }
    }
}
