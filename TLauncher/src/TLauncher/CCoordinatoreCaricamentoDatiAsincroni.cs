/*
 * Raises CaricamentoCompletato once, two seconds after both the gestionali load and the licenze
 * load have been signalled, in either order. Each setter completes its own TaskCompletionSource
 * and then starts a check that awaits both.
 */
using System;
using System.Threading.Tasks;

namespace TLauncher
{
	public class CCoordinatoreCaricamentoDatiAsincroni
	{
		private bool _eventoCompletatoSparato;
		private readonly TaskCompletionSource _gestionaliLoaded = new();
		private readonly TaskCompletionSource _licenzeLoaded = new();
		public event EventHandler CaricamentoCompletato;

		public void SetGestionaliLoaded()
		{
			// TrySetResult ignores repeat calls, so signalling the same load twice never throws.
			_gestionaliLoaded.TrySetResult();
			CheckCompletamento();
		}

		public void SetLicenzeLoaded()
		{
			_licenzeLoaded.TrySetResult();
			CheckCompletamento();
		}

		private async void CheckCompletamento()
		{
			await WaitAllAsync();


			if (!_eventoCompletatoSparato)
			{
				// The flag is set before the delay, so a second check that also finds both loads
				// done skips the event.
				_eventoCompletatoSparato = true;
				await Task.Delay(2000);
				CaricamentoCompletato?.Invoke(this, EventArgs.Empty);
			}
		}

		private Task WaitAllAsync()
		{
			// Questo metodo si completa quando tutti i task sono completati.
			return Task.WhenAll(
				_gestionaliLoaded.Task,
				_licenzeLoaded.Task
			);
		}
	}
}
