/*
 * Privacy payload for one condominium, found by its tax code, with the main data controller and a
 * list of further appointees.
 */
using System.Collections.Generic;

namespace TLauncher.API.moduli.crm.richieste;

public class CInviaDatiPrivacyRequest_Gartevia
{
	public string codice_fiscale_condominio { get; set; }

	public CResponsabile responsabile_trattamento { get; set; }

	public List<CAltroResponsabile> altri_incaricati { get; set; }
}
