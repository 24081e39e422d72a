using System.Globalization;

namespace TLauncher.varie
{
    /// <summary>Conversions of the texts that the REST services return.</summary>
    public static class CEstensioniStringa
    {
        /// <summary>The text as a whole number; 0 when it is empty or not a number.</summary>
        public static long toLong(this string pTesto) =>
            long.TryParse(pTesto?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long valore) ? valore : 0;

        /// <summary>
        /// A date or date-time sent by a service (ISO 8601 with or without "T", fractions of a second or time zone)
        /// as "yyyy-MM-dd HH:mm:ss", in the time zone it carries; "" for an empty text; a text that is not a date
        /// comes back trimmed.
        /// </summary>
        public static string PulisciData(this string pData)
        {
            if (string.IsNullOrWhiteSpace(pData)) return "";
            return DateTimeOffset.TryParse(pData.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTimeOffset data)
                ? data.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : pData.Trim();
        }
    }
}
