/*
 * Defines three fixed errors as sealed records over ErroreGestionale. Each record passes its own
 * code, category, a Warn outcome and a message, and the caller supplies only the technical detail,
 * which defaults to empty.
 */
using TLauncher.varie.viewModels;

namespace TLauncher.varie.viewModels;

public sealed record ErrorePostgresObsoleto(
    string dettaglioTecnico = ""
) : ErroreGestionale
(
    "DB-004",
    eCategoriaErrore.Database,
    DalriNixCommon.EsitoOperazioneEnum.Warn,
    "Versione motore db postgres obsoleta.",
    dettaglioTecnico
);

public sealed record ErroreArchivioNonCreato(
    string dettaglioTecnico = ""
) : ErroreGestionale
(
    "DB-005",
    eCategoriaErrore.Database,
    DalriNixCommon.EsitoOperazioneEnum.Warn,
    "Archivio non creato.",
    dettaglioTecnico
);

/// <summary>
/// The only one of the three in the Aggiornamento category; the two DB codes share the Database
/// category.
/// </summary>
public sealed record ErroreAggiornamento(
    string dettaglioTecnico = ""
) : ErroreGestionale
(
    "AGG-001",
    eCategoriaErrore.Aggiornamento,
    DalriNixCommon.EsitoOperazioneEnum.Warn,
    "Errore durante la verifica o l'esecuzione dell'aggiornamento.",
    dettaglioTecnico
);
