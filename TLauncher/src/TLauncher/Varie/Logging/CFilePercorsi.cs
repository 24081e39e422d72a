using System.Runtime.CompilerServices;

namespace TLauncher.Varie.Logging
{
    /// <summary>
    /// The source file and line of the caller, for log calls that pass them explicitly to CLoggerHelper
    /// (the compiler fills them in where the call is written).
    /// </summary>
    public static class CFilePercorsi
    {
        public static string GetSourceFilePath([CallerFilePath] string pPercorsoFile = "") => pPercorsoFile;

        public static int GetLineNumber([CallerLineNumber] int pNumeroRiga = 0) => pNumeroRiga;
    }
}
