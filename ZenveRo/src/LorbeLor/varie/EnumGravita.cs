/*
 * Severity levels; Highligh is a fourth level after OK, Warning and Error.
 */
using TLauncher.Comunicazioni;

namespace LorbeLor.varie
{
    public enum EnumGravita { OK, Warning, Error, Highligh, };
}
