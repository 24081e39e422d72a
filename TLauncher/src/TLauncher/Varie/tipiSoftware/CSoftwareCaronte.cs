/*
 * Adapts one managed program to the launcher's generic software contract. Most contract members
 * return fixed or locally derived values: connection settings from the executable name, version
 * and date read from the installed executable, and empty licence codes. Updates use one XML
 * descriptor, "autoupdater.xml", fetched from UrlAutoUpdaterNet into a uniquely named temp file
 * and deserialized into CAutoUpdaterNet. CheckAggiornamento reports the descriptor's version and
 * setup URL. ScaricaAggiornamento fetches the descriptor again, downloads the setup into the
 * update temp folder and records where it went. CancellaECopiaFilesAggiornamentoGestionale then
 * runs that setup and waits for it to exit.
 */
using System.Threading;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.WinControls.UI;
using System.Diagnostics;
using DalriNixCommon;
using NorriNo;
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.API.moduli.aggiornamenti.richieste;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.GestioneUtenti;
using TLauncher.varie.GestioneAggiornamenti;
using DalriVex.risposte;

using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Net.Http;

namespace TLauncher.varie.tipiSoftware
{
    public class CSoftwareCaronte : CSoftware
    {
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <inheritdoc />
        public override bool ControlloVersionePrimaDiLanciare => false;

        public override bool PrevedeControlloCliente => false;

        /// <summary>
        /// No server is contacted: the parameters point at a folder under the user's roaming
        /// application data. Credentials and port are left empty.
        /// </summary>
        public override CResult<CParametriConnessioneDB> OttieniParametriConnessioneDB(CConfigurazioneGestionale gestionale)
        {
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Replace is ordinal and case-sensitive, so "Tool.exe" becomes "tool", giving
                // Server "%AppData%\tool" and Database "tool.db", while "Tool.EXE" only becomes
                // "tool.exe".
                string appName = NomeEseguibile.Replace(".exe", "").ToLowerInvariant();

                string serverPath = Path.Combine(appData, appName);
                string databaseName = $"{appName}.db";

                return new CSuccessResult<CParametriConnessioneDB>(
                    new CParametriConnessioneDB
                    {
                        Server = serverPath,
                        Database = databaseName,
                        User = "",
                        Password = "",
                        Port = ""
                    });
            }
            catch (Exception ex)
            {
                return new CErrorResult<CParametriConnessioneDB>($"Errore imprevisto in OttieniParametriConnessioneDB: {ex}");
            }
        }

        /// <summary>
        /// Licence codes are always empty strings, so the result carries no client identity.
        /// </summary>
        public override async Task<CResult<CDatiLicenzaGestionale>> OttieniDatiLicenza(CConfigurazioneGestionale gestionale)
        {
            try {
                await Task.CompletedTask;

                return new CSuccessResult<CDatiLicenzaGestionale>(
                    new CDatiLicenzaGestionale
                    {
                        CodiceCliente = "",
                        CodiceControlloOnline = "",
                    });
            }
            catch (Exception ex) {
                return new CErrorResult<CDatiLicenzaGestionale>($"Errore imprevisto in OttieniDatiLicenza: {ex}");
            }
        }

        public override async Task<CResult<CDatiVersioneGestionale>> OttieniDatiVersione(CConfigurazioneGestionale gestionale)
        {
            try {
                await Task.CompletedTask;

                string percorsoExeGestionale = gestionale.GetPathGestionale();

                // Both reads work on the same executable path, and each failure is absorbed
                // separately below instead of failing the whole call.
                CResult<Version> esitoVersione = CUtility.GetExeVersion(percorsoExeGestionale);
                CResult<DateTime> esitoData = CUtility.GetDataUltimaModifica(percorsoExeGestionale);

                // Fallbacks are Version 0.0 and DateTime.MinValue. The five fields below all
                // receive these same two values, so initial, previous and database versions are
                // indistinguishable.
                Version versione = esitoVersione.Success ? esitoVersione.Data : new Version();
                DateTime dataUltimaModifica = esitoData.Success ? esitoData.Data : DateTime.MinValue;


                return new CSuccessResult<CDatiVersioneGestionale>(
                    new CDatiVersioneGestionale
                    {
                        VersioneIniziale = versione,
                        DataPrimaInstallazione = dataUltimaModifica,
                        VersioneAttualeDB = versione,
                        VersionePrecedente = versione,
                        DataUltimoAggiornamento = dataUltimaModifica,
                    });
            }
            catch (Exception ex) {
                return new CErrorResult<CDatiVersioneGestionale>($"Errore imprevisto in OttieniDatiVersione: {ex}");
            }
        }

        public override async Task<CResult<string>> OttieniVersioneMotoreDB(CConfigurazioneGestionale gestionale)
        {
            try {
                await Task.CompletedTask;

                // No database engine version exists here, so an empty string is reported as a
                // success.
                string versione = "";

                return new CSuccessResult<string>(versione);
            }
            catch (Exception ex) {
                return new CErrorResult<string>($"Errore imprevisto in OttieniVersioneMotoreDB: {ex}");
            }
        }

        /// <inheritdoc />
        protected override CResult<string> GetNomeProposto(CConfigurazioneGestionale pConfig)
        {
            CContestoApplicazione.GetInstance();

            // The returned name is pConfig.Descrizione as it stands after
            // CompletaConSuffissoNomeProposto has run on the same configuration object.
            CompletaConSuffissoNomeProposto(pConfig);

            return new CSuccessResult<string>(pConfig.Descrizione);
        }



        /// <summary>
        /// Every call downloads the descriptor afresh, so CheckAggiornamento and
        /// ScaricaAggiornamento each see the version that is current when they run.
        /// </summary>
        private async Task<CResult<CAutoUpdaterNet>> OttieniAutoUpdaterXmlAsync()
        {
            string nomefile = "autoupdater.xml";

            // url da cui scaricare il file xml
            string xmlUrl = CUtility.ComponiUrl(UrlAutoUpdaterNet, nomefile);

            // Percorso di un file temporaneo in cui scaricare il file xml
            string guid = Guid.NewGuid().ToString();

            // The leading dot and a new GUID give each call its own file, for example
            // ".autoupdater.xml_temp_<guid>", so overlapping calls never read or delete each
            // other's copy.
            string xmlFilePath = Path.Combine(Path.GetTempPath(), $".{nomefile}_temp_{guid}");

            try
            {
                // scarico il file
                CResult<bool> esito = await CUtility.DownloadFileHttpAsync(xmlUrl, xmlFilePath);
                // A failed download returns before deserializing. The finally block still removes
                // any partial file.
                if (esito.Failure)
                {
                    return new CErrorResult<CAutoUpdaterNet>("Errore in " + CUtility.GetFunzioneChiamante() + ": " + esito.GetMessage());
                }

                // Leggi il contenuto del file XML come stringa
                XmlSerializer serializer = new XmlSerializer(typeof(CAutoUpdaterNet));
                // Documents carrying a DTD are rejected with an exception, and no external
                // resources are resolved. Either failure lands in the catch below as an error
                // result.
                XmlReaderSettings settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null
                };
                using (FileStream fileStream = File.OpenRead(xmlFilePath))
                using (XmlReader reader = XmlReader.Create(fileStream, settings))
                {
                    // The using blocks dispose the reader and stream before the finally block
                    // runs, so the file is already closed when it is deleted.
                    return new CSuccessResult<CAutoUpdaterNet>((CAutoUpdaterNet)serializer.Deserialize(reader));
                }
            }
            catch (Exception ex)
            {
                return new CErrorResult<CAutoUpdaterNet>($"Errore imprevisto in {CUtility.GetFunzioneChiamante()}: {ex}");
            }
            finally
            {
                // Assicurati di eliminare il file temporaneo dopo averlo deserializzato
                if (File.Exists(xmlFilePath))
                    File.Delete(xmlFilePath);
            }
        }

        public override async Task<CResult<CVersioneSoftwareClienteResp>> CheckAggiornamento(CConfigurazioneGestionale pConfig, CVersioneSoftwareClienteReq pRequest)
        {
            try {
				await Task.CompletedTask;

				CVersioneSoftwareClienteResp risultato = new CVersioneSoftwareClienteResp();

                CResult<CAutoUpdaterNet> esito = await OttieniAutoUpdaterXmlAsync();
                if (esito.Failure) {
                    return new CErrorResult<CVersioneSoftwareClienteResp>("Errore in 'OttieniAutoUpdaterXml' " + esito.GetMessage());
                }

                CAutoUpdaterNet datiAutoUpdater = esito.Data;

				// The Version constructor throws on a null or malformed string, for example a
				// missing <version> element. The catch below turns this into an error result.
				Version versioneRichiesta = new Version(datiAutoUpdater.Version);
				Version versioneAttuale = CUtility.GetExeVersion(pConfig.GetPathGestionale()).Data;

				// Version.ToString normalizes the text, so "01.2.3" is reported as "1.2.3".
				risultato.versione = versioneRichiesta.ToString();
				risultato.max_major_minor_release = "";
				risultato.tipo_versione = "";
				// This URL is the same one ScaricaAggiornamento later downloads from.
				risultato.SetupUrl = datiAutoUpdater.Url;

				return new CSuccessResult<CVersioneSoftwareClienteResp>(risultato);
			}
			catch (Exception ex) {
				return new CErrorResult<CVersioneSoftwareClienteResp>($"Errore imprevisto in 'CheckAggiornamento' {ex}");
			}
		}

        /// <summary>
        /// Nothing is added to dettagli. The step only reports success.
        /// </summary>
        public override async Task<CResult<bool>> OttieniFilesDaEliminare(CRequestedUpdate requestedUpdate, CUpdateFilesItem dettagli, CancellationToken pCancellationToken)
        {
            await Task.CompletedTask;

            return new CSuccessResult<bool>(true);
        }

        public override async Task<CResult<bool>> ScaricaAggiornamento(CRequestedUpdate requestedUpdate, CUpdateFilesItem dettagli, CancellationToken pCancellationToken, IProgress<int> progress = null)
        {
            try {
                await Task.CompletedTask;

                CResult<CAutoUpdaterNet> esito = await OttieniAutoUpdaterXmlAsync();
                if (esito.Failure) {
                    return new CErrorResult<bool>("Errore in '" + CUtility.GetFunzioneChiamante() + " " + esito.GetMessage());
                }

                CAutoUpdaterNet autoUpdaterXml = esito.Data;

                // Cartella dove scaricherò i file
                string tempFolder = CUtility.GetUpdateTemporaryFolderName(requestedUpdate.software, requestedUpdate.versioneAttuale, requestedUpdate.versioneRichiesta);
                if (!Directory.Exists(tempFolder))
                    Directory.CreateDirectory(tempFolder);

                // Scarico setupCaronte
                string filename = Path.GetFileName(autoUpdaterXml.Url);

                // The local file name is the last segment of the descriptor URL, so a URL ending
                // in "/dl/setup.exe" is saved as "setup.exe" inside tempFolder.
                string setupFilePath = Path.Combine(tempFolder, filename);
                // Progress reporting and cancellation apply only to this setup download, not to
                // the descriptor fetch above.
                CResult<bool> esitoDownload = await CUtility.DownloadFileHttpAsync(autoUpdaterXml.Url, setupFilePath, progress: progress, cancellationToken: pCancellationToken);
                if (esitoDownload.Failure)
                {
                    return new CErrorResult<bool>("Errore in '" + CUtility.GetFunzioneChiamante() + " " + esitoDownload.GetMessage());
                }

                // Imposto i parametri
                dettagli.filesFolder = tempFolder;
                // SetupExe holds the full path, not just the file name.
                dettagli.SetupExe = setupFilePath;

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex) {
                return new CErrorResult<bool>($"Errore imprevisto in '{CUtility.GetFunzioneChiamante()} {ex}");
            }
        }

        public override async Task<CResult<bool>> CancellaECopiaFilesAggiornamentoGestionale(CConfigurazioneGestionale gestionale, string filesFolder, string setupExe, List<CFileToDelete> filesToDelete, string versioneRichiesta, CancellationToken pCancellationToken, IProgress<CProgressDataFileCopy> progress)
        {
            try
            {
                // SetupExe holds a full path, and Path.Combine returns its second argument
                // unchanged when that argument is rooted, so the file started here is exactly
                // setupExe. Success means only that the setup process ended, whatever its exit
                // code.
                await Process.Start(Path.Combine(filesFolder, setupExe)).WaitForExitAsync();
                await Task.CompletedTask;
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return new CErrorResult<bool>($"Errore imprevisto in AggiornaGestionale: {ex}");
            }
        }

        public override async Task<string> GetArgumentsCommandLine(Guid clientId, CConfigurazioneGestionale gestionale, CUtente utente)
        {
            // The named-pipe name and client id are appended after the base arguments. Trim drops
            // the leading space when the base returns an empty string, leaving "--NPName <pipe>
            // --NPClientID <id>".
            return $"{await base.GetArgumentsCommandLine(clientId, gestionale, utente)} --NPName {App.ModuloComunicazioni.NamedPipesServer.GetPipeName()} --NPClientID {clientId}".Trim();
        }

        public override string GetCartellaInstallazione(CServizioGestionale pServizioSw)
        {
            // A null service or null CRM code falls back to an empty string instead of throwing.
            return GetCartellaInstallazione(pServizioSw?.codice_crm ?? "");
        }

        public override string GetCartellaInstallazione(string pCodiceCrm)
        {
            // Every CRM code maps to the same folder: the programs path combined with
            // DefaultCartellaEsegubile.
            return Path.Combine(CUtility.GetPercorsoProgrammi(), DefaultCartellaEsegubile);
        }

        public override CResult<string> VerificaSeInstallazioneEsistente(CServizioGestionale servizioSw)
        {
            // The disk is not checked. The computed installation folder is reported as existing.
            return new CSuccessResult<string>(GetCartellaInstallazione(servizioSw));
        }

        public override async Task<CResult<bool>> VerificaConnessioneArchivio(CConfigurazioneGestionale gestionale)
        {
            try
            {
                // Success means only that connection parameters could be produced. No file or
                // connection is opened.
                CResult<CParametriConnessioneDB> esitoDB = gestionale.GetParametriConnessioneDB();
                if (esitoDB.Failure)
                {
                    return new CErrorResult<bool>($"Errore: impossibile ottenere i parametri di connessione al database");
                }

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are converted with this type's name and the method name as
                // context.
                return CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name, nameof(VerificaConnessioneArchivio));
            }
        }

    }

    /// <summary>
    /// Maps an &lt;item&gt; root whose child elements are script, version, url, changelog and
    /// mandatory. Absent elements leave null strings and a false Mandatory. In the code shown, only
    /// Version and Url are read.
    /// </summary>
    [Serializable]
    [XmlRoot("item")]
    public class CAutoUpdaterNet
    {
        [XmlElement("script")]
        public string Script { get; set; }

        [XmlElement("version")]
        public string Version { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        [XmlElement("changelog")]
        public string Changelog { get; set; }

        /// <summary>
        /// XmlSerializer reads this as xs:boolean, accepting "true", "false", "1" or "0". Any other
        /// text makes deserialization fail.
        /// </summary>
        [XmlElement("mandatory")]
        public bool Mandatory { get; set; }
    }
}
