/*
 * Shows a list of software installations (CDataRowGestionali rows) in a Telerik RadListView. The
 * layout is either compact icon tiles or custom row visuals, chosen by the compact-view setting in
 * the application configuration. SetDataSource binds a BindingList, and the list view's binding
 * events then hide columns, set icons, size columns and format tiles. A right click selects a row
 * and opens the shared context menu, a double click raises ClickSuAzioneGestionale with the Apri
 * action, and drag and drop reorders the bound list before raising AfterRiordinamentoDragAndDrop.
 * One tooltip label at a time, shown in a callout, displays a row's details or errors as markup,
 * with links to copy the details or close the callout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;
using TLauncher.Configurazione;
using TLauncher.varie;
using TLauncher.varie.viewModels;
using TLauncher.varie.tipiSoftware;
using TLauncher.varie.GestioneAggiornamenti;
using TLauncher.Varie.Logging;
using TLauncher.Varie;

namespace TLauncher.forms.userControls;

/// <summary>
/// Holds one RadListView plus a callout, tooltip label and context menu that all rows share, so
/// only one row's details can be shown at a time.
/// </summary>
public class UcElencoAggiornamenti : UserControl
{
    /// <summary>
    /// True while the details callout opened by MostraToolTipCallout is open; it is cleared when
    /// the callout is closed through this control.
    /// </summary>
    private bool _helpVisualizzato;
    /// <summary>
    /// Configuration of the row that was last right-clicked, set before the context menu opens so
    /// that menu handlers can read it through GestionaleMenuContestuale.
    /// </summary>
    private CConfigurazioneGestionale _gestionaleMenuContestuale;
    private RadLabel toolTipLabel;
    /// <summary>
    /// Row captured when a drag starts and used as the source position at drop. It is not cleared
    /// after a drop, so it keeps the last dragged row.
    /// </summary>
    private CDataRowGestionali _dataRowTrascinata;
    protected readonly CLoggerHelper _logger;
    private IContainer components;
    private RadListView listView;
    private RadCallout radCallout;

    public UcElencoAggiornamenti()
    {
        // The logger tags messages with the runtime type name, so a derived control logs under its
        // own name.
        _logger = new CLoggerHelper(App, GetType().Name);
        InitializeComponent();

        // Removing each handler before adding it keeps every handler attached at most once.
        listView.ColumnCreating -= ListView_ColumnCreating;
        listView.ColumnCreating += ListView_ColumnCreating;

        listView.VisualItemCreating -= ListView_VisualItemCreating;
        listView.VisualItemCreating += ListView_VisualItemCreating;

        listView.BindingCompleted -= ListView_BindingCompleted;
        listView.BindingCompleted += ListView_BindingCompleted;

        listView.ItemDataBound -= ListView_ItemDataBound;
        listView.ItemDataBound += ListView_ItemDataBound;

        listView.VisualItemFormatting -= ListView_VisualItemFormatting;
        listView.VisualItemFormatting += ListView_VisualItemFormatting;

        listView.ItemMouseDown -= ListView_ItemMouseDown;
        listView.ItemMouseDown += ListView_ItemMouseDown;

        listView.ItemMouseDoubleClick -= ListView_ItemMouseDoubleClick;
        listView.ItemMouseDoubleClick += ListView_ItemMouseDoubleClick;

        // Editing and removal through the list view are off. Drag and drop is on, and the drop is
        // handled by PreviewDragDrop below, which moves rows in the bound list itself.
        listView.AllowEdit = false;
        listView.AllowRemove = false;
        listView.AllowArbitraryItemHeight = true;
        listView.AllowDragDrop = true;

        // Creates the first tooltip label. MostraToolTipCallout and MostraToolTipCalloutErrori
        // replace it with a fresh label each time they run.
        InizializzaToolTipLabel();

        // The Preview events of the drag-drop service let this control decide where drops are
        // allowed and perform the reordering itself.
        listView.ListViewElement.DragDropService.PreviewDragOver -= DragDropService_PreviewDragOver;
        listView.ListViewElement.DragDropService.PreviewDragOver += DragDropService_PreviewDragOver;

        listView.ListViewElement.DragDropService.PreviewDragDrop -= DragDropService_PreviewDragDrop;
        listView.ListViewElement.DragDropService.PreviewDragDrop += DragDropService_PreviewDragDrop;

        listView.ListViewElement.DragDropService.PreviewDragStart -= DragDropService_PreviewDragStart;
        listView.ListViewElement.DragDropService.PreviewDragStart += DragDropService_PreviewDragStart;

    }
    /// <summary>
    /// Chooses icon tiles in compact view and the list layout otherwise. It is called from
    /// ListView_ColumnCreating, so the view type follows the setting on every rebinding.
    /// </summary>
    private void ImpostaTipoLista()
    {
        if (VisualizzazioneCompatta)
        {
            listView.ViewType = ListViewType.IconsView;
            listView.ItemSize = new Size(180, 80);
            //Elimina visualizzazione a due colonne
            listView.ItemSpacing = 0;
            listView.GroupIndent = 0;
            // Multiple selection is turned on only in compact view; MultiSelectEnabled reports
            // this state.
            listView.MultiSelect = true;
        }
        else
        {
            listView.ViewType = ListViewType.ListView;
            listView.ItemSize = new Size(180, 80);
        }
    }
    /// <summary>
    /// Runs for each visual item in icon view only; rows in list view are CRigaCustomListView
    /// visuals and are not styled here.
    /// </summary>
    private void ListView_VisualItemFormatting(object sender, ListViewVisualItemEventArgs e)
    {
        if (listView.ViewType == ListViewType.IconsView)
        {
            CDataRowGestionali dataRow = e.VisualItem.Data.DataBoundItem as CDataRowGestionali;
            if (dataRow == null)
                return;
            // Colour precedence: red when the row has errors, otherwise green when an update is
            // available, otherwise the default dark blue.
            string tcolor = "#112164";
            if (dataRow.ErroriGestionali.Count > 0)
            {
                tcolor = "#fc1303";
            }
            else if (dataRow.DatiAggiornamento.StatoAggiornamento == EnumTipoAggiornamento.AggiornamentoDisponibile)
            {
                tcolor = "#148c20";
            }
            e.VisualItem.ForeColor = System.Drawing.ColorTranslator.FromHtml(tcolor);
            e.VisualItem.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            // The tile text is the Descrizione field. When the configuration asks for it, the
            // database name is added two lines below.
            e.VisualItem.Text = e.VisualItem.Data["Descrizione"].ToString();
            if (App.Configurazione.MostraNomeArchivioInElenco) e.VisualItem.Text += $"\n\n{e.VisualItem.Data["Database"]}";
            e.VisualItem.ImageLayout = ImageLayout.Center;
            e.VisualItem.ImageAlignment = ContentAlignment.MiddleCenter;
            e.VisualItem.TextWrap = true;
            
            // The screen tip is created once per visual item and then reused. Its main text is
            // rebuilt on every formatting pass, so it follows the row's current data.
            RadOffice2007ScreenTipElement radOffice2007ScreenTipElement = e.VisualItem.ScreenTip as RadOffice2007ScreenTipElement;
            if (radOffice2007ScreenTipElement == null)
            {
                radOffice2007ScreenTipElement = new Telerik.WinControls.UI.RadOffice2007ScreenTipElement();
                e.VisualItem.ScreenTip = radOffice2007ScreenTipElement;
            }
            radOffice2007ScreenTipElement.CaptionLabel.Text = "";
            radOffice2007ScreenTipElement.MainTextLabel.Text = getHtmlTooltipText(dataRow);

        }
    }

    /// <summary>
    /// The application context is looked up on each access, so configuration changes are seen
    /// immediately.
    /// </summary>
    private CContestoApplicazione App => CContestoApplicazione.GetInstance();
    private bool VisualizzazioneCompatta => App.Configurazione.VisualizzazioneCompatta;

    public RadContextMenu MenuContestualeGestionale => _menuContestualeGestionale;
    public CConfigurazioneGestionale GestionaleMenuContestuale => _gestionaleMenuContestuale;
    private RadContextMenu _menuContestualeGestionale = new RadContextMenu();
    /// <summary>
    /// Returns null when nothing is selected or when the selected item is not bound to a
    /// CDataRowGestionali. With multiple selection, only SelectedItem is returned.
    /// </summary>
    public CDataRowGestionali GetGestionaleSelezionato()
    {
        if (listView.SelectedItem == null)
            return null;
        return listView.SelectedItem.DataBoundItem as CDataRowGestionali;
    }
    public bool MultiSelectEnabled => listView.MultiSelect;

    /// <summary>
    /// A double click raises Apri only for rows whose folder matches a configured installation. The
    /// version passed along is the one chosen in the row's update data.
    /// </summary>
    private void ListView_ItemMouseDoubleClick(object sender, ListViewItemEventArgs e)
    {
        CDataRowGestionali dataRow = e.Item.DataBoundItem as CDataRowGestionali;
        if (dataRow == null)
            return;
        var config = App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(c => c.CartellaGestionale == dataRow.CartellaGestionale);
        if (config==null)
            return;
        CEventArgsAzioneSuGestionale args = new CEventArgsAzioneSuGestionale() { Riga = dataRow ,  Azione = EnumAzioniSuRigaListView.Apri, Versione = dataRow.DatiAggiornamento.VersioneScelta };
        OnClickSuAzioneGestionale(args);
    }

    public virtual void OnClickSuAzioneGestionale(CEventArgsAzioneSuGestionale e) => ClickSuAzioneGestionale?.Invoke(this, e);
    /// <summary>
    /// Raised with null event args, after the timer has put the dragged row back into the list.
    /// </summary>
    public virtual void OnAfterRiordinamentoDragAndDrop() => AfterRiordinamentoDragAndDrop?.Invoke(this, null);

    public event EventHandler<CEventArgsAzioneSuGestionale> ClickSuAzioneGestionale;
    public event EventHandler AfterRiordinamentoDragAndDrop;    
    /// <summary>
    /// Acts on right clicks only. The row must match a configured installation by folder; otherwise
    /// neither the selection nor the menu changes.
    /// </summary>
    private void ListView_ItemMouseDown(object sender, ListViewItemMouseEventArgs e)
    {
        if (e.OriginalEventArgs.Button == System.Windows.Forms.MouseButtons.Right)
        {
            CDataRowGestionali dataRow = e.Item.DataBoundItem as CDataRowGestionali;
            if (dataRow == null)
                return;
            var config = App.Configurazione.ListaConfigurazioniGestionali.FirstOrDefault(c => c.CartellaGestionale == dataRow.CartellaGestionale);
            if (config == null)
                return;
            _gestionaleMenuContestuale = config;
            
            // The clicked item is selected even when the menu is then withheld, so
            // GetGestionaleSelezionato returns it.
            listView.Select(new ListViewDataItem[] { e.Item }); // Seleziona l'elemento cliccato
            // The context menu opens only when no installation or update runs on the row
            // (Operazione_In_Corso_Installazione). Such rows get the selection but no menu.
            if (dataRow.Stato.esito < DalriNixCommon.EsitoOperazioneEnum.Operazione_In_Corso_Installazione)
            {
                _menuContestualeGestionale.Show(listView, e.OriginalEventArgs.X, e.OriginalEventArgs.Y);
            }
        }
    }
    /// <summary>
    /// Builds the details markup from the row's fields. The same text feeds both the icon-view
    /// screen tip and the callout label. horizontalSpace is a line break plus an indent span placed
    /// before each line.
    /// </summary>
    private string getHtmlTooltipText(CDataRowGestionali dataRow)
    {
        string sVersioneScelta = "";
        string sVersioneDisponibile = "";
        string sErrori = "";
        string horizontalSpace = "<br><span class=\"tab\">             </span>";
        // The debug-only lines, chosen version and ClienteId, appear only while
        // CContestoApplicazione.isDebugging is set.
        if (CContestoApplicazione.isDebugging)
        {
            sVersioneScelta = $"{horizontalSpace}Versione Scelta (Debug): <strong><size=12>{dataRow.DatiAggiornamento.VersioneScelta}<size=9></strong>";
        }
        if (dataRow.DatiAggiornamento.VersioneDisponibile != null)
        {
            sVersioneDisponibile = $"{horizontalSpace}Aggiornamento disponibile alla versione: <strong><size=12><color=Green> {dataRow.DatiAggiornamento.VersioneDisponibile}<color=Black><size=9></strong>";

        }
        // Errors use the same indented break between lines and are wrapped in a red span further
        // down.
        if (dataRow.ErroriGestionali.Count > 0)
        {
            sErrori = getHtmlTooltipErrori(dataRow, horizontalSpace);
        }
        string serverdb = "";
        // Shows "server : port" when a port is set; for example, "dbhost" with "5432" gives
        // "dbhost : 5432". Otherwise it shows the server alone, or an empty string when the server
        // is null.
        if (!string.IsNullOrEmpty(dataRow.Porta))
        {
            serverdb = dataRow.Server + " : " + dataRow.Porta;
        }
        else
        {
            serverdb = dataRow.Server ?? "";
        }
        string sClienteIdDebug = "";
        if (CContestoApplicazione.isDebugging)
        {
            sClienteIdDebug = horizontalSpace + "ClienteId (Debug): <strong> " + dataRow.ClienteId + "</strong>";
        }

        // The two closing links, CopyClipboard and Close, are recognised by tooltipLabel_MouseDown
        // from their href text.
        string htmlPart = 
                        "<html>" + horizontalSpace +
                        $"<size=10><strong>Dati relativi all'installazione \"{dataRow.Descrizione}\"" +
                        $"</strong>{horizontalSpace}<size=9>" +
                        $"{horizontalSpace}Identificativo: <strong> {dataRow.Id}</strong>" +
                        $"{horizontalSpace}Nome: <strong> {dataRow.Descrizione}</strong>" +
                        $"{horizontalSpace}Percorso: <strong> {dataRow.CartellaGestionale}</strong>" +
                        $"{horizontalSpace}Database:<strong> {dataRow.Database}</strong>" +
                        $"{horizontalSpace}Server DB:<strong> {serverdb}</strong>" +
                        $"{horizontalSpace}PostgreSql:<strong> {dataRow.VersionePostgreSQL}</strong>" +
                        $"{horizontalSpace}{horizontalSpace}Versione Attuale eseguibile:<strong><size=12> {dataRow.VersioneEseguibile}<size=9></strong>" +
                        $"{horizontalSpace}Versione Attuale database: <strong><size=12> {dataRow.VersioneDB}<size=9></strong>" +
                        $"{horizontalSpace}Stato Aggiornamento: <strong> {dataRow.DatiAggiornamento.StatoAggiornamento.GetDescription()}</strong>" +
                        $"{horizontalSpace}{sVersioneDisponibile}" +
                        $"{sVersioneScelta}" +
                        $"<span style=\"color:#fc0303;font-size:9pt;\">{sErrori}</span>" +
                        $"{horizontalSpace}{horizontalSpace}Codice cliente:<strong> {dataRow.CodiceCliente}</strong>" +
                        $"{sClienteIdDebug}" +
                        $"{horizontalSpace}" +                                    
                        $"<a href='CopyClipboard'>Copia negli appunti</a>" +
                        $"{horizontalSpace}{horizontalSpace}{horizontalSpace}<a href='Close'>Chiudi</a></html>";
        return htmlPart;
    }
    /// <summary>
    /// Creates a new label on every call and attaches the link handler to it, so the handler always
    /// belongs to the label currently shown.
    /// </summary>
    private void InizializzaToolTipLabel()
    {
        toolTipLabel = new RadLabel();
        toolTipLabel.TextWrap = true;
        toolTipLabel.AutoSize = false;
        toolTipLabel.MouseDown -= tooltipLabel_MouseDown;
        toolTipLabel.MouseDown += tooltipLabel_MouseDown;
    }
    /// <summary>
    /// Toggles the details callout. Clicking the row already shown closes it, and clicking a
    /// different row closes the old callout and opens one for the new row.
    /// </summary>
    public void MostraToolTipCallout(CDataRowGestionali dataRow, CRigaCustomListView item)
    {
        bool sameTootltip = false;
        CDataRowGestionali tooltipDataRow = toolTipLabel.Tag as CDataRowGestionali;
        if (tooltipDataRow != null)
        {
            // Becomes true when the label currently holds a different row (the ids differ); this
            // is the case that closes and reopens the callout.
            sameTootltip = tooltipDataRow.Id != dataRow.Id;
        }
        // Example: row A is open and A is clicked again, so the ids match, the callout closes and
        // the method returns. If B is clicked instead, the callout closes, then execution falls
        // through and opens B.
        if (_helpVisualizzato || sameTootltip)
        {
            radCallout.Close();
            _helpVisualizzato = false;
            if (!sameTootltip)
                return;
        }
        // A new panel and a new callout are built on every show; only the label's Tag ties the
        // callout to its row.
        RadPanel radPanel = new RadPanel();
        radPanel.PanelElement.PanelBorder.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
        radPanel.Size = new System.Drawing.Size(400, 400);
        radPanel.BackColor = App.Configurazione.TemaDistributore.ColoreSfondoTooltip;
        InizializzaToolTipLabel();
        toolTipLabel.Text = getHtmlTooltipText(dataRow);
        toolTipLabel.Tag = dataRow;
        toolTipLabel.BackColor = App.Configurazione.TemaDistributore.ColoreSfondoTooltip;
        toolTipLabel.Dock = DockStyle.Fill;
        radPanel.Controls.Add(toolTipLabel);
        radCallout = new RadCallout();
        radCallout.AssociatedControl = radPanel;
        // The callout appears at the current mouse position in screen coordinates.
        radCallout.Show(System.Windows.Forms.Cursor.Position);
        _helpVisualizzato = true;

    }
    /// <summary>
    /// Shows only the error text in a 100-pixel-high scrolling panel. It reuses the current
    /// radCallout instance and leaves _helpVisualizzato unchanged.
    /// </summary>
    public void MostraToolTipCalloutErrori(CDataRowGestionali dataRow, CRigaCustomListView item)
    {


        RadPanel radPanel = new RadPanel();
        radPanel.BackColor = App.Configurazione.TemaDistributore.ColoreSfondoTooltip;
        radPanel.PanelElement.PanelBorder.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
        radPanel.AutoScroll = true;
        radPanel.Size = new System.Drawing.Size(400, 100);
        InizializzaToolTipLabel();
        toolTipLabel.Dock = DockStyle.Fill;
        // Errors are joined here with the default "\n" separator rather than the markup break used
        // in the details tooltip.
        toolTipLabel.Text = getHtmlTooltipErrori(dataRow);
        toolTipLabel.Tag = dataRow;
        radPanel.Controls.Add(toolTipLabel);
        radCallout.AssociatedControl = radPanel;
        radCallout.Show(System.Windows.Forms.Cursor.Position);
    }

    /// <summary>
    /// Splits each error with CUtility.DividiStringa using a length of 60, cleans each piece with
    /// TogliCaratteriSpeciali and prefixes it with the separator. The result therefore starts with
    /// a separator, and it is empty when there are no errors.
    /// </summary>
    private string FormattaErrori(IEnumerable<string> errori, string TagsNuovaRiga)
    {
        string sErrori = "";
        foreach (var item in errori)
        {
            var lista =CUtility.DividiStringa(item, 60);
            foreach (string s in lista)
            {
                string str_tmp = CUtility.TogliCaratteriSpeciali(s);
                sErrori += TagsNuovaRiga + str_tmp;
            }
            
        }
        return sErrori;
    }
    /// <summary>
    /// Update-status errors come first, followed by the installation's own errors as their full
    /// messages.
    /// </summary>
    private string getHtmlTooltipErrori(CDataRowGestionali dataRow, string TagsNuovaRiga = "\n")
    {
        string htmlPart = "";
        htmlPart += FormattaErrori(dataRow.DatiAggiornamento.StatoAggiornamentoErroList.Select(e => e.ToString()), TagsNuovaRiga);
        htmlPart += FormattaErrori(dataRow.ErroriGestionali.Select(e => e.GetMessaggioCompleto()), TagsNuovaRiga);
        
        return htmlPart;
    }
    private void tooltipLabel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        // Finds the HTML links in the tooltip label through the label's element tree and a
        // non-public Telerik field named textPrimitiveImpl. If the children at positions 2 and 1
        // move, or the field is renamed, this handler throws on every mouse down. Only the link
        // under the cursor is acted on.
        foreach (Telerik.WinControls.TextPrimitiveUtils.TextLine item in ((TextPrimitiveHtmlImpl)toolTipLabel.LabelElement.Children[2].Children[1].GetType().GetField("textPrimitiveImpl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.SetProperty).GetValue(toolTipLabel.LabelElement.Children[2].Children[1])).TextBlock.Lines)
        {
            // Each line holds formatted text runs. The clicked link is the run that has a link and
            // whose drawn rectangle contains the click point.
            foreach (Telerik.WinControls.TextPrimitiveUtils.FormattedText formattedText in item.List)
            {
                if (!string.IsNullOrEmpty(formattedText.Link) && formattedText.DrawingRectangle.Contains(e.Location))
                {
                    // Links are matched by lower-case substring. An href containing copyclipboard
                    // copies the text that UcElencoGestionali.GetClipBoardText builds for the row,
                    // and one containing close shuts the callout.
                    if (formattedText.Link.ToLower().Contains("copyclipboard"))
                    {
                        CDataRowGestionali dataRow = toolTipLabel.Tag as CDataRowGestionali;
                        if (dataRow != null)
                        {
                            System.Windows.Forms.Clipboard.SetText(UcElencoGestionali.GetClipBoardText(dataRow));
                        }
                    }
                    else if (formattedText.Link.ToLower().Contains("close"))
                    {
                        radCallout.Close();
                        _helpVisualizzato = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs on the list view's thread through UpdateThreadSafe. Clearing the source first drops the
    /// old binding before the new list is bound, and the final synchronize refreshes the visual
    /// items for the new data.
    /// </summary>
    public void SetDataSource(BindingList<CDataRowGestionali> pRigheAggiornamenti)
    {
        listView.UpdateThreadSafe(() =>
        {
            listView.DataSource = null;
            listView.Invalidate();
            listView.DataSource = pRigheAggiornamenti; // Imposta la collezione come DataSource            
            listView.ListViewElement.SynchronizeVisualItems();
        });
        
    }
    /// <summary>
    /// Sets each item's icon from the installation found for its row: 50 by 50 and placed before
    /// the text in compact view, 62 by 62 otherwise. Rows with no matching installation get no icon
    /// here.
    /// </summary>
    private void ListView_ItemDataBound(object sender, ListViewItemEventArgs e)
    {
        CDataRowGestionali dataRow = e.Item.DataBoundItem as CDataRowGestionali;
        if (dataRow == null)
            return;

        CConfigurazioneGestionale gestionaleCorrisponente = dataRow.GetGestionaleFromRiga();
        if (gestionaleCorrisponente != null)
        {
            if (VisualizzazioneCompatta)
            {
                e.Item.SvgImage = CGestoreTipiSoftware.GetIconaSvg(gestionaleCorrisponente);
                e.Item.SvgImage = CImageManager.ResizeImageSvg(e.Item.SvgImage, 50, 50);
                e.Item.TextImageRelation = TextImageRelation.ImageBeforeText;
                e.Item.ImageAlignment = ContentAlignment.MiddleCenter;
            }
            else
            {
                e.Item.SvgImage = CGestoreTipiSoftware.GetIconaSvg(gestionaleCorrisponente);
                e.Item.SvgImage = CImageManager.ResizeImageSvg(e.Item.SvgImage, 62, 62);
            }
        }
    }
    /// <summary>
    /// Expects columns named Immagine, Descrizione and Avanzamento to exist after binding; the
    /// image column is then moved to the first position.
    /// </summary>
    private void ListView_BindingCompleted(object sender, EventArgs e)
    {
        listView.Columns["Immagine"].Width = 100;
        listView.Columns["Immagine"].MinWidth = 100;
        listView.Columns["Descrizione"].Width = 120;
        listView.Columns["Descrizione"].MinWidth = 90;
        listView.Columns["Avanzamento"].Width = 250;
        listView.Columns["Avanzamento"].MinWidth = 180;
        int immagineIndex = listView.Columns.IndexOf("Immagine");
        listView.Columns.Move(immagineIndex, 0);

    }
    /// <summary>
    /// Called once per column. ImpostaTipoLista runs on every call, so the view type matches the
    /// current setting. In compact view only Immagine, Descrizione, Database and CartellaGestionale
    /// stay visible.
    /// </summary>
    private void ListView_ColumnCreating(object sender, ListViewColumnCreatingEventArgs e)
    {
        ImpostaTipoLista();
        if (VisualizzazioneCompatta)
        {
            List<string> columnsShown = new List<string>() { "Immagine", "Descrizione", "Database", "CartellaGestionale" };
            if (!columnsShown.Contains(e.Column.FieldName))
                e.Column.Visible = false;
        }
    }
    /// <summary>
    /// In list view, every non-group item becomes a CRigaCustomListView with a back reference to
    /// this control; icon view keeps the default tiles.
    /// </summary>
    private void ListView_VisualItemCreating(object sender, ListViewVisualItemCreatingEventArgs e)
    {
        if (listView.ViewType == ListViewType.ListView && !(e.VisualItem is BaseListViewGroupVisualItem))
        {
            e.VisualItem = new CRigaCustomListView();
            (e.VisualItem as CRigaCustomListView).UserControlpadre = this;
        }
    }
    /// <summary>
    /// Finds the bound item by reference, then its current visual element. Returns null when the
    /// row is not bound or has no CRigaCustomListView visual.
    /// </summary>
    private CRigaCustomListView getRigaCustomFromDataRow(CDataRowGestionali riga)
    {
        ListViewDataItem item = (from r in listView.Items where r.DataBoundItem == riga select r).FirstOrDefault();
        return listView.ListViewElement.ViewElement.GetElement(item) as CRigaCustomListView;
    }

    public int GetNumeroTotaleRighe()
    {
        if (listView == null || listView.Items == null)
            return 0;
        return listView.Items.Count;
    }

    /// <summary>
    /// Sums the heights of custom row visuals only, so items without a CRigaCustomListView visual
    /// add nothing. Any exception comes back as an error result instead of being thrown.
    /// </summary>
    public CResult<int> GetAltezzaTotaleRighe()
    {
        try
        {
            if (listView == null || listView.Items == null)
                return new CSuccessResult<int>(0);
            
            int totalHeight = 0;
            foreach (var item in listView.Items)
            {
                CRigaCustomListView visualItem = listView.ListViewElement.ViewElement.GetElement(item) as CRigaCustomListView;
                if (visualItem != null)
                    totalHeight += visualItem.Size.Height;
            }

            return new CSuccessResult<int>(totalHeight);
        }
        catch(Exception ex)
        {
            return CUtility.CreaErroreDaEccezione<int>(ex);
        }

    }
    /// <summary>
    /// Updates the status text on the row's visual when one exists; otherwise the call does
    /// nothing.
    /// </summary>
    public void AggiornaStato(CDataRowGestionali riga,string dettagli)
    {
        CRigaCustomListView visualItem = getRigaCustomFromDataRow(riga);
        if (visualItem != null)
            visualItem.AggiornaStato(riga, dettagli);
    }

    /// <summary>
    /// Applies only while a simple row or an icon tile is dragged. Icon tiles may be dropped
    /// anywhere, while simple rows may drop only on another simple row or on the list element
    /// itself.
    /// </summary>
    private void DragDropService_PreviewDragOver(object sender, RadDragOverEventArgs e)
    {
        if (e.DragInstance is SimpleListViewVisualItem || e.DragInstance is IconListViewVisualItem)
        {
            e.CanDrop = e.HitTarget is SimpleListViewVisualItem
            || e.DragInstance is IconListViewVisualItem
            || e.HitTarget is SimpleListViewElement;
        }
    }
    /// <summary>
    /// Records the bound row of the dragged visual. For any other kind of drag instance, the
    /// previous value stays.
    /// </summary>
    private void DragDropService_PreviewDragStart(object sender, PreviewDragStartEventArgs e)
    {
        object dataRow = null;
        if (e.DragInstance is CRigaCustomListView)
        {
            dataRow = (e.DragInstance as CRigaCustomListView).Data.DataBoundItem;
        }
        else if (e.DragInstance is IconListViewVisualItem)
        {
            dataRow = (e.DragInstance as IconListViewVisualItem).Data.DataBoundItem;
        }
        if (dataRow != null)
        {
            _dataRowTrascinata = dataRow as CDataRowGestionali;
        }
    }
    /// <summary>
    /// The drop target's row gives the target index. The dragged row is removed at once and
    /// reinserted at that index 100 ms later. Example with A,B,C,D: dragging A onto C gives indexes
    /// 0 and 2, removal leaves B,C,D, and the insert gives B,C,A,D. Dragging D onto B gives
    /// A,D,B,C.
    /// </summary>
    private void DragDropService_PreviewDragDrop(object sender, RadDropEventArgs e)
    {
        object targetItem = null;
        if (e.HitTarget is CRigaCustomListView)
        {
            targetItem = (e.HitTarget as CRigaCustomListView).Data.DataBoundItem;
        }
        else if (e.HitTarget is IconListViewVisualItem)
        {
            targetItem = (e.HitTarget as IconListViewVisualItem).Data.DataBoundItem;
        }

        if (targetItem == null)
            return;

        // This local holds the drop target's row; the dragged row is the _dataRowTrascinata field.
        CDataRowGestionali dataRowTrascinata = targetItem as CDataRowGestionali;
        if (dataRowTrascinata == null)
            return;
        var dataSource = listView.DataSource as BindingList<CDataRowGestionali>;
        if (dataSource != null && _dataRowTrascinata != null && dataRowTrascinata != null)
        {
            var sourceIndex = dataSource.IndexOf(_dataRowTrascinata);
            var targetIndex = dataSource.IndexOf(dataRowTrascinata);
            if (CContestoApplicazione.isDebugging)
            {
                _logger.LogMessage($"-------------------> Spostato elemento {_dataRowTrascinata} " +
                    $"dalla posizione {sourceIndex}", "DragDropService_PreviewDragDrop");
                _logger.LogMessage($"-------------------> sull'elemento {dataRowTrascinata} " +
                    $"alla posizione {targetIndex}", "DragDropService_PreviewDragDrop");
            }

            var item = dataSource[sourceIndex];
            dataSource.RemoveAt(sourceIndex);

            // Inserisco l'elemento spostato nella nuova posizione con un timer per aspettare eventi
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = 100; 
            // The timer stops itself after its first tick, so the insert and the event happen once
            // per drop.
            timer.Tick += (s, args) =>
            {
                dataSource.Insert(targetIndex, item);
                OnAfterRiordinamentoDragAndDrop();
                timer.Stop();
            };
            timer.Start();
        }
    }

    /// <summary>
    /// Exposes the inner list view, so callers can change it outside the handlers set up here.
    /// </summary>
    public RadListView GetListView()
    {
        return listView;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out the list view to fill the control and makes the callout a rounded rectangle with a
    /// corner radius of 15. Event wiring happens afterwards in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        listView = new RadListView();
        radCallout = new RadCallout();
        ((ISupportInitialize)listView).BeginInit();
        SuspendLayout();
        listView.Dock = DockStyle.Fill;
        listView.Location = new Point(0, 0);
        listView.Name = "listView";
        listView.Size = new Size(812, 435);
        listView.TabIndex = 0;
        radCallout.CalloutType = Telerik.WinControls.UI.Callout.CalloutType.RoundedRectangle;
        radCallout.CornerRadius = 15;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(listView);
        Name = "UcElencoAggiornamenti";
        Size = new Size(812, 435);
        ((ISupportInitialize)listView).EndInit();
        ResumeLayout(false);
    }
}
