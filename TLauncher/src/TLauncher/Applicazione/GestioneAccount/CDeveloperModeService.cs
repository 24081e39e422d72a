/*
 * Decides at startup whether developer mode is on for the signed-in user. It hashes the user id
 * with SHA-256 and checks the digest against a fixed set, then requires a JSON settings file in
 * the launcher's user folder whose activation flag is true. Initialize must run first: it loads
 * Config through LoadDevConfig, publishes the outcome on the application context, and enables
 * advanced operations when all three conditions hold. SaveChanges writes Config back to the same
 * file, and ReloadConfig re-reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using TLauncher;
using TLauncher.Database;
using TLauncher.varie;

namespace TLauncher.Applicazione.GestioneAccount
{
    internal class CDeveloperModeService
    {
        private static CDeveloperModeService _instance;
        /// <summary>
        /// Created on first access and reused for every later call.
        /// </summary>
        public static CDeveloperModeService Instance => _instance ??= new();

        // Configurazione hash autorizzati
        private static readonly HashSet<string> _authorizedHashes = new()
        {
            "21f0c786da8985c5d048a0be0eb9402f7c8003388611204cd65e4adce7c0ab9b",
            "7d5308268a0091ff823aaec22227b3789c7ffb77759bdafea5ab5f9879c10647",
            "32e9b3fdcbcf1aee410d065531445c240229b0c7428d0b13d165f6e36fec98a2",
            "fbfaf4321f6dcdd2364e5ab313e4e47e102246139cbb873792cde687c97185c1",
            "e5ff763edaf3596fc07c00f135f582dcab597f6a315611ae222a75c09ecc903b",
            "a870b4d59b46335c2a73bf2afd5dcb7b49e0cda777c8d4092f5e0674bbc5d5ed",
            "347b9344215042b2a69ae09eaaa79b64d1581292cf746b0992b16d31cf243856"
        };

        // Percorso file configurazione sviluppatore
        private static string ConfigFilePath => Path.Combine(CUtility.GetPercorsoCartellaUtenteLauncher(), "configurazione_developer.json");

        private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        public bool IsDeveloperMode { get; private set; }
        public CDeveloperConfig Config { get; private set; }

        public void Initialize(string oAuthUserId)
        {
            try
            {
                // A null id makes GetBytes throw; the catch below logs it, and IsDeveloperMode and
                // the context flag keep their previous values.
                string userHash = ComputeHash(oAuthUserId);
                bool authorized = _authorizedHashes.Contains(userHash);
                // Runs even for unauthorized users, so Config is filled whenever the file exists.
                bool devFileExists = LoadDevConfig();

                // Config can be null when the file holds the JSON literal null; the
                // null-conditional then yields false instead of throwing.
                IsDeveloperMode = authorized && devFileExists && Config?.AttivaModalitaSviluppatore == true;
                // The rest of the launcher (DB dialog presets, setup checks, title) reads the
                // application's flag, so it follows this outcome.
                CContestoApplicazione.IsDeveloperMode = IsDeveloperMode;

                if (IsDeveloperMode)
                {
                    App.LogService?.LogWarning($"Developer mode activated. Authorized user: {authorized}, Dev file present: {devFileExists}");
                    // Only ever set to true here; nothing in this class turns it back off.
                    CContestoApplicazione.AbilitaOperazioniAvanzate = true;
                }
            }
            catch (Exception ex)
            {
                App.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante(nameof(Initialize))} {ex}");
            }
        }

        private static string ComputeHash(string input)
        {
            byte[] bytes = SHA256.HashData(Encoding.UTF8.GetBytes(input));
            // Convert.ToHexString produces upper-case hex, so it is lowered to match the
            // lower-case 64-character entries in the set.
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        private bool LoadDevConfig()
        {
            try
            {
                string filePath = ConfigFilePath;
                // A missing file returns false and leaves any earlier Config untouched.
                if (!File.Exists(filePath)) return false;

                string json = File.ReadAllText(filePath);
                // Still returns true when deserialization yields null, so a file saying null
                // counts as present. System.Text.Json matches property names case-sensitively by
                // default.
                Config = JsonSerializer.Deserialize<CDeveloperConfig>(json);
                return true;
            }
            catch (Exception ex)
            {
                App.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante(nameof(LoadDevConfig))} {ex}");
            }

            return false;
        }

        public bool SaveChanges()
        {
            try
            {
                if (Config == null)
                {
                    App.LogService?.LogWarning("Impossibile salvare la configurazione sviluppatore perché è null.");
                    return false;
                }

                var opzioni = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(Config, opzioni);
                // Overwrites the whole file with the indented JSON of the current Config.
                File.WriteAllText(ConfigFilePath, json);
                return true;
            }
            catch (Exception ex)
            {
                App.LogService?.LogError($"Errore durante il salvataggio del file di configurazione sviluppatore: {ex}");
                return false;
            }
        }

        // Metodo per forzare ricaricamento (utile per test)
        public bool ReloadConfig()
        {
            // Refreshes Config only; IsDeveloperMode and the context flags stay as Initialize set
            // them.
            return LoadDevConfig();
        }
    }

    public class CDeveloperConfig
    {
        public Dictionary<string, CParametriConnessioneDB> DbConnections { get; set; } = new();
        /// <summary>
        /// Defaults to true, so a settings file that omits this key still activates developer mode.
        /// </summary>
        public bool AttivaModalitaSviluppatore { get; set; } = true;

        public bool AbilitaLoggingVerboso { get; set; }

        public bool AbilitaControlloClienti { get; set; }
    }
}
