/*
 * Shows a modal dialog that lists the software returned by CGestoreTipiSoftware in a read-only,
 * single-selection grid and hands back the chosen item along with the dialog result. MostraForm
 * builds the form, sets the heading and blocks on ShowDialog. When the form is shown, the grid is
 * configured and bound. OK closes the dialog only after Validazione succeeds, double-clicking a
 * data row closes it directly, and Annulla cancels. The selected row is read after the dialog
 * closes but before the form is disposed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommandLine;
using CommandLine.Text;
using Microsoft.Win32;
using Telerik.WinControls;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;

using TLauncher.forms;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;

namespace TLauncher
{
    public partial class frmSceltaSoftware : frmBase
    {
        private string _titolo = "Scegli un software";

        /// <summary>
        /// Returns the bound object of the first selected row, cast to CSoftware, or null when
        /// nothing is selected. Because MultiSelect is false, at most one row can be selected.
        /// </summary>
        private CSoftware SoftwareSelezionato
        {
            get
            {
                if (grdSw.SelectedRows.Count == 0)
                {
                    return null;
                }

                return (CSoftware)grdSw.SelectedRows[0]?.DataBoundItem;
            }
        }


        /// <summary>
        /// Apre la finestra e restituisce il software selezionato
        /// </summary>
        public static frmSceltaSoftwareResult MostraForm(string pTitolo = "")
        {
            // A form shown with ShowDialog is hidden, not disposed, when it closes, so the grid
            // selection can still be read below. The using block disposes the form once the result
            // has been built.
            using (var frm = new frmSceltaSoftware())
            {


                // A null or empty title keeps the default, so MostraForm() shows "Scegli un
                // software".
                if (!string.IsNullOrEmpty(pTitolo))
                {
                    frm._titolo = pTitolo;
                }


                frm.lblBenvenuto.Text = frm._titolo;


                // Blocks until DialogResult is set by OK, Annulla or a double-click, or until the
                // window is closed.
                var risultato = frm.ShowDialog();


                // The selection is captured whatever the result, so a cancelled dialog can still
                // carry a selected software. Callers should check DialogResult before using it.
                var ris = new frmSceltaSoftwareResult
                {
                    DialogResult = risultato,
                    SoftwareSelezionato = frm.SoftwareSelezionato
                };


                return ris;
            }
        }


        /// <summary>
        /// Ritorno dalla finestra con il software scelto
        /// </summary>
        public class frmSceltaSoftwareResult
        {
            public DialogResult DialogResult { get; set; }

            public CSoftware SoftwareSelezionato { get; set; }

        }

        /// <summary>
        /// Costruttore
        /// </summary>
        public frmSceltaSoftware()
        {
            // Controls must exist before ApplicaStile walks the panel's children.
            InitializeComponent();
            BackColor = Color.White;

            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Normal;

            Paint += frmSceltaSoftware_Paint;
            Resize += frmSceltaSoftware_Resize;
            Shown += frmSceltaSoftware_Shown;

            cmdOk.Click += cmdOK_click;
            cmdAnnulla.Click += cmdAnnulla_Click;

            ApplicaStile();
        }

        private void frmSceltaSoftware_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Applica gli stili
        /// </summary>
        protected override void ApplicaStile()
        {
            // Base styling runs first, so the colours set below override it.
            base.ApplicaStile();

            lblBenvenuto.ForeColor = TemaDistributore.ColoreElementi;

            foreach (var ele in GetEtichetteCampi(pnlContenitore))
            {
                ele.ForeColor = TemaDistributore.ColoreElementi;
            }


            foreach (var ctrl in GetControlliCampi(pnlContenitore))
            {
                // Only RadTextBoxControl children get placeholder text, built from their Tag. For
                // example, Tag "nome" gives "Inserisci nome".
                var txt = ctrl as Telerik.WinControls.UI.RadTextBoxControl;

                if( txt!=null )
                {
                    txt.NullText = $"Inserisci {txt.Tag}";
                }


            }
        }



        /// <summary>
        /// Evento click su ok
        /// </summary>
        private void cmdOK_click(object sender, EventArgs e)
        {
            try
            {
                // Setting DialogResult on a modal form closes it, so on failure it is left unset
                // and the form stays open after the message.
                var res = Validazione();

                if (res.Failure)
                {
                    SegnalaErroreValidazione(res.GetMessage());
                    return;
                }

                DialogResult = DialogResult.OK;

            }
            catch (Exception ex)
            {
                // Unexpected errors are reported, and the dialog stays open because DialogResult
                // was not set.
                MessageBox.Show($"Si è verificato un errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }




        /// <summary>
        /// Configura la griglia e carica i software
        /// </summary>
        private void frmSceltaSoftware_Shown(object sender, EventArgs e)
        {
            // Columns and data are set up when the form is first displayed rather than in the
            // constructor.
            ConfiguraRadGridView();
            ImpostaDataSource();
            Validazione();
        }

        private void frmSceltaSoftware_Resize(object sender, EventArgs e)
        {
        }



        private void frmSceltaSoftware_Paint(object sender, PaintEventArgs e)
        {
        }

        private void cmdAnnulla_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void ImpostaDataSource()
        {
            // The enumeration is materialised into a list before it is bound to the grid.
            var lista = CGestoreTipiSoftware.GetSoftwareGestitiDalBrand().ToList();

            grdSw.DataSource = lista;
        }


        /// <summary>
        /// Configura la griglia dei software
        /// </summary>
        private void ConfiguraRadGridView()
        {
            // With auto-generation off, the only column is the one added below, which binds the
            // items' Descrizione property under the header "Nome".
            grdSw.AutoGenerateColumns = false;
            grdSw.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            grdSw.AllowAddNewRow = false;
            grdSw.AllowDeleteRow = false;
            grdSw.AllowEditRow = false;
            grdSw.EnableGrouping = false;
            grdSw.TableElement.RowHeight = 40;
            grdSw.MultiSelect = false;
            grdSw.SelectionMode = GridViewSelectionMode.FullRowSelect;

            grdSw.CellFormatting += grdSw_CellFormatting;
            grdSw.SelectionChanged += grdSw_SelectionChanged;

            var column = new GridViewTextBoxColumn("Descrizione");
            column.HeaderText = "Nome";
            grdSw.Columns.Add(column);


            ImpostaDataSource();

            grdSw.CellFormatting += grdSw_CellFormatting;
            grdSw.TableElement.DrawBorder = false;
            grdSw.CellDoubleClick += grdSw_CellDoubleClick;
        }



        private void grdSw_CellDoubleClick(object sender, GridViewCellEventArgs e)
        {
            // Only data rows confirm the choice. Double-clicks on header or other non-data rows
            // are ignored.
            if (e.Row is GridViewDataRowInfo dataRow)
            {
                DialogResult = DialogResult.OK;
                Close();
            }

        }

        private void grdSw_CellFormatting(object sender, CellFormattingEventArgs e)
        {



        }


        private void grdSw_SelectionChanged(object sender, EventArgs e)
        {
            if (grdSw.SelectedRows.Count > 0)
            {
                var item = grdSw.SelectedRows[0].DataBoundItem as CUtente;


            }
        }



        /// <summary>
        /// Disposes the designer's component container, if one was created, before the base
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


    }
}
