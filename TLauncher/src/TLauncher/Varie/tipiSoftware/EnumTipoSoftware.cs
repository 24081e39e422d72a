/*
 * Software types. NonDefinito is zero, so an unset value reads as undefined.
 */
namespace TLauncher.varie.tipiSoftware
{
    public enum EnumTipoSoftware
    {
        NonDefinito = 0,
        Geco = 10,
        Caronte = 20
    }
}
