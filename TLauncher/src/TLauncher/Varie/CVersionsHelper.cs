/*
 * Parses and compares application and database version numbers to decide whether an executable may
 * run against a database and whether a database change needs every PC updated. The comparison
 * method returns an enum state and is the core used by the two checks. The string helpers build
 * the version tag used in update requests.
 */
using System;
using System.Threading.Tasks;
using TLauncher.Configurazione;
using TLauncher.GestioneUtenti;
using TLauncher.varie.GestioneAggiornamenti;

namespace TLauncher.varie
{
    public class CVersionsHelper
    {
        public static Version StringToVersion(string pVersione)
        {
            // Null, empty or unparsable strings all return null. For example, "5" returns null
            // because Version needs at least a major and a minor part.
            if (string.IsNullOrEmpty(pVersione))
                return null;

            Version versionDB = null;
            try
            {
                versionDB = new Version(pVersione);
            }
            catch (Exception ex)
            {
                versionDB = null;
            }
            return versionDB;
        }

        /// <summary>
        /// Build and revision are ignored, so this is true only when the major or minor number
        /// grows. For example, 2.3 to 2.4 gives true, while 2.3.1 to 2.3.5 gives false. A null
        /// argument gives false.
        /// </summary>
        public static bool VerificaSeRichiedeAggiornamentoTuttiPC(Version pVersioneAttualeDB, Version pVersioneNuovaDB)
        {
            if (pVersioneAttualeDB == null || pVersioneNuovaDB == null)
            {
                return false;
            }

            return IsVersioneArispettoAVersioneB(pVersioneAttualeDB, pVersioneNuovaDB, true, true) == GestioneAggiornamenti.EnumStatoVersioneApplicazione.Obsoleta;
        }
        /// <summary>
        /// The executable may run when its version is equal to or ahead of the database version,
        /// ignoring revision. Sconosciuta, for example from a null executable version, yields
        /// false.
        /// </summary>
        public static async Task<bool> VerificaSePossoEseguire(CConfigurazioneGestionale gestionale)
        {
            var esitoVersioneDb = await gestionale.GetDatiVersioneGestionale();
            if (esitoVersioneDb.Failure)
            {
                // Unlike the other checks, a failed version read throws instead of returning
                // false.
                throw new Exception($"Impossibile prelevare i dati versione per il gestionale {gestionale}");
            }
            var statoVersioneApp = IsVersioneArispettoAVersioneB(gestionale.VersioneEseguibile, esitoVersioneDb.Data.VersioneAttualeDB, false, true);
            return statoVersioneApp == GestioneAggiornamenti.EnumStatoVersioneApplicazione.Uguale || statoVersioneApp == GestioneAggiornamenti.EnumStatoVersioneApplicazione.Avanzata;
        }

        public static string FormatVersionForFile(string pVersione)
        {
            return pVersione;
        }
        /// <summary>
        /// For example, "1.2" and "1.3" give "1.2_to_1.3". Null inputs leave the corresponding side
        /// empty.
        /// </summary>
        public static string FormatVersionForUpdateRequest(string pFromVersion, string pToVersione)
        {
            return $"{FormatVersionForFile(pFromVersion)}_to_{FormatVersionForFile(pToVersione)}";
        }

        /// <summary>
        /// The A version is checked against the B version part by part, from major down to
        /// revision. The ignore flags stop the comparison and report Uguale once only ignored parts
        /// remain. A null A makes the Equals call throw, which is caught and reported as
        /// Sconosciuta.
        /// </summary>
        public static EnumStatoVersioneApplicazione IsVersioneArispettoAVersioneB(Version pVersioneA, Version pVersioneB, bool pIgnoraBuild, bool pIgnoraRevisione)
        {
            try
            {
                var versioneA = pVersioneA;
                var versioneB = pVersioneB;

                if(versioneA.Equals(versioneB))
                {
                    return EnumStatoVersioneApplicazione.Uguale;
                }
                else if (versioneA.CompareTo(versioneB) < 0)
                {
                    if (versioneA.Major < versioneB.Major)
                    {
                        return EnumStatoVersioneApplicazione.Obsoleta;
                    }
                    else if (versioneA.Minor < versioneB.Minor)
                    {
                        return EnumStatoVersioneApplicazione.Obsoleta;
                    }
                    else if(pIgnoraBuild)
                    {
                        return EnumStatoVersioneApplicazione.Uguale;
                    }
                    else if (versioneA.Build < versioneB.Build)
                    {
                        return EnumStatoVersioneApplicazione.Obsoleta;
                    }
                    else if (pIgnoraRevisione)
                    {
                        return EnumStatoVersioneApplicazione.Uguale;
                    }
                    else if (versioneA.Revision < versioneB.Revision)
                    {
                        return EnumStatoVersioneApplicazione.Obsoleta;
                    }
                    else
                    {
                        return EnumStatoVersioneApplicazione.Uguale;
                    }
                }
                else
                {
                    // Mirrors the branch above. Example: A=1.2.5 and B=1.2.3 with build not
                    // ignored gives 5 > 3, so Avanzata. With build ignored, the result is Uguale.
                    if (versioneA.Major > versioneB.Major)
                    {
                        return EnumStatoVersioneApplicazione.Avanzata;
                    }
                    else if (versioneA.Minor > versioneB.Minor)
                    {
                        return EnumStatoVersioneApplicazione.Avanzata;
                    }
                    else if (pIgnoraBuild)
                    {
                        return EnumStatoVersioneApplicazione.Uguale;
                    }
                    else if (versioneA.Build > versioneB.Build)
                    {
                        return EnumStatoVersioneApplicazione.Avanzata;
                    }
                    else if (pIgnoraRevisione)
                    {
                        return EnumStatoVersioneApplicazione.Uguale;
                    }
                    else if (versioneA.Revision > versioneB.Revision)
                    {
                        return EnumStatoVersioneApplicazione.Avanzata;
                    }
                    else
                    {
                        return EnumStatoVersioneApplicazione.Uguale;
                    }
                }
            }
            catch (Exception ex) 
            {
                return EnumStatoVersioneApplicazione.Sconosciuta;
            }
        }
    }
}
