/*
 * Event argument types for TBox notifications. Each one carries the Ip string given to its
 * constructor as a get-only property. The data, alert and status variants also hold a CTBoxDati,
 * CTBoxAlert or TBoxSeverity value that is fixed at construction. Four of the five override
 * ToString to print their values inside square brackets.
 */
using TLauncher.Applicazione.MonitorPrestazioni;

internal class CTBoxDataEventArgs : EventArgs
{
    public string Ip { get; }

    public CTBoxDati Data { get; }

    public CTBoxDataEventArgs(string ip, CTBoxDati data)
    {
        Ip = ip;
        Data = data;
    }

    public override string ToString()
    {
        // Prints as [IP: ..., Alert: ...], with Data formatted by its own ToString; a null Data
        // leaves that slot empty.
        return $"[IP: {Ip}, Alert: {Data}]";
    }
}

internal class CTBoxAlertEventArgs : EventArgs
{
    public string Ip { get; }

    public CTBoxAlert Alert { get; }

    public CTBoxAlertEventArgs(string ip, CTBoxAlert data)
    {
        Ip = ip;
        Alert = data;
    }

    public override string ToString()
    {
        return $"[IP: {Ip}, Alert: {Alert}]";
    }
}

internal class CTBoxConnectionStartedEventArgs : EventArgs
{
    public string Ip { get; }

    public CTBoxConnectionStartedEventArgs(string ip)
    {
        Ip = ip;
    }

    public override string ToString()
    {
        return "[IP: " + Ip + "]";
    }
}

internal class CTBoxConnectionStoppedEventArgs : EventArgs
{
    public string Ip { get; }

    public CTBoxConnectionStoppedEventArgs(string ip)
    {
        Ip = ip;
    }

    public override string ToString()
    {
        return "[IP: " + Ip + "]";
    }
}

/// <summary>
/// Has no ToString override, so it prints as its type name.
/// </summary>
internal class CTBoxStatusChangedEventArgs : EventArgs
{
    public string Ip { get; }
    public TBoxSeverity StatoSalute { get; }

    public CTBoxStatusChangedEventArgs(string pTBoxIp, TBoxSeverity pStatoSalute)
    {
        Ip = pTBoxIp;
        StatoSalute = pStatoSalute;
    }
}
