/*
 * Shows a modal dialog for writing and sending a support ticket, driven by a CTicketFormConfig
 * that supplies the customer and user, the starting subject and message, group, priority, preset
 * attachment slots and which fields are locked. MostraForm checks the config, stores it in
 * _config, binds the subject and message boxes and applies the locks before ShowDialog. The Shown
 * handler then copies the attachments into _allegatiCorrenti, builds the scrollable attachment
 * grid and fills both combos from their enums. Adding, removing and opening attachments all work
 * on _allegatiCorrenti, and each change redraws the whole grid. Confirm, or Enter outside the
 * message box, validates the form, asks for confirmation and sends the ticket through the ticket
 * API under a cancellable progress window; the dialog closes with OK only when the send succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.forms;
using TLauncher.Forms.ValidationUtils;
using TLauncher.GestioneAccount;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using DalriNixCommon;
using TLauncher.Applicazione;
using TLauncher.Applicazione.API;
using TLauncher.Applicazione.API.moduli.ticket;
using TLauncher.Applicazione.Forms.UserControls;

namespace TLauncher;

public partial class frmInvioTicket : frmBase
{

    /// <summary>
    /// Input for MostraForm. Validator.TryValidateObject calls Validate, which rejects the config
    /// only when Cliente or Utente is missing. Every other property has a usable default or may
    /// stay null.
    /// </summary>
    public class CTicketFormConfig : IValidatableObject
    {
        // === Obbligatori ===
        public CCliente Cliente { get; init; }
        public CUtente Utente { get; init; }

        // === Classe pubblica, concreta e isolata per ogni allegato ===
        public IReadOnlyList<CAllegatoConfig> Allegati { get; init; } = Array.Empty<CAllegatoConfig>();
       

        // === Facoltativi con default ===
        public string Titolo { get; init; } = "Invia ticket di assistenza";
        /// <summary>
        /// Has no default, so it is null unless set; it is bound to txtOggetto's Text in
        /// EffettuaDataBinding.
        /// </summary>
        public string Oggetto { get; init; }
        // === Campo interno del messaggio (a capo = \r\n) ===
        private string _messaggio = string.Empty;

        public string Messaggio
        {
            get => _messaggio;
            init
            {
                // Normalised once, when the object is built, so the form always receives CRLF line
                // breaks in the message box.
                _messaggio = NormalizzaNewLine(value);
            }
        }

        // === Metodo di normalizzazione ===
        private static string NormalizzaNewLine(string testo)
        {
            // Null and empty input both become string.Empty. Example: "a\nb\r\nc\rd" becomes
            // "a\nb\nc\nd" after step 1 and "a\r\nb\r\nc\r\nd" after step 2. Step 1 is needed
            // because replacing "\n" straight away would turn an existing "\r\n" into "\r\r\n".
            if (string.IsNullOrEmpty(testo))
                return string.Empty;

            // 1) Normalizziamo tutto allo stile "\n"
            //    (gestisce anche i \r isolati)
            string normalized = testo
                .Replace("\r\n", "\n")
                .Replace("\r", "\n");

            // 2) Convertiamo tutto in \r\n
            return normalized.Replace("\n", "\r\n");
        }

        /// <summary>
        /// Gruppo and Priorita only choose the starting item in the combos. If they are not set,
        /// the enum's zero value is selected.
        /// </summary>
        public GruppiTicketEnum Gruppo { get; init; }
        public PrioritaTicketEnum Priorita { get; init; }
        /// <summary>
        /// These three flags are passed unchanged to InviaTicketCrm. The form only reads them.
        /// </summary>
        public bool VerificaSeGiaPresenteInCrm { get; init; }
        public bool VerificaTestoInCrm { get; init; } = true;
        public bool VisibileAlCliente { get; init; } = true;
        /// <summary>
        /// Read through HasFlag in GestisciBloccoCampi, RidisegnaPannelloAllegati, RimuoviAllegato
        /// and ApriAllegato.
        /// </summary>
        public CampiTicket CampiDaBloccare { get; init; } = CampiTicket.Nessuno;


        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (Cliente == null)
                yield return new ValidationResult("Il cliente è obbligatorio.", new[] { nameof(Cliente) });

            if (Utente == null)
                yield return new ValidationResult("L'utente è obbligatorio.", new[] { nameof(Utente) });
        }
    }
    /// <summary>
    /// One attachment slot. The first four properties are set when the slot is created.
    /// PercorsoFileSelezionato is the only value InviaTicket reads when it builds the file list,
    /// and slots where it is blank are left out.
    /// </summary>
    public class CAllegatoConfig
    {
        
        public string Label { get; init; } = "Allegato";
        public string Hint { get; init; }
        public bool Obbligatorio { get; init; }
        public string[] FiltroEstensioni { get; init; }

        // Stato utente
        public string PercorsoFileSelezionato { get; set; }
        /// <summary>
        /// Overwritten with "Allegato n" on every redraw, so the number always follows the slot's
        /// current position.
        /// </summary>
        public string PanelHeaderText { get; set; } = "";
    }


    /// <summary>
    /// Null until MostraForm assigns it. Almost every handler reads it, so showing the form without
    /// going through MostraForm fails at the first access.
    /// </summary>
    private CTicketFormConfig _config;
    /// <summary>
    /// Working list of attachment slots, capped at 5. It is replaced by a copy of _config.Allegati
    /// in Shown. The copy shares the same CAllegatoConfig instances, so changes made to the slots
    /// also show up in the caller's config objects.
    /// </summary>
    private List<CAllegatoConfig> _allegatiCorrenti = new();

    private TableLayoutPanel _allegatoPanel;
    private Panel _allegatiHost;
    public static DialogResult MostraForm(CTicketFormConfig pConfig)
    {
        using var form = new frmInvioTicket();
        
        var context = new ValidationContext(pConfig);
        var results = new List<ValidationResult>();

        // The last argument, true, asks the validator to check all properties. If the config is
        // rejected, every error message is listed on its own line and the form is disposed without
        // ever being shown.
        if (!Validator.TryValidateObject(pConfig, context, results, true))
        {
            string messaggio = string.Join(Environment.NewLine,
                results.Select(r => r.ErrorMessage));



            MessageBox.Show(
                "Non è possibile aprire la finestra di invio ticket\n" +
                "con questi dati di configurazione.\n\n" +
                $"Configurazione non valida:{Environment.NewLine}{messaggio}",
                "Preparazione finestra invio ticket",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);

            return DialogResult.Abort;
        }


        // Order matters: _config must be set before data binding and field locking, because both
        // of them read it.
        form._config = pConfig;
        // These values run after the constructor and replace its CenterParent setting and the
        // designer's client size.
        form.StartPosition = FormStartPosition.CenterScreen;
        form.Size = new System.Drawing.Size(800, 600);

        form.Text = pConfig.Titolo;
        form.EffettuaDataBinding();
        form.GestisciBloccoCampi();


        // Returns OK only when cmdConferma_Click finishes a successful send, Cancel from
        // cmdAnnulla, or whatever closing the window sets.
        return form.ShowDialog();
    }

    public frmInvioTicket()
    {
        // The handlers attached below are in addition to the ones the designer already wires up,
        // so the Add button's Click handler comes from here alone.
        InitializeComponent();


        // Finestra “classica” buona per form di stack/config
        this.BackColor = Color.White;
        this.MinimizeBox = false;  // disabilita la icona di minimizza
        this.MaximizeBox = false;  // disabilita la icona di massimizza
        // StartPosition is set twice here, and MostraForm sets it again later. Only the last value
        // set before the window is shown takes effect.
        this.StartPosition = FormStartPosition.Manual;
        this.WindowState = FormWindowState.Normal; // all'avvio della form non parte massimizzata (defualt di defualt)
        this.Shown += frmInvioTicket_Shown;// una volta che la form è stata caricata voglio mettere il focus sulla combo gruppo
        this.StartPosition = FormStartPosition.CenterParent;

        cmbGruppo.DropDownStyle =RadDropDownStyle.DropDownList; // impedisce l'immissione libera di testo nella combo gruppo
        cmbPriorita.DropDownStyle =  RadDropDownStyle.DropDownList;

        cmdAggiungiAllegato.Click += this.cmdAggiungiAllegato_Click;
        cmdAggiungiAllegato.Anchor = AnchorStyles.Top | AnchorStyles.Right;


        txtMessaggio.Multiline = true;
        txtMessaggio.AcceptsReturn = true;

        // Reaches the plain WinForms TextBox hosted inside the Telerik control to give it vertical
        // scrolling and word wrap. The step is skipped if the hosted control is of another type.
        if (txtMessaggio.TextBoxElement?.TextBoxItem?.HostedControl is TextBox tb)
        {
            tb.ScrollBars = ScrollBars.Vertical;
            tb.WordWrap = true;
        }

    }

    #region frmInvioTicket_Shown

    /// <summary>
    /// The attachment list is copied before the grid is built and redrawn, because the redraw reads
    /// _allegatiCorrenti. The combos are filled last, from the config values.
    /// </summary>
    private void frmInvioTicket_Shown(object sender, EventArgs e)
    {
        // inizializzazione lista locale degli allegati
        _allegatiCorrenti = _config.Allegati.ToList();

        // focus iniziale
        cmbGruppo.Focus();


        // 2️⃣ crea pannello allegati
        BuildAllegatiPanel(colonne: 3);

        // 3️⃣ render iniziale
        RidisegnaPannelloAllegati();

        // 4️⃣ popola combo
        PopolaComboDaEnum<PrioritaTicketEnum>(cmbPriorita, _config.Priorita);
        PopolaComboDaEnum<GruppiTicketEnum>(cmbGruppo, _config.Gruppo);

        tlpPrincipale.PerformLayout();


    }


    /// <summary>
    /// Walks up the Parent chain, so it returns true when the active control is the message box
    /// itself or any control nested inside it.
    /// </summary>
    private static bool IsChildOf(Control child, Control parent)
    {
        while (child != null)
        {
            if (child == parent) return true;
            child = child.Parent;
        }
        return false;
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // keyData includes modifier bits, so this only matches a plain Enter. Returning false
        // inside the message box lets the key reach the text box, which then inserts a new line.
        if (keyData == Keys.Return && IsChildOf(this.ActiveControl, txtMessaggio))
            return false;

        if (keyData == Keys.Return)
        {

            // Anywhere else in the form, a plain Enter acts like clicking Confirm and stops
            // further processing of the key.
            cmdConferma.PerformClick();
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Idempotent: the host panel is created on the first call only. It fills row 4 across columns
    /// 0–3, leaving out the narrow last column, and splits the stretchable height 55/45 between the
    /// message row and the attachment area.
    /// </summary>
    private void EnsureAllegatiHost()
    {
        if (_allegatiHost != null)
            return;

        _allegatiHost = new Panel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            Margin = new Padding(0),
            Padding = new Padding(0)
        };

        tlpPrincipale.Controls.Add(_allegatiHost, 0, 4);
        tlpPrincipale.SetColumnSpan(_allegatiHost, 4);

        tlpPrincipale.RowStyles[4] = new RowStyle(SizeType.Percent, 45);
        tlpPrincipale.RowStyles[2] = new RowStyle(SizeType.Percent, 55);

        // The scroll size depends on the grid's preferred height, so it is recalculated whenever
        // the host is resized.
        _allegatiHost.Resize += (_, __) => AggiornaScrollAllegati();
    }
    /// <summary>
    /// Column count is clamped to 1–5, so 3 gives three columns of 33.33% each. The grid is docked
    /// to the top and sizes itself to its content, so its height grows with the number of rows and
    /// the AutoScroll host shows a scrollbar once that height exceeds the visible area.
    /// </summary>
    private void BuildAllegatiPanel(int colonne = 3)
    {
        EnsureAllegatiHost();

        colonne = Math.Clamp(colonne, 1, 5);

        _allegatoPanel = new TableLayoutPanel
        {
            ColumnCount = colonne,
            RowCount = 0,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Dock = DockStyle.Top,
            Margin = new Padding(0)
        };

        float percentualeColonna = 100f / colonne;
        for (int i = 0; i < colonne; i++)
            _allegatoPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, percentualeColonna));

        // Clearing the host first means a repeated call replaces the grid instead of stacking a
        // second one.
        _allegatiHost.Controls.Clear();
        _allegatiHost.Controls.Add(_allegatoPanel);


    }





    /// <summary>
    /// Rebuilds the whole grid from _allegatiCorrenti every time it runs. That is how indices,
    /// headers and the Add button stay consistent after any add or remove.
    /// </summary>
    private void RidisegnaPannelloAllegati()
    {
        if (_allegatoPanel == null)
            return;

        _allegatoPanel.SuspendLayout();

        // 1️⃣ rimuovo contenuto *non* righe
        _allegatoPanel.Controls.Clear();

        // 2️⃣ resetto le righe in modo “pulito”
        _allegatoPanel.RowCount = 0;
        _allegatoPanel.RowStyles.Clear();

        int colonne = _allegatoPanel.ColumnCount;

        for (int idx = 0; idx < _allegatiCorrenti.Count; idx++)
        {
            // A copy is needed because all the closures below would otherwise share the single
            // for-loop variable and see its final value.
            int indiceLocale = idx;
            var config = _allegatiCorrenti[idx];
            config.PanelHeaderText = $"Allegato {idx + 1}";

            var allegato = new UcAllegato(config)
            {
                Dock = DockStyle.Top,
                Margin = new Padding(3, 3, 20, 3),   // ⬅ più distanza orizzontale
                MinimumSize = new Size(0, 119),         // ⬅ slot sempre alto almeno 119
                Height = 119               // ⬅ parte SEMPRE da 119
            };
            allegato.Enabled = !_config.CampiDaBloccare.HasFlag(CampiTicket.Allegati);
            allegato.RichiestaRimozioneSlot += (_, __) => RimuoviAllegato(indiceLocale);
            allegato.FileClick += (_, __) =>
            ControlExtensions.FireAndForgetSafeAsync(this,
                async () => await ApriAllegato(indiceLocale, allegato.FilePath), frmBase.App.LogService);

            // Slots fill the grid row by row. With 3 columns, idx 4 lands in row 1, column 1, and
            // a new AutoSize row is opened only for idx 0, 3, 6 and so on.
            int riga = idx / colonne;
            int colonna = idx % colonne;

            if (colonna == 0)
            {
                _allegatoPanel.RowCount++;
                _allegatoPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            _allegatoPanel.Controls.Add(allegato, colonna, riga);
        }

        _allegatoPanel.ResumeLayout(true);
        // Must run before AggiornaLayoutAreaAllegati. When the list is empty, that method clears
        // AutoScrollMinSize; running it second keeps this size from being set again.
        AggiornaScrollAllegati();    // ⬅️ PRIMA
        AggiornaLayoutAreaAllegati(); // ⬅️ POI

        // Same rule as GestisciBloccoCampi: at most 5 slots, and none may be added while
        // attachments are locked.
        cmdAggiungiAllegato.Enabled =
            _allegatiCorrenti.Count < 5 &&
            !_config.CampiDaBloccare.HasFlag(frmInvioTicket.CampiTicket.Allegati);

    }
    /// <summary>
    /// The index refers to the current list. Since every removal triggers a redraw, closures
    /// created before a removal are replaced by new ones.
    /// </summary>
    private void RimuoviAllegato(int index)
    {
        if (_config.CampiDaBloccare.HasFlag(CampiTicket.Allegati))
            return;

        if (index < 0 || index >= _allegatiCorrenti.Count)
            return;

        if (_allegatiCorrenti[index]?.Obbligatorio == true)
        {
            MessageBox.Show(
                $"L'allegato {index + 1} è obbligatorio e non può essere rimosso.",
                "Rimozione non consentita",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

            return;
        }

        var result = MessageBox.Show(
            $"Confermi di voler rimuovere l'allegato {index + 1} ?",
            "Conferma rimozione allegato",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        if (result != DialogResult.Yes)
            return;

        _allegatiCorrenti.RemoveAt(index);
        RidisegnaPannelloAllegati();
    }

    /// <summary>
    /// The index is used only for the range check and the prompt. The file that opens is the path
    /// reported by the control. Opening is also refused while attachments are locked.
    /// </summary>
    private async Task ApriAllegato(int index, string pFilePath)
    {
        if (_config.CampiDaBloccare.HasFlag(CampiTicket.Allegati))
            return;

        if (index < 0 || index >= _allegatiCorrenti.Count)
            return;

        var result = MessageBox.Show(
            $"Vuoi aprire l'allegato {index + 1} ?",
            "Conferma apertura allegato",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        if (result != DialogResult.Yes)
            return;

        await CUtility.ApriFileConApplicazionePredefinitaAsync(pFilePath);
    }

    private void AggiornaScrollAllegati()
    {
        if (_allegatiHost == null || _allegatoPanel == null)
            return;

        // Example: a grid with a preferred height of 240 sets a scroll minimum of 244. The width
        // stays 0, so horizontal scrolling is never forced.
        int altezzaFilaValori = _allegatoPanel.PreferredSize.Height + 4;


        _allegatiHost.AutoScrollMinSize =
            new Size(0, altezzaFilaValori);

    }

    #endregion frmInvioTicket_Shown

    private void cmdAggiungiAllegato_Click(object? sender, EventArgs e)
    {
        // Repeats the limit check that disabling the button already applies.
        if (_allegatiCorrenti.Count >= 5)
        {
            MessageBox.Show(
                "È possibile aggiungere un massimo di 5 allegati.",
                "Limite raggiunto",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        // New slots are optional and have no extension filter, so the user can always remove them.
        _allegatiCorrenti.Add(new CAllegatoConfig()
        {
            // label solamente per qualche monitoraggio futuro
            Label = "File da allegare"
        });
        RidisegnaPannelloAllegati();
    }


    /// <summary>
    /// RowStyle is a reference type, so changing these objects resizes the rows of tlpPrincipale
    /// directly. With no attachments, the area collapses to an absolute height of 0 and the message
    /// row takes all the stretchable height.
    /// </summary>
    private void AggiornaLayoutAreaAllegati()
    {
        bool haAllegati = _allegatiCorrenti.Count > 0;

        var rowAllegatiIntro = tlpPrincipale.RowStyles[2];
        var rowAllegatiArea = tlpPrincipale.RowStyles[4];

        if (haAllegati)
        {
            _allegatiHost.Visible = true;

            rowAllegatiIntro.SizeType = SizeType.Percent;
            rowAllegatiIntro.Height = 55;

            rowAllegatiArea.SizeType = SizeType.Percent;
            rowAllegatiArea.Height = 45;
        }
        else
        {
            // elimino completamente visibilità e altezza dell'area allegati
            _allegatiHost.Visible = false;

            rowAllegatiArea.SizeType = SizeType.Absolute;
            rowAllegatiArea.Height = 0;

            // intro torna piena altezza
            rowAllegatiIntro.SizeType = SizeType.Percent;
            rowAllegatiIntro.Height = 100;


            _allegatiHost.AutoScrollMinSize = Size.Empty;
        }

        tlpPrincipale.PerformLayout();
    }







    // ==== VALIDAZIONE E INVIO DATI ====
    protected override void ConfiguraValidatore()
    {
        // Subject and message are both required. The base form checks them in base.Validazione.
        ValidatoreForm.AggiungiControllo(
            this.txtOggetto,
            "Oggetto",
            CValidationUtils.ValidaCampoObbligatorio);

        ValidatoreForm.AggiungiControllo(
            this.txtMessaggio,
            "Messaggio",
            CValidationUtils.ValidaCampoObbligatorio);
    }

    protected override void ApplicaStile()
    {
        base.ApplicaStile();
    }

    private void EffettuaDataBinding()
    {

        // The boxes start with the config values. The send itself reads the text boxes' Text, not
        // _config.
        txtOggetto.DataBindings.Add("Text", _config, nameof(CTicketFormConfig.Oggetto), false, DataSourceUpdateMode.OnPropertyChanged);
        txtMessaggio.DataBindings.Add("Text", _config, nameof(CTicketFormConfig.Messaggio), false, DataSourceUpdateMode.OnPropertyChanged);
    }

    /// <summary>
    /// Called from MostraForm before Shown, when no UcAllegato exists yet and _allegatiCorrenti is
    /// still empty. The attachment part therefore has an effect only on the Add button, and
    /// RidisegnaPannelloAllegati applies the same rules again later.
    /// </summary>
    private void GestisciBloccoCampi()
    {
        var cfg = _config.CampiDaBloccare;

        bool bloccaOgg = cfg.HasFlag(CampiTicket.Oggetto);
        bool bloccaMsg = cfg.HasFlag(CampiTicket.Messaggio);
        bool bloccaGrp = cfg.HasFlag(CampiTicket.Gruppo);
        bool bloccaPri = cfg.HasFlag(CampiTicket.Priorita);
        bool bloccaAll = cfg.HasFlag(CampiTicket.Allegati);

        // Subject and message become read-only instead of disabled, so their text can still be
        // selected. The combos are disabled.
        txtOggetto.ReadOnly = bloccaOgg;
        txtMessaggio.ReadOnly = bloccaMsg;

        cmbGruppo.Enabled = !bloccaGrp;
        cmbPriorita.Enabled = !bloccaPri;
        // Gestione blocco allegati:
        // se bloccaAll true → disabilita tutti i controlli allegato
        // se false → riabilita


        foreach (var uc in frmBase.GetControlliDiTipo<UcAllegato>(this))
        {
            uc.Enabled = !bloccaAll;
        }
        cmdAggiungiAllegato.Enabled = !bloccaAll && _allegatiCorrenti.Count < 5;

    }




    /// <summary>
    /// Checks run in order: the base form's fields first, and only if those pass, each attachment
    /// control. Every control is marked or cleared, and any non-blank error messages are joined one
    /// per line.
    /// </summary>
    protected override CResult<bool> Validazione()
    {
        // 1️⃣ Validazioni standard del form (campi base + UI base)
        var baseResult = base.Validazione();
        if (baseResult.Failure)
            return baseResult;

        // ------------------------------------------------------------
        // 2️⃣ Validazione MULTI-allegato tramite UI intelligente
        // ------------------------------------------------------------
        List<string> erroriAllegati = new List<string>();

        foreach (UcAllegato uc in frmBase.GetControlliDiTipo<UcAllegato>(this))
        {
            if (!uc.Valida(out string errore))
            {
                if (!string.IsNullOrWhiteSpace(errore))
                    erroriAllegati.Add(errore);

                // 👉 SOLO qui il form “sa” dove mettere il bordo rosso
                SetStatoErroreControllo(uc, errore ?? "Allegato non valido");
            }
            else
            {
                // 👉 se è valido lo ripulisco
                ResetStatoErroreControllo(uc);
            }
        }

        if (erroriAllegati.Count > 0)
            return new CErrorResult<bool>(string.Join(Environment.NewLine, erroriAllegati));
     


        // ------------------------------------------------------------
        // 3️⃣ Se tutto ok → validazione completata
        // ------------------------------------------------------------
        return new CSuccessResult<bool>(true);
    }


    private void cmdConferma_Click(object sender, EventArgs e)
    {
        // The work is run through FireAndForgetSafeAsync with the app's log service. The dialog
        // closes with OK only when validation passes and InviaTicket returns true. In every other
        // case the form stays open.
        ControlExtensions.FireAndForgetSafeAsync(this,
            async () =>
            {
                var validator = Validazione();
                if (validator.Failure)
                {
                    SegnalaErroreValidazione(validator.GetMessage());
                    return;
                }





                if (await InviaTicket())
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }, frmBase.App.LogService);
    }
    /// <summary>
    /// Returns true only after a successful send. A refused confirmation, an API error or an
    /// exception returns false, so the user can retry.
    /// </summary>
    private async Task<bool> InviaTicket()
    {
        try
        {



            if (MessageBox.Show("Confermi l'invio del ticket ?", "Conferma", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return false;
            }

            List<string> allegati = new List<string>();

            foreach (var fp in _allegatiCorrenti.Select(a => a?.PercorsoFileSelezionato))
            {
                if (!string.IsNullOrWhiteSpace(fp))
                    allegati.Add(fp);
            }




            // An extra confirmation when running under Visual Studio, so a debug session does not
            // send a real ticket to the CRM unless the user agrees.
            if (CContestoApplicazione.EsecuzioneDaVisualStudio)
            {
                if (MessageBox.Show("Sei in debug/visual studio vuoi davvero l'invio del ticket al crm ?", "Conferma", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return false;
                }

            }


            // Costruisco il DTO che la logica di backend si aspetta
            CUtenteCliente utenteCliente = new()
            {
                cliente = _config.Cliente,
                utente = _config.Utente
            };



            // The operation runs inside a progress window that can be cancelled, and the
            // cancellation token is passed on to InviaTicketCrm.
            CEsitoOperazione<CDatiTicketCreato> result = await FrmProgress.MostraFormCancellable<CEsitoOperazione<CDatiTicketCreato>>(
                   pTitolo: "Invio ticket",
                   pTestoProgress: "Invio ticket in corso...",
                   pPadre: this,
                   pElaborazioneAsincrona: async (ct, progress) =>
                   {
                       // GetGruppo and GetPriorita return null when no item is selected. Casting
                       // that null to the enum throws, and the catch below reports it as an
                       // unexpected error.
                       return await CApiServerFactory.getTicketApiHelper().InviaTicketCrm(
                                    utenteCliente,
                                    txtOggetto.Text,
                                    txtMessaggio.Text,
                                    allegati,
                                    (GruppiTicketEnum)GetGruppo(),
                            ct,
                                    (PrioritaTicketEnum)GetPriorita(),
                                    _config.VerificaSeGiaPresenteInCrm,
                                    _config.VerificaTestoInCrm,
                                    _config.VisibileAlCliente
                           );
                   });


            if (!result.IsOk)
            {
                MessageBox.Show("Errore durante l'invio del ticket: " + result.descrizione, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else
            {
                // All three values come from the typed extra data returned with the result.
                MessageBox.Show($"Ticket inviato con successo.\n\n" +
                    $" ID Ticket: {result.GetdatoAggiuntivoTipizzato().IdTicket}\n" +
                    $" Numero Ticket: {result.GetdatoAggiuntivoTipizzato().NumeroTicket}\n" +
                    $" Risposta: {result.GetdatoAggiuntivoTipizzato().Messaggio}", "Successo", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }


            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Errore imprevisto durante l'invio del ticket: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        return false;
    }


    private void cmdAnnulla_Click(object sender, EventArgs e)
    {
        this.DialogResult = DialogResult.Cancel;
        this.Close();
    }

    //-------------------------- Combo: popolamento da Enum --------------------------
    #region combo da enum prio e gruppo
    /// <summary>
    /// Gli Enum devono avere il decoratore [Description(...)]
    /// </summary>
    public class EnumItem<T> where T : Enum
    {
        public T Valore { get; }
        public string Descrizione { get; }

        /// <summary>
        /// The label comes from the GetDescription extension. ToString returns the same text, so
        /// the item displays correctly even without DisplayMember.
        /// </summary>
        public EnumItem(T valore)
        {
            Valore = valore;
            Descrizione = valore.GetDescription();
        }

        public override string ToString() => Descrizione;
    }

    /// <summary>
    /// Callers pass a non-nullable value, which is converted to a T? that always has a value. So an
    /// item is always selected, even when the config left the default.
    /// </summary>
    private static void PopolaComboDaEnum<T>(RadDropDownList combo, T? valoreScelto)
        where T : struct, Enum
    {
        var items = Enum.GetValues<T>()
            .Select(v => new EnumItem<T>(v))
            .ToList();

        combo.DataSource = items;
        combo.DisplayMember = "Descrizione";
        combo.ValueMember = "Valore";

        if (valoreScelto.HasValue)
            combo.SelectedValue = valoreScelto.Value;
    }

    private PrioritaTicketEnum? GetPriorita()
    {
        // Value holds the selected item's Valore, through ValueMember. Any other type, or no
        // selection, gives null.
        return cmbPriorita.SelectedItem?.Value is PrioritaTicketEnum p
            ? p
            : null;
    }

    private GruppiTicketEnum? GetGruppo()
    {
        return cmbGruppo.SelectedItem?.Value is GruppiTicketEnum g
            ? g
            : null;
    }


    #endregion combo da enum prio e gruppo
  

    /// <summary>
    /// Each field has its own bit, so locks can be combined, for example Oggetto | Allegati.
    /// </summary>
    [Flags]
    public enum CampiTicket
    {
        Nessuno = 0,
        Oggetto = 1 << 0,
        Messaggio = 1 << 1,
        Gruppo = 1 << 2,
        Priorita = 1 << 3,
        Allegati = 1 << 4,
        /// <summary>
        /// ~0 sets every bit, so HasFlag returns true for every member and all fields are locked.
        /// </summary>
        Tutti = ~0
    }
    
}
