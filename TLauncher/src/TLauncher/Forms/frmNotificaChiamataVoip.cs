using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TLauncher.Comunicazioni;
using TLauncher.Configurazione;
using TLauncher.Database;
using TLauncher.varie;

namespace TLauncher.forms
{
	/// <summary>
	/// Notifica di una chiamata VoIP in arrivo: il chiamante, le anagrafiche trovate in ogni gestionale collegato
	/// al centralino e, quando la linea ha l'azione ApriGestionale, un bottone per gestionale che gli passa la
	/// chiamata (come il comando del toast). Si mostra senza bloccare (in basso a destra, sopra le altre finestre)
	/// e si chiude da sola dopo i secondi indicati; NotificaFineChiamata segna la fine della chiamata.
	/// Ce n'è una sola aperta alla volta: CContestoApplicazione.FormNotificaVoip.
	/// </summary>
	public class frmNotificaChiamataVoip : frmNotificaBase
	{
		private const int Larghezza = 380;
		private const int Margine = 12;

		private Label lblTitolo;
		private Label lblChiamante;
		private Label lblAnagrafiche;
		private Label lblStato;
		private FlowLayoutPanel pnlGestionali;
		private Panel pnlSotto;
		private Button cmdChiudi;

		/// <summary>The call shown: caller and contacts per gestionale.</summary>
		public CDatiGestioneChiamataVoip DatiChiamata { get; private set; }

		/// <summary>The line the call came from.</summary>
		public CConfigurazioneClientVoip ConfigurazioneVoip { get; private set; }

		/// <summary>Text of the contacts found (one a line), as shown.</summary>
		public string TestoAnagrafiche => lblAnagrafiche.Text;

		/// <summary>Text of the caller line, as shown.</summary>
		public string TestoChiamante => lblChiamante.Text;

		public bool ChiamataTerminata { get; private set; }

		private DateTime _oraChiamata = DateTime.Now;
		private DateTime _oraFineChiamata;

		/// <summary>The gestionali offered a button to open the call in (empty unless the line's action is ApriGestionale).</summary>
		public IReadOnlyList<CDatiTrovatiPerGestionale> GestionaliApribili => _gestionaliApribili;
		private readonly List<CDatiTrovatiPerGestionale> _gestionaliApribili = new List<CDatiTrovatiPerGestionale>();

		/// <summary>Raised after a gestionale was handed the call (or failed to), with the outcome.</summary>
		public event Action<CDatiTrovatiPerGestionale, CResult<bool>> GestionaleAperto;

		public frmNotificaChiamataVoip()
		{
			InitializeComponent();

			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.StartPosition = FormStartPosition.Manual;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.OnTempoChiusura = secondi => lblStato.Text = TestoStato() + $" - chiusura tra {secondi} s";
			this.FormClosed += (sender, e) =>
			{
				// Only the notice still registered is cleared: a newer one may already have replaced it.
				if (ReferenceEquals(CContestoApplicazione.FormNotificaVoip, this))
				{
					CContestoApplicazione.FormNotificaVoip = null;
				}
			};
			if (App?.Configurazione != null)
			{
				ApplicaStile();
			}
		}

		private void InitializeComponent()
		{
			this.lblTitolo = new Label();
			this.lblChiamante = new Label();
			this.lblAnagrafiche = new Label();
			this.lblStato = new Label();
			this.pnlGestionali = new FlowLayoutPanel();
			this.pnlSotto = new Panel();
			this.cmdChiudi = new Button();
			this.pnlSotto.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblTitolo
			// 
			this.lblTitolo.Dock = DockStyle.Top;
			this.lblTitolo.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
			this.lblTitolo.Name = "lblTitolo";
			this.lblTitolo.Padding = new Padding(Margine, 8, Margine, 0);
			this.lblTitolo.Size = new Size(Larghezza, 32);
			this.lblTitolo.Text = "Chiamata in arrivo";
			// 
			// lblChiamante
			// 
			this.lblChiamante.Dock = DockStyle.Top;
			this.lblChiamante.Font = new Font("Segoe UI", 10F, FontStyle.Regular);
			this.lblChiamante.Name = "lblChiamante";
			this.lblChiamante.Padding = new Padding(Margine, 2, Margine, 0);
			this.lblChiamante.Size = new Size(Larghezza, 26);
			// 
			// lblAnagrafiche
			// 
			this.lblAnagrafiche.AutoSize = false;
			this.lblAnagrafiche.Dock = DockStyle.Top;
			this.lblAnagrafiche.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
			this.lblAnagrafiche.Name = "lblAnagrafiche";
			this.lblAnagrafiche.Padding = new Padding(Margine, 4, Margine, 4);
			this.lblAnagrafiche.Size = new Size(Larghezza, 24);
			// 
			// pnlGestionali
			// 
			this.pnlGestionali.AutoSize = true;
			this.pnlGestionali.Dock = DockStyle.Top;
			this.pnlGestionali.FlowDirection = FlowDirection.TopDown;
			this.pnlGestionali.Name = "pnlGestionali";
			this.pnlGestionali.Padding = new Padding(Margine - 3, 0, Margine, 4);
			this.pnlGestionali.WrapContents = false;
			// 
			// lblStato
			// 
			this.lblStato.Dock = DockStyle.Fill;
			this.lblStato.Font = new Font("Segoe UI", 8.25F, FontStyle.Italic);
			this.lblStato.Name = "lblStato";
			this.lblStato.Padding = new Padding(Margine, 0, 0, 0);
			this.lblStato.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// cmdChiudi
			// 
			this.cmdChiudi.Dock = DockStyle.Right;
			this.cmdChiudi.Name = "cmdChiudi";
			this.cmdChiudi.Size = new Size(90, 28);
			this.cmdChiudi.Text = "Chiudi";
			this.cmdChiudi.Click += (sender, e) => this.Close();
			// 
			// pnlSotto
			// 
			this.pnlSotto.Controls.Add(this.lblStato);
			this.pnlSotto.Controls.Add(this.cmdChiudi);
			this.pnlSotto.Dock = DockStyle.Bottom;
			this.pnlSotto.Name = "pnlSotto";
			this.pnlSotto.Padding = new Padding(0, 4, Margine, 8);
			this.pnlSotto.Size = new Size(Larghezza, 40);
			// 
			// frmNotificaChiamataVoip
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.White;
			this.ClientSize = new Size(Larghezza, 160);
			// Docked controls are laid out from the last added: the top ones are added bottom-up.
			this.Controls.Add(this.pnlGestionali);
			this.Controls.Add(this.lblAnagrafiche);
			this.Controls.Add(this.lblChiamante);
			this.Controls.Add(this.lblTitolo);
			this.Controls.Add(this.pnlSotto);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmNotificaChiamataVoip";
			this.Text = "Chiamata VoIP";
			this.pnlSotto.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Fills the window with the call: the caller (number and the name the switchboard gave), the contacts found
		/// per gestionale and, when the line's action is ApriGestionale, a button for each gestionale with contacts.
		/// </summary>
		public void CaricaDati(CDatiGestioneChiamataVoip pDatiChiamata, CConfigurazioneClientVoip pConfigVoip)
		{
			DatiChiamata = pDatiChiamata ?? new CDatiGestioneChiamataVoip();
			ConfigurazioneVoip = pConfigVoip;
			_oraChiamata = DateTime.Now;

			var chiamante = DatiChiamata.Chiamante;
			string numero = chiamante?.Numero ?? "";
			string nome = chiamante?.Nome ?? "";
			lblChiamante.Text = string.IsNullOrEmpty(nome) || nome == numero ? numero : $"{numero} - {nome}";
			if (pConfigVoip != null)
			{
				this.Text = $"Chiamata VoIP - {pConfigVoip.Descrizione} (interno {pConfigVoip.NumeroInterno})";
			}

			var righe = new List<string>();
			foreach (var datiGestionale in DatiChiamata.DictDatiGestionali.Values)
			{
				foreach (CAnagraficaGeco anagrafica in datiGestionale.Anagrafiche ?? new List<CAnagraficaGeco>())
				{
					righe.Add(anagrafica.GetTestoDaMostrateToast());
				}
			}
			lblAnagrafiche.Text = righe.Count > 0 ? string.Join(Environment.NewLine, righe) : "Nessuna anagrafica trovata per il numero";
			lblAnagrafiche.Height = lblAnagrafiche.Padding.Vertical
			                        + TextRenderer.MeasureText(lblAnagrafiche.Text, lblAnagrafiche.Font,
			                                                   new Size(Larghezza - 2 * Margine, 0), TextFormatFlags.WordBreak).Height;

			CreaBottoniGestionali();
			lblStato.Text = TestoStato();
			AdattaAltezza();
		}

		private void CreaBottoniGestionali()
		{
			pnlGestionali.Controls.Clear();
			_gestionaliApribili.Clear();
			if (ConfigurazioneVoip?.AzioneChiamataInArrivo != EnumAzioneChiamataVoip.ApriGestionale) return;

			foreach (var datiGestionale in DatiChiamata.DictDatiGestionali.Values)
			{
				// As the toast command: a gestionale is handed only a call with contacts to show.
				if (datiGestionale.RispostaPerGestionale == null || (datiGestionale.Anagrafiche?.Count ?? 0) == 0) continue;

				_gestionaliApribili.Add(datiGestionale);
				var dati = datiGestionale;
				var bottone = new Button
				{
					AutoSize = true,
					MinimumSize = new Size(Larghezza - 2 * Margine, 28),
					Text = "Apri in " + GetDescrizioneGestionale(dati.GestionaleID),
					Tag = dati,
				};
				bottone.Click += async (sender, e) =>
				{
					bottone.Enabled = false;
					await ApriGestionale(dati).ConfigureAwait(false);
					try
					{
						if (!bottone.IsDisposed) bottone.UpdateThreadSafe(() => bottone.Enabled = true);
					}
					catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
					{
						// The notice was closed meanwhile.
					}
				};
				pnlGestionali.Controls.Add(bottone);
			}
		}

		private static string GetDescrizioneGestionale(Guid pGestionaleId)
		{
			var gestionale = App?.Configurazione?.ListaConfigurazioniGestionali?.FirstOrDefault(g => g.GestionaleGuid == pGestionaleId);
			return string.IsNullOrEmpty(gestionale?.Descrizione) ? "gestionale" : gestionale.Descrizione;
		}

		/// <summary>
		/// Hands the call to one gestionale: started if it is not running, then the call message on its pipe and its
		/// window brought to the front. The work runs off the window's thread (waiting for a gestionale to start
		/// takes up to two minutes); an error is shown in the window's status line. GestionaleAperto is raised on a
		/// pool thread.
		/// </summary>
		public async Task<CResult<bool>> ApriGestionale(CDatiTrovatiPerGestionale pDatiGestionale)
		{
			CResult<bool> esito;
			try
			{
				var modulo = App?.ModuloComunicazioni;
				esito = modulo == null
					? new CErrorResult<bool>("Modulo comunicazioni non avviato")
					: await Task.Run(() => modulo.InviaMessaggioRicezioneChiamataVoip(pDatiGestionale)).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				esito = CUtility.CreaErroreDaEccezione<bool>(ex, "", GetType().Name);
			}

			if (esito.Failure)
			{
				App?.LogService.LogError($"Apertura del gestionale sulla chiamata VoIP non riuscita: {esito.GetMessage()}");
				if (!IsDisposed) this.UpdateThreadSafe(() => lblStato.Text = esito.GetMessage());
			}
			GestionaleAperto?.Invoke(pDatiGestionale, esito);
			return esito;
		}

		/// <summary>
		/// Shows the notice without blocking its caller, bottom-right of the screen of its owner, and closes it after
		/// pSecondiChiusura seconds (zero or less: it stays until closed).
		/// </summary>
		public new void MostraNotifica(string pTitolo, string pMessaggio = "", int pSecondiChiusura = -1)
		{
			lblTitolo.Text = string.IsNullOrEmpty(pTitolo) ? "Chiamata in arrivo" : pTitolo;
			if (DatiChiamata == null && !string.IsNullOrEmpty(pMessaggio))
			{
				lblAnagrafiche.Text = pMessaggio;
			}
			AdattaAltezza();
			Posiziona();

			Show();
			if (pSecondiChiusura > 0)
			{
				ImpostaChiusuraAutomatica(pSecondiChiusura);
			}
		}

		/// <summary>The call has ended: the notice says so (and stays, so that the gestionale can still be opened).</summary>
		public void NotificaFineChiamata()
		{
			if (IsDisposed) return;
			try
			{
				this.UpdateThreadSafe(() =>
				{
					ChiamataTerminata = true;
					_oraFineChiamata = DateTime.Now;
					lblTitolo.Text = "Chiamata terminata";
					lblStato.Text = TestoStato();
				});
			}
			catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
			{
				// Closed meanwhile (this comes from the phone's thread): nothing left to tell.
			}
		}

		private string TestoStato() =>
			ChiamataTerminata ? $"Chiamata terminata alle {_oraFineChiamata:HH:mm}" : $"In arrivo alle {_oraChiamata:HH:mm}";

		private void AdattaAltezza()
		{
			int altezza = lblTitolo.Height + lblChiamante.Height + lblAnagrafiche.Height + pnlSotto.Height
			              + pnlGestionali.Controls.Cast<Control>().Sum(c => c.Height + c.Margin.Vertical) + pnlGestionali.Padding.Vertical;
			ClientSize = new Size(Larghezza, altezza);
		}

		private void Posiziona()
		{
			Screen schermo = Owner != null && Owner.IsHandleCreated ? Screen.FromControl(Owner) : Screen.PrimaryScreen;
			Rectangle area = schermo?.WorkingArea ?? new Rectangle(0, 0, 1024, 768);
			Location = new Point(area.Right - Width - Margine, area.Bottom - Height - Margine);
		}
	}
}
