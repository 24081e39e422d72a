using System.ComponentModel;

namespace TLauncher.Forms.Varie
{
    /// <summary>Base of the view models bound to the forms: raises PropertyChanged when a value changes.</summary>
    public class CViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string pNomeProprieta) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pNomeProprieta));

        /// <summary>Stores pValore in pCampo; true, and PropertyChanged raised, when it differs from the old value.</summary>
        protected bool Set<T>(ref T pCampo, T pValore, string pNomeProprieta)
        {
            if (EqualityComparer<T>.Default.Equals(pCampo, pValore)) return false;
            pCampo = pValore;
            OnPropertyChanged(pNomeProprieta);
            return true;
        }
    }
}
