/*
 * Saves a settings object of type T as indented JSON in configurazione.json under the launcher's
 * user folder, and loads it back. Save and Load share a lock and one serializer setup whose
 * contract resolver is built from CContestoApplicazione.EncryptionKey, so both directions go
 * through the same resolver.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using TLauncher.Varie;
using TLauncher.varie;

namespace TLauncher.Configurazione;

/// <summary>
/// T needs a parameterless constructor because Load returns a fresh T when no file exists.
/// </summary>
public class CAppSettings<T> where T : new()
{
    /// <summary>
    /// Static in a generic class, so there is one lock per closed type T, serializing saves and
    /// loads of that type within a process.
    /// </summary>
    private static readonly object _saveLock = new object();

    private static string PercorsoFileConfigurazione
    {
        get
        {
            return Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), "configurazione.json");
        }
    }

    private static JsonSerializerSettings getSettingsSerializzatore()
    {
        JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
        {
            Formatting = Newtonsoft.Json.Formatting.Indented,
            ContractResolver = new CComportamentoCustomJsonSerializzatore(
                CContestoApplicazione.EncryptionKey)
        };
        return jsonSerializerSettings;
    }


    public void Save()
    {
        lock (_saveLock)
        {
            // A CConfigurazione runs SincronizzaMantieniAccessoSuiClienti first, so whatever state
            // it updates ends up in the written JSON.
            if (this is CConfigurazione config)
            {
                config.SincronizzaMantieniAccessoSuiClienti();
            }

            var lSettingsJson = JsonConvert.SerializeObject(
                this,
                Newtonsoft.Json.Formatting.Indented,
                getSettingsSerializzatore());

            // Utilizzo di un file temporaneo univoco
            var lTempPath = Path.Combine(
                Path.GetDirectoryName(PercorsoFileConfigurazione),
                Guid.NewGuid().ToString() + ".tmp");

            // The JSON goes to a uniquely named temp file in the same folder, which is then moved
            // over the target, so the target is not written in place. On failure the temp file is
            // deleted and the exception is rethrown.
            try
            {
                File.WriteAllText(lTempPath, lSettingsJson);
                File.Move(lTempPath, PercorsoFileConfigurazione, overwrite: true);
            }
            catch
            {
                // Se qualcosa va storto, elimina il file temporaneo
                if (File.Exists(lTempPath))
                {
                    File.Delete(lTempPath);
                }

                throw;
            }
        }
    }

    public static T Load()
    {
        var lAppSettings = new T();
        // Without a file the default-constructed T is returned.
        if (File.Exists(PercorsoFileConfigurazione))
        {
            lock (_saveLock)
            {
                lAppSettings = JsonConvert.DeserializeObject<T>(
                    File.ReadAllText(PercorsoFileConfigurazione),
                    getSettingsSerializzatore());
            }
        }

        return lAppSettings;
    }
}
