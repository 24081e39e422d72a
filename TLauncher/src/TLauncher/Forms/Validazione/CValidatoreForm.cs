/*
 * Collects text-field rules for one frmBase form and checks them, setting or clearing each
 * control's error state through the form. AggiungiControllo pairs an optional length range with a
 * custom function and, when the error provider is enabled, also runs those checks on the control's
 * Validating event. Group rules from AggiungiValidazioneMultiControllo and
 * AggiungiValidazionePersonalizzata run only inside Valida, after all single-control rules. Valida
 * gathers every failure into one message instead of stopping at the first.
 */
using Telerik.WinControls;
using TLauncher.forms;
using TLauncher.varie;

namespace TLauncher.Forms.Validazione
{
    public class CValidatoreForm
    {
        /// <summary>
        /// Holds one control registered through AggiungiControllo, the label that Valida puts in
        /// its error text, and the control's rules.
        /// </summary>
        private class CInfoControllo
        {
            public RadControl Controllo { get; set; }
            public string DescrizionePerUtente { get; set; }
            public string? MessaggioErrore { get; set; }
            /// <summary>
            /// A value of -1 turns the bound off, so a field with both bounds at -1 skips the
            /// length check entirely.
            /// </summary>
            public int LunghezzaMinima { get; set; } = -1;
            public int LunghezzaMassima { get; set; } = -1;
            public Func<string, CResult<bool>> FunzioneValidazione { get; set; }

            /// <summary>
            /// Checks the minimum before the maximum and returns at the first failure: with a
            /// minimum of 3 and a maximum of 10, "ab" fails the minimum, an 11-character text fails
            /// the maximum, and "abcd" succeeds.
            /// </summary>
            public CResult<bool> ValidaLunghezzaMinimaEMassima(string testo)
            {
                if (LunghezzaMinima != -1 && testo.Length < LunghezzaMinima)
                    return new CErrorResult<bool>($"Il campo deve essere lungo almeno {LunghezzaMinima} caratteri");

                if (LunghezzaMassima != -1 && testo.Length > LunghezzaMassima)
                    return new CErrorResult<bool>($"Il campo deve essere lungo al massimo {LunghezzaMassima} caratteri");

                return new CSuccessResult<bool>(true);
            }
        }

        /// <summary>
        /// One rule spanning several controls; the function receives their texts in the same order
        /// as Controlli.
        /// </summary>
        private class CInfoValidazioneMultiControllo
        {
            public List<RadControl> Controlli { get; set; }
            public Func<List<string>, CResult<bool>> FunzioneValidazione { get; set; }
        }

        private List<CInfoControllo> _controlliDaValidare = new List<CInfoControllo>();
        private frmBase _form;
        private bool _abilitaErrorProvider = true;
        /// <summary>
        /// Group rules run in the order they were added, after every single-control rule.
        /// </summary>
        private List<CInfoValidazioneMultiControllo> _validazioniMultiControllo = new List<CInfoValidazioneMultiControllo>();

        /// <summary>
        /// Empties both rule lists, so a later Valida call checks nothing until rules are added
        /// again.
        /// </summary>
        public void Reset()
        {
            _controlliDaValidare.Clear();
            _validazioniMultiControllo.Clear();
        }

        public CValidatoreForm(frmBase pForm, bool pAbilitaErrorProvider = true)
        {
            _form = pForm;
            _abilitaErrorProvider = pAbilitaErrorProvider;
        }

        /// <summary>
        /// Lengths default to -1, meaning no bound; the custom function is consulted only after the
        /// length check passes.
        /// </summary>
        public void AggiungiControllo(RadControl pControllo, string pDescrizionePerUtente, Func<string, CResult<bool>> pFunzioneValidazione, int pLunghezzaMinima = -1, int pLunghezzaMassima = -1)
        {
            var infoControllo = new CInfoControllo
            {
                Controllo = pControllo,
                DescrizionePerUtente = pDescrizionePerUtente,
                FunzioneValidazione = pFunzioneValidazione,
                LunghezzaMinima = pLunghezzaMinima,
                LunghezzaMassima = pLunghezzaMassima
            };

            _controlliDaValidare.Add(infoControllo);

            // Aggiungi l'handler per la validazione solo se error provider è abilitato
            if (_abilitaErrorProvider)
            {
                // Gives immediate feedback when the control validates, in the same order as
                // Valida: length first, then the custom function, stopping at the first failure
                // and clearing the error state only when both pass.
                pControllo.Validating += (s, e) =>
                {
                    var result = infoControllo.ValidaLunghezzaMinimaEMassima(pControllo.Text);
                    if (!result.Success)
                    {
                        _form.SetStatoErroreControllo(pControllo, result.GetMessage());
                        return;
                    }

                    result = pFunzioneValidazione(pControllo.Text);
                    if (!result.Success)
                    {
                        _form.SetStatoErroreControllo(pControllo, result.GetMessage());
                        return;
                    }

                    _form.ResetStatoErroreControllo(pControllo);
                };
            }
        }

        /// <summary>
        /// Returns success only when every rule passes; otherwise one error whose message joins
        /// each failure's text with newlines, so two bad fields give two "Il campo ... non è
        /// valido" blocks.
        /// </summary>
        public CResult<bool> Valida()
        {
            List<string> errori = new List<string>();

            try
            {
                // Validazione dei controlli singoli esistente
                foreach (var info in _controlliDaValidare)
                {
                    var testo = info.Controllo.Text;
                    var result = info.ValidaLunghezzaMinimaEMassima(testo);
                    if (!result.Success)
                    {
                        _form.SetStatoErroreControllo(info.Controllo, result.GetMessage());
                        errori.Add($"Il campo {info.DescrizionePerUtente} non è valido:\n" + result.GetMessage());
                        // Skipping ahead keeps a length failure from also running the custom
                        // function, so each field adds at most one message while the loop still
                        // checks the remaining fields.
                        continue;
                    }

                    result = info.FunzioneValidazione(testo);
                    if (!result.Success)
                    {
                        _form.SetStatoErroreControllo(info.Controllo, result.GetMessage());
                        errori.Add($"Il campo {info.DescrizionePerUtente} non è valido:\n" + result.GetMessage());
                        continue;
                    }

                    _form.ResetStatoErroreControllo(info.Controllo);
                }

                // Nuova validazione multi-controllo
                foreach (var infoValidazione in _validazioniMultiControllo)
                {
                    // Reads each control's current Text at validation time, not when the rule was
                    // added.
                    List<string> valori = infoValidazione.Controlli.Select(c => c.Text).ToList();
                    var result = infoValidazione.FunzioneValidazione(valori);

                    if (!result.Success)
                    {
                        // Mostra l'errore su tutti i controlli coinvolti
                        foreach (var controllo in infoValidazione.Controlli)
                            _form.SetStatoErroreControllo(controllo, result.GetMessage());

                        // Group failures carry no field label because the rule can span several
                        // controls; the same message was set on each of them.
                        errori.Add($"Errore di validazione:\n" + result.GetMessage());
                    }
                    else
                    {
                        foreach (var controllo in infoValidazione.Controlli)
                            _form.ResetStatoErroreControllo(controllo);
                    }
                }

                if (errori.Count > 0)
                    return new CErrorResult<bool>(string.Join("\n", errori));

                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                // An exception thrown by a rule function or by the form's error-state methods ends
                // validation and comes back as an error holding the form name and the full
                // exception text.
                return new CErrorResult<bool>(
                    $"Errore imprevisto durante validazione form {_form.Name}\n\nDettaglioErrore:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Keeps the given list reference, so controls later added to or removed from that list
        /// change what Valida reads.
        /// </summary>
        public void AggiungiValidazioneMultiControllo(List<RadControl> controlli, Func<List<string>, varie.CResult<bool>> funzioneValidazione)
        {
            _validazioniMultiControllo.Add(new CInfoValidazioneMultiControllo
            {
                Controlli = controlli,
                FunzioneValidazione = funzioneValidazione
            });
        }

        /// <summary>
        /// Wraps a parameterless check as a group rule with no controls: it is handed an empty
        /// list, and on failure no control is marked, only its message is added to Valida's result.
        /// </summary>
        public void AggiungiValidazionePersonalizzata(Func<varie.CResult<bool>> funzioneValidazione, string descrizione)
        {
            var controlli = new List<RadControl>();

            _validazioniMultiControllo.Add(new CInfoValidazioneMultiControllo
            {
                Controlli = controlli,
                FunzioneValidazione = (List<string> valori) => funzioneValidazione()
            });
        }
    }
}
