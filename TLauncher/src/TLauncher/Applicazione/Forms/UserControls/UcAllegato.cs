/*
 * Shows one attachment slot: a caption, an optional hint and a mandatory badge, a browse button,
 * the chosen file name, and buttons to clear the file or close the slot. The CAllegatoConfig
 * passed to Configure is kept by reference and is the control's only state. Browse and remove
 * write PercorsoFileSelezionato straight into that object, call AggiornaVisualizzazione to redraw,
 * and then raise FileSelezionato or FileRimosso. The parameterless constructor builds and restyles
 * the designer controls and leaves the slot inactive until Configure is called. A parent form
 * calls Valida to check the mandatory flag, that the file still exists, and its extension, and
 * calls Reset to clear the slot.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;
using TLauncher;
using TLauncher.forms;
using TLauncher.Varie;
using CAllegatoConfig = TLauncher.frmInvioTicket.CAllegatoConfig;

namespace TLauncher.Applicazione.Forms.UserControls;

/// <summary>
/// User control per la gestione di un singolo slot allegato:
/// visualizza una label colorata, permette la selezione di un file
/// tramite finestra di dialogo e mostra il nome del file scelto.
/// </summary>
public partial class UcAllegato : UserControl
{
    // -----------------------------------------------------------------
    // ✅ GESTIONE COLORI
    // -----------------------------------------------------------------
    protected static CContestoApplicazione App => CContestoApplicazione.GetInstance();
    protected static TLauncher.Configurazione.CTemaDistributore TemaDistributore => App.Configurazione.TemaDistributore;
        
    // ------------------------------------------------------------------
    // STATO
    // ------------------------------------------------------------------
    private CAllegatoConfig _config;
        
    // ------------------------------------------------------------------
    // EVENTI
    // ------------------------------------------------------------------
    public event EventHandler FileSelezionato;
    public event EventHandler FileRimosso;
    /// <summary>
    /// Raised by the close button only; the control never removes itself, so a subscriber must take
    /// it out of its container.
    /// </summary>
    public event EventHandler RichiestaRimozioneSlot;
    /// <summary>
    /// Raised with null instead of EventArgs.Empty, so handlers must not dereference the event
    /// args.
    /// </summary>
    public event EventHandler FileClick;
    // ------------------------------------------------------------------
    // PROPRIETÀ PUBBLICHE (di sola lettura o di controllo)
    // ------------------------------------------------------------------
    /// <summary>File completo selezionato, se presente.</summary>
    public string FilePath => _config?.PercorsoFileSelezionato;

    /// <summary>Indica se il campo ha un file valido.</summary>
    public bool HasFile => _config?.PercorsoFileSelezionato != null;

    /// <summary>Indica se il campo è obbligatorio.</summary>
    public bool IsObbligatorio => _config?.Obbligatorio ?? false;

    /// <summary>La configurazione associata a questo controllo.</summary>
    public CAllegatoConfig Config => _config;

    // ==================================================================
    // COSTRUTTORI
    // ==================================================================
    /// <summary>
    /// Costruttore con configurazione. Il campo è inizialmente non editabile
    /// (il bottone "Sfoglia" è disabilitato) finché non viene chiamato Configure().
    /// </summary>
    public UcAllegato(CAllegatoConfig config) : this() => Configure(config);

    /// <summary>
    /// Costruttore vuoto (compatibile col Designer di Visual Studio).
    /// Il controllo viene mostrato in stato "non attivo" finché non riceve una config.
    /// </summary>
    public UcAllegato()
    {
        // Must run before the layout and styling calls below, because they touch the controls
        // created here.
        InitializeComponent();

        // Forza il layout orizzontale compatto su una riga:
        // [etichetta a sinistra] [file scelto al centro] [rimuovi a destra]
        ConfiguraLayoutCompatto();
            
        // Stile belli bottoni
        StilizzaBottone(cmdSfoglia, ChiaveImmagineEnum.Upload, "Seleziona un file da allegare");
        // Each button gets the themed style plus a 16x16 icon and a tooltip; the rimuovi and
        // chiudi buttons have empty text in the designer, so they show only the icon.
        StilizzaBottone(cmdRimuovi, ChiaveImmagineEnum.Cestino, "Rimuovi il file selezionato");
        StilizzaBottone(cmdChiudi, ChiaveImmagineEnum.Croce, "Chiudi questo allegato, non voglio includerlo.");

        cmdSfoglia.Click += cmdSfoglia_Click;
        cmdRimuovi.Click += cmdRimuovi_Click;
        // The close button has no local logic and only forwards the request to whoever owns the
        // slot.
        cmdChiudi.Click += (_, _) => RichiestaRimozioneSlot?.Invoke(this, EventArgs.Empty);
        
        // Only the group box header font is changed here; its text comes from PanelHeaderText in
        // Configure and AggiornaVisualizzazione.
        StilizzaRadGroupBox(pnlContenitore);
        // The file name label acts as a link, but only while a path is set.
        lblFileScelto.Click += LblFileScelto_Click;
    }

    private void LblFileScelto_Click(object sender, EventArgs e)
    {
        // Solo se c'è effettivamente un file selezionato
        if (!string.IsNullOrEmpty(_config?.PercorsoFileSelezionato))
        {
            FileClick?.Invoke(this, null);
        }
    }
    
    /// <summary>
    /// Riposiziona i controlli dentro la riga:
    ///   col 0 (fissa) → label pulsante "Sfoglia"
    ///   col 1 (fill)  → file scelto, allungabile
    ///   col 2 (fissa) → bottone Rimuovi
    /// Stesso layout orizzontale compatto per tutti gli slot.
    /// </summary>
    private void ConfiguraLayoutCompatto()
    {
        // Replaces the designer's auto-sized column styles. With the designer width of 302, about
        // 302 - 98 - 28 = 176 pixels are left for the file name column, before margins.
        tlpGriglia.ColumnStyles.Clear();
        tlpGriglia.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 98F)); // colonna del bottone "Sfoglia"
        tlpGriglia.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F)); // colonna filename Fill
        tlpGriglia.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28F)); // colonna del cestino Rimuovi

        // La label "Contratto firmato" occupa a sinistra le prime due colonne
        tlpGriglia.SetColumnSpan(lblDescrizione, 2);
        // The caption spans columns 0 and 1 of row 0, sharing the row with the close button in
        // column 2.
        lblDescrizione.AutoSize = false;
        lblDescrizione.Dock = DockStyle.Fill;
        lblDescrizione.TextAlignment = ContentAlignment.MiddleLeft;
        lblDescrizione.Margin = new Padding(3, 0, 6, 0);

        // Il nome del file scelto: Fill, allineato a sinistra cosi vediamo bene il nome del file.
        lblFileScelto.AutoSize = false;
        lblFileScelto.Dock = DockStyle.Fill;
        lblFileScelto.TextAlignment = ContentAlignment.MiddleLeft;
        // The 6 pixel side margins keep the file name clear of the browse button and of the trash
        // button.
        lblFileScelto.Margin = new Padding(6, 0, 6, 0);

        // I bottoni restano ancorati a sinistra e senza margini
        cmdRimuovi.Anchor = AnchorStyles.Left;
        cmdChiudi.Anchor = AnchorStyles.Left;
        cmdRimuovi.Margin = new Padding(0);
        cmdChiudi.Margin = new Padding(0);

        // Badge "Obbligatorio" non è un sibling del TableLayoutPanel ma figlio del RadGroupBox,
        // così lo posso posizionare in uno spazio "libero" e uscire dalla griglia 
        if (lblObbligatorio.Parent == tlpGriglia)
        {
            // The designer puts the badge in grid cell (1, 0), which lblDescrizione now spans.
            // Moving it to the group box lets it be placed freely. The Parent check keeps the move
            // from running twice.
            tlpGriglia.Controls.Remove(lblObbligatorio);
            pnlContenitore.Controls.Add(lblObbligatorio);
        }
        lblObbligatorio.AutoSize = true;
        lblObbligatorio.Dock = DockStyle.None;
        lblObbligatorio.Text = "Obbligatorio";
        lblObbligatorio.BringToFront();
        PosizionaBadgeObbligatorio();
            
        // Unsubscribing first keeps the handler from being attached more than once if this method
        // runs again.
        pnlContenitore.Resize -= PnlContenitore_Resize;
        pnlContenitore.Resize += PnlContenitore_Resize;
    }

    /// <summary>
    /// The badge is outside the grid, so the layout engine does not move it; it is recomputed on
    /// every resize of the group box.
    /// </summary>
    private void PnlContenitore_Resize(object sender, EventArgs e) => PosizionaBadgeObbligatorio();

    private void PosizionaBadgeObbligatorio()
    {
        // Si posiziona proprio accanto al pulsante chiudi (col2), spostato di 6px verso sinistra. 
        int x = cmdChiudi.Left - lblObbligatorio.Width - 6;
        // A fixed top offset of 4 pixels within the group box.
        int y = 4;
        // Example: with cmdChiudi.Left at 272 and a badge 70 pixels wide, x = 272 - 70 - 6 = 196.
        // A negative result on a narrow control is clamped to 3.
        lblObbligatorio.Location = new Point(Math.Max(3, x), y);
    }

    // ==================================================================
    // FORMATTAZIONE
    // ==================================================================
    private static void StilizzaRadGroupBox(RadGroupBox pControllo)
    {
        // An 8 point bold header, slightly smaller than the 8.25 point regular font used elsewhere
        // in the control.
        pControllo.GroupBoxElement.Header.Font = new Font("Segoe UI", 8.0F, FontStyle.Bold, GraphicsUnit.Point);
    }
        
    private static void StilizzaBottone(RadButton pBottone, ChiaveImmagineEnum pImmagine, string pTooltip)
    {
        // The theme style is applied first, so the border, fill and colour settings below override
        // anything it sets for the same properties.
        CEstensioniTelerik.ImpostaStileBottone(pBottone, App.Configurazione.TemaDistributore);
        pBottone.ButtonElement.ToolTipText = pTooltip;
        pBottone.ButtonElement.Shape = new RoundRectShape(4);
        pBottone.ButtonElement.BorderElement.ForeColor = Color.FromArgb(180, 180, 180);
        pBottone.ButtonElement.BorderElement.BoxStyle = BorderBoxStyle.SingleBorder;
        pBottone.ButtonElement.BorderElement.Width = 1;
        pBottone.ButtonElement.BorderElement.Visibility = ElementVisibility.Visible;
        pBottone.ButtonElement.ButtonFillElement.GradientStyle = GradientStyles.Solid;
        pBottone.ButtonElement.ButtonFillElement.BackColor = Color.Transparent;
        pBottone.ForeColor = Color.FromArgb(80, 80, 80);
        pBottone.ButtonElement.EnableBorderHighlight = false;
        // The image is loaded and resized to 16x16; only its Data is assigned to the button.
        pBottone.Image = CImageManager.CaricaERidimensionaImmagine(pImmagine, 16, 16).Data;
        pBottone.TextImageRelation = TextImageRelation.ImageBeforeText;
        pBottone.ImageAlignment = ContentAlignment.MiddleLeft;
        pBottone.TextAlignment = ContentAlignment.MiddleLeft;
    }
        
    // ==================================================================
    // SETUP ED AGGIORNAMENTO
    // ==================================================================

    /// <summary>
    /// Copia i dati della configurazione nella UI del controllo:
    /// label, descrizione, intestazione box, stato iniziale (senza file).
    /// </summary>
    public void Configure(CAllegatoConfig config)
    {
        // Stored by reference: later writes to PercorsoFileSelezionato are visible to every holder
        // of the same config object.
        _config = config;
        // A null config is accepted and puts the slot in its inactive state, with browse disabled.
        var attivo = config != null;

        // Testi principali
        lblDescrizione.Text = config?.Label ?? "Allegato";
        lblDescrizioneEstesa.Text = config?.Hint ?? string.Empty;
        // The hint row is hidden when the hint is null or empty, instead of leaving a blank line.
        lblDescrizioneEstesa.Visible = !string.IsNullOrEmpty(config?.Hint);
        // The badge shows only when Obbligatorio is true; a missing config counts as not
        // mandatory.
        lblObbligatorio.Visible = config?.Obbligatorio ?? false;
        pnlContenitore.Text = config?.PanelHeaderText ?? "";

        // Il pulsante è attivo solo se viene passata la configurazione.
        cmdSfoglia.Enabled = attivo;

        // Aggiorna solo Text/ForeColor/Visible/Enabled:
        //   file valido → nome + "Rimuovi visibile"
        //   mancante    → "Non disponibile" + "Rimuovi visibile"
        //   assente     → placeholder grigio SystemColors.GrayText + "Rimuovi nascosto"
        AggiornaVisualizzazione();
    }


    // ==================================================================
    // GESTIONE EVENTI: SFOGLIA E RIMUOVI
    // ==================================================================

    private void cmdSfoglia_Click(object sender, EventArgs e)
    {
        // The dialog is disposed when the handler returns, after FileName has been read.
        using var dlg = new OpenFileDialog();
        dlg.Title = _config?.Label ?? "Seleziona file";
        // Only one file per slot.
        dlg.Multiselect = false;

        // Filtro estensioni dinamico: se la config ha delle estensioni
        // definite, mostro solo quelle, altrimenti accetto tutto.
        if (_config?.FiltroEstensioni is { Length: > 0 } estensioni)
        {
            // es: "Immagini e PDF (*.png;*.jpg;*.jpeg;*.pdf)|*.png;*.jpg;*.jpeg;*.pdf|Tutti i file (*.*)|*.*"
            var pattern = string.Join(";", estensioni.Select(ext => "*" + ext));
            // Example: for FiltroEstensioni {".pdf", ".png"}, the pattern is "*.pdf;*.png" and the
            // label is ".pdf, .png". Entries are therefore expected to carry the leading dot.
            var labelEstensioni = string.Join(", ", estensioni);
            // The dialog still offers "all files" as a second choice, so the dialog alone does not
            // enforce the extension; Valida checks it.
            dlg.Filter = $"File consentiti ({labelEstensioni})|{pattern}|Tutti i file (*.*)|*.*";
        }
        else
        {
            // With no extension list, every file type is accepted.
            dlg.Filter = "Tutti i file (*.*)|*.*";
        }

        // On cancel nothing changes and no event is raised.
        if (dlg.ShowDialog() == DialogResult.OK)
        {
            // Reaching this line requires a non-null config, because the browse button is enabled
            // only when one is set.
            _config.PercorsoFileSelezionato = dlg.FileName;
            AggiornaVisualizzazione();
            // The display is refreshed before the event is raised, so handlers already see the new
            // FilePath and HasFile.
            FileSelezionato?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Clears only the stored path; the slot and its config stay in place.
    /// </summary>
    private void cmdRimuovi_Click(object sender, EventArgs e)
    {
        _config.PercorsoFileSelezionato = null;
        AggiornaVisualizzazione();
        // Raised only from this button. Reset clears the path without raising FileRimosso.
        FileRimosso?.Invoke(this, EventArgs.Empty);
    }

    private void AggiornaVisualizzazione()
    {
        // Nessuna configurazione: il controllo non è ancora stato inizializzato
        if (_config == null)
        {
            // Same inactive state that Configure(null) produces: a grey placeholder, no trash
            // button, no header, and browse disabled.
            lblFileScelto.Text = "Nessun file selezionato";
            lblFileScelto.ForeColor = SystemColors.GrayText;
            cmdRimuovi.Visible = false;
            pnlContenitore.Text = string.Empty;
            cmdSfoglia.Enabled = false;
            return;
        }
        
        // Configurazione presente: verifico il file eventualmente selezionato
        var path  = _config.PercorsoFileSelezionato;
        // A path of only whitespace counts as no file.
        var haValore = !string.IsNullOrWhiteSpace(path);
        // File.Exists is checked on every refresh, so a file moved after selection shows up the
        // next time the display updates.
        var esiste   = haValore && File.Exists(path);

        // Mappatura dello stato del file sul testo e sul colore della label
        if (!haValore)
        {
            lblFileScelto.Text = "Nessun file selezionato";
            lblFileScelto.ForeColor = SystemColors.GrayText;
            // With no file there is nothing to remove, so the trash button is hidden.
            cmdRimuovi.Visible = false;
        }
        else if (esiste)
        {
            // Only the name is shown; the full path stays in the config and in FilePath.
            lblFileScelto.Text = Path.GetFileName(path);
            lblFileScelto.ForeColor = Color.FromKnownColor(KnownColor.ControlText);
            cmdRimuovi.Visible = true;
        }
        else
        {
            lblFileScelto.Text = "File non disponibile (spostato/eliminato)";
            lblFileScelto.ForeColor = Color.DarkOrange;
            // The trash button stays visible so a missing file can be cleared.
            cmdRimuovi.Visible = true;
        }

        pnlContenitore.Text = _config.PanelHeaderText ?? string.Empty;
        // Re-enables browse because a config is present, also undoing the disabled state set while
        // the config was null.
        cmdSfoglia.Enabled = true;           
    }

    // ------------------------------------------------------------------
    // VALIDAZIONE (chiamata dall'esterno, es. da una form madre)
    // ------------------------------------------------------------------
    /// <summary>
    /// Valida lo stato di questo campo.
    /// </summary>
    /// <param name="errore">Messaggio di errore se la validazione fallisce, null altrimenti.</param>
    /// <returns>True se il campo è valido, false altrimenti.</returns>
    public bool Valida(out string errore)
    {
        // Controlla obbligatorietà
        if (IsObbligatorio && !HasFile)
        {
            // IsObbligatorio is true only with a non-null config, so _config.Label is safe to read
            // here.
            errore = $"Il campo '{_config.Label}' è obbligatorio.";
            return false;
        }

        // Controlla validità file se presente.
        if (HasFile)
        {
            // HasFile is true for any non-null path, including an empty one, so an empty or blank
            // path fails here as a missing file.
            var path = _config?.PercorsoFileSelezionato ?? string.Empty;
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                errore = $"'{_config?.Label}': il file selezionato non esiste più o non è accessibile.";
                return false;
            }
        }

        // Controlla estensioni consentite
        if (HasFile && _config.FiltroEstensioni is { Length: > 0 } estensioni)
        {
            // The file's extension is lower-cased before the lookup, so it matches only
            // FiltroEstensioni entries written in lower case with the dot, such as ".pdf".
            var extFile = Path.GetExtension(_config.PercorsoFileSelezionato).ToLowerInvariant();
            if (!estensioni.Contains(extFile))
            {
                errore = $"'{_config.Label}': estensione non consentita ({string.Join(", ", estensioni)}).";
                return false;
            }
        }

        // The checks run in order (mandatory, existence, extension) and the first failure wins; an
        // optional slot with no file passes.
        errore = null;
        return true;
    }
    
    /// <summary>Reset allo stato iniziale (senza file).</summary>
    public void Reset()
    {
        // With no config there is no path to clear, and the refresh just redraws the inactive
        // state.
        if (_config != null)
        {
            _config.PercorsoFileSelezionato = null;
        }

        AggiornaVisualizzazione();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.tlpGriglia = new System.Windows.Forms.TableLayoutPanel();
            this.lblFileScelto = new Telerik.WinControls.UI.RadLabel();
            this.lblDescrizioneEstesa = new Telerik.WinControls.UI.RadLabel();
            this.lblObbligatorio = new Telerik.WinControls.UI.RadLabel();
            this.lblDescrizione = new Telerik.WinControls.UI.RadLabel();
            this.cmdSfoglia = new Telerik.WinControls.UI.RadButton();
            this.cmdRimuovi = new Telerik.WinControls.UI.RadButton();
            this.pnlContenitore = new Telerik.WinControls.UI.RadGroupBox();
            this.cmdChiudi = new Telerik.WinControls.UI.RadButton();
            this.tlpGriglia.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblFileScelto)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblDescrizioneEstesa)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblObbligatorio)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblDescrizione)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdSfoglia)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdRimuovi)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlContenitore)).BeginInit();
            this.pnlContenitore.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmdChiudi)).BeginInit();
            this.SuspendLayout();
            // 
            // tlpGriglia
            // 
            this.tlpGriglia.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlpGriglia.ColumnCount = 3;
            this.tlpGriglia.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpGriglia.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpGriglia.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpGriglia.Controls.Add(this.cmdChiudi, 2, 0);
            this.tlpGriglia.Controls.Add(this.lblFileScelto, 1, 2);
            this.tlpGriglia.Controls.Add(this.lblDescrizioneEstesa, 0, 1);
            this.tlpGriglia.Controls.Add(this.lblObbligatorio, 1, 0);
            this.tlpGriglia.Controls.Add(this.lblDescrizione, 0, 0);
            this.tlpGriglia.Controls.Add(this.cmdSfoglia, 0, 2);
            this.tlpGriglia.Controls.Add(this.cmdRimuovi, 2, 2);
            this.tlpGriglia.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpGriglia.Location = new System.Drawing.Point(2, 18);
            this.tlpGriglia.Name = "tlpGriglia";
            this.tlpGriglia.RowCount = 3;
            this.tlpGriglia.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpGriglia.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpGriglia.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpGriglia.Size = new System.Drawing.Size(302, 99);
            this.tlpGriglia.TabIndex = 0;
            // 
            // lblFileScelto
            // 
            this.lblFileScelto.AutoSize = false;
            this.lblFileScelto.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblFileScelto.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblFileScelto.Location = new System.Drawing.Point(102, 61);
            this.lblFileScelto.Name = "lblFileScelto";
            this.lblFileScelto.Size = new System.Drawing.Size(164, 35);
            this.lblFileScelto.TabIndex = 5;
            this.lblFileScelto.Text = "Contratto firmato";
            // 
            // lblDescrizioneEstesa
            // 
            this.lblDescrizioneEstesa.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
            this.tlpGriglia.SetColumnSpan(this.lblDescrizioneEstesa, 2);
            this.lblDescrizioneEstesa.Location = new System.Drawing.Point(3, 37);
            this.lblDescrizioneEstesa.Name = "lblDescrizioneEstesa";
            this.lblDescrizioneEstesa.Size = new System.Drawing.Size(263, 18);
            this.lblDescrizioneEstesa.TabIndex = 3;
            this.lblDescrizioneEstesa.Text = "PDF del contratto firmato e compilato correttamente";
            // 
            // lblObbligatorio
            // 
            this.lblObbligatorio.AutoSize = false;
            this.lblObbligatorio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblObbligatorio.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblObbligatorio.ForeColor = System.Drawing.Color.IndianRed;
            this.lblObbligatorio.Location = new System.Drawing.Point(102, 3);
            this.lblObbligatorio.Name = "lblObbligatorio";
            this.lblObbligatorio.Size = new System.Drawing.Size(164, 28);
            this.lblObbligatorio.TabIndex = 2;
            this.lblObbligatorio.Text = "Obbligatorio";
            // 
            // lblDescrizione
            // 
            this.lblDescrizione.AutoSize = false;
            this.lblDescrizione.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDescrizione.Location = new System.Drawing.Point(3, 3);
            this.lblDescrizione.Name = "lblDescrizione";
            this.lblDescrizione.Size = new System.Drawing.Size(93, 28);
            this.lblDescrizione.TabIndex = 1;
            this.lblDescrizione.Text = "Contratto firmato";
            // 
            // cmdSfoglia
            // 
            this.cmdSfoglia.Location = new System.Drawing.Point(3, 61);
            this.cmdSfoglia.Name = "cmdSfoglia";
            this.cmdSfoglia.Size = new System.Drawing.Size(93, 33);
            this.cmdSfoglia.TabIndex = 4;
            this.cmdSfoglia.Text = "Sfoglia...";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdSfoglia.GetChildAt(0))).Text = "Sfoglia...";
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdSfoglia.GetChildAt(0).GetChildAt(0))).BackColor2 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdSfoglia.GetChildAt(0).GetChildAt(0))).BackColor3 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdSfoglia.GetChildAt(0).GetChildAt(0))).BackColor4 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdSfoglia.GetChildAt(0).GetChildAt(0))).NumberOfColors = 1;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdSfoglia.GetChildAt(0).GetChildAt(0))).GradientStyle = Telerik.WinControls.GradientStyles.Solid;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdSfoglia.GetChildAt(0).GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            // 
            // cmdRimuovi
            // 
            this.cmdRimuovi.Location = new System.Drawing.Point(272, 61);
            this.cmdRimuovi.Name = "cmdRimuovi";
            this.cmdRimuovi.Size = new System.Drawing.Size(27, 33);
            this.cmdRimuovi.TabIndex = 6;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdRimuovi.GetChildAt(0))).Text = "";
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdRimuovi.GetChildAt(0).GetChildAt(0))).BackColor2 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdRimuovi.GetChildAt(0).GetChildAt(0))).BackColor3 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdRimuovi.GetChildAt(0).GetChildAt(0))).BackColor4 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdRimuovi.GetChildAt(0).GetChildAt(0))).NumberOfColors = 1;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdRimuovi.GetChildAt(0).GetChildAt(0))).GradientStyle = Telerik.WinControls.GradientStyles.Solid;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdRimuovi.GetChildAt(0).GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            // 
            // pnlContenitore
            // 
            this.pnlContenitore.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlContenitore.Controls.Add(this.tlpGriglia);
            this.pnlContenitore.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContenitore.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.pnlContenitore.HeaderText = "";
            this.pnlContenitore.Location = new System.Drawing.Point(0, 0);
            this.pnlContenitore.Name = "pnlContenitore";
            this.pnlContenitore.Size = new System.Drawing.Size(306, 119);
            this.pnlContenitore.TabIndex = 2;
            // 
            // cmdChiudi
            // 
            this.cmdChiudi.Location = new System.Drawing.Point(272, 3);
            this.cmdChiudi.Name = "cmdChiudi";
            this.cmdChiudi.Size = new System.Drawing.Size(27, 28);
            this.cmdChiudi.TabIndex = 7;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdChiudi.GetChildAt(0))).Text = "";
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdChiudi.GetChildAt(0).GetChildAt(0))).BackColor2 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdChiudi.GetChildAt(0).GetChildAt(0))).BackColor3 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdChiudi.GetChildAt(0).GetChildAt(0))).BackColor4 = System.Drawing.Color.Empty;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdChiudi.GetChildAt(0).GetChildAt(0))).NumberOfColors = 1;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdChiudi.GetChildAt(0).GetChildAt(0))).GradientStyle = Telerik.WinControls.GradientStyles.Solid;
            ((Telerik.WinControls.Primitives.FillPrimitive)(this.cmdChiudi.GetChildAt(0).GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            // 
            // UcAllegato
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlContenitore);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.Name = "UcAllegato";
            this.Size = new System.Drawing.Size(306, 119);
            this.tlpGriglia.ResumeLayout(false);
            this.tlpGriglia.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lblFileScelto)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblDescrizioneEstesa)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblObbligatorio)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblDescrizione)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdSfoglia)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdRimuovi)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlContenitore)).EndInit();
            this.pnlContenitore.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cmdChiudi)).EndInit();
            this.ResumeLayout(false);

    }

    #endregion

    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Created by the designer with three columns and three rows; its column styles are rebuilt at
    /// construction.
    /// </summary>
    private System.Windows.Forms.TableLayoutPanel tlpGriglia;
    /// <summary>
    /// At construction this badge is moved from the grid into pnlContenitore and positioned by
    /// hand.
    /// </summary>
    private Telerik.WinControls.UI.RadLabel lblObbligatorio;
    private Telerik.WinControls.UI.RadLabel lblDescrizione;
    private Telerik.WinControls.UI.RadLabel lblDescrizioneEstesa;
    /// <summary>
    /// Shows the chosen file's name or a status message, and raises FileClick when clicked while a
    /// path is set.
    /// </summary>
    private Telerik.WinControls.UI.RadLabel lblFileScelto;
    private Telerik.WinControls.UI.RadButton cmdSfoglia;
    private Telerik.WinControls.UI.RadButton cmdRimuovi;
    private Telerik.WinControls.UI.RadGroupBox pnlContenitore;
    private Telerik.WinControls.UI.RadButton cmdChiudi;
}
