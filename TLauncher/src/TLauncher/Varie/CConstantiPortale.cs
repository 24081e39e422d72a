namespace TLauncher.varie
{
    /// <summary>Fixed figures shared by the launcher's windows.</summary>
    public static class CConstantiPortale
    {
        /// <summary>Milliseconds in one second (the sampling interval is asked in seconds and given to the monitor in milliseconds).</summary>
        public const int _MillisecondiSecondo = 1000;
    }
}
