/*
 * Shows the configured installations (CDataRowGestionali rows) in a Telerik RadListView, either as
 * compact icon tiles or as CRigaCustomListView detail rows, and turns mouse gestures into events
 * for the hosting form. The constructor wires the list-view and drag-drop handlers. ColumnCreating
 * picks the view type before the columns exist, ItemDataBound sets the icons, and
 * VisualItemFormatting colours the tiles and gives them tooltips. Double-click and right-click
 * raise ClickSuAzioneGestionale only when the row's folder matches a configured installation.
 * Callouts built from Telerik HTML-like markup carry copy, database-engine and close links handled
 * in tooltipLabel_MouseDown, and dragging one row onto another reorders the bound BindingList and
 * then raises AfterRiordinamentoDragAndDrop.
 */
#nullable enable

using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using TLauncher.Configurazione;
using TLauncher.forms.userControls;
using TLauncher.Varie;
using TLauncher.Varie.Logging;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie.viewModels;
using DalriNixCommon;

namespace TLauncher.forms.userControls
{

    /// <summary>
    /// The host feeds rows through SetDataSource and pushes per-row progress through AggiornaStato
    /// and AggiornaStatoTBox, which look up the visual row that belongs to a data row.
    /// </summary>
    public class UcElencoGestionali : UserControl
    {
        /// <summary>
        /// True while the information callout opened by MostraToolTipCallout is shown; it is
        /// cleared when that method closes the callout or when the Close link is clicked.
        /// </summary>
        private bool _helpVisualizzato = false;
        /// <summary>
        /// Label holding the HTML tooltip text; InizializzaToolTipLabel replaces it with a new
        /// instance each time a callout is built, and its Tag holds the row it describes, which the
        /// link handlers read back.
        /// </summary>
        private Telerik.WinControls.UI.RadLabel toolTipLabel;
        /// <summary>
        /// Row captured in PreviewDragStart and used in PreviewDragDrop to find the source index in
        /// the bound list.
        /// </summary>
        CDataRowGestionali? _dataRowTrascinata = null;

        private System.ComponentModel.IContainer? components = null;
        private Telerik.WinControls.UI.RadListView listView;
        /// <summary>
        /// Callout shown at the cursor; MostraToolTipCallout replaces it with a new instance, while
        /// MostraToolTipCalloutErrori reuses whichever instance is current.
        /// </summary>
        private Telerik.WinControls.UI.RadCallout radCallout;

        /// <summary>
        /// Raised with Apri on double-click and with ApriMenuContestuale on right-click, carrying
        /// the row and, for the menu, the mouse coordinates.
        /// </summary>
        public event EventHandler<CAzioneSuGestionaleEventArgs>? ClickSuAzioneGestionale;
        /// <summary>
        /// Raised only through OnClickSuStatoTBox, which is public so code outside this control can
        /// trigger it.
        /// </summary>
        public event EventHandler<CDataRowGestionali>? ClickSuStatoTBox;

        /// <summary>
        /// Raised from a timer tick once a drag-and-drop reinsertion has been applied to the bound
        /// list, not from inside the drop handler.
        /// </summary>
        public event EventHandler? AfterRiordinamentoDragAndDrop;

        /// <summary>
        /// Read from the shared configuration on every access, so a change takes effect the next
        /// time columns are created or items are bound, not on items already shown.
        /// </summary>
        private static bool VisualizzazioneCompatta
        {
            get
            {
                return App.Configurazione.VisualizzazioneCompatta;
            }
        }

        /// <summary>
        /// Shared application context, fetched from the singleton on each access.
        /// </summary>
        private static CContestoApplicazione App
        {
            get
            {
                return CContestoApplicazione.GetInstance();
            }
        }

        /// <summary>
        /// Init-only logger named after the runtime type; it is set in the constructor and used for
        /// debug messages while reordering.
        /// </summary>
        protected CLoggerHelper? _logger { init; get; }

        /// <summary>
        /// Mirrors the list's MultiSelect, which ImpostaTipoLista turns on only in compact view.
        /// </summary>
        public bool MultiSelectEnabled
        {
            get
            {
                return listView.MultiSelect;
            }
        }

        /// <summary>
        /// Builds the designer controls, then attaches the list-view, mouse and drag-drop handlers;
        /// each -= before += keeps a handler from being attached twice.
        /// </summary>
        public UcElencoGestionali()
        {
            _logger = new CLoggerHelper(App, GetType().Name);

            // Must run before any handler wiring, because it creates listView and radCallout.
            InitializeComponent();
            listView.ColumnCreating -= new Telerik.WinControls.UI.ListViewColumnCreatingEventHandler(this.ListView_ColumnCreating);
            listView.ColumnCreating += new Telerik.WinControls.UI.ListViewColumnCreatingEventHandler(this.ListView_ColumnCreating);
            listView.VisualItemCreating -= new Telerik.WinControls.UI.ListViewVisualItemCreatingEventHandler(this.ListView_VisualItemCreating);
            listView.VisualItemCreating += new Telerik.WinControls.UI.ListViewVisualItemCreatingEventHandler(this.ListView_VisualItemCreating);
            listView.BindingCompleted -= new EventHandler(this.ListView_BindingCompleted);
            listView.BindingCompleted += new EventHandler(this.ListView_BindingCompleted);
            listView.ItemDataBound -= new Telerik.WinControls.UI.ListViewItemEventHandler(ListView_ItemDataBound);
            listView.ItemDataBound += new Telerik.WinControls.UI.ListViewItemEventHandler(ListView_ItemDataBound);
            listView.VisualItemFormatting -= new Telerik.WinControls.UI.ListViewVisualItemEventHandler(ListView_VisualItemFormatting);
            listView.VisualItemFormatting += new Telerik.WinControls.UI.ListViewVisualItemEventHandler(ListView_VisualItemFormatting);
            listView.ItemMouseDown -= new Telerik.WinControls.UI.ListViewItemMouseEventHandler(ListView_ItemMouseDown);
            listView.ItemMouseDown += new Telerik.WinControls.UI.ListViewItemMouseEventHandler(ListView_ItemMouseDown);
            this.listView.MouseDoubleClick -= new System.Windows.Forms.MouseEventHandler(this.ListView_MouseDoubleClick);
            this.listView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListView_MouseDoubleClick);
            // Items are read-only in the list: the user can neither edit them in place nor remove
            // them.
            listView.AllowEdit = false;
            listView.AllowRemove = false;
            // Lets row heights differ; GetAltezzaTotaleRighe sums them one by one.
            listView.AllowArbitraryItemHeight = true;

            // Turns on Telerik's drag service, whose preview events below decide droppability and
            // perform the reordering.
            listView.AllowDragDrop = true;
            // Creates the label early, so toolTipLabel is not null before the first callout is
            // shown.
            InizializzaToolTipLabel();
            listView.ListViewElement.DragDropService.PreviewDragOver -= new System.EventHandler<Telerik.WinControls.RadDragOverEventArgs>(DragDropService_PreviewDragOver);
            listView.ListViewElement.DragDropService.PreviewDragOver += new System.EventHandler<Telerik.WinControls.RadDragOverEventArgs>(DragDropService_PreviewDragOver);
            listView.ListViewElement.DragDropService.PreviewDragDrop -= new System.EventHandler<Telerik.WinControls.RadDropEventArgs>(DragDropService_PreviewDragDrop);
            listView.ListViewElement.DragDropService.PreviewDragDrop += new System.EventHandler<Telerik.WinControls.RadDropEventArgs>(DragDropService_PreviewDragDrop);
            listView.ListViewElement.DragDropService.PreviewDragStart -= new System.EventHandler<Telerik.WinControls.PreviewDragStartEventArgs>(DragDropService_PreviewDragStart);
            listView.ListViewElement.DragDropService.PreviewDragStart += new System.EventHandler<Telerik.WinControls.PreviewDragStartEventArgs>(DragDropService_PreviewDragStart);
        }

        /// <summary>
        /// Called from ColumnCreating, so it runs once per created column and gives the same result
        /// for a given setting. Compact mode uses 180x80 icon tiles with no spacing or group indent
        /// and turns multi-select on. Detailed mode uses the list layout with the same item size
        /// and leaves MultiSelect as it was.
        /// </summary>
        private void ImpostaTipoLista()
        {
            if (UcElencoGestionali.VisualizzazioneCompatta)
            {
                listView.ViewType = Telerik.WinControls.UI.ListViewType.IconsView;
                listView.ItemSize = new System.Drawing.Size(180, 80);
                listView.ItemSpacing = 0;
                listView.GroupIndent = 0;
                listView.MultiSelect = true;
            }
            else
            {
                listView.ViewType = Telerik.WinControls.UI.ListViewType.ListView;
                listView.ItemSize = new System.Drawing.Size(180, 80);
            }
        }



        /// <summary>
        /// Styles only icon tiles, because in list view the custom rows draw themselves. Text
        /// colour priority is errors red, otherwise an available update green, otherwise the
        /// standard blue; for example, a row with one error and an update pending is red.
        /// </summary>
        private void ListView_VisualItemFormatting(object? sender, Telerik.WinControls.UI.ListViewVisualItemEventArgs e)
        {
            if (listView.ViewType == Telerik.WinControls.UI.ListViewType.IconsView)
            {
                // The null-conditional chain lets group or unbound items return without
                // formatting.
                CDataRowGestionali? data = e?.VisualItem?.Data?.DataBoundItem as CDataRowGestionali;
                if (data is null)
                {
                    return;
                }
                //Imposto i colori del testo 

                string coloreTesto = "#112164"; //Blu standard
                if (data.ErroriGestionali.Count > 0) { coloreTesto = "#fc1303"; } //Rosso
                else if (data.DatiAggiornamento.StatoAggiornamento == varie.GestioneAggiornamenti.EnumTipoAggiornamento.AggiornamentoDisponibile)
                {
                    coloreTesto = "#148c20"; //Verde
                }
                e!.VisualItem.ForeColor = System.Drawing.ColorTranslator.FromHtml(coloreTesto);
                // Font size 9 is DPI-scaled for this control, and a new Font is created on every
                // formatting pass.
                e!.VisualItem!.Font = new System.Drawing.Font("Segoe UI", CUtility.GetDpiScaledFontSize(this, 9), System.Drawing.FontStyle.Bold);
                // Text is taken from the Descrizione field; with MostraNomeArchivioInElenco the
                // Database value is appended after a blank line.
                e.VisualItem.Text = e.VisualItem.Data["Descrizione"].ToString();

                //aggiungo il nome del database se configurato in tal senso
                if (App.Configurazione.MostraNomeArchivioInElenco)
                {
                    e.VisualItem.Text += $"\n\n{e.VisualItem.Data["Database"]}";
                }
                e!.VisualItem.ImageLayout = ImageLayout.Center;
                e!.VisualItem.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                e!.VisualItem.TextWrap = true;

                //creo il tooltip che apparirà sull'elemento dell'aggiornamento
                Telerik.WinControls.UI.RadOffice2007ScreenTipElement? toolTipContent = e!.VisualItem.ScreenTip as Telerik.WinControls.UI.RadOffice2007ScreenTipElement;

                if (toolTipContent == null)
                {
                    toolTipContent = new Telerik.WinControls.UI.RadOffice2007ScreenTipElement();
                    e.VisualItem.ScreenTip = toolTipContent;
                }

                // The caption is left empty so that only the HTML body from getHtmlTooltipText is
                // shown.
                toolTipContent.CaptionLabel.Text = "";
                toolTipContent.MainTextLabel.Text = getHtmlTooltipText(data);
            }
        }
        /// <summary>
        /// Returns only the primary selected item, even in compact view with multi-select; null
        /// when nothing is selected or the item is not a CDataRowGestionali.
        /// </summary>
        public CDataRowGestionali? GetGestionaleSelezionato()
        {
            if (listView.SelectedItem is null)
            {
                return null;
            }
            return listView.SelectedItem.DataBoundItem as CDataRowGestionali;
        }

        /// <summary>
        /// Hit-tests the click point for a custom row, so double-click does nothing on icon tiles,
        /// which are not CRigaCustomListView. A column index above 0 returns at once; otherwise the
        /// row must match a configured installation by folder before Apri is raised with the
        /// version chosen in the row's update data.
        /// </summary>
        private void ListView_MouseDoubleClick(object? sender, MouseEventArgs e)
        {
            object? item = listView.ElementTree.GetElementAtPoint(e.Location);
            if (item is CRigaCustomListView riga)
            {
                int index = riga.GetColumnIndexFromPoint(e.Location);
                if (index > 0) //Si tratta della colonna dello stato e dell'avanzamento; il doppio click viene intercettato gia dalla logica TBox
                {
                    return;
                }
                CDataRowGestionali? dataRow = riga?.Data?.DataBoundItem as CDataRowGestionali;
                if (dataRow is null) { return; }

                // Matches on CartellaGestionale, so rows whose folder is no longer in the
                // configuration are ignored.
                CConfigurazioneGestionale? cg = App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(c => c.CartellaGestionale == dataRow.CartellaGestionale);

                if (cg is null) { return; }

                CAzioneSuGestionaleEventArgs notifica = new CAzioneSuGestionaleEventArgs
                {
                    Riga = dataRow,
                    Azione = EnumAzioniSuRigaListView.Apri,
                    Versione = dataRow.DatiAggiornamento.VersioneScelta
                };
                OnClickSuAzioneGestionale(notifica);
            }
        }

        /// <summary>
        /// Public virtual raisers, so derived classes can intercept them and outside code can raise
        /// the events.
        /// </summary>
        public virtual void OnClickSuAzioneGestionale(CAzioneSuGestionaleEventArgs e)
        {
            ClickSuAzioneGestionale?.Invoke(this, e);
        }

        public virtual void OnClickSuStatoTBox(CDataRowGestionali riga)
        {
            ClickSuStatoTBox?.Invoke(this, riga);
        }
        public virtual void OnAfterRiordinamentoDragAndDrop()
        {
            // Passes null as the EventArgs, so subscribers must not dereference the args.
            AfterRiordinamentoDragAndDrop?.Invoke(this, null!);
        }


        /// <summary>
        /// Handles right-click only. It selects just the clicked item, then raises
        /// ApriMenuContestuale with the mouse position reported by the list. This relies on the
        /// enum's ordering: Operazione_In_Corso_Installazione and every later value block the menu.
        /// </summary>
        private void ListView_ItemMouseDown(object? sender, Telerik.WinControls.UI.ListViewItemMouseEventArgs e)
        {
            if (e.OriginalEventArgs.Button == System.Windows.Forms.MouseButtons.Right)
            {
                CDataRowGestionali? dataRow = e.Item.DataBoundItem as CDataRowGestionali;
                if (dataRow is null) { return; }

                CConfigurazioneGestionale? cg = App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(c => c.CartellaGestionale == dataRow.CartellaGestionale);

                if (cg is null) { return; }

                // Forces the selection to the clicked item so that it matches the row the menu
                // refers to, even when several items were selected in compact view.
                listView.Select(new Telerik.WinControls.UI.ListViewDataItem[] { e.Item });
                if (dataRow.Stato.esito < EsitoOperazioneEnum.Operazione_In_Corso_Installazione) //Ma solo se non è in corso un aggiornamento/installazione
                {
                    CAzioneSuGestionaleEventArgs notifica = new CAzioneSuGestionaleEventArgs
                    {
                        Riga = dataRow,
                        Azione = EnumAzioniSuRigaListView.ApriMenuContestuale,
                        X = e.OriginalEventArgs.X,
                        Y = e.OriginalEventArgs.Y
                    };
                    OnClickSuAzioneGestionale(notifica);
                }
            }
        }

        /// <summary>
        /// Used by both the tooltip HTML and the clipboard text, so both show the same licence
        /// value.
        /// </summary>
        private static string getDettagliLicenza(CDataRowGestionali dataRow)
        {
            string licenza = "";
            try
            {
                // For the Gartevia brand, the licence comes from the program's configuration, with
                // "Sconosciuta" when none is found. For every other brand, ClienteId is shown. If
                // an error is thrown, it is logged and an empty string is returned.
                if (App.Configurazione.TemaDistributore.Brand == EnumBrandSoftware.Gartevia)
                {
                    licenza = dataRow.GetConfigurazioneGestionale()?.LicenzaId ?? "Sconosciuta";
                }
                else
                {
                    licenza = dataRow.ClienteId; //comprende anche licenza
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the calling function's name and licenza keeps its
                // initial empty string, which the tooltip treats as having no licence line.
                App.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante()} {ex.ToString()}");
            }
            return licenza;
        }

        /// <summary>
        /// Builds the Telerik HTML-like markup for the information callout and the tile screen tip.
        /// Optional sections stay empty strings when they do not apply: debug lines appear only
        /// when isDebugging, the update line only when VersioneDisponibile is set, and errors only
        /// when the list is non-empty. The CopyClipboard, DbObsoleto and Close links are matched in
        /// tooltipLabel_MouseDown with case-insensitive Contains.
        /// </summary>
        private static string getHtmlTooltipText(CDataRowGestionali dataRow)
        {
            string debuggingInfo = "";
            string aggiornamentoInfo = "";
            string erroriInfo = "";
            //devo usare solo <br> per andare a capo altrimenti il tooltip non viene visualizzato

            string newline = "<br><span class=\"tab\">"+new string (' ', 13)+"</span>";
            if (CContestoApplicazione.isDebugging)
            {
                //Versione disponibile
                debuggingInfo = $"{newline}Versione Scelta (Debug): <strong><size=12>{dataRow.DatiAggiornamento.VersioneScelta}<size=9></strong>";
            }
            if (dataRow.DatiAggiornamento.VersioneDisponibile != null)
            {
                //Versione disponibile
                aggiornamentoInfo = $"{newline}Aggiornamento disponibile alla versione: <strong><size=12><color=Green> {dataRow.DatiAggiornamento.VersioneDisponibile}<color=Black><size=9></strong>";
            }
            if (dataRow.ErroriGestionali.Count > 0)
            {
                erroriInfo = FormattaErrori(dataRow.ErroriGestionali, newline);
            }

            string server = "";
            // Server is shown as "host : port" when a port is set, so Server db1 with Porta 5432
            // gives "db1 : 5432"; otherwise the server alone is shown, or an empty string when it
            // is null.
            if (!string.IsNullOrEmpty(dataRow.Porta))
            {
                server = dataRow.Server + " : " + dataRow.Porta;
            }
            else
            {
                server = dataRow.Server ?? "";
            }


            string clienteInfo = "";
            if (CContestoApplicazione.isDebugging)
            {
                clienteInfo = $"{newline}ClienteId (Debug): <strong> " + dataRow.ClienteId + "</strong>";
            }

            // The licence line appears only when getDettagliLicenza returns text, and the ?? turns
            // a null result into an empty string.
            string licenza = getDettagliLicenza(dataRow) ?? "";
            if (!string.IsNullOrEmpty(licenza))
            {
                licenza = $"{newline}Licenza:<strong> " + licenza + "</strong>";
            }

            string versionePostgreSQLText = "";
            // A non-null MotoreDbObsoleto turns the PostgreSQL line red and adds a DbObsoleto
            // link; clicking it runs the engine-update check in tooltipLabel_MouseDown.
            if (dataRow.MotoreDbObsoleto != null)
            {
                //evidenziamo e segnaliamo che il motore database è obsoleto
                versionePostgreSQLText = $"{newline}<span style=\"color:#fc0303;font-size:9pt;\">PostgreSql:<strong> {dataRow.VersionePostgreSQL} " +
                    $"<a href='DbObsoleto'> (Versione obsoleta, pianificare migrazione)</a></span>";
            }
            else
            {
                versionePostgreSQLText = $"{newline}PostgreSql:<strong> {dataRow.VersionePostgreSQL}</strong>";
            }

            //nota bene: quello che non funziona sono le tag per la sottolineatura e l'allineamento del testo
            return $"<html>" + $"{newline}<size=10><strong>Dati relativi all'installazione \"{dataRow.Descrizione}\"" +
                $"</strong>" + $"{newline}<size=9>" + $"{newline}Identificativo: <strong> {dataRow.Id}</strong>" +
                $"{newline}Nome: <strong> {dataRow.Descrizione}</strong>" +

                $"{newline}Percorso: <strong> {dataRow.CartellaGestionale}</strong>" +
                $"{newline}Database:<strong> {dataRow.Database}</strong>" +
                $"{newline}Server DB:<strong> {server}</strong>" +
                $"{versionePostgreSQLText}"+
                $"{newline}Codice cliente nell'archivio:<strong> " + dataRow.CodiceCliente + "</strong>" +

                $"{newline}" + $"{newline}Versione eseguibile:<strong><size=12> " +
                dataRow.VersioneEseguibile + $"<size=9></strong>" +

                $"{newline}Versione database: <strong><size=12> " + dataRow.VersioneDB + $"<size=9></strong>" +

                $"{newline}Stato Aggiornamento: <strong> " + dataRow.DatiAggiornamento.StatoAggiornamento.GetDescription() + $"</strong>" +
                 $"{newline}{aggiornamentoInfo}" + $"{debuggingInfo}" +
                $"<span style=\"color:#fc0303;font-size:9pt;\">{erroriInfo}</span>" +
                $"{newline}" + $"{newline}Codice cliente launcher:<strong> " + dataRow.ClienteId + $"</strong>{licenza}{clienteInfo}" +

                $"{newline}" + $"<a href='CopyClipboard'>Copia negli appunti</a>" +
                $"{newline}" + $"{newline}" + $"{newline}<a href='Close'>Chiudi</a></html>";
        }

        /// <summary>
        /// Creates a fresh label on each call, so each callout panel gets its own label with its
        /// own MouseDown handler.
        /// </summary>
        private void InizializzaToolTipLabel()
        {
            toolTipLabel = new Telerik.WinControls.UI.RadLabel();
            toolTipLabel.TextWrap = true;
            toolTipLabel.AutoSize = true;
            toolTipLabel.MouseDown -= new MouseEventHandler(tooltipLabel_MouseDown);
            toolTipLabel.MouseDown += new MouseEventHandler(tooltipLabel_MouseDown);
        }

        /// <summary>
        /// Toggles the information callout using the row stored in the label's Tag. If the callout
        /// is open for the same row, it is closed and the method returns. If the label last showed
        /// a different row, the callout is closed and reopened for the new row. Otherwise a
        /// DPI-scaled 400x400 panel holding the HTML label is shown in a new callout at the cursor.
        /// </summary>
        public void MostraToolTipCallout(CDataRowGestionali dataRow, CRigaCustomListView item)
        {
            bool tooltipGiaVisualizzato = false;
            CDataRowGestionali? rigaPrecedente = toolTipLabel.Tag as CDataRowGestionali;
            if (rigaPrecedente is not null)
            {
                // True when the label last showed a different row, compared by Id; for example,
                // previous Id 3 and new Id 5 give true, so the callout is replaced.
                tooltipGiaVisualizzato = rigaPrecedente.Id != dataRow.Id;
            }

            if (_helpVisualizzato || tooltipGiaVisualizzato)
            {
                radCallout.Close();
                _helpVisualizzato = false;
                if (tooltipGiaVisualizzato == false)
                {
                    return; //se sto mostrando il tooltip per l'elemento su cui ho fatto doppio click devo chiuderlo e uscire
                }
            }

            Telerik.WinControls.UI.RadPanel panel = new Telerik.WinControls.UI.RadPanel();
            panel.PanelElement.PanelBorder.Visibility = Telerik.WinControls.ElementVisibility.Hidden;

            panel.Size = CUtility.GetDpiScaledSize(this, 400, 400);
            panel.BackColor = App.Configurazione.TemaDistributore.ColoreSfondoTooltip;

            InizializzaToolTipLabel();

            toolTipLabel.Text = getHtmlTooltipText(dataRow);
            toolTipLabel.Tag = dataRow; //reference alla riga attualmente in visualizzazione come tooltip
            toolTipLabel.BackColor = App.Configurazione.TemaDistributore.ColoreSfondoTooltip;
            toolTipLabel.Dock = DockStyle.Fill;
            panel.Controls.Add(toolTipLabel);

            // A new callout is created each time and tied to the panel; _helpVisualizzato then
            // records that it is open.
            radCallout = new Telerik.WinControls.UI.RadCallout();
            radCallout.AssociatedControl = panel;

            radCallout.Show(System.Windows.Forms.Cursor.Position);
            _helpVisualizzato = true;
        }
        /// <summary>
        /// Shows only the formatted error text, centred in a scrollable DPI-scaled 400x200 panel,
        /// using the current radCallout instance and leaving _helpVisualizzato unchanged.
        /// </summary>
        public void MostraToolTipCalloutErrori(CDataRowGestionali dataRow, CRigaCustomListView item)
        {
            Telerik.WinControls.UI.RadPanel panel = new Telerik.WinControls.UI.RadPanel();
            panel.BackColor = App.Configurazione.TemaDistributore.ColoreSfondoTooltip;
            panel.PanelElement.PanelBorder.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
            panel.AutoScroll = true;
            panel.Size = CUtility.GetDpiScaledSize(this, 400, 200);

            InizializzaToolTipLabel();

            toolTipLabel.Dock = DockStyle.Fill;
            toolTipLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            toolTipLabel.Text = GetHtmlTooltipErrori(dataRow);
            toolTipLabel.Tag = dataRow;
            panel.Controls.Add(toolTipLabel);

            radCallout.AssociatedControl = panel;
            radCallout.Show(System.Windows.Forms.Cursor.Position);
        }

        /// <summary>
        /// Joins the full message of every error into one string. Each message is split by
        /// DividiStringa(60), each piece is passed through TogliCaratteriSpeciali, and each piece
        /// is prefixed with TagsNuovaRiga. An empty list gives an empty string; two errors whose
        /// messages split into 2 and 1 pieces give three separators, one before each piece.
        /// </summary>
        private static string FormattaErrori(List<ErroreGestionale> errori, string TagsNuovaRiga)
        {
            string htmlErrori = "";
            foreach (ErroreGestionale e in errori)
            {
                string[] righeErroriFormattate = e.GetMessaggioCompleto().DividiStringa(60);
                foreach (string errore in righeErroriFormattate)
                {
                    string errorePulito = errore.TogliCaratteriSpeciali();
                    htmlErrori += TagsNuovaRiga + errorePulito;
                }
            }
            return htmlErrori;
        }


        /// <summary>
        /// Uses a plain "\n" as the separator, so the error callout text starts with a line break;
        /// the information tooltip passes its HTML newline instead.
        /// </summary>
        private static string GetHtmlTooltipErrori(CDataRowGestionali dataRow)
        {
            string TagsNuovaRiga = "\n";

            return "" + FormattaErrori(dataRow.ErroriGestionali, TagsNuovaRiga);
        }


        /// <summary>
        /// Click sul tooltip di informazioni per questa riga
        /// </summary>
        private void tooltipLabel_MouseDown(Object? sender, MouseEventArgs e)
        {
            // The async body is started through FireAndForgetSafeAsync together with
            // App.LogService, so the DbObsoleto branch can await without blocking the mouse event.
            this.FireAndForgetSafeAsync(async () =>
            {
                // Reads the label's private textPrimitiveImpl by reflection from a fixed element
                // path (Children[2].Children[1]) to reach the laid-out HTML text block and the
                // rectangle of each link run; this depends on Telerik's internal element tree.
                FieldInfo? fieldInfo = toolTipLabel.LabelElement.Children[2].Children[1].GetType().GetField("textPrimitiveImpl", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty);
                if (fieldInfo.GetValue(toolTipLabel.LabelElement.Children[2].Children[1]) is Telerik.WinControls.Primitives.TextPrimitiveHtmlImpl primitive)
                {
                    Telerik.WinControls.TextPrimitiveUtils.FormattedTextBlock l = primitive.TextBlock;
                    foreach (Telerik.WinControls.TextPrimitiveUtils.TextLine line in l.Lines)
                    {
                        // Only the link under the cursor is acted on.
                        foreach (var item in line.List)
                        {
                            if (!string.IsNullOrEmpty(item.Link) && item.DrawingRectangle.Contains(e.Location))
                            {
                                // Link names are matched case-insensitively with Contains, so
                                // "CopyClipboard" in the markup matches "copyclipboard".
                                if (item.Link.Contains("copyclipboard", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    CDataRowGestionali? dataRow = toolTipLabel.Tag as CDataRowGestionali;
                                    if (dataRow is not null)
                                    {
                                        // The row comes from the label's Tag, set when the callout
                                        // was built, not from the list selection.
                                        Clipboard.SetText(GetClipBoardText(dataRow));
                                    }
                                }
                                else if (item.Link.Contains("dbobsoleto", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    CDataRowGestionali? dataRow = toolTipLabel.Tag as CDataRowGestionali;
                                    if (dataRow is not null)
                                    {
                                        CConfigurazioneGestionale? gestionale = dataRow.GetConfigurazioneGestionale();
                                        // Asks the installation's software type whether a
                                        // database-engine update is needed; for a non-OK result
                                        // its description is shown, and answering Yes opens the
                                        // dashboard for the active account and this installation.
                                        CEsitoOperazione esito = await gestionale.Software.NotificaAggiornamentoMotoreDbNecessario(gestionale, true);
                                        if (!esito.IsOk)
                                        {
                                            if (MessageBox.Show(esito.descrizione, "Consiglio aggiornamento motore database", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                                            {

                                                App.ApriDashBoard(App.Configurazione.GestioneUtenti.AccountAttivo, gestionale,null);
                                            }
                                        }
                                        // In this branch the row's details are also copied to the
                                        // clipboard, whatever the answer was.
                                        Clipboard.SetText(GetClipBoardText(dataRow));
                                    }
                                }
                                else if (item.Link.Contains("close", StringComparison.CurrentCultureIgnoreCase))
                                {

                                    // Closing here also resets _helpVisualizzato, so the next
                                    // request opens a new callout instead of toggling one off.
                                    radCallout.Close();
                                    _helpVisualizzato = false;

                                }
                            }
                        }
                    }

                }
            }, App.LogService);

        }

        /// <summary>
        /// Produces plain-text key:value lines, one per field, with the licence taken from
        /// getDettagliLicenza; an "Errori:" section follows only when GetTestoErrori returns text.
        /// Used by the CopyClipboard and DbObsoleto links.
        /// </summary>
        internal static string GetClipBoardText(CDataRowGestionali pRiga)
        {
            string errori = pRiga.GetTestoErrori();
            string testo = $"Id:{pRiga.Id}\n" +
                           $"Descrizione:{pRiga.Descrizione}\n" +

                           $"PercorsoGestionale:{pRiga.CartellaGestionale}\n" +
                           $"VersioneEseguibile:{pRiga.VersioneEseguibile}\n" +

                           $"Database:{pRiga.Database}\n" +
                           $"VersioneDB:{pRiga.VersioneDB}\n" +

                           $"Server:{pRiga.Server}\n" +
                           $"Porta:{pRiga.Porta}\n" +
                           $"CodiceCliente:{pRiga.CodiceCliente}\n" +
                           $"VersionePostgreSQL:{pRiga.VersionePostgreSQL}\n"+
                           $"Licenza:{getDettagliLicenza(pRiga)}";
            if (!string.IsNullOrEmpty(errori))
            {
                testo += "\nErrori:\n" + errori;
            }
            return testo;
        }

        /// <summary>
        /// Runs through UpdateThreadSafe so the rebinding happens on the list's UI thread. Clearing
        /// DataSource first makes the list drop its old items before binding the given list, even
        /// when the same instance is passed again; SynchronizeVisualItems then brings the visual
        /// items up to date.
        /// </summary>
        public void SetDataSource(BindingList<CDataRowGestionali> pRigheAggiornamenti)
        {
            listView.UpdateThreadSafe(() =>
            {
                listView.DataSource = null;
                listView.Invalidate();
                listView.DataSource = pRigheAggiornamenti;
                listView.ListViewElement.SynchronizeVisualItems();
            });

        }

        /// <summary>
        /// Sets the item icon from the installation's software type: 50x50 with the image before
        /// the text and centred in compact view, 62x62 otherwise. Rows without a matching
        /// configuration are left unchanged.
        /// </summary>
        private void ListView_ItemDataBound(object? sender, Telerik.WinControls.UI.ListViewItemEventArgs e)
        {
            CDataRowGestionali? rigaGestionale = e?.Item?.DataBoundItem as CDataRowGestionali;
            if (rigaGestionale == null) { return; }

            CConfigurazioneGestionale? cg = rigaGestionale.GetGestionaleFromRiga();

            if (cg != null)
            {
                if (UcElencoGestionali.VisualizzazioneCompatta)
                {
                    // ResizeImageSvg works on the image GetIconaSvg just assigned, so these two
                    // assignments must stay in this order.
                    e.Item.SvgImage = CGestoreTipiSoftware.GetIconaSvg(cg);
                    e.Item.SvgImage = CImageManager.ResizeImageSvg(e.Item.SvgImage, 50, 50);

                    e.Item.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
                    e.Item.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                }
                else
                {
                    e.Item.SvgImage = CGestoreTipiSoftware.GetIconaSvg(cg);
                    e.Item.SvgImage = CImageManager.ResizeImageSvg(e.Item.SvgImage, 62, 62);
                }
            }
        }

        /// <summary>
        /// After each binding, sets the widths and minimum widths of Immagine, Descrizione and
        /// Avanzamento and moves Immagine to the first position.
        /// </summary>
        private void ListView_BindingCompleted(object? sender, EventArgs e)
        {
            listView.Columns["Immagine"].Width = 100;
            listView.Columns["Immagine"].MinWidth = 100;
            listView.Columns["Descrizione"].Width = 120;
            listView.Columns["Descrizione"].MinWidth = 90;
            listView.Columns["Avanzamento"].Width = 250;
            listView.Columns["Avanzamento"].MinWidth = 180;

            int immagineCol = listView.Columns.IndexOf("Immagine");
            listView.Columns.Move(immagineCol, 0);

        }

        /// <summary>
        /// Sets the view type before each column is created; in compact view it then hides every
        /// column except Immagine, Descrizione, Database and CartellaGestionale.
        /// </summary>
        private void ListView_ColumnCreating(object? sender, Telerik.WinControls.UI.ListViewColumnCreatingEventArgs e)
        {
            ImpostaTipoLista();

            if (UcElencoGestionali.VisualizzazioneCompatta)
            {
                List<string> onlyOne = new List<string>{"Immagine",
                "Descrizione",
                "Database",
                "CartellaGestionale"};
                if (!onlyOne.Contains(e.Column.FieldName))
                {
                    e.Column.Visible = false;
                }
            }
        }

        /// <summary>
        /// In list view, every non-group visual item is replaced by a CRigaCustomListView holding a
        /// back-reference to this control; icon view keeps Telerik's own visuals, which is why the
        /// drag handlers check for both types.
        /// </summary>
        private void ListView_VisualItemCreating(object sender, Telerik.WinControls.UI.ListViewVisualItemCreatingEventArgs e)
        {
            if (listView.ViewType == Telerik.WinControls.UI.ListViewType.ListView)
            {
                if (!(e.VisualItem is Telerik.WinControls.UI.BaseListViewGroupVisualItem))
                {
                    CRigaCustomListView? rigaSpecializzata = new CRigaCustomListView();
                    e.VisualItem = rigaSpecializzata;
                    rigaSpecializzata.UserControlpadre = this;

                }
            }
        }

        /// <summary>
        /// Finds the data item bound to this exact row instance (reference equality) and asks the
        /// view for its visual element. Returns null when the row is not bound, has no visual
        /// element, or the visual is not a custom row, as in icon view.
        /// </summary>
        private CRigaCustomListView? getRigaCustomFromDataRow(CDataRowGestionali riga)
        {
            // Otteniamo l'elemento visuale di dati
            Telerik.WinControls.UI.ListViewDataItem? item = listView.Items.FirstOrDefault(r => r.DataBoundItem == riga);
            // Otteniamo la riga relativa all'elemento visuale di dati
            return listView.ListViewElement.ViewElement.GetElement(item) as CRigaCustomListView;
        }
        /// <summary>
        /// Counts the bound data items, whether or not they have a visual element.
        /// </summary>
        public int GetNumeroTotaleRighe()
        {
            if (listView == null || listView.Items == null)
            {
                return 0;
            }
            return listView.Items.Count;
        }

        /// <summary>
        /// Sums the heights of the custom row visuals the view returns. Items without one,
        /// including every icon tile, add nothing, so compact view yields 0, while three rows of
        /// 80, 80 and 120 give 280. Any exception is returned as an error result instead of being
        /// thrown.
        /// </summary>
        public CResult<int> GetAltezzaTotaleRighe()
        {
            try
            {
                if (listView == null || listView.Items == null)
                {
                    return new CSuccessResult<int>(0);
                }

                int altezzaTotale = 0;
                foreach (Telerik.WinControls.UI.ListViewDataItem item in listView.Items)
                {
                    CRigaCustomListView? riga = listView.ListViewElement.ViewElement.GetElement(item) as CRigaCustomListView;

                    if (riga != null)
                    {
                        altezzaTotale += riga!.Size.Height;
                    }
                }
                return new CSuccessResult<int>(altezzaTotale);

            }
            catch (Exception ex)
            {
                return CUtility.CreaErroreDaEccezione<int>(ex);
            }
        }

        /// <summary>
        /// Forwards progress details to the row's visual and does nothing when no custom row exists
        /// for it, so callers need not check the view mode.
        /// </summary>
        public void AggiornaStato(CDataRowGestionali riga, string dettagli)
        {
            CRigaCustomListView? customControl = getRigaCustomFromDataRow(riga);
            if (customControl is null) { return; }
            customControl.AggiornaStato(riga, dettagli);
        }

        /// <summary>
        /// Uses the same lookup as AggiornaStato, forwarding the TBox status arguments instead.
        /// </summary>
        internal void AggiornaStatoTBox(CDataRowGestionali riga, CTBoxStatusChangedEventArgs args)
        {
            CRigaCustomListView? customControl = getRigaCustomFromDataRow(riga);
            if (customControl is null) { return; }
            customControl.AggiornaStatoTBox(riga, args);
        }

        public void AggiornaAspetto(CDataRowGestionali riga)
        {
            CRigaCustomListView? customControl = getRigaCustomFromDataRow(riga);
            if (customControl is null) { return; }
            // Invalidate followed by Refresh repaints the row straight away instead of waiting for
            // the next paint cycle.
            customControl.Invalidate();
            customControl.Refresh();
        }

        /// <summary>
        /// Judges only drags started from a simple list item or an icon tile; other drags keep the
        /// service's default. A drop is allowed over another simple list item or over the list
        /// element itself, and always when an icon tile is being dragged.
        /// </summary>
        private void DragDropService_PreviewDragOver(object? sender, Telerik.WinControls.RadDragOverEventArgs e)
        {
            if (e.DragInstance is Telerik.WinControls.UI.SimpleListViewVisualItem || e.DragInstance is Telerik.WinControls.UI.IconListViewVisualItem)
            {
                e.CanDrop = e.HitTarget is Telerik.WinControls.UI.SimpleListViewVisualItem ||
                    e.DragInstance is Telerik.WinControls.UI.IconListViewVisualItem ||
                    e.HitTarget is Telerik.WinControls.UI.SimpleListViewElement;
            }
        }

        /// <summary>
        /// Records the row being dragged from either a custom row or an icon tile; any other drag
        /// source leaves the previous value as it was.
        /// </summary>
        private void DragDropService_PreviewDragStart(object? sender, Telerik.WinControls.PreviewDragStartEventArgs e)
        {
            object? simpleListViewDataItem = null;

            if (e.DragInstance is CRigaCustomListView)
            {
                simpleListViewDataItem = (e.DragInstance as CRigaCustomListView)!.Data.DataBoundItem;
            }
            else if (e.DragInstance is Telerik.WinControls.UI.IconListViewVisualItem)
            {
                simpleListViewDataItem = (e.DragInstance as Telerik.WinControls.UI.IconListViewVisualItem)!.Data.DataBoundItem;
            }

            if (simpleListViewDataItem != null)
            {
                _dataRowTrascinata = simpleListViewDataItem as CDataRowGestionali;
            }
        }

        /// <summary>
        /// Reorders the bound BindingList: the dragged row is removed at once and, after a 100 ms
        /// timer, reinserted at the target index computed before the removal. For example, in
        /// [A,B,C,D] dragging A onto C gives indexes 0 and 2, so removal leaves [B,C,D] and the
        /// insertion gives [B,C,A,D]; dragging D onto B gives 3 and 1, so the result is [A,D,B,C].
        /// </summary>
        private void DragDropService_PreviewDragDrop(object? sender, Telerik.WinControls.RadDropEventArgs e)
        {
            object? hitSimpleListViewDataItem = null;

            if (e.HitTarget is CRigaCustomListView)
            {
                hitSimpleListViewDataItem = (e.HitTarget as CRigaCustomListView)!.Data.DataBoundItem;
            }
            else if (e.HitTarget is Telerik.WinControls.UI.IconListViewVisualItem)
            {
                hitSimpleListViewDataItem = (e.HitTarget as Telerik.WinControls.UI.IconListViewVisualItem)!.Data.DataBoundItem;
            }

            if (hitSimpleListViewDataItem == null)
            {
                return;
            }

            CDataRowGestionali? targetRow = hitSimpleListViewDataItem as CDataRowGestionali;

            if (targetRow == null)
            {
                return;
            }

            // Requires the DataSource to be a BindingList of rows; with any other data source type
            // the list is left unchanged.
            if (listView?.DataSource is BindingList<CDataRowGestionali> dataSource
                && _dataRowTrascinata is not null
                && targetRow is not null)
            {
                int draggedIndex = dataSource.IndexOf(_dataRowTrascinata);
                int targetIndex = dataSource.IndexOf(targetRow);

                if (CContestoApplicazione.isDebugging)
                {
                    _logger.LogMessage($"-------------------> Spostato elemento {_dataRowTrascinata} " +
                   $"dalla posizione {draggedIndex}");
                    _logger.LogMessage($"-------------------> sull'elemento {targetRow} " +
                        $"alla posizione {targetIndex}");
                }
                // Rimuovi l'elemento dalla posizione corrente
                CDataRowGestionali itemToMove = dataSource[draggedIndex];
                dataSource.RemoveAt(draggedIndex);

                // Usa un timer per reinserire l'elemento alla fine del ciclo di input
                // Timer singolo che permette di eseguire il codice in seguito, dopo il termine del ciclo agevolando il rebinding
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                // The insertion and the AfterRiordinamentoDragAndDrop event happen in the first
                // tick, and Stop then ends the timer so they run only once per drop.
                timer.Tick += (s, args) =>
                {
                    // Inserisci l'elemento nella nuova posizione
                    dataSource.Insert(targetIndex, itemToMove);
                    this.OnAfterRiordinamentoDragAndDrop();
                    timer.Stop();
                };
                timer.Start();
            }
        }

        /// <summary>
        /// Exposes the inner list so the host can adjust it directly.
        /// </summary>
        public Telerik.WinControls.UI.RadListView GetListView()
        {
            return listView;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: the list fills the control, and the callout is a rounded rectangle
        /// with a corner radius of 15.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView = new Telerik.WinControls.UI.RadListView();
            this.radCallout = new Telerik.WinControls.UI.RadCallout();
            ((System.ComponentModel.ISupportInitialize)(this.listView)).BeginInit();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(812, 435);
            this.listView.TabIndex = 0;
            // 
            // radCallout
            // 
            this.radCallout.CalloutType = Telerik.WinControls.UI.Callout.CalloutType.RoundedRectangle;
            this.radCallout.CornerRadius = 15;
            // 
            // UcElencoGestionali
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView);
            this.Name = "UcElencoAggiornamenti";
            this.Size = new System.Drawing.Size(812, 435);
            ((System.ComponentModel.ISupportInitialize)(this.listView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
