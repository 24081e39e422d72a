using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TLauncher.varie;

/// <summary>A gestionale started by the launcher and still running: its process and its configuration.</summary>
public class CIstanzaGestionale
{
    public int ProcessID { get; set; }
    public int ConfigId { get; set; }

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>Brings the program's main window in front of the others, where the system allows it.</summary>
    public void BringWindowToFront()
    {
        try
        {
            var handle = Process.GetProcessById(ProcessID).MainWindowHandle;
            if (handle != IntPtr.Zero) SetForegroundWindow(handle);
        }
        catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            CContestoApplicazione.GetInstance()?.LogService.LogWarning($"Impossibile portare in primo piano il processo {ProcessID}: {ex.Message}");
        }
    }
}
