/*
 * Draws one gestionale as a row of a Telerik list view, using child WinForms controls laid out in
 * three columns. The list calls SynchronizeProperties, or the owner pushes AggiornaStato /
 * AggiornaStatoTBox, and both paths end in Aggiorna. Aggiorna sets texts, colours and which
 * controls are visible, then calls PerformLayout and Invalidate. OnLayout places the controls from
 * the column edges that GetBordiColonne works out, and OnPaint sets the background from the
 * selection and draws separators. Clicks reach the parent list directly when it is a
 * UcElencoGestionali, otherwise through a method looked up by name. State icons come from a static
 * cache that all rows share.
 */
#nullable enable

using System.ComponentModel;
using System.Reflection;
using TLauncher.Applicazione.MonitorPrestazioni;
using TLauncher.Varie;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.varie.viewModels;

namespace TLauncher.forms.userControls
{
    /// <summary>
    /// One row of the gestionali list in details view, in three columns:
    /// <list type="number">
    /// <item>icon, name, archive and versions (a double click here opens the gestionale);</item>
    /// <item>state icons: information (callout with the row's data), errors (callout with the errors) and, once the
    /// T-Box monitor has reported, the T-Box's health (a click raises OnClickSuStatoTBox);</item>
    /// <item>progress of an operation with its text, and, when an update is available, the "Aggiorna" button and the
    /// "Note di rilascio" link.</item>
    /// </list>
    /// The third column is as wide as the list's "Avanzamento" column, the second has a fixed width, the first takes the
    /// rest. The row reads its data from the bound CDataRowGestionali every time the list synchronizes it, and when
    /// AggiornaStato / AggiornaStatoTBox push a change.
    /// </summary>
    public class CRigaCustomListView : Telerik.WinControls.UI.SimpleListViewVisualItem
    {
        /// <summary>
        /// Width of the state column: 4 + 24 + 6 + 24 + 6 + 24 = 88 pixels for the three state
        /// icons, so 96 leaves a little slack.
        /// </summary>
        private const int LarghezzaColonnaStato = 96;
        /// <summary>
        /// Used both as the row's padding and as the gap between controls.
        /// </summary>
        private const int Margine = 6;
        /// <summary>
        /// Largest size of the gestionale icon, and the size at which its .ico is read.
        /// </summary>
        private const int DimensioneIcona = 62;
        /// <summary>
        /// Size of the state icons, and the size CaricaImmagine resizes every cached image to.
        /// </summary>
        private const int DimensioneIconaStato = 24;

        /// <summary>
        /// Resolved again on each access; it may be null, which every caller checks with ?. before
        /// use.
        /// </summary>
        private static CContestoApplicazione App => CContestoApplicazione.GetInstance();

        private readonly PictureBox picIcona = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent };
        private readonly Label lblDescrizione = new Label { AutoEllipsis = true, BackColor = Color.Transparent };
        private readonly Label lblDettagli = new Label { AutoEllipsis = true, BackColor = Color.Transparent, ForeColor = Color.DimGray };
        private readonly PictureBox picInfo = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent, Cursor = Cursors.Hand };
        private readonly PictureBox picErrori = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent, Cursor = Cursors.Hand, Visible = false };
        private readonly PictureBox picTBox = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent, Cursor = Cursors.Hand, Visible = false };
        private readonly ProgressBar barAvanzamento = new ProgressBar { Minimum = 0, Maximum = 100, Visible = false };
        private readonly Label lblStato = new Label { AutoEllipsis = true, BackColor = Color.Transparent };
        private readonly Button btnAggiorna = new Button { Text = "Aggiorna", FlatStyle = FlatStyle.Flat, Visible = false, Cursor = Cursors.Hand };
        private readonly LinkLabel lnkNoteRilascio = new LinkLabel { Text = "Note di rilascio", AutoSize = true, BackColor = Color.Transparent, Visible = false };
        /// <summary>
        /// Owned by the row and disposed in Dispose.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip();

        /// <summary>
        /// Text from the last AggiornaStato. SynchronizeProperties does not clear it, so it stays
        /// until a later AggiornaStato passes null or "".
        /// </summary>
        private string _dettagliStato = "";
        /// <summary>
        /// Stays null until AggiornaStatoTBox receives arguments; while it is null, picTBox is
        /// hidden. Null arguments set it back to null.
        /// </summary>
        private TBoxSeverity? _statoTBox;
        /// <summary>
        /// Selection state last applied to BackColor, so OnPaint changes the background only when
        /// the selection flips.
        /// </summary>
        private bool _selezionataDisegnata;
        /// <summary>
        /// Row whose icon is shown, compared by reference so the icon is loaded again only when a
        /// different object is bound.
        /// </summary>
        private CDataRowGestionali? _rigaIcona;

        /// <summary>The list that holds the row (UcElencoGestionali, or the older UcElencoAggiornamenti): it receives the row's actions.</summary>
        public UserControl? UserControlpadre { get; set; }

        public CRigaCustomListView()
        {
            Padding = new Padding(Margine);
            lblDescrizione.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
            lblDettagli.Font = new Font("Segoe UI", 8.25F);
            lblStato.Font = new Font("Segoe UI", 8.25F);

            // The info icon never changes, so it is set once here from the shared cache.
            picInfo.Image = CaricaImmagine(ChiaveImmagineEnum.IconaInfoRigaGestionali);
            toolTip.SetToolTip(picInfo, "Dati dell'installazione");
            toolTip.SetToolTip(picErrori, "Errori rilevati");

            // The info and error clicks pass a method name for the older list. The T-Box click
            // passes null, so under a parent that is not a UcElencoGestionali it does nothing.
            picInfo.Click += (s, e) => ConRiga(riga => ListaGestionali?.MostraToolTipCallout(riga, this), "MostraToolTipCallout");
            picErrori.Click += (s, e) => ConRiga(riga => ListaGestionali?.MostraToolTipCalloutErrori(riga, this), "MostraToolTipCalloutErrori");
            picTBox.Click += (s, e) => ConRiga(riga => ListaGestionali?.OnClickSuStatoTBox(riga), null);
            // These clicks build event data in NotificaAzione; with no bound row they do nothing.
            btnAggiorna.Click += (s, e) => NotificaAzione(EnumAzioniSuRigaListView.Aggiorna);
            lnkNoteRilascio.LinkClicked += (s, e) => NotificaAzione(EnumAzioniSuRigaListView.NoteRilascioPdf);

            // All children are added once; Aggiorna shows and hides them instead of adding or
            // removing them.
            Controls.AddRange(new Control[] { picIcona, lblDescrizione, lblDettagli, picInfo, picErrori, picTBox, barAvanzamento, lblStato, btnAggiorna, lnkNoteRilascio });
        }

        /// <summary>
        /// Null when the parent is unset or of another type, which sends clicks down the reflection
        /// path.
        /// </summary>
        private UcElencoGestionali? ListaGestionali => UserControlpadre as UcElencoGestionali;

        /// <summary>
        /// Null when nothing is bound or the bound item is not a CDataRowGestionali.
        /// </summary>
        private CDataRowGestionali? Riga => Data?.DataBoundItem as CDataRowGestionali;

        /// <summary>The list that shows the row (the row sits in its scrolling panel).</summary>
        private Telerik.WinControls.UI.RadListView? ListaContenitore
        {
            get
            {
                // Climbs the parent chain and returns null if no RadListView encloses the row.
                Control? controllo = Parent;
                while (controllo != null && controllo is not Telerik.WinControls.UI.RadListView)
                {
                    controllo = controllo.Parent;
                }
                return controllo as Telerik.WinControls.UI.RadListView;
            }
        }

        #region Colonne

        /// <summary>
        /// Follows the list's "Avanzamento" column; 250 when there is no list or no such column,
        /// and never less than 180 (a 120-pixel column gives 180).
        /// </summary>
        private int LarghezzaColonnaAvanzamento => Math.Max(180, ListaContenitore?.Columns["Avanzamento"]?.Width ?? 250);

        /// <summary>Right edges of the first two columns, in the row's coordinates.</summary>
        private (int Descrizione, int Stato) GetBordiColonne()
        {
            // Example: width 800 with progress 250 gives Stato 550 and Descrizione 454. At width
            // 300, Stato = max(96, 50) = 96 and Descrizione = 0, so the description column
            // collapses first.
            int stato = Math.Max(LarghezzaColonnaStato, ClientSize.Width - LarghezzaColonnaAvanzamento);
            int descrizione = Math.Max(0, stato - LarghezzaColonnaStato);
            return (descrizione, stato);
        }

        /// <summary>
        /// The column (0 description, 1 state, 2 progress) under <paramref name="pPunto"/>, a point in the list's
        /// coordinates (as in the list's mouse events); -1 when it is outside the row.
        /// </summary>
        public int GetColumnIndexFromPoint(Point pPunto)
        {
            var lista = ListaContenitore;
            // Converts from the list's coordinates to the row's via screen coordinates; without a
            // list, the point is taken as already in row coordinates.
            Point punto = lista != null ? PointToClient(lista.PointToScreen(pPunto)) : pPunto;
            if (!ClientRectangle.Contains(punto))
            {
                return -1;
            }
            var bordi = GetBordiColonne();
            // A point exactly on an edge belongs to the column on its right, e.g. X equal to
            // Descrizione gives 1.
            return punto.X < bordi.Descrizione ? 0 : punto.X < bordi.Stato ? 1 : 2;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            var bordi = GetBordiColonne();
            int altezza = ClientSize.Height;

            // Icon size is the height minus both margins, clamped to 16..62: height 50 gives 38,
            // height 100 gives 62, height 20 gives 16.
            int icona = Math.Min(DimensioneIcona, Math.Max(16, altezza - 2 * Margine));
            picIcona.Bounds = new Rectangle(Margine, (altezza - icona) / 2, icona, icona);
            int testoX = picIcona.Right + Margine;
            // At least 10 pixels, so the labels keep a positive size even when the description
            // column collapses to 0.
            int testoW = Math.Max(10, bordi.Descrizione - testoX - Margine);
            // The name takes at least the top half (or its preferred height); the details fill the
            // space below it.
            lblDescrizione.Bounds = new Rectangle(testoX, Margine, testoW, Math.Max(lblDescrizione.PreferredHeight, altezza / 2 - Margine));
            lblDettagli.Bounds = new Rectangle(testoX, lblDescrizione.Bottom, testoW, Math.Max(10, altezza - lblDescrizione.Bottom - Margine / 2));

            int y = (altezza - DimensioneIconaStato) / 2;
            int x = bordi.Descrizione + 4;
            // Each icon gets its slot even while hidden, so the T-Box icon keeps its place whether
            // or not the error icon shows.
            foreach (var pic in new[] { picInfo, picErrori, picTBox })
            {
                pic.Bounds = new Rectangle(x, y, DimensioneIconaStato, DimensioneIconaStato);
                x += DimensioneIconaStato + 6;
            }

            int avanzamentoX = bordi.Stato + Margine;
            int avanzamentoW = Math.Max(10, ClientSize.Width - avanzamentoX - Margine);
            // Fixed-size button at the top right of the progress column.
            btnAggiorna.Size = new Size(90, 26);
            btnAggiorna.Location = new Point(ClientSize.Width - Margine - btnAggiorna.Width, Margine);
            // Reads btnAggiorna.Visible, so the layout is right only after Aggiorna has set
            // visibility; that is why Aggiorna ends with PerformLayout.
            int statoW = btnAggiorna.Visible ? Math.Max(10, btnAggiorna.Left - avanzamentoX - Margine) : avanzamentoW;
            lblStato.Bounds = new Rectangle(avanzamentoX, Margine, statoW, Math.Max(lblStato.PreferredHeight, 30));
            // The bar sits under the state text and spans the whole progress column.
            barAvanzamento.Bounds = new Rectangle(avanzamentoX, lblStato.Bottom + 2, avanzamentoW, 14);
            // Bottom right, but never higher than 4 pixels below the button.
            lnkNoteRilascio.Location = new Point(ClientSize.Width - Margine - lnkNoteRilascio.PreferredWidth, Math.Max(btnAggiorna.Bottom + 4, altezza - Margine - lnkNoteRilascio.PreferredHeight));
        }

        #endregion

        #region Stato

        /// <summary>
        /// Runs when the list synchronizes the item with its data; with no bound CDataRowGestionali
        /// nothing is refreshed.
        /// </summary>
        protected override void SynchronizeProperties()
        {
            base.SynchronizeProperties();
            var riga = Riga;
            if (riga != null)
            {
                Aggiorna(riga);
            }
        }

        /// <summary>Shows the row's current state; <paramref name="pDettagli"/>, when given, is the text of the operation under way.</summary>
        public void AggiornaStato(CDataRowGestionali pRiga, string pDettagli)
        {
            // Null becomes "", so Aggiorna falls back to the row's own state text.
            _dettagliStato = pDettagli ?? "";
            Aggiorna(pRiga);
        }

        /// <summary>Shows the health the T-Box monitor reported for the gestionale's appliance.</summary>
        internal void AggiornaStatoTBox(CDataRowGestionali pRiga, CTBoxStatusChangedEventArgs pArgs)
        {
            // Null arguments hide the T-Box icon again; the tooltip changes only when arguments
            // are given.
            _statoTBox = pArgs?.StatoSalute;
            if (pArgs != null)
            {
                toolTip.SetToolTip(picTBox, $"T-Box {pArgs.Ip}: {DescriviSaluteTBox(pArgs.StatoSalute)}");
            }
            Aggiorna(pRiga);
        }

        private void Aggiorna(CDataRowGestionali pRiga)
        {
            if (pRiga == null)
            {
                return;
            }
            // Without a theme, error colours fall back to red and the button keeps its current
            // colours.
            var tema = App?.Configurazione?.TemaDistributore;
            var datiAggiornamento = pRiga.DatiAggiornamento;

            // The row's own image wins; otherwise the software .ico is used. If both are null, the
            // icon is left empty.
            if (!ReferenceEquals(_rigaIcona, pRiga))
            {
                _rigaIcona = pRiga;
                picIcona.Image = pRiga.Immagine ?? GetIconaSoftware(pRiga);
            }

            bool haErrori = pRiga.ErroriGestionali.Count > 0;
            bool aggiornamentoDisponibile = datiAggiornamento?.StatoAggiornamento == EnumTipoAggiornamento.AggiornamentoDisponibile;
            // The star marks the row whose Default is the text "Sì".
            lblDescrizione.Text = pRiga.Descrizione + (pRiga.Default == "Sì" ? "  ★" : "");
            // Priority: errors in the theme colour, then green when an update is available,
            // otherwise dark blue.
            lblDescrizione.ForeColor = haErrori ? (tema?.ColoreErrori ?? Color.Red)
                : aggiornamentoDisponibile ? ColorTranslator.FromHtml("#148c20")
                : ColorTranslator.FromHtml("#112164");

            // The archive line appears only with a database; the version line always does.
            // Database "DB1", no server, V-Box gives "Archivio: DB1 (V-Box)".
            var dettagli = new List<string>();
            if (!string.IsNullOrEmpty(pRiga.Database))
            {
                dettagli.Add($"Archivio: {pRiga.Database}" + (string.IsNullOrEmpty(pRiga.Server) ? "" : $" su {pRiga.Server}") + (pRiga.VBox ? " (V-Box)" : ""));
            }
            string versioni = $"Versione: {pRiga.VersioneEseguibile}" + (string.IsNullOrEmpty(pRiga.VersioneDB) ? "" : $" - database {pRiga.VersioneDB}");
            dettagli.Add(versioni);
            lblDettagli.Text = string.Join("\n", dettagli);

            picErrori.Visible = haErrori;
            // The image is chosen even while hidden: the error icon when the row's state is an
            // error, otherwise the warning icon.
            picErrori.Image = CaricaImmagine(pRiga.Stato.IsErrore ? ChiaveImmagineEnum.Errore : ChiaveImmagineEnum.Avviso);
            if (haErrori)
            {
                toolTip.SetToolTip(picErrori, pRiga.GetTestoErrori());
            }

            picTBox.Visible = _statoTBox != null;
            if (_statoTBox != null)
            {
                // Critical shows red and Warning yellow; Info and every other value show green.
                picTBox.Image = CaricaImmagine(_statoTBox switch
                {
                    TBoxSeverity.Critical => ChiaveImmagineEnum.TBoxRossa,
                    TBoxSeverity.Warning => ChiaveImmagineEnum.TBoxGialla,
                    _ => ChiaveImmagineEnum.TBoxVerde,
                });
            }

            // The operation under way wins; otherwise the row's state, then the update's.
            string testoStato = !string.IsNullOrEmpty(_dettagliStato) ? _dettagliStato
                : !string.IsNullOrEmpty(pRiga.Stato.descrizione) ? pRiga.Stato.descrizione
                : datiAggiornamento == null ? ""
                : aggiornamentoDisponibile ? $"Aggiornamento disponibile alla versione {datiAggiornamento.VersioneDisponibile}"
                : DescriviAggiornamento(datiAggiornamento.StatoAggiornamento);
            lblStato.Text = testoStato;
            // The error colour is used only when the row's state is an error; otherwise the text
            // takes the row's ForeColor.
            lblStato.ForeColor = pRiga.Stato.IsErrore ? (tema?.ColoreErrori ?? Color.Red) : ForeColor;

            // && binds before ||: progress strictly between 0 and 100, or an update in progress.
            // At 100 the bar hides unless the update is InCorso.
            bool inCorso = pRiga.Avanzamento > 0 && pRiga.Avanzamento < 100 || datiAggiornamento?.StatoAggiornamento == EnumTipoAggiornamento.InCorso;
            barAvanzamento.Visible = inCorso;
            // Clamped to 0..100 because ProgressBar.Value throws outside Minimum..Maximum.
            barAvanzamento.Value = Math.Max(0, Math.Min(100, pRiga.Avanzamento));

            // The button is hidden while an operation or update is running.
            btnAggiorna.Visible = aggiornamentoDisponibile && !inCorso;
            if (tema != null)
            {
                // == true treats missing update data as an update that does not involve every PC.
                btnAggiorna.BackColor = datiAggiornamento?.RichiedeAggiornamentoTuttiPC == true ? tema.ColoreSfondoAggiornamentoTuttiPc : tema.ColoreSfondoAggiornamento;
                btnAggiorna.ForeColor = datiAggiornamento?.RichiedeAggiornamentoTuttiPC == true ? Color.Black : Color.White;
                btnAggiorna.FlatAppearance.BorderColor = tema.ColoreBordoBottoneAggiornamento;
            }
            toolTip.SetToolTip(btnAggiorna, datiAggiornamento?.RichiedeAggiornamentoTuttiPC == true
                ? "L'aggiornamento modifica l'archivio: andranno aggiornate tutte le postazioni"
                : $"Aggiorna alla versione {datiAggiornamento?.VersioneDisponibile}");
            // The link shows whenever a version is available, even while the button is hidden.
            lnkNoteRilascio.Visible = datiAggiornamento?.VersioneDisponibile != null;

            // Layout again because the state text's width depends on the button's visibility;
            // Invalidate(true) repaints the children as well.
            PerformLayout();
            Invalidate(true);
        }

        #endregion

        #region Azioni

        private void ConRiga(Action<CDataRowGestionali> pAzione, string? pMetodoListaPrecedente)
        {
            var riga = Riga;
            if (riga == null)
            {
                return;
            }
            // Direct call for UcElencoGestionali. Otherwise the method is looked up by name with
            // parameters (CDataRowGestionali, CRigaCustomListView); if the parent has no such
            // method, nothing happens.
            if (ListaGestionali != null)
            {
                pAzione(riga);
            }
            else if (pMetodoListaPrecedente != null)
            {
                // The older list (UcElencoAggiornamenti) has the same callouts, reached by name.
                UserControlpadre?.GetType().GetMethod(pMetodoListaPrecedente, new[] { typeof(CDataRowGestionali), typeof(CRigaCustomListView) })?.Invoke(UserControlpadre, new object[] { riga, this });
            }
        }

        /// <summary>Hands <paramref name="pAzione"/> on this row's gestionale to the list, with the version chosen for the update.</summary>
        private void NotificaAzione(EnumAzioniSuRigaListView pAzione)
        {
            var riga = Riga;
            if (riga == null)
            {
                return;
            }
            // The version chosen by the user is preferred over the one available; null when the
            // row has no update data.
            var args = new CEventArgsAzioneSuGestionale
            {
                Riga = riga,
                Azione = pAzione,
                Versione = riga.DatiAggiornamento?.VersioneScelta ?? riga.DatiAggiornamento?.VersioneDisponibile,
            };
            if (ListaGestionali != null)
            {
                ListaGestionali.OnClickSuAzioneGestionale(args);
            }
            else
            {
                // Looks for a method taking one CEventArgsAzioneSuGestionale; nothing happens if
                // the parent lacks it.
                UserControlpadre?.GetType().GetMethod("OnClickSuAzioneGestionale", new[] { typeof(CEventArgsAzioneSuGestionale) })?.Invoke(UserControlpadre, new object[] { args });
            }
        }

        #endregion

        #region Aspetto

        protected override void OnPaint(PaintEventArgs e)
        {
            // The selection is shown by the row's background, which the child controls let through.
            bool selezionata = Data != null && (ListaContenitore?.SelectedItems.Contains(Data) ?? false);
            // Without a theme, the background is left as it is.
            var tema = App?.Configurazione?.TemaDistributore;
            // The background changes when the selection flips, or on the first paint while it is
            // still the system default.
            if (tema != null && (selezionata != _selezionataDisegnata || BackColor == SystemColors.Control))
            {
                _selezionataDisegnata = selezionata;
                BackColor = selezionata ? tema.ColoreSfondoGestionaleSelezionato : tema.ColoreSfondoGestionaleNonSelezionato;
            }
            // The base paints first, so the separators are drawn over the background.
            base.OnPaint(e);

            // Thin separators between the columns and under the row.
            var bordi = GetBordiColonne();
            // Black at alpha 40 gives a faint line.
            using var penna = new Pen(Color.FromArgb(40, Color.Black));
            e.Graphics.DrawLine(penna, bordi.Descrizione, Margine, bordi.Descrizione, ClientSize.Height - Margine);
            e.Graphics.DrawLine(penna, bordi.Stato, Margine, bordi.Stato, ClientSize.Height - Margine);
            // Bottom separator on the last pixel row, Height - 1.
            e.Graphics.DrawLine(penna, 0, ClientSize.Height - 1, ClientSize.Width, ClientSize.Height - 1);
        }

        /// <summary>
        /// Static and shared by every row, hence the lock. Failed loads are stored as null and are
        /// not tried again.
        /// </summary>
        private static readonly Dictionary<ChiaveImmagineEnum, Image?> _immagini = new Dictionary<ChiaveImmagineEnum, Image?>();

        private static Image? CaricaImmagine(ChiaveImmagineEnum pChiave)
        {
            lock (_immagini)
            {
                if (!_immagini.TryGetValue(pChiave, out var immagine))
                {
                    // Every image, whatever its key, is resized to 24×24.
                    var esito = CImageManager.CaricaERidimensionaImmagine(pChiave, DimensioneIconaStato, DimensioneIconaStato);
                    immagine = esito.Success ? esito.Data : null;
                    _immagini[pChiave] = immagine;
                }
                return immagine;
            }
        }

        /// <summary>The gestionale's icon (its .ico, which every software type has), or null when it cannot be read.</summary>
        private static Image? GetIconaSoftware(CDataRowGestionali pRiga)
        {
            try
            {
                // Argument, IO and invalid-operation errors give null; any other exception reaches
                // the caller.
                var software = TLauncher.varie.tipiSoftware.CGestoreTipiSoftware.GetSoftware(pRiga);
                Icon? icona = software.Success ? CImageManager.GetIcoImage(software.Data.NomeFileIco) : null;
                return icona == null ? null : new Icon(icona, DimensioneIcona, DimensioneIcona).ToBitmap();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is InvalidOperationException)
            {
                return null;
            }
        }

        private static string DescriviAggiornamento(EnumTipoAggiornamento pStato)
        {
            // Uses the enum member's Description attribute. NessunAggiornamento gives ""; a member
            // without the attribute gives its name.
            var attributo = typeof(EnumTipoAggiornamento).GetField(pStato.ToString())?.GetCustomAttribute<DescriptionAttribute>();
            return pStato == EnumTipoAggiornamento.NessunAggiornamento ? "" : attributo?.Description ?? pStato.ToString();
        }

        /// <summary>
        /// Info and any unlisted value are described like a healthy T-Box, except that Info gets
        /// its own text.
        /// </summary>
        private static string DescriviSaluteTBox(TBoxSeverity pStato) => pStato switch
        {
            TBoxSeverity.Critical => "stato critico",
            TBoxSeverity.Warning => "attenzione",
            TBoxSeverity.Info => "informazioni",
            _ => "tutto regolare",
        };

        /// <summary>
        /// The tooltip is not a child control, so it is disposed here; the base handles the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
