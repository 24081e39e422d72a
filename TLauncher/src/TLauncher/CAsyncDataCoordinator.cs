/*
 * Lets callers await until both the gestionali and licence loads have been signalled.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using DalriNixCommon;

namespace TLauncher
{
    public class CAsyncDataCoordinator
    {
        private readonly TaskCompletionSource _gestionaliLoaded = new();
        private readonly TaskCompletionSource _licenzeLoaded = new();

        /// <summary>
        /// TrySetResult ignores repeated calls; WaitAllAsync completes only once both setters have
        /// run.
        /// </summary>
        public void SetGestionaliLoaded() => _gestionaliLoaded.TrySetResult();
        public void SetLicenzeLoaded() => _licenzeLoaded.TrySetResult();

        public Task WaitAllAsync() => Task.WhenAll(_gestionaliLoaded.Task, _licenzeLoaded.Task);


    }
}
