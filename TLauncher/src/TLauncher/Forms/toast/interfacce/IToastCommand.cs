namespace TLauncher.forms.toast.interfacce
{
    /// <summary>
    /// Implementations receive the raw toast payload, which may be empty.
    /// </summary>
    public interface IToastCommand
    {
        /// <summary>
        /// Esegue la funzione associata al toast
        /// </summary>
        /// <param name="json"></param>
        void Execute(string json);
    }
}
