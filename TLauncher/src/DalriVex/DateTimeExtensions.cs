using System.Globalization;

namespace DalriVex
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Serializzazione in ISO8601.
        /// </summary>
        /// <returns>Data e ora come stringa.</returns>
        /// <remarks>Per la documentazione si veda: https://www.w3.org/TR/NOTE-datetime</remarks>
        public static string ToIso8601(this DateTime dateTime) => Formatta(dateTime.ToUniversalTime(), "yyyy-MM-ddTHH:mm:ss.fffZ");

        /// <summary>
        /// Invariant culture keeps separators and digits fixed whatever the machine's regional
        /// settings are.
        /// </summary>
        public static string Formatta(this DateTime dateTime, string formato)
        {
            return dateTime.ToString(formato, CultureInfo.InvariantCulture);
        }
    }
}
