/*
 * Backup settings for local and online copies. Each has an on/off flag and a day count; there is
 * also the local folder, a no-confirmation flag for online backups and the last run dates.
 * ToString renders them as a readable summary.
 */
using System;

namespace TLauncher.Database
{
    public class CParametriBackupGecoDB
    {
        public string CartellaBackupLocale { get; set; } = "";
        public bool AttivoLocale { get; set; } = false;
        public int GiorniLocale { get; set; }

        public bool AttivoOnline { get; set; } = false;
        public int GiorniOnline { get; set; }
        public bool NessunaConfermaOnline { get; set; } = false;
        public DateTime? DataUltimoBackupLocale { get; set; } // Nullable perché potrebbe non essere stato mai eseguito
        public DateTime? DataUltimoBackupOnline { get; set; } // Nullable

        /// <summary>
        /// Builds four lines: local status, online status and the two last-run dates. A missing
        /// date prints 'Mai eseguito', and others use the culture-dependent 'g' pattern. Example:
        /// AttivoLocale true, GiorniLocale 7 and an empty folder give 'Backup Locale: Attivo, ogni
        /// 7 giorni. Cartella: 'Non impostata'.'
        /// </summary>
        public override string ToString()
        {
            try
            {
                var sb = new System.Text.StringBuilder();

                sb.Append("Backup Locale: ");
                if (AttivoLocale)
                {
                    sb.Append($"Attivo, ogni {GiorniLocale} giorni. ");
                    sb.Append($"Cartella: '{(string.IsNullOrEmpty(CartellaBackupLocale) ? "Non impostata" : CartellaBackupLocale)}'. ");
                }
                else
                {
                    sb.Append("Non attivo.");
                }
                sb.AppendLine();

                sb.Append("Backup Online: ");
                if (AttivoOnline)
                {
                    sb.Append($"Attivo, ogni {GiorniOnline} giorni. ");
                    sb.Append($"Senza conferma: {(NessunaConfermaOnline ? "Sì" : "No")}. ");
                }
                else
                {
                    sb.Append("Non attivo.");
                }
                 sb.AppendLine();

                sb.AppendLine($"Data ultimo backup locale: {(DataUltimoBackupLocale.HasValue ? DataUltimoBackupLocale.Value.ToString("g") : "Mai eseguito")}.");
                sb.AppendLine($"Data ultimo backup online: {(DataUltimoBackupOnline.HasValue ? DataUltimoBackupOnline.Value.ToString("g") : "Mai eseguito")}.");

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any exception becomes a bracketed message, so callers get text instead of an
                // exception.
                return "[Errore in ToString: " + ex.Message + "]";
            }
        }
    }
}
