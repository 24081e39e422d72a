/*
 * Shows a modal dialog that asks the user to pick one option from a list and returns the chosen
 * option, or null. MostraForm creates the form and fills panelOptions with one radio button per
 * option, storing the option object in each button's Tag. It then sizes the window from the option
 * count and places it over the owner before calling ShowDialog. OK and Annulla, whether clicked or
 * triggered by Enter and Escape, set DialogResult and close; after ShowDialog returns, MostraForm
 * finds the checked button again and casts its Tag back to the option type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TLauncher.varie;

namespace TLauncher.forms
{
    internal partial class frmSceltaEnum : frmBase
    {
        private object _selectedValue;

        public frmSceltaEnum()
        {
            // InitializeComponent must run first because the handlers below attach to controls
            // that it creates.
            InitializeComponent();
            // Removing each handler before adding it keeps at most one subscription per event, so
            // one click runs its handler once.
            this.Shown -= FrmInputBox_Shown;
            this.Shown += FrmInputBox_Shown;
            this.cmdOK.Click -= CmdOK_Click;
            this.cmdOK.Click += CmdOK_Click;
            this.cmdAnnulla.Click -= CmdAnnulla_Click;
            this.cmdAnnulla.Click += CmdAnnulla_Click;
            cmdOK.Text = "OK";
            cmdAnnulla.Text = "Annulla";
        }

        private void CmdAnnulla_Click(object sender, EventArgs e)
        {
            _selectedValue = null;
            // A Cancel result makes MostraForm return null.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void CmdOK_Click(object sender, EventArgs e)
        {
            // When no button is checked, because no default matched and the user picked nothing,
            // checkedButton is null and the stored value is null.
            var checkedButton = panelOptions.Controls
                .OfType<RadioButton>()
                .FirstOrDefault(r => r.Checked);

            _selectedValue = checkedButton?.Tag;
            DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Pairs a value of type T with the text shown next to its radio button; ToString returns
        /// that text, so a null Descrizione gives a null string.
        /// </summary>
        public class CSceltaOpzione<T>
        {
            public T Codice { get; set; }
            public string Descrizione { get; set; }

            public override string ToString()
            {
                return Descrizione;
            }
        }

        /// <summary>
        /// Returns the same object from opzioni whose button was checked, so callers can compare by
        /// reference. It returns null on any result other than OK, or when OK is pressed with
        /// nothing checked. opzioni must not be null, and valoreDefault is matched by Codice with
        /// the default equality comparer, not by reference.
        /// </summary>
        public static CSceltaOpzione<T> MostraForm<T>(
            string titolo,
            string domanda,
            List<CSceltaOpzione<T>> opzioni,
            CSceltaOpzione<T> valoreDefault = null,
            Form owner = null)
        {
            using (var form = new frmSceltaEnum())
            {
                form.Text = titolo;
                form.lblDomanda.Text = domanda;
                // Manual start position lets the location computed in PosizionaForm take effect.
                form.StartPosition = FormStartPosition.Manual;
                // Assigning Owner also adds this form to owner.OwnedForms, which PosizionaForm
                // counts.
                form.Owner = owner;
                form.panelOptions.FlowDirection = FlowDirection.TopDown;
                form.panelOptions.WrapContents = false;
                form.panelOptions.AutoScroll = true;
                form.panelOptions.AutoSize = false;
                form.panelOptions.Dock = DockStyle.Fill;

                // ⚠️ Assicurati di pulire eventuali controlli residui
                form.panelOptions.Controls.Clear();

                foreach (var opzione in opzioni)
                {
                    // Every option whose Codice equals valoreDefault.Codice starts checked; with a
                    // null default none does.
                    var radio = new RadioButton
                    {
                        Text = opzione.Descrizione,
                        Tag = opzione,
                        AutoSize = true,
                        Checked = valoreDefault != null && EqualityComparer<T>.Default.Equals(opzione.Codice, valoreDefault.Codice),
                        Dock = DockStyle.Fill,
                        Margin = new Padding(4)
                    };

                    form.panelOptions.Controls.Add(radio);
                }

                int itemCount = opzioni.Count;
                int itemHeight = 38;
                int margin = 40;

                // With 5 options the panel is 5*38 = 190 pixels tall; with 10 options it would be
                // 380, so it is capped at 300 and the rest is reached through AutoScroll.
                int panelHeight = Math.Min(itemCount * itemHeight, 300); // Limite massimo
                form.panelOptions.Height = panelHeight;

                // With an 18-pixel label, 31-pixel buttons and 5 options, this gives
                // 18+190+31+31+40 = 310. That value is then capped at the working-area height of
                // the screen that holds the form.
                int requiredHeight = form.lblDomanda.Height + panelHeight + form.cmdOK.Height + form.cmdAnnulla.Height + margin;
                int maxHeight = Screen.FromControl(form).WorkingArea.Height;
                form.Height = Math.Min(requiredHeight, maxHeight);
                // Must follow the Height assignment because the centering uses the final Height.
                form.PosizionaForm();

                // A form shown with ShowDialog is hidden, not disposed, when it closes, so its
                // controls can still be read here until the using block ends.
                if (form.ShowDialog(owner) == DialogResult.OK)
                {
                    var checkedButton = form.panelOptions.Controls
                        .OfType<RadioButton>()
                        .FirstOrDefault(r => r.Checked);

                    return checkedButton?.Tag as CSceltaOpzione<T>;
                }

                return null;
            }
        }

        /// <summary>
        /// Centers the form over Owner and shifts it right and down by 38 pixels per owned form;
        /// the count includes this form. For example, with an owner at Left 100 and Width 800, a
        /// 412-wide form and one owned form, the result is 100+400-206+38 = 332. It does nothing
        /// without an owner or when StartPosition is not Manual.
        /// </summary>
        private void PosizionaForm()
        {
            if (Owner != null && this.StartPosition == FormStartPosition.Manual)
            {
                int offset = Owner.OwnedForms.Length * 38;
                var location = new System.Drawing.Point(
                    Owner.Left + Owner.Width / 2 - Width / 2 + offset,
                    Owner.Top + Owner.Height / 2 - Height / 2 + offset);
                this.Location = location;
            }
        }

        /// <summary>
        /// Applies the base style first, then forces a white, normal-state window with no minimize
        /// or maximize box.
        /// </summary>
        protected override void ApplicaStile()
        {
            base.ApplicaStile();
            BackColor = System.Drawing.Color.White;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.Manual;
            this.WindowState = FormWindowState.Normal;
        }
        /// <summary>
        /// Adds no checks of its own: it passes a base failure through and otherwise reports
        /// success.
        /// </summary>
        protected override CResult<bool> Validazione()
        {
            var result = base.Validazione();
            if (result.Failure)
                return result;

            return new CSuccessResult<bool>(true);
        }
        private void FrmInputBox_Shown(object sender, EventArgs e)
        {
            this.ApplicaStile();
        }
        /// <summary>
        /// Enter and Escape are handled here before the focused control sees them, so Enter
        /// confirms even while a radio button has focus; returning true marks the key as handled.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Enter)
            {
                CmdOK_Click(cmdOK, EventArgs.Empty);
                return true;
            }
            if (keyData == Keys.Escape)
            {
                CmdAnnulla_Click(cmdAnnulla, EventArgs.Empty);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
