/*
 * Log severity levels, from OK at zero to Testing at four.
 */
namespace TLauncher.Varie.Logging
{
    public enum EnumGravita
    {
        OK                  = 0,
        Warning             = 1,
        Error               = 2,
        Highligh            = 3,
        Testing = 4
    }

}
