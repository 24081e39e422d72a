/*
 * Software brands. NonDefinito is zero, and the others follow in steps of ten.
 */
namespace TLauncher.varie.tipiSoftware
{
    public enum EnumBrandSoftware
    {
        NonDefinito = 0,
        DalriNixLab = 10,
        Gartevia = 20,
        Melreno = 30,
        CysaTix = 40,
        Nadir = 50
    }
}
