/*
 * Groups one requested update with the management programs it applies to, its file folder and its
 * setup executable.
 */
using System.Collections.Generic;
using TLauncher.API.moduli.aggiornamenti.risposte;
using TLauncher.Configurazione;

namespace TLauncher.varie.GestioneAggiornamenti
{
    public class CUpdateFilesItem
    {
        public CRequestedUpdate requestedUpdate { get; set; }

        public List<CConfigurazioneGestionale> gestionali { get; set; }

        public string filesFolder { get; set; }

        public string SetupExe { get; set; }

        /// <summary>
        /// Starts as a success and the file list starts empty, so neither property is null on a new
        /// item.
        /// </summary>
        public CResult esito { get; set; } = new CSuccessResult();

        public List<CFileToDelete> filesToDelete { get; set; } = new List<CFileToDelete>();
    }
}
