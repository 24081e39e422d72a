/*
 * Holds the log database's connection details and joins them into a single connection string.
 */
#region

using Newtonsoft.Json;
using TLauncher.Varie;

#endregion



namespace TLauncher.Configurazione
{
    public class CConfigurazioneDatabaseLog
    {
        /// <summary>
        /// Rebuilt from the fields on each read and never serialized; a null field gives an empty
        /// value after its key.
        /// </summary>
        [JsonIgnore]
        public string ConnectionString => $"Host={Host};Port={Port};Database={Database};Username={User};Password={Password}";
        public string Host { get; set; }
        public string Port { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        [JsonEncrypt]
        public string Password { get; set; }


        public CConfigurazioneDatabaseLog()
        {
            
        }
    }
}
