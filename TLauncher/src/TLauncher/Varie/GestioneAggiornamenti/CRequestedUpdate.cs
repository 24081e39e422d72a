using System;
using TLauncher.varie.tipiSoftware;

namespace TLauncher.varie.GestioneAggiornamenti
{
    /// <summary>
    /// Value-equal on the current version, requested version and software, so the same request
    /// queued twice counts as one.
    /// </summary>
    public class CRequestedUpdate
    {
        public string versioneAttuale {  get; set; }

        public string versioneRichiesta { get; set; }

        public CSoftware software {  get; set; }

        /// <summary>
        /// Ridefinizione dell'Equals, necessaria per l'utilizzo
        /// di LINQ Any e per l'aggiunta delle entries nel dictionary
        /// tramite il metodo TryAdd
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object? obj)
        {
            if (obj is CRequestedUpdate other)
            {
                // Uses string == on both versions, so two nulls match and case differences do not.
                return versioneAttuale == other.versioneAttuale
                    && versioneRichiesta == other.versioneRichiesta
                    && Object.Equals(software, other.software);
            }

            return false;
        }

        /// <summary>
        /// Ridefinizione del metodo GetHashCode, obbligatoria quando
        /// è ridefinito l'Equals. Utilizzato per l'aggiunta delle entries
        /// nel dictionary tramite il metodo TryAdd
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Must hash exactly the fields Equals compares; if CSoftware does not override
            // equality, software is compared by reference.
            return HashCode.Combine(versioneAttuale, versioneRichiesta, software); ;
        }
    }
}
