/*
 * Describes the Crystal Reports runtime prerequisite: a 64-bit MSI that is installed elevated with
 * passive, no-restart arguments. It counts as present when a Crystal Reports for .NET 4.0 key
 * exists under the local machine's Software hive.
 */
using Microsoft.Win32;
using DalriNixCommon;

namespace TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;

public class CSMCrystalReport : CModuloSoftware
{
    public CSMCrystalReport()
    {
        Codice = "CRYSTALREPORT";
        Descrizione = "SAP Crystal Report per reportistica";
        VersioneRichiesta = "";
        UrlDownload = "https://download.example/CRRuntime_64bit_13_0_25.msi";
        Arguments = "upgrade=1 /passive /norestart";
        NecessitaInstallazioneAdmin = true;
    }

    public override async Task<CEsitoOperazione> VerificaInstallazione(CancellationToken pCancellationToken)
    {
        // This await sits outside the try block, so a token that is already cancelled throws to
        // the caller instead of producing an error result.
        await Task.Delay(1, pCancellationToken);

        var esito = new CEsitoOperazione(EsitoOperazioneEnum.ER_IN_ELABORAZIONE, GetDescrizioneCompleta() + " installato");

        try
        {
            using (RegistryKey? key = Registry.LocalMachine.OpenSubKey("Software"))
            {
                // Each branch looks up the same subkey directly under HKLM\Software. The
                // Wow6432Node check only decides which of two identical lookups runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (key?.OpenSubKey("Wow6432Node") != null)
                    {
                        if (key?.OpenSubKey(
                                @"SAP BusinessObjects\Crystal Reports for .NET Framework 4.0") !=
                            null)
                        {
                            esito.esito = EsitoOperazioneEnum.ER_IN_ELABORAZIONE;
                            esito.descrizione = GetDescrizioneCompleta() + " installato.";
                            return esito;
                        }
                    }
                    else
                    {
                        if (key?.OpenSubKey(
                                @"SAP BusinessObjects\Crystal Reports for .NET Framework 4.0") != null)
                        {
                            esito.esito = EsitoOperazioneEnum.ER_IN_ELABORAZIONE;
                            esito.descrizione = GetDescrizioneCompleta() + " installato.";
                            return esito;
                        }
                    }
                }
                else
                {
                    if (key?.OpenSubKey(@"SAP BusinessObjects\Crystal Reports for .NET Framework 4.0") != null)
                    {
                        esito.esito = EsitoOperazioneEnum.ER_IN_ELABORAZIONE;
                        esito.descrizione = GetDescrizioneCompleta() + " installato.";
                        return esito;
                    }
                }
            }

            // Reached only when no branch found the key, including when Software itself could not
            // be opened.
            esito.esito = EsitoOperazioneEnum.ER_ERRORE;
            esito.descrizione = GetDescrizioneCompleta() + " non installato";
        }
        catch (Exception ex)
        {
            esito.AssegnaEsitoDaEccezione(ex);
        }

        return esito;
    }
}
