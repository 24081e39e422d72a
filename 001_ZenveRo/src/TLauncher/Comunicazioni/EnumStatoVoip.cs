namespace TLauncher.Comunicazioni
{
    /// <summary>
    /// The values are spaced by ten and stored as numbers, so changing them alters stored or
    /// compared values.
    /// </summary>
    public enum EnumStatoVoip
    {
        NonDefinito = 0,
        VoipConnesso = 10,
        VoipDisconnesso = 20,
        VoipSquilla = 30,
        VoipNonSquilla = 40
    }
}
