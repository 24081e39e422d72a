namespace TLauncher.varie
{
    /// <summary>Progress of a download or copy of files.</summary>
    public class CProgressDataFileCopy
    {
        public int Percentuale { get; set; }
    }
}
