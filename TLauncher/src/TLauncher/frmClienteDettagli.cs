/*
 * Shows a client's id, name and tokens in a modal dialog, together with a tree of its licences,
 * services and condominiums with their expiry dates. MostraForm creates the form, assigns the
 * client, binds the text boxes, fills the tree and shows the dialog. The text boxes are bound
 * directly to the CCliente object. OnFormPronta masks and disables the two token boxes unless
 * AbilitaDettagli is true.
 */
using DalriVex;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using TLauncher.GestioneUtenti;
using TLauncher.varie;
using TLauncher.varie.tipiSoftware;
using DalriVex.risposte;

namespace TLauncher
{
	public partial class frmClienteDettagli : forms.frmBase
	{
		/// <summary>
		/// These are the format and the fallback text passed to DateTimeExtensions.Formatta for
		/// every expiry date in the tree.
		/// </summary>
		private const string FormatoData = "dd/MM/yyyy";
		private const string TestoDataNonDisponibile = "Data non disponibile";

		private CCliente _cliente { get; set; }
		private CUtente _utente { get; set; }
		private EnumRuoloUtente _ruoloUtenteAttuale { get; set; }

		/// <summary>
		/// True only when the configured brand is DalriNixLab and advanced operations are enabled.
		/// It is static and is evaluated again on each read.
		/// </summary>
		private static bool AbilitaDettagli
		{
			get
			{
				return App.Configurazione.TemaDistributore.Brand == EnumBrandSoftware.DalriNixLab && CContestoApplicazione.AbilitaOperazioniAvanzate;
			}
		}

		/// <summary>
		/// _cliente is assigned before EffettuaDataBinding and CaricaTreeView, because both read
		/// it. The role is always set to Admin, whatever pUtente is. The method returns true only
		/// if the dialog closes with OK, and the using block disposes the form afterwards.
		/// </summary>
		public static bool MostraForm(CUtente pUtente, CCliente pCliente)
		{
			using (frmClienteDettagli frm = new frmClienteDettagli())
			{
				frm._utente = pUtente;
				frm._cliente = pCliente;
				frm._ruoloUtenteAttuale = EnumRuoloUtente.Admin;
				frm.ConfiguraTreeView();
				frm.EffettuaDataBinding();
				frm.CaricaTreeView();
				frm.tlpPrincipale.AutoSize = true;
				frm.tlpPrincipale.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				return frm.ShowDialog() == DialogResult.OK;
			}
		}

		public frmClienteDettagli()
		{
			InitializeComponent();
			this.BackColor = Color.White;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			// The later CenterParent assignment is the one that takes effect, replacing the
			// designer's CenterScreen.
			this.StartPosition = FormStartPosition.Manual;
			this.WindowState = FormWindowState.Normal;
			this.StartPosition = FormStartPosition.CenterParent;
		}

		protected override void OnFormPronta()
		{
			base.OnFormPronta();
			// When details are not enabled, the tokens are masked and their boxes disabled.
			// Refresh repaints them so the change shows at once.
			txtAccessToken.UseSystemPasswordChar = !AbilitaDettagli;
			txtRefreshToken.UseSystemPasswordChar = !AbilitaDettagli;
			txtAccessToken.Enabled = AbilitaDettagli;
			txtRefreshToken.Enabled = AbilitaDettagli;
			txtAccessToken.Refresh();
			txtRefreshToken.Refresh();
			txtNome.Focus();
		}

		private void EffettuaDataBinding()
		{
			// OnPropertyChanged writes each edit back to _cliente immediately, so changes reach
			// the client even if the dialog is not confirmed.
			txtId.DataBindings.Add("Text", _cliente, "id", false, DataSourceUpdateMode.OnPropertyChanged);
			txtNome.DataBindings.Add("Text", _cliente, "nome", false, DataSourceUpdateMode.OnPropertyChanged);
			txtRefreshToken.DataBindings.Add("Text", _cliente, "refresh_token", false, DataSourceUpdateMode.OnPropertyChanged);
			txtAccessToken.DataBindings.Add("Text", _cliente, "access_token", false, DataSourceUpdateMode.OnPropertyChanged);
		}

		private void ConfiguraTreeView()
		{
			treeView.Font = new Font(FontFamily.GenericSerif, 5f);
		}

		/// <summary>
		/// Appends one root node and, under every licence, always adds a "Servizi" and a
		/// "Condomini" node, even when a list is empty. Condominiums then hold their own services.
		/// Nodes are appended rather than replaced, so a second call would duplicate the root.
		/// </summary>
		private void CaricaTreeView()
		{
			CDatiLicenzeServizi licenzeServizi = _cliente.licenzeServizi;
			RadTreeNode nodoRadice = new RadTreeNode("Licenze / Servizi");
			treeView.Nodes.Add(nodoRadice);

			foreach (CServizioGestionale licenza in licenzeServizi.licenze_gestionali)
			{
				string scadenzaLicenza = DateTimeExtensions.Formatta(licenza.data_scadenza, FormatoData, false, TestoDataNonDisponibile);
				RadTreeNode nodoLicenza = new RadTreeNode(ComponiDescrizione("Licenza", licenza.codice_servizio, licenza.codice_crm, licenza.nome, scadenzaLicenza));
				nodoRadice.Nodes.Add(nodoLicenza);

				RadTreeNode nodoServizi = new RadTreeNode("Servizi");
				nodoLicenza.Nodes.Add(nodoServizi);
				RadTreeNode nodoCondomini = new RadTreeNode("Condomini");
				nodoLicenza.Nodes.Add(nodoCondomini);

				foreach (CServizioNonCondominiale servizio in licenza.servizi)
				{
					string scadenzaServizio = DateTimeExtensions.Formatta(servizio.data_scadenza, FormatoData, false, TestoDataNonDisponibile);
					nodoServizi.Nodes.Add(new RadTreeNode(ComponiDescrizione("Servizio", servizio.codice_servizio, servizio.codice_crm, servizio.nome, scadenzaServizio)));
				}

				foreach (CCondominio condominio in licenza.condomini)
				{
					RadTreeNode nodoCondominio = new RadTreeNode("Condominio " + condominio.codice_fiscale + " - " + condominio.nome_condominio);
					nodoCondomini.Nodes.Add(nodoCondominio);

					foreach (CServizioCondominio servizioCondominio in condominio.servizi_condomini)
					{
						string scadenzaServizioCondominio = DateTimeExtensions.Formatta(servizioCondominio.data_scadenza, FormatoData, false, TestoDataNonDisponibile);
						nodoCondominio.Nodes.Add(new RadTreeNode(ComponiDescrizione("Servizio", servizioCondominio.codice_servizio, servizioCondominio.codice_crm, servizioCondominio.nome, scadenzaServizioCondominio)));
					}
				}
			}
		}

		/// <summary>
		/// Optional parts are joined with single spaces, and an empty codiceCrm or nome is skipped.
		/// For example, ("Servizio", 7, null, "Backup", "Data non disponibile") gives "Servizio 7
		/// Backup (Scade il Data non disponibile)".
		/// </summary>
		private static string ComponiDescrizione(string prefisso, object codiceServizio, string codiceCrm, string nome, string scadenza)
		{
			string descrizione = prefisso + " " + codiceServizio;
			if (!string.IsNullOrEmpty(codiceCrm))
			{
				descrizione = descrizione + " " + codiceCrm;
			}
			if (!string.IsNullOrEmpty(nome))
			{
				descrizione = descrizione + " " + nome;
			}
			return descrizione + " (Scade il " + scadenza + ")";
		}
	}
}
