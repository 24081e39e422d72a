/*
 * Modal dialog base for notifications that can close themselves after a number of seconds.
 * MostraNotifica sets the countdown and title and starts a one-second timer before showing the
 * window. Each tick lowers the count, reports the seconds left through OnTempoChiusura, and closes
 * the window when the count reaches zero.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using TLauncher.varie;

namespace TLauncher.forms
{
	/// <summary>
	/// Form base per le notifiche.
	/// </summary>
	public class frmNotificaBase : frmBase
	{
		private System.Windows.Forms.Timer? _timerChiusura;
		public Action<int>? OnTempoChiusura { get; set; }
		public int TempoChiusura { get { return _tempoChiusura; } set { _tempoChiusura = value; } }
		private int _tempoChiusura = -1;
		private const int WM_EXITSIZEMOVE = 0x0232;

		public frmNotificaBase()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			InitializeComponent();
			this.StartPosition = FormStartPosition.CenterParent;
		}

		protected override void OnFormPronta()
		{
			base.OnFormPronta();
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
		}

		private void ConfiguraEAvviaTimer()
		{
			// A countdown of zero or less means the window does not close by itself.
			if(_tempoChiusura <= 0) return;
			// A running timer is stopped before a new one replaces it, so restarting never leaves
			// two countdowns.
			if(_timerChiusura != null)
			{
				_timerChiusura.Stop();
			}
			_timerChiusura = new System.Windows.Forms.Timer();
			_timerChiusura.Interval = 1000;
			_timerChiusura.Tick += TimerChiusura_Tick;
			_timerChiusura.Start();
		}

		private void TimerChiusura_Tick(object? sender, EventArgs e)
		{
			// With 3 seconds, the first two ticks report 2 and 1, and the third tick closes the
			// window.
			_tempoChiusura--;
			if(_tempoChiusura > 0)
			{
				OnTempoChiusura?.Invoke(_tempoChiusura);
			}
			else
			{
				_timerChiusura!.Stop();
				Close();
			}
		}
		private void Inizializzazione(string pTitolo, string pMessaggio)
		{
			this.Text = pTitolo;

			ConfiguraEAvviaTimer();
		}

		public void ImpostaChiusuraAutomatica(int tempo)
		{
			TempoChiusura = tempo;
			ConfiguraEAvviaTimer();
		}

		public void MostraNotifica(string pTitolo, string pMessaggio = "", int pSecondiChiusura = -1)
		{
			_tempoChiusura = pSecondiChiusura;
			Inizializzazione(pTitolo, pMessaggio);
			// The timer starts before ShowDialog because ShowDialog blocks until the window
			// closes.
			ShowDialog();
		}

		protected override void OnVisualizzazione()
		{
			base.OnVisualizzazione();
		}

		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)_errorProvider).BeginInit();
			((System.ComponentModel.ISupportInitialize)this).BeginInit();
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(568, 209);
			this.Name = "frmNotificaBase";
			((System.ComponentModel.ISupportInitialize)_errorProvider).EndInit();
			((System.ComponentModel.ISupportInitialize)this).EndInit();
			this.ResumeLayout(false);
		}
	}
}
