/*
 * Displays a given string in a read-only, monospaced, word-wrapped rich text box filling a dialog.
 * The constructor builds the controls first, then assigns the text.
 */
using DrawingPoint = System.Drawing.Point;
using DrawingSize = System.Drawing.Size;
using DrawingFont = System.Drawing.Font;
using DrawingColor = System.Drawing.Color;
using WinFormsDockStyle = System.Windows.Forms.DockStyle;
using WinFormsAnchorStyles = System.Windows.Forms.AnchorStyles;

using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace TLauncher {
/// <summary>
/// Shows one log entry's full text, read-only, in a docked, word-wrapped, fixed-width box so long
/// messages stay readable.
/// </summary>
public class frmLogDetail : System.Windows.Forms.Form
{
    private RichTextBox richTextBoxDettaglio;

    public frmLogDetail(string dettaglio)
    {
        // This must run before the assignment below, because it creates the box and resets its
        // text to empty.
        InitializeComponent();
        // Configura il testo nella RichTextBox
        richTextBoxDettaglio.Text = dettaglio;
    }

    private void InitializeComponent()
    {
        this.richTextBoxDettaglio = new RichTextBox();
        this.SuspendLayout();

        // Configurazione di richTextBoxDettaglio
        this.richTextBoxDettaglio.Dock = WinFormsDockStyle.Fill;
        this.richTextBoxDettaglio.Location = new DrawingPoint(0, 0);
        this.richTextBoxDettaglio.Name = "richTextBoxDettaglio";
        this.richTextBoxDettaglio.Size = new DrawingSize(800, 450);
        this.richTextBoxDettaglio.TabIndex = 0;
        this.richTextBoxDettaglio.Text = "";
        this.richTextBoxDettaglio.Font = new DrawingFont("Courier New", 9F);
        this.richTextBoxDettaglio.WordWrap = true;
        this.richTextBoxDettaglio.ReadOnly = true;
        this.richTextBoxDettaglio.BackColor = DrawingColor.White;

        // Configurazione di frmLogDetail
        this.ClientSize = new DrawingSize(800, 450);
        this.Controls.Add(this.richTextBoxDettaglio);
        this.Name = "frmLogDetail";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Dettaglio Log";
        this.ResumeLayout(false);
    }
}
} // namespace TLauncher
