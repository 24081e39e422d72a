using System;
using TLauncher.Configurazione;
using TLauncher.Forms.Varie;
using TLauncher.varie.tipiSoftware;
using System.Windows.Forms;

namespace TLauncher
{
    /// <summary>
    /// Classe ausiliaria per gestire la vista e i dati della configurazione di Database.
    /// </summary>
    public class CConfiguraDbVModel : CViewModelBase
    {
        #region Metodi e Attributi Privati
        #region Attributi Privati
        private string _utente;
        private string _password;
        private string _verificaPassword;
        private string _nomeDatabase;
        private string _nomeServizio;
        private bool _posizioneRemota;

        private CConfigurazioneGestionale _gestionale;

        // Indirizzo server è disabilitato/abilitato in modo intelligente
        // con _posizioneLocale(Remota) solo dagli "attributi e metodi" CON underscore
        // NON dalle property
        private string _indirizzoServer = "localhost";
        /// <summary>
        /// 5432 is the default here, and the same value is used by both default-filling paths
        /// below.
        /// </summary>
        private int _porta = 5432;
        private bool _posizioneLocale = true;

        // ---------------------------------
        // di stato vista
        private bool _isIndirizzoServerEnabled;
        private bool _isTestConnessioneEnabled;
        #endregion Attributi Privati

        #region Properties Private
        /// <summary>
        /// The application context is fetched through GetInstance on every access rather than being
        /// cached here.
        /// </summary>
        static private CContestoApplicazione App { get { return CContestoApplicazione.GetInstance(); } }
        #endregion Properties Private

        #endregion Metodi e Attributi Privati

        #region Metodi e Attributi Pubblici

        #region Properties Pubbliche
        /// <summary>
        /// Property Gestionale
        /// </summary>
        public CConfigurazioneGestionale Gestionale
        {
            get { return _gestionale; }
            set
            {
                Set(ref _gestionale, value, nameof(Gestionale));
            }
        }
        /// <summary>
        /// Property Utente
        /// </summary>
        public string Utente
        {
            get { return _utente; }
            set
            {
                Set(ref _utente, value, nameof(Utente));
            }
        }

        /// <summary>
        /// Property PassWord
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                Set(ref _password, value, nameof(Password));
            }
        }

        /// <summary>
        /// Property Verifica Password
        /// </summary>
        public string VerificaPassword
        {
            get { return _verificaPassword; }
            set
            {
                Set(ref _verificaPassword, value, nameof(VerificaPassword));
            }
        }

        /// <summary>
        /// Property Nome Database
        /// </summary>
        public string NomeDatabase
        {
            get { return _nomeDatabase; }
            set
            {
                Set(ref _nomeDatabase, value, nameof(NomeDatabase));
            }
        }

        /// <summary>
        /// Property Nome Servizio
        /// </summary>
        public string NomeServizio
        {
            get { return _nomeServizio; }
            set
            {
                Set(ref _nomeServizio, value, nameof(NomeServizio));
            }
        }

        /// <summary>
        /// Property Indirizzo Server
        /// </summary>
        public string IndirizzoServer
        {
            get { return _indirizzoServer; }

            set
            {
                Set(ref _indirizzoServer, value, nameof(IndirizzoServer));
            }
        }

        /// <summary>
        /// Property Porta
        /// </summary>
        public int Porta
        {
            get { return _porta; }

            set
            {
                Set(ref _porta, value, nameof(Porta));
            }
        }
        /// <summary>
        /// Property PosizioneLocale
        /// </summary>
        public bool PosizioneLocale
        {
            get
            {
                return _posizioneLocale;
            }

            set
            {
                // The address, the opposite flag and the enabled state are updated only when the
                // value actually changes. Assigning the value it already holds has no side
                // effects.
                if (Set(ref _posizioneLocale, value, nameof(PosizioneLocale)))
                {
                    // The linked fields are written through Set on the backing fields, not the
                    // public properties, so the two setters do not call each other back and forth.
                    // Switching to local forces the address to "localhost"; switching to remote
                    // keeps whatever address is already there.
                    Set(ref _indirizzoServer, value ? "localhost" : _indirizzoServer, nameof(IndirizzoServer));
                    Set(ref _posizioneRemota, !value, nameof(PosizioneRemota));

                    // IndirizzoServer ha bisogno di essere abilitato non traite PosizioneLocale(Remota)
                    // quindi gestito a parte con il suo attributo
                    IsIndirizzoServerEnabled = !value;
                }
            }
        }


        /// <summary>
        /// Property PosizioneRemota
        /// </summary>
        public bool PosizioneRemota
        {
            get
            {
                return _posizioneRemota;
            }

            set
            {
                if (Set(ref _posizioneRemota, value, nameof(PosizioneRemota)))
                {
                    // This mirrors the PosizioneLocale setter: remote keeps the current address,
                    // and local resets it to "localhost". The opposite flag is written through its
                    // field so this setter is not re-entered.
                    Set(ref _indirizzoServer, value ? _indirizzoServer : "localhost", nameof(IndirizzoServer));
                    Set(ref _posizioneLocale, !value, nameof(PosizioneLocale));

                    // IndirizzoServer ha bisogno di essere abilitato non traite PosizioneLocale(Remota)
                    // quindi gestito a parte con il suo attributo
                    IsIndirizzoServerEnabled = value;
                }
            }
        }


        /// <summary>
        /// Property che aggiorna la IsEnabled per il UI di IndirizzoServer 
        /// </summary>
        public bool IsIndirizzoServerEnabled
        {
            get
            {
                return _isIndirizzoServerEnabled;
            }

            set
            {
                Set(ref _isIndirizzoServerEnabled, value, nameof(IsIndirizzoServerEnabled));
            }
        }
        /// <summary>
        /// Property IsTestConnessioneEnabled
        /// </summary>
        public bool IsTestConnessioneEnabled
        {
            get { return _isTestConnessioneEnabled; }

            set
            {
                Set(ref _isTestConnessioneEnabled, value, nameof(IsTestConnessioneEnabled));
            }
        }

        #endregion Properties Pubbliche

        /// <summary>
        /// Costruttore
        /// </summary>
        public CConfiguraDbVModel()
        {

        }

        /// <summary>
        /// Propone un nome di db da usare in base al brand del distributore
        /// </summary>
        public static string OttieniNomePropostoDB()
        {
            // "giac" is the default name, and the Gartevia brand replaces it below.
            string nuovoDb = "giac";
            if (App.Configurazione.TemaDistributore.Brand == EnumBrandSoftware.Gartevia)
            {
                nuovoDb = "quicondominio";
            }

            if (App.Configurazione.ListaConfigurazioniGestionali.Count > 0)
            {
                foreach (var conf in App.Configurazione.ListaConfigurazioniGestionali)
                {
                    // Entries without ParametriDB are skipped. The name match ignores case, so an
                    // existing "GIAC" also blocks "giac".
                    if (conf.ParametriDB != null && conf.ParametriDB.Database.Equals(nuovoDb, StringComparison.OrdinalIgnoreCase))
                    {
                        // If the proposed name is already used by another configuration, the
                        // result is an empty string, meaning no name is proposed.
                        nuovoDb = "";
                        break;
                    }
                }
            }

            return nuovoDb;
        }

        #region Metodi
        /// <summary>
        /// Inizializza e calcola i valori usando i parametri gestionale
        /// </summary>
        public void InizializzaDaGestionale(CConfigurazioneGestionale pGestionale)
        {
            _gestionale = pGestionale;

            // A null ParametriDB means nothing is stored yet, so defaults are filled in and the
            // stored-values path is skipped.
            if (_gestionale.ParametriDB == null)
            {
                var nuovoDb = OttieniNomePropostoDB();

                Utente = "postgres";
                Password = "<DEFAULT_DB_PASSWORD>";
                // The confirmation is copied from the password so the two fields start out equal.
                VerificaPassword = Password;
                NomeDatabase = nuovoDb;
                IndirizzoServer = "localhost";
                Porta = 5432;

                // On a freshly built model the local flag is already true, so this assignment
                // fires no side effects, in line with the setter's change-only rule.
                PosizioneLocale = true;

                return;
            }

            Utente = _gestionale.ParametriDB.User;
            Password = _gestionale.ParametriDB.Password;
            VerificaPassword = _gestionale.ParametriDB.Password;
            NomeDatabase = _gestionale.ParametriDB.Database;

            IndirizzoServer = _gestionale.ParametriDB.Server;
            // int.Parse throws if the stored port is empty, non-numeric or outside the int range.
            Porta = int.Parse(_gestionale.ParametriDB.Port);

            PosizioneLocale = string.Equals(IndirizzoServer, "localhost", StringComparison.OrdinalIgnoreCase);
            // If PosizioneLocale already held the computed value, its setter did nothing. This
            // line still keeps the remote flag the opposite of the local flag. When the local flag
            // did change, this Set is a no-op.
            PosizioneRemota = !PosizioneLocale;
        }

        /// <summary>
        /// Inizializza il db del log voip
        /// </summary>
        public void InizializzaDbLogVoip()
        {
            // Defaults are applied only when the VoIP log is not configured. Otherwise the current
            // field values are left untouched.
            if (!CConfigurazione.IsVoipLogConfigurato)
            {
                Utente = "postgres";
                Password = "<DEFAULT_DB_PASSWORD>";
                VerificaPassword = Password;
                NomeDatabase = "voiplog";
                IndirizzoServer = "localhost";
                Porta = 5432;
                PosizioneLocale = true;
            }
        }

        #endregion Metodi


        #endregion Metodi e Attributi Pubblici
    }
}
