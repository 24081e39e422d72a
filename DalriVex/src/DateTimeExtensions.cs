using System;

namespace DalriVex
{
    /// <summary>
    /// Date formatting helpers that always use the invariant culture, so output does not change
    /// with the machine's regional settings.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static string ToIso8601(this DateTime dateTime)
        {
            //2018-12-03T10:56:51.043Z
            return dateTime.ToUniversalTime().Formatta("yyyy-MM-ddTHH:mm:ss.fffZ"); // 2018-12-03T10:56:51.043Z
        }

        /// <summary>
        /// Formats with the invariant culture; the format string is passed to DateTime.ToString
        /// unchanged.
        /// </summary>
        public static string Formatta(this DateTime dateTime, String formato)
        {
            return dateTime.ToString(formato, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// As Formatta, converting to local time first when pOraLocale is set; a date never set
        /// (DateTime.MinValue) gives pTestoDataNonDisponibile.
        /// </summary>
        public static string Formatta(this DateTime dateTime, String formato, bool pOraLocale, String pTestoDataNonDisponibile)
        {
            if (dateTime == DateTime.MinValue) return pTestoDataNonDisponibile;
            return (pOraLocale ? dateTime.ToLocalTime() : dateTime).Formatta(formato);
        }
    }
}
