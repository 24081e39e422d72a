/*
 * Opens a URL or file with the system shell on a dedicated STA thread and blocks until the launch
 * call returns.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using TLauncher.varie;

namespace TLauncher.Varie.GestioneApriBrowser
{
    public class CGestoreApriBrowser
    {
        public CGestoreApriBrowser()
        {
        }

        public static CResult<bool> ApriUrlInBrowser(string url)
        {
            try
            {
                Thread staThread = new Thread(() =>
                {
                    try
                    {
                        // Errors here are shown in a message box and never reach the caller, so
                        // the method still returns success.
                        Process.Start(new ProcessStartInfo(url)
                        {
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Errore nell'apertura del browser: " + ex.Message);
                    }
                });

                // Shell execution may use COM, which needs a single-threaded apartment, and the
                // apartment must be set before Start.
                staThread.SetApartmentState(ApartmentState.STA);
                staThread.Start();
                staThread.Join();

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                // Only failures in creating, starting or joining the thread end up here.
                return new CErrorResult<bool>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'");
            }
        }
    }
}
