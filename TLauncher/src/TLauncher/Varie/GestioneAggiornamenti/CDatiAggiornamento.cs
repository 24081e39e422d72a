/*
 * Holds the result of one update check: the state, the available and last minor release versions,
 * the version type and the chosen version. The constructor starts in the no-update state,
 * ImpostaStato records a found update, and ImpostaStatoErrore clears the version data for a failed
 * check.
 */
using System;

namespace TLauncher.varie.GestioneAggiornamenti
{
    public class CDatiAggiornamento
    {
        public Version? VersioneDisponibile { get; set; }
        public Version? LastMinorRelease { get; set; }
        public string? TipoVersione { get; set; }
        public EnumTipoAggiornamento StatoAggiornamento { get; set; }
        public bool RichiedeAggiornamentoTuttiPC { get; set; }
        public bool RichiedeAggiornamentoDB { get; set; }
        public Version? VersioneScelta { get; set; }

        /// <summary>Errors of the last update check of this row (shown in its tooltip).</summary>
        public List<CError> StatoAggiornamentoErroList { get; } = new List<CError>();

        /// <summary>
        /// The comparison ignores case, so "Test" also counts; the empty string set by the
        /// constructor and ImpostaStatoErrore gives false.
        /// </summary>
        public bool VersioneDiTest => TipoVersione!.Equals("test", StringComparison.OrdinalIgnoreCase);

        public CDatiAggiornamento()
        {
            StatoAggiornamento = EnumTipoAggiornamento.NessunAggiornamento;
            VersioneDisponibile = null;
            LastMinorRelease = null;
            TipoVersione = "";
            RichiedeAggiornamentoTuttiPC = false;
            RichiedeAggiornamentoDB = false;
            VersioneScelta = null;
        }

        /// <summary>
        /// Leaves both Richiede flags and the error list unchanged.
        /// </summary>
        public void ImpostaStato(EnumTipoAggiornamento stato, Version versioneDisponibile, Version lastMinorRelease, string tipoVersione, Version? versioneScelta)
        {
            StatoAggiornamento = stato;
            VersioneDisponibile = versioneDisponibile;
            LastMinorRelease = lastMinorRelease;
            TipoVersione = tipoVersione;
            VersioneScelta = versioneScelta;
        }

        /// <summary>
        /// Returns the same instance so a caller can mark the error and pass the object on in one
        /// expression.
        /// </summary>
        public CDatiAggiornamento ImpostaStatoErrore(EnumTipoAggiornamento pStato)
        {
            StatoAggiornamento = pStato;
            VersioneDisponibile = null;
            LastMinorRelease = null;
            TipoVersione = "";
            VersioneScelta = null;
            return this;
        }

    }
}
