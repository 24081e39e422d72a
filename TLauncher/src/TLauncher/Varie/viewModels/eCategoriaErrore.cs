/*
 * Error categories. Licenza is zero, so an unset category reads as Licenza.
 */
namespace TLauncher.varie.viewModels
{
	public enum eCategoriaErrore
	{
		Licenza =0,
		Database =1,
		Aggiornamento =2,
		Altro =3,
	}
}
