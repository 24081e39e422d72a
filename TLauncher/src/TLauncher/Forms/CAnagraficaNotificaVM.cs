/*
 * A view model for one registry contact to be notified. It carries a VoIP number and name,
 * personal and company names, client and management-system names, and the linked condominiums. It
 * exposes two computed display texts: a full name that prefers the company name, and a
 * newline-separated list of condominiums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Schema;
using Telerik.WinControls.UI;

namespace TLauncher.forms
{
    public class CAnagraficaNotificaVM
    {
        public string NumeroVoip { get; set; }
        public string NomeVoip { get; set; }

        public int id { get; set; }
        public string nome { get; set; }
        public string cognome { get; set; }
        public string ragione_sociale { get; set; }
        public string NomeCliente { get; set; }
        public string NomeGestionale { get; set; }
        public string TestoCondomini
        {
            get
            {
                // Joins the string form of each condominium with newlines. The list starts empty,
                // so a record with no condominiums gives an empty string.
                return $"{string.Join("\n", condomini)}";
            }
        }
        public Guid idGestionale { get; set; }
        public string NomeCompleto
        {
            get
            {
                // A whitespace-only company name counts as absent. Nome A and cognome B then give
                // "A B".
                if (!string.IsNullOrWhiteSpace(ragione_sociale))
                {
                    return ragione_sociale;
                }
                else
                {
                    return $"{nome} {cognome}";
                }
            }
        }
        public List<TLauncher.Database.CCondominioGeco> condomini { get; set; } = new List<TLauncher.Database.CCondominioGeco>();
    }
}
