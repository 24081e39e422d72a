using System.IO;
using TLauncher.varie;
using WindowsShortcutFactory;

namespace TLauncher.Applicazione.Varie;

/// <summary>Shortcuts (.lnk) of a gestionale on the user's desktop.</summary>
public static class CShortcutHelper
{
    /// <summary>Characters Windows does not allow in a file name (the same on every system the launcher runs on).</summary>
    private static readonly char[] CaratteriNonAmmessi = "<>:\"/\\|?*".ToCharArray().Concat(Path.GetInvalidFileNameChars()).ToArray();

    private static string GetCartellaDesktop() => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

    /// <summary>
    /// Writes "&lt;desktop&gt;\&lt;name&gt;.lnk" to <paramref name="pPathEseguibile"/>, started in its folder, with the icon
    /// <paramref name="pPathIcona"/> (the program's own when empty). Characters a file name cannot hold become "_";
    /// an existing shortcut of that name is replaced.
    /// </summary>
    public static CResult CreaShortcutSuDesktop(string pNomeCollegamento, string pPathEseguibile, string pPathIcona)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(pNomeCollegamento))
            {
                return new CErrorResult("Il nome del collegamento è vuoto");
            }
            if (string.IsNullOrWhiteSpace(pPathEseguibile) || !File.Exists(pPathEseguibile))
            {
                return new CErrorResult($"Il programma '{pPathEseguibile}' non esiste");
            }

            string nomeFile = new string(pNomeCollegamento.Trim().Select(c => c < ' ' || CaratteriNonAmmessi.Contains(c) ? '_' : c).ToArray());
            string cartellaDesktop = GetCartellaDesktop();
            Directory.CreateDirectory(cartellaDesktop);
            string percorsoCollegamento = Path.Combine(cartellaDesktop, nomeFile + ".lnk");

            using (var collegamento = new WindowsShortcut
            {
                Path = pPathEseguibile,
                WorkingDirectory = Path.GetDirectoryName(pPathEseguibile),
                IconLocation = string.IsNullOrEmpty(pPathIcona) || !File.Exists(pPathIcona) ? pPathEseguibile : pPathIcona,
            })
            {
                collegamento.Save(percorsoCollegamento);
            }
            return new CSuccessResult($"Creato il collegamento '{percorsoCollegamento}'");
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione(ex, "creazione collegamento sul desktop", nameof(CShortcutHelper));
        }
    }

    /// <summary>
    /// Deletes every shortcut on the desktop whose target is <paramref name="pPathEseguibile"/> (compared without regard
    /// to case), whatever its name. Files that are not readable shortcuts are left alone.
    /// </summary>
    public static CResult EliminaTuttiCollegamentoSuDesktop(string pPathEseguibile)
    {
        try
        {
            string cartellaDesktop = GetCartellaDesktop();
            if (string.IsNullOrWhiteSpace(pPathEseguibile) || !Directory.Exists(cartellaDesktop))
            {
                return new CSuccessResult();
            }

            string destinazione = Path.GetFullPath(pPathEseguibile);
            var errori = new List<string>();
            int eliminati = 0;
            foreach (string file in Directory.GetFiles(cartellaDesktop, "*.lnk"))
            {
                try
                {
                    string obiettivo;
                    using (var collegamento = WindowsShortcut.Load(file))
                    {
                        obiettivo = collegamento.Path;
                    }
                    if (string.IsNullOrEmpty(obiettivo) || !string.Equals(Path.GetFullPath(obiettivo), destinazione, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    File.Delete(file);
                    eliminati++;
                }
                catch (Exception ex) when (ex is InvalidDataException || ex is ArgumentException || ex is NotSupportedException || ex is EndOfStreamException)
                {
                    // Not a shortcut this reader understands: not ours to delete.
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    errori.Add($"'{file}': {ex.Message}");
                }
            }

            if (errori.Count > 0)
            {
                return new CErrorResult("Impossibile eliminare i collegamenti:\n" + string.Join("\n", errori));
            }
            return new CSuccessResult($"Eliminati {eliminati} collegamenti");
        }
        catch (Exception ex)
        {
            return CUtility.CreaErroreDaEccezione(ex, "eliminazione collegamenti sul desktop", nameof(CShortcutHelper));
        }
    }
}
