/*
 * Describes failures of the launcher as immutable records that pair a stable code such as "DB-002"
 * with a category, a severity value, a user-facing message and optional technical detail. Each
 * sealed subtype fixes the first four values in its base-constructor call and takes only the
 * detail. GetMessaggioCompleto then combines message and detail for display.
 */
using DalriNixCommon;
using DalriNixCommon;

namespace TLauncher.varie.viewModels
{
/// <summary>
/// Because the constructor is protected, instances come only from derived records. Record equality
/// also compares the runtime type, so two different subtypes carrying the same detail are never
/// equal.
/// </summary>
public abstract record ErroreGestionale
{
   public string Codice { get; }
   public eCategoriaErrore Categoria { get; }
   public EsitoOperazioneEnum Severita { get; }
   public string MessaggioUtente { get; }
   public string DettaglioTecnico { get; }

   protected ErroreGestionale(
      string codice,
      eCategoriaErrore categoria,
      EsitoOperazioneEnum severita,
      string messaggioUtente,
      string dettaglioTecnico = "")
   {
      Codice = codice;
      Categoria = categoria;
      Severita = severita;
      MessaggioUtente = messaggioUtente;
      // An explicit null argument overrides the "" default, so it is normalized here and
      // DettaglioTecnico is never null.
      DettaglioTecnico = dettaglioTecnico ?? "";
   }

   public string GetMessaggioCompleto()
   {
      // For example, "Accesso non autorizzato." with detail "token scaduto" gives "Accesso non
      // autorizzato. (token scaduto)". A detail that is only whitespace returns the message alone.
      if (!string.IsNullOrWhiteSpace(DettaglioTecnico))
         return MessaggioUtente + " (" + DettaglioTecnico + ")";
      return MessaggioUtente;
   }
}

/// <summary>
/// The positional parameter also becomes a public property named dettaglioTecnico, holding the raw
/// argument beside the normalized base DettaglioTecnico.
/// </summary>
public sealed record ErroreGenerico(string dettaglioTecnico = "")
   : ErroreGestionale(
      "GEN-001",
      eCategoriaErrore.Altro,
      EsitoOperazioneEnum.DB_CONN,
      "Errore imprevisto durante l'operazione.",
      dettaglioTecnico);

public sealed record ErroreGestionaleNonTrovato(string dettaglioTecnico = "")
   : ErroreGestionale(
      "GEN-002",
      eCategoriaErrore.Altro,
      EsitoOperazioneEnum.DB_CONN,
      "Impossibile trovare il gestionale.",
      dettaglioTecnico);

public sealed record ErroreAccessoNonAutorizzato(string dettaglioTecnico = "")
   : ErroreGestionale(
      "LIC-001",
      eCategoriaErrore.Licenza,
      EsitoOperazioneEnum.ESITO_NEGATIVO,
      "Accesso non autorizzato.",
      dettaglioTecnico);

public sealed record ErroreDatiLicenzaNonDisponibili(string dettaglioTecnico = "")
   : ErroreGestionale(
      "LIC-002",
      eCategoriaErrore.Licenza,
      EsitoOperazioneEnum.ESITO_NEGATIVO,
      "Impossibile ottenere i dati della licenza.",
      dettaglioTecnico);

public sealed record ErroreDbNonConfigurato(string dettaglioTecnico = "")
   : ErroreGestionale(
      "DB-001",
      eCategoriaErrore.Database,
      EsitoOperazioneEnum.ESITO_NEGATIVO,
      "Connessione all'archivio non configurata.",
      dettaglioTecnico);

public sealed record ErroreNoDatiVersioneDB(string dettaglioTecnico = "")
   : ErroreGestionale(
      "DB-002",
      eCategoriaErrore.Database,
      EsitoOperazioneEnum.ESITO_NEGATIVO,
      "Impossibile ottenere la versione dell'archivio.",
      dettaglioTecnico);

public sealed record ErroreVersionePostgresNonDisponibile(string dettaglioTecnico = "")
   : ErroreGestionale(
      "DB-003",
      eCategoriaErrore.Database,
      EsitoOperazioneEnum.ESITO_NEGATIVO,
      "Impossibile ottenere la versione di PostgreSQL.",
      dettaglioTecnico);
}
