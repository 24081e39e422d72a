namespace TLauncher.varie
{
    /// <summary>
    /// Numbering starts at 1 so that a value equals the count of version parts it covers.
    /// </summary>
    public enum EnumVersionParts
    {
        Major = 1, // major part of a version
        Minor = 2, // minor part of a version
        Build = 3,
        Revision = 4,
    }
}
