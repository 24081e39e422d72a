/*
 * VoIP states with fixed numeric values; alias names share a value, so SipOk and VoipConnesso are
 * both 10.
 */
namespace TLauncher.Comunicazioni
{
    public enum EnumStatoVoip
    {
        NonDefinito = 0, None = NonDefinito,
        VoipConnesso = 10, SipOk = VoipConnesso,
        VoipDisconnesso = 20, VoipDisconesso = VoipDisconnesso, SipAnomalia = VoipDisconnesso, Offline = VoipDisconnesso,
        VoipSquilla = 30, SipSquilla = VoipSquilla,
        VoipNonSquilla = 40,
        Online = 50, Connesso = Online,
        NonConnessoAnomalia = 60
    }
}
