// Stand-in for the AutoUpdater.NET library (not served by any registry): where the update dialog keeps the
// user's "skip this version" and "remind me later" choices, here a small JSON file.
using Newtonsoft.Json;

namespace AutoUpdaterDotNET
{
    public interface IPersistenceProvider
    {
        Version GetSkippedVersion();
        DateTime? GetRemindLater();
        void SetSkippedVersion(Version version);
        void SetRemindLater(DateTime? remindLaterAt);
    }

    /// <summary>Keeps the choices in a JSON file: {"SkippedVersion": "1.2.3.4", "RemindLaterAt": "..."}.</summary>
    public class JsonFilePersistenceProvider : IPersistenceProvider
    {
        private sealed class Dati
        {
            public string SkippedVersion { get; set; }
            public DateTime? RemindLaterAt { get; set; }
        }

        public string FileName { get; }

        public JsonFilePersistenceProvider(string jsonPath)
        {
            FileName = jsonPath ?? throw new ArgumentNullException(nameof(jsonPath));
        }

        private Dati Leggi()
        {
            try
            {
                return File.Exists(FileName) ? JsonConvert.DeserializeObject<Dati>(File.ReadAllText(FileName)) ?? new Dati() : new Dati();
            }
            catch (JsonException)
            {
                return new Dati(); // an unreadable file counts as no choice made
            }
        }

        private void Scrivi(Action<Dati> modifica)
        {
            var dati = Leggi();
            modifica(dati);
            var cartella = Path.GetDirectoryName(Path.GetFullPath(FileName));
            if (!string.IsNullOrEmpty(cartella)) Directory.CreateDirectory(cartella);
            File.WriteAllText(FileName, JsonConvert.SerializeObject(dati, Formatting.Indented));
        }

        public Version GetSkippedVersion() => Version.TryParse(Leggi().SkippedVersion, out var v) ? v : null;

        public DateTime? GetRemindLater() => Leggi().RemindLaterAt;

        public void SetSkippedVersion(Version version) => Scrivi(d => d.SkippedVersion = version?.ToString());

        public void SetRemindLater(DateTime? remindLaterAt) => Scrivi(d => d.RemindLaterAt = remindLaterAt);
    }
}
