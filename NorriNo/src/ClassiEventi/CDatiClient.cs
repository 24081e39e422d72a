namespace NorriNo.ClassiEventi
{
    /// <summary>A client of a CNamedPipesServer: the process at the other end, the id it sent with Hello and its connection.</summary>
    public class CDatiClient
    {
        public int Pid { get; set; }
        public string NomeProcesso { get; set; }
        public Guid IdClient { get; set; }
        public string NomeConnessione { get; set; }
        public DateTime DataConnessione { get; set; } = DateTime.Now;
        /// <summary>True once the client's Hello has been accepted.</summary>
        public bool Connesso { get; set; }

        public override string ToString() => $"PID {Pid} ({NomeProcesso}), client {IdClient}, connessione {NomeConnessione}";
    }

    /// <summary>An exception caught by a CNamedPipesServer, with what it was doing.</summary>
    public class CDatiEccezione
    {
        public string Messaggio { get; set; }
        public string Contesto { get; set; }
        public Exception Exception { get; set; }

        public override string ToString() => $"{Contesto}: {Messaggio}";
    }
}
