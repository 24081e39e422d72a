using Telerik.WinControls.UI;
using TLauncher.forms;
using TLauncher.varie;

namespace TLauncher
{
    public class frmLogVoip : frmBase
    {
        #region Components and designer

        private System.ComponentModel.IContainer components;


        private Telerik.WinControls.UI.RadPanel pnlSotto;
        private Telerik.WinControls.UI.RadButton cmdOK;
        private Telerik.WinControls.UI.RadButton cmdAnnulla;
        private Telerik.WinControls.UI.RadTextBox txtNome;
        private Telerik.WinControls.UI.RadLabel radLabel13;
        private Telerik.WinControls.UI.RadTextBox txtInterno;
        private Telerik.WinControls.UI.RadLabel radLabel12;
        private Telerik.WinControls.UI.RadTextBox txtNumeroTelefono;
        private Telerik.WinControls.UI.RadLabel radLabel11;
        private Telerik.WinControls.UI.RadDateTimePicker dtpAllaDataOra;
        private Telerik.WinControls.UI.RadLabel lblAllaDataOra;
        private Telerik.WinControls.UI.RadDateTimePicker dtpDallaDataOra;
        private Telerik.WinControls.UI.RadGridView grdLogVoip;
        private Telerik.WinControls.UI.RadLabel radLabel10;
        private Telerik.WinControls.UI.RadButton cmdEstraiDatiVoip;
        public frmLogVoip()
        {
            InitializeComponent();

            this.BackColor = Color.White;
            // Setup Form Parameters
            this.StartPosition = FormStartPosition.CenterScreen;
            this.WindowState = FormWindowState.Normal;

            // Bind Events
            this.Paint += (sender, e) => frmLogVoip_Paint(sender, e);
            this.Resize += (sender, e) => frmLogVoip_Resize(sender, e);
            this.Shown += (sender, e) => frmLogVoip_Shown(sender, e);
            // Bottoni
            this.cmdOK.Click += new System.EventHandler(cmdOK_Click);
            this.cmdAnnulla.Click += new System.EventHandler(cmdAnnulla_Click);
            // Runs after InitializeComponent so the styling applies to controls that already
            // exist.
            ApplicaStile();
            EffettuaDataBinding();


            // configurato sulle ore correnti, e meno un'ora fino a cui arriva
            this.dtpDallaDataOra.Value = DateTime.Now.AddHours(-1);
            // The picker values set in InitializeComponent are fixed design-time values; these two
            // lines replace them so the form opens on the hour before construction. DateTime.Now
            // is read twice, so the range can be a few milliseconds longer than one hour.
            this.dtpAllaDataOra.Value = DateTime.Now;
        }

        private static void EffettuaDataBinding()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this branch does nothing
            // unless components is created elsewhere.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Telerik.WinControls.UI.TableViewDefinition tableViewDefinition1 = new Telerik.WinControls.UI.TableViewDefinition();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLogVoip));
            this.pnlSotto = new Telerik.WinControls.UI.RadPanel();
            this.cmdAnnulla = new Telerik.WinControls.UI.RadButton();
            this.cmdOK = new Telerik.WinControls.UI.RadButton();
            this.txtNome = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel13 = new Telerik.WinControls.UI.RadLabel();
            this.txtInterno = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel12 = new Telerik.WinControls.UI.RadLabel();
            this.txtNumeroTelefono = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel11 = new Telerik.WinControls.UI.RadLabel();
            this.dtpAllaDataOra = new Telerik.WinControls.UI.RadDateTimePicker();
            this.lblAllaDataOra = new Telerik.WinControls.UI.RadLabel();
            this.dtpDallaDataOra = new Telerik.WinControls.UI.RadDateTimePicker();
            this.grdLogVoip = new Telerik.WinControls.UI.RadGridView();
            this.radLabel10 = new Telerik.WinControls.UI.RadLabel();
            this.cmdEstraiDatiVoip = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlSotto)).BeginInit();
            this.pnlSotto.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNome)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtInterno)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNumeroTelefono)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtpAllaDataOra)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAllaDataOra)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtpDallaDataOra)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdLogVoip)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdLogVoip.MasterTemplate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdEstraiDatiVoip)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlSotto
            // 
            this.pnlSotto.Controls.Add(this.cmdAnnulla);
            this.pnlSotto.Controls.Add(this.cmdOK);
            this.pnlSotto.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlSotto.Location = new System.Drawing.Point(0, 481);
            this.pnlSotto.Name = "pnlSotto";
            this.pnlSotto.Size = new System.Drawing.Size(941, 56);
            this.pnlSotto.TabIndex = 9;
            // 
            // cmdAnnulla
            // 
            this.cmdAnnulla.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdAnnulla.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAnnulla.Location = new System.Drawing.Point(818, 16);
            this.cmdAnnulla.Name = "cmdAnnulla";
            this.cmdAnnulla.Size = new System.Drawing.Size(109, 28);
            this.cmdAnnulla.TabIndex = 3;
            this.cmdAnnulla.Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Text = "Annulla";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdAnnulla.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdOK.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdOK.Location = new System.Drawing.Point(727, 16);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(85, 28);
            this.cmdOK.TabIndex = 2;
            this.cmdOK.Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOK.GetChildAt(0))).Text = "OK";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOK.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOK.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdOK.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // txtNome
            // 
            this.txtNome.Location = new System.Drawing.Point(536, 41);
            this.txtNome.Name = "txtNome";
            this.txtNome.Size = new System.Drawing.Size(198, 20);
            this.txtNome.TabIndex = 30;
            // 
            // radLabel13
            // 
            this.radLabel13.Location = new System.Drawing.Point(536, 21);
            this.radLabel13.Name = "radLabel13";
            this.radLabel13.Size = new System.Drawing.Size(37, 18);
            this.radLabel13.TabIndex = 29;
            this.radLabel13.Text = "Nome";
            // 
            // txtInterno
            // 
            this.txtInterno.Location = new System.Drawing.Point(417, 41);
            this.txtInterno.Name = "txtInterno";
            this.txtInterno.Size = new System.Drawing.Size(100, 20);
            this.txtInterno.TabIndex = 28;
            // 
            // radLabel12
            // 
            this.radLabel12.Location = new System.Drawing.Point(417, 21);
            this.radLabel12.Name = "radLabel12";
            this.radLabel12.Size = new System.Drawing.Size(42, 18);
            this.radLabel12.TabIndex = 27;
            this.radLabel12.Text = "Interno";
            // 
            // txtNumeroTelefono
            // 
            this.txtNumeroTelefono.Location = new System.Drawing.Point(297, 41);
            this.txtNumeroTelefono.Name = "txtNumeroTelefono";
            this.txtNumeroTelefono.Size = new System.Drawing.Size(100, 20);
            this.txtNumeroTelefono.TabIndex = 26;
            // 
            // radLabel11
            // 
            this.radLabel11.Location = new System.Drawing.Point(297, 21);
            this.radLabel11.Name = "radLabel11";
            this.radLabel11.Size = new System.Drawing.Size(92, 18);
            this.radLabel11.TabIndex = 25;
            this.radLabel11.Text = "Numero telefono";
            // 
            // dtpAllaDataOra
            // 
            this.dtpAllaDataOra.CalendarSize = new System.Drawing.Size(290, 320);
            this.dtpAllaDataOra.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpAllaDataOra.Location = new System.Drawing.Point(159, 39);
            this.dtpAllaDataOra.Name = "dtpAllaDataOra";
            this.dtpAllaDataOra.Size = new System.Drawing.Size(123, 20);
            this.dtpAllaDataOra.TabIndex = 23;
            this.dtpAllaDataOra.TabStop = false;
            this.dtpAllaDataOra.Text = "16/04/2024 15:10";
            this.dtpAllaDataOra.Value = new System.DateTime(2024, 4, 16, 15, 10, 32, 987);
            // 
            // lblAllaDataOra
            // 
            this.lblAllaDataOra.Location = new System.Drawing.Point(157, 21);
            this.lblAllaDataOra.Name = "lblAllaDataOra";
            this.lblAllaDataOra.Size = new System.Drawing.Size(77, 18);
            this.lblAllaDataOra.TabIndex = 22;
            this.lblAllaDataOra.Text = "Alla data/ora";
            // 
            // dtpDallaDataOra
            // 
            this.dtpDallaDataOra.CalendarSize = new System.Drawing.Size(290, 320);
            this.dtpDallaDataOra.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDallaDataOra.Location = new System.Drawing.Point(14, 39);
            this.dtpDallaDataOra.Name = "dtpDallaDataOra";
            this.dtpDallaDataOra.Size = new System.Drawing.Size(123, 20);
            this.dtpDallaDataOra.TabIndex = 21;
            this.dtpDallaDataOra.TabStop = false;
            this.dtpDallaDataOra.Text = "16/04/2024 15:10";
            this.dtpDallaDataOra.Value = new System.DateTime(2024, 4, 16, 15, 10, 32, 987);
            // 
            // grdLogVoip
            // 
            this.grdLogVoip.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdLogVoip.Location = new System.Drawing.Point(0, 78);
            this.grdLogVoip.MasterTemplate.ViewDefinition = tableViewDefinition1;
            this.grdLogVoip.Name = "grdLogVoip";
            this.grdLogVoip.Size = new System.Drawing.Size(941, 397);
            this.grdLogVoip.TabIndex = 19;
            // 
            // radLabel10
            // 
            this.radLabel10.Location = new System.Drawing.Point(12, 21);
            this.radLabel10.Name = "radLabel10";
            this.radLabel10.Size = new System.Drawing.Size(77, 18);
            this.radLabel10.TabIndex = 20;
            this.radLabel10.Text = "Dalla data/ora";
            // 
            // cmdEstraiDatiVoip
            // 
            this.cmdEstraiDatiVoip.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdEstraiDatiVoip.Location = new System.Drawing.Point(794, 35);
            this.cmdEstraiDatiVoip.Name = "cmdEstraiDatiVoip";
            this.cmdEstraiDatiVoip.Size = new System.Drawing.Size(96, 28);
            this.cmdEstraiDatiVoip.TabIndex = 31;
            this.cmdEstraiDatiVoip.Text = "Estrai dati";
            this.cmdEstraiDatiVoip.Click += new System.EventHandler(this.cmdEstraiDatiVoip_Click);
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdEstraiDatiVoip.GetChildAt(0))).Text = "Estrai dati";
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdEstraiDatiVoip.GetChildAt(0))).ForeColor = System.Drawing.Color.White;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdEstraiDatiVoip.GetChildAt(0))).BackColor = System.Drawing.Color.Empty;
            ((Telerik.WinControls.UI.RadButtonElement)(this.cmdEstraiDatiVoip.GetChildAt(0))).Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // frmLogVoip
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(941, 537);
            this.Controls.Add(this.cmdEstraiDatiVoip);
            this.Controls.Add(this.txtNome);
            this.Controls.Add(this.radLabel13);
            this.Controls.Add(this.txtInterno);
            this.Controls.Add(this.radLabel12);
            this.Controls.Add(this.txtNumeroTelefono);
            this.Controls.Add(this.radLabel11);
            this.Controls.Add(this.dtpAllaDataOra);
            this.Controls.Add(this.lblAllaDataOra);
            this.Controls.Add(this.dtpDallaDataOra);
            this.Controls.Add(this.grdLogVoip);
            this.Controls.Add(this.radLabel10);
            this.Controls.Add(this.pnlSotto);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmLogVoip";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Log centralino VoIP";
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlSotto)).EndInit();
            this.pnlSotto.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cmdAnnulla)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNome)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtInterno)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNumeroTelefono)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtpAllaDataOra)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblAllaDataOra)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtpDallaDataOra)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdLogVoip.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdLogVoip)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdEstraiDatiVoip)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        protected override void ApplicaStile()
        {
            base.ApplicaStile();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            try
            {
                // On validation failure the dialog stays open with DialogResult unchanged, so the
                // caller never sees OK for invalid input.
                CResult<bool> esitoValidazione = Validazione();
                if (esitoValidazione.Failure)
                {
                    frmBase.SegnalaErroreValidazione(esitoValidazione.GetMessage());
                    return;
                }

                // Restituisci il risultato e chiudi
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                // Any exception leaves the form open and reports the full exception text,
                // including stack trace, to the user.
                MessageBox.Show($"Si è verificato un errore imprevisto in '{CUtility.GetFunzioneChiamante("cmdOK_Click")}' - '{ex.ToString()}'", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The result of Validazione is discarded here, so a failure at show time reports nothing;
        /// only cmdOK_Click acts on it.
        /// </summary>
        private void frmLogVoip_Shown(System.Object sender, System.EventArgs e)
        {
            Validazione();
        }

        private void frmLogVoip_Resize(System.Object sender, System.EventArgs e)
        {
        }

        private void frmLogVoip_Paint(System.Object sender, System.Windows.Forms.PaintEventArgs e)
        {
        }

        /// <summary>
        /// Shows the form modeless; DialogResult set by OK or Cancel is then only readable by code
        /// holding this instance, not returned by Show.
        /// </summary>
        public void MostraForm()
        {
            this.Show();
            this.Activate();
        }
        private void cmdAnnulla_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        protected override void ConfiguraValidatore()
        {
        }

        private void cmdEstraiDatiVoip_Click(object sender, EventArgs e)
        {
        }
    }
}
