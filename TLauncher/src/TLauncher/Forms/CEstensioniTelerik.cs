using System.Drawing;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.Configurazione;
using TLauncher.GestioneUtenti;
using TLauncher.varie;

namespace TLauncher.forms
{
    /// <summary>
    /// Theme and layout helpers for Telerik and WinForms controls used by the launcher forms.
    /// </summary>
    public static class CEstensioniTelerik
    {
        /// <summary>
        /// Fixed light grey for the disabled state keeps disabled buttons distinct regardless of
        /// the chosen colour. Debug builds print the available visual states to help pick state
        /// names.
        /// </summary>
        public static void ImpostaColoreSfondo(this RadButtonElement pButtonElement, System.Drawing.Color pColore)
        {
            if (CContestoApplicazione.isDebugging) Console.WriteLine(String.Join(",", pButtonElement.GetAvailableVisualStates()));

            ImpostaThemeOverride(pButtonElement, pColore, ""); //(normale)

            ImpostaThemeOverride(pButtonElement, Color.LightGray, "Disabled");
        }

        public static void ImpostaColoreSfondo(this RadButton pBottone, System.Drawing.Color pColore)
        {
            pBottone.ButtonElement.ImpostaColoreSfondo(pColore);
        }

        public static void ImpostaStileBottone(this RadButton pBottone, CTemaDistributore pTema)
        {
            pBottone.ButtonElement.ImpostaStileBottone(pTema);
        }

        /// <summary>
        /// Header cells take the distributor's top band colour with black text; data cells keep the
        /// theme defaults.
        /// </summary>
        public static void ImpostaStileGrid(this RadGridView grid, CTemaDistributore pTema)
        {
            // Configura le caratteristiche base
            grid.EnableAlternatingRowColor = false; // Puoi cambiare a true se preferisci
            grid.TableElement.RowHeaderColumnWidth = 0; // Aumenta se vuoi mostrare l'indicatore

            // Applica personalizzazioni avanzate
            grid.ViewCellFormatting -= Grid_ViewCellFormatting;
            grid.ViewCellFormatting += Grid_ViewCellFormatting;

            void Grid_ViewCellFormatting(object? sender, CellFormattingEventArgs e)
            {
                if (e.CellElement is GridHeaderCellElement)
                {
                    e.CellElement.BackColor = pTema.ColoreBandaSuperiore;
                    e.CellElement.ForeColor = Color.Black;
                }
            }
        }

        public static void ImpostaStilePanel(this RadPanel panel)
        {
            panel.PanelElement.Shape = null; // Rimuove la forma arrotondata
            panel.PanelElement.PanelBorder.Visibility = Telerik.WinControls.ElementVisibility.Collapsed; // Nasconde il bordo
            panel.PanelElement.EnableElementShadow = false; // Disabilita l'ombra
        }

        /// <summary>
        /// An empty state name targets the normal state; the override is applied to the
        /// FillPrimitive child, which paints the button background.
        /// </summary>
        public static void ImpostaThemeOverride(this RadButtonElement pButtonElement, Color pColore, string pStato)
        {
            pButtonElement.SetThemeValueOverride(VisualElement.BackColorProperty, pColore, pStato, typeof(Telerik.WinControls.Primitives.FillPrimitive));
        }

        public static void ImpostaStileBottone(this RadButtonElement pButtonElement, CTemaDistributore pTema)
        {
            // Shape null and a solid gradient give a flat rectangular fill, so the overridden back
            // colour shows as a single colour.
            pButtonElement.Shape = null;
            pButtonElement.EnableBorderHighlight = false;
            pButtonElement.ButtonFillElement.GradientStyle = Telerik.WinControls.GradientStyles.Solid;
            if (CContestoApplicazione.isDebugging) Console.WriteLine(String.Join(",", pButtonElement.GetAvailableVisualStates()));

            ImpostaThemeOverride(pButtonElement, pTema.ColoreElementi, ""); //(normale)

            ImpostaThemeOverride(pButtonElement, pTema.ColoreElementiDisabilitati, "Disabled");

            ImpostaThemeOverride(pButtonElement, pTema.ColoreBandaFooter1, "MouseOver");

            // White text is set only for the normal state.
            pButtonElement.SetThemeValueOverride(VisualElement.ForeColorProperty, Color.White, "");
        }

        /// <summary>
        /// Falls back through name, surname, company name, login and user name; returns the first
        /// one that is not null or empty, or null or empty if all are.
        /// </summary>
        public static string GetNomeCompleto(CUtente utente)
        {
            string nomeCompleto = utente.Nome;
            if (String.IsNullOrEmpty(nomeCompleto)) nomeCompleto = utente.Cognome;
            if (String.IsNullOrEmpty(nomeCompleto)) nomeCompleto = utente.RagioneSociale;
            if (String.IsNullOrEmpty(nomeCompleto)) nomeCompleto = utente.Login;
            if (String.IsNullOrEmpty(nomeCompleto)) nomeCompleto = utente.NomeUtente;
            return nomeCompleto;
        }

        /// <summary>
        /// Initials and colour come from the active account, while the tooltip text comes from
        /// pUtente; the two can refer to different users.
        /// </summary>
        public static void ImpostaStileUtenteGoogle(this RadButton radButton, CUtente pUtente)
        {
            var account = CContestoApplicazione.GetInstance().Configurazione.GestioneUtenti.AccountAttivo;

            // Genera le iniziali e il colore in base al nome dell'utente
            string inizialiUtente = CUtility.GeneraInizialiDaNome(GetNomeCompleto(account));

            // Imposta lo stile di tipo Google per l'utente
            radButton.Size = new Size(50, 50);  // FormStyle

            // Null pUtente or null names fall back to a fixed label.
            string testoToolTip = pUtente?.NomeDaStampare ?? pUtente?.Login ?? "Utente sconosciuto";
            testoToolTip += "\nClicca per aprire menu operazioni utente.";

            radButton.ButtonElement.ImpostaStileUtenteGoogle(account, testoToolTip, 40);
            radButton.Text = inizialiUtente;

            return;
        }

        public static void ImpostaStileUtenteGoogle(this Telerik.WinControls.UI.RadButtonElement radButtonElement, CUtente pUtente, string pTestoToolTip, int pLarghezzaBottone = 40)
        {
            // Genera le iniziali e il colore in base al nome dell'utente
            string nomeUtente = GetNomeCompleto(pUtente);
            string inizialiUtente = CUtility.GeneraInizialiDaNome(nomeUtente);
            // The colour index is derived from the name, so the same user always gets the same
            // avatar colour; it is used as an index into ColoriUtenti.
            int indiceColore = CUtility.CalcolaIndiceColoreStabile(nomeUtente, CUtility.ColoriUtenti.Count);

            // Imposta lo stile di tipo Google per l'utente
            radButtonElement.Size = new Size(pLarghezzaBottone, pLarghezzaBottone);
            radButtonElement.BackColor = CUtility.ColoriUtenti[indiceColore];
            radButtonElement.ButtonFillElement.BackColor = CUtility.ColoriUtenti[indiceColore];
            radButtonElement.Shape = new Telerik.WinControls.CircleShape(); // Stile circolare
            radButtonElement.BorderElement.ForeColor = Color.Transparent;
            radButtonElement.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            radButtonElement.TextElement.Font = new Font("Segoe UI", 12, FontStyle.Regular);
            radButtonElement.TextElement.ForeColor = Color.White;
            radButtonElement.ToolTipText = pTestoToolTip;
            radButtonElement.TextAlignment = ContentAlignment.MiddleCenter;
            radButtonElement.Text = inizialiUtente;

            // Admins get a gold border and background, which override the colour picked from the
            // name.
            if (pUtente.Ruolo == EnumRuoloUtente.Admin)
            {
                // Assegna il colore giallo per il bordo per gli amministratori
                radButtonElement.BorderElement.ForeColor = System.Drawing.Color.Gold;
                radButtonElement.BackColor = System.Drawing.Color.Gold;
                radButtonElement.BorderElement.Width = 2; // Spessore del bordo giallo
                radButtonElement.ToolTipText = pTestoToolTip + $" - Admin";
            }
        }

        /// <summary>
        /// Restituisce l'indice della riga in cui si trova il controllo nel TableLayoutPanel
        /// </summary>
        /// <param name="tableLayout">Il TableLayoutPanel contenente il controllo</param>
        /// <param name="controllo">Il controllo di cui ottenere l'indice di riga</param>
        /// <returns>L'indice della riga (base 0), o -1 se il controllo non è presente</returns>
        public static int GetRigaControllo(this TableLayoutPanel tableLayout, Control controllo)
        {
            return tableLayout.GetRow(controllo);
        }

        /// <summary>
        /// Nasconde la riga del TableLayoutPanel che contiene il controllo specificato
        /// </summary>
        /// <param name="tableLayout">Il TableLayoutPanel contenente il controllo</param>
        /// <param name="controllo">Il controllo la cui riga deve essere nascosta</param>
        public static void NascondiRigaControllo(this TableLayoutPanel tableLayout, Control controllo)
        {
            int rigaIndex = tableLayout.GetRigaControllo(controllo);

            // GetRow returns -1 for a control not in the table, and then nothing changes.
            if (rigaIndex >= 0)
            {
                // Nascondi il controllo
                controllo.Visible = false;

                // Imposta l'altezza della riga a 0
                tableLayout.RowStyles[rigaIndex].Height = 0;
                // The row becomes a zero-height absolute row; with a percent style the height
                // would be treated as a share of space instead of pixels.
                tableLayout.RowStyles[rigaIndex].SizeType = SizeType.Absolute;
            }
        }

        public static void ApplicaStilePictureBox(this RadPictureBox pictureBox)
        {
            pictureBox.ShowBorder = false;
            pictureBox.PictureBoxElement.DrawBorder = false;
            pictureBox.PictureBoxElement.EnableElementShadow = false;
        }

        /// <summary>
        /// Imposta una larghezza minima per una colonna del TableLayoutPanel calcolata in base al DPI corrente.
        /// </summary>
        /// <param name="tlp">TableLayoutPanel da configurare.</param>
        /// <param name="columnIndex">Indice della colonna da configurare.</param>
        /// <param name="minWidthAt96Dpi">Larghezza minima desiderata in pixel a 96 DPI (100% di scaling).</param>
        /// <param name="defaultPercentage">Percentuale da impostare quando lo spazio è sufficiente (es. 50 per 50%).</param>
        public static void ImpostaLarghezzaMinimaColonna(this TableLayoutPanel tlp, int columnIndex, int minWidthAt96Dpi, float defaultPercentage)
        {
            // Handler per l'evento Resize
            EventHandler resizeHandler = (sender, e) =>
            {
                // Silently does nothing while the column does not exist yet; the check reruns on
                // every resize.
                if (tlp.ColumnStyles.Count <= columnIndex)
                    return;

                // Calcola la larghezza minima scalata per il DPI corrente
                float dpiScale = CUtility.GetDpi(tlp) / 96f;
                // Scaled to the monitor DPI: 120 px at 96 DPI becomes 180 px at 144 DPI (150%).
                int minWidthScaled = (int)(minWidthAt96Dpi * dpiScale);

                // Calcola la larghezza totale disponibile
                int availableWidth = tlp.Width;

                // Calcola quanto spazio occuperebbe la colonna con la percentuale predefinita
                int defaultWidth = (int)(availableWidth * (defaultPercentage / 100f));

                // Example: width 300 at 40% gives 120; with a minimum of 180 the column switches
                // to a fixed 180 px, and it goes back to 40% once the percentage yields more than
                // the minimum.
                if (defaultWidth <= minWidthScaled)
                {
                    // Se lo spazio disponibile è minore della larghezza minima,
                    // impostiamo una larghezza fissa per la colonna
                    tlp.ColumnStyles[columnIndex].SizeType = SizeType.Absolute;
                    tlp.ColumnStyles[columnIndex].Width = minWidthScaled;
                }
                else
                {
                    // Altrimenti usiamo la percentuale predefinita
                    tlp.ColumnStyles[columnIndex].SizeType = SizeType.Percent;
                    tlp.ColumnStyles[columnIndex].Width = defaultPercentage;
                }
            };

            // Aggiungi l'handler all'evento Resize
            tlp.Resize += resizeHandler;

            // Esegui immediatamente per applicare la configurazione iniziale
            resizeHandler(tlp, EventArgs.Empty);
        }

        /// <summary>
        /// Imposta un'altezza minima per una riga del TableLayoutPanel calcolata in base al DPI corrente.
        /// </summary>
        /// <param name="tlp">TableLayoutPanel da configurare.</param>
        /// <param name="rowIndex">Indice della riga da configurare.</param>
        /// <param name="minHeightAt96Dpi">Altezza minima desiderata in pixel a 96 DPI (100% di scaling).</param>
        /// <param name="defaultPercentage">Percentuale da impostare quando lo spazio è sufficiente (es. 50 per 50%).</param>
        public static void ImpostaAltezzaMinimaRiga(this TableLayoutPanel tlp, int rowIndex, int minHeightAt96Dpi, float defaultPercentage)
        {
            // Handler per l'evento Resize
            EventHandler resizeHandler = (sender, e) =>
            {
                // Same logic as the column version, applied to a row's height.
                if (tlp.RowStyles.Count <= rowIndex)
                    return;

                // Calcola l'altezza minima scalata per il DPI corrente
                float dpiScale = CUtility.GetDpi(tlp) / 96f;
                // Example: 60 px at 96 DPI becomes 75 px at 120 DPI (125%).
                int minHeightScaled = (int)(minHeightAt96Dpi * dpiScale);

                // Calcola l'altezza totale disponibile
                int availableHeight = tlp.Height;

                // Calcola quanto spazio occuperebbe la riga con la percentuale predefinita
                int defaultHeight = (int)(availableHeight * (defaultPercentage / 100f));

                // Example: height 200 at 25% gives 50; with a minimum of 75 the row becomes a
                // fixed 75 px.
                if (defaultHeight <= minHeightScaled)
                {
                    // Se lo spazio disponibile è minore dell'altezza minima,
                    // impostiamo un'altezza fissa per la riga
                    tlp.RowStyles[rowIndex].SizeType = SizeType.Absolute;
                    tlp.RowStyles[rowIndex].Height = minHeightScaled;
                }
                else
                {
                    // Altrimenti usiamo la percentuale predefinita
                    tlp.RowStyles[rowIndex].SizeType = SizeType.Percent;
                    tlp.RowStyles[rowIndex].Height = defaultPercentage;
                }
            };

            // Aggiungi l'handler all'evento Resize
            tlp.Resize += resizeHandler;

            // Esegui immediatamente per applicare la configurazione iniziale
            resizeHandler(tlp, EventArgs.Empty);
        }
    }
}
