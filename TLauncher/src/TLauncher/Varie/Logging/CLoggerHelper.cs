/*
 * Wraps the application's log service for a single class. Each call sends the calling method's
 * name as the short message and the stored class name as the category. The caller attributes are
 * forwarded explicitly, so the log service records the original call site rather than this helper.
 */
using System.Runtime.CompilerServices;

namespace TLauncher.Varie.Logging
{

    public class CLoggerHelper
    {
        private readonly CContestoApplicazione _app;
        private readonly string _className;

        public CLoggerHelper(CContestoApplicazione app, string className)
        {
            _app = app;
            _className = className;
        }

        public void LogMessage(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // memberName fills both the short-message slot and the caller-name slot of LogMessage.
            _app.LogService.LogMessage(message, EnumGravita.OK, memberName, _className, memberName, sourceFilePath, sourceLineNumber);
        }

        public void LogWarning(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            _app.LogService.LogWarning(message, memberName, _className, memberName, sourceFilePath, sourceLineNumber);
        }

        public void LogError(string message, Exception? exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            _app.LogService.LogError(message, memberName, exception, _className, memberName, sourceFilePath, sourceLineNumber);
        }

        public void LogException(Exception? exception = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // The message is built from the member name, for example "Errore imprevisto in Salva".
            // The exception itself is passed separately.
            _app.LogService.LogError("Errore imprevisto in " + memberName, memberName, exception, _className, memberName, sourceFilePath, sourceLineNumber);
        }


        public void LogTesting(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            _app.LogService.LogTesting(message, memberName, _className, memberName, sourceFilePath, sourceLineNumber);
        }
    }
}
