/*
 * Describes the PostgreSQL ODBC driver prerequisite, which is installed quietly from a downloaded
 * exe. It counts as present when the registry's list of ODBC drivers, in either the native or the
 * 32-bit view, names a PostgreSQL driver marked "Installed".
 */
using Microsoft.Win32;
using DalriNixCommon;

namespace TLauncher.Applicazione.Varie.tipiSoftware.ModuliSetup;

public class CSMOdbc : CModuloSoftware
{
    public CSMOdbc()
    {
        Codice = "ODBC";
        Descrizione = "Driver Odbc per accesso postgres";
        VersioneRichiesta = "";
        UrlDownload = "https://download.example/psqlodbc-setup.exe";
        Arguments = " /quiet /norestart";
    }

    public override async Task<CEsitoOperazione> VerificaInstallazione(CancellationToken pCancellationToken)
    {
        // The delay is awaited before the try block, so an already-cancelled token throws to the
        // caller.
        await Task.Delay(10, pCancellationToken);

        var esito = new CEsitoOperazione(EsitoOperazioneEnum.ER_IN_ELABORAZIONE, "Driver ODBC per PostgreSQL è installato");

        try
        {
            // The second path is where 32-bit drivers are listed on a 64-bit system.
            string[] subKeys = {
            @"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers",
            @"SOFTWARE\WOW6432Node\ODBC\ODBCINST.INI\ODBC Drivers"
        };

            foreach (var subKeyPath in subKeys)
            {
                using var key = Registry.LocalMachine.OpenSubKey(subKeyPath);
                if (key == null) continue;

                foreach (var valueName in key.GetValueNames())
                {
                    // The match is a case-insensitive substring, so any driver name containing
                    // "PostgreSQL" (for example an ANSI or Unicode variant) qualifies. Its value
                    // must equal "Installed".
                    if (valueName.Contains("PostgreSQL", StringComparison.OrdinalIgnoreCase))
                    {
                        var value = key.GetValue(valueName) as string;
                        if (!string.IsNullOrEmpty(value) && value.Equals("Installed", StringComparison.OrdinalIgnoreCase))
                        {
                            return esito;
                        }
                    }
                }
            }

            // Reached when neither key exists or no matching value says "Installed".
            esito.esito = EsitoOperazioneEnum.ER_ERRORE;
            esito.descrizione = "Driver ODBC per PostgreSQL non è installato.";
        }
        catch (Exception ex)
        {
            esito.AssegnaEsitoDaEccezione(ex);
        }

        return esito;
    }
}
