/*
 * Toast action kinds. Commands are found by member name, not by numeric value.
 */
namespace TLauncher.forms.toast
{
    public enum EnumToastActions
    {
        None = 0,
        Generica = 10,
        ChiamataVoip = 20,
        ApriListaAggiornamenti = 30,
        NuovaNotizia = 40
    }
}
