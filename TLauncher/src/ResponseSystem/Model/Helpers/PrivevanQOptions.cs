using log4net;
using ResponseSystem.Model.Helpers;
using System;
using System.Linq;

namespace ResponseSystem.Model.Helpers {
	/// <summary>
	/// Stores some Q-Launcher options and helpful things like the properly encrypted password
	/// </summary>
	public class PrivevanQOptions {

		#region Constants

		/// <summary>
		/// The element name for the last used message ID
		/// </summary>
		public static readonly string LastMessageIDElement = values.LastMessageIDElement;

		#endregion Constants

		#region Variables

		private static readonly ILog log = LogManager.GetLogger(typeof(PrivevanQOptions));

		private static readonly Lazy<PrivevanQOptions> _instance = new Lazy<PrivevanQOptions>(
			() => new PrivevanQOptions());

		private string _password;
		private string _proxypassword;
		private int _lastMsg = -1;
		private Preferences _preferences;
		private string _username;
		private bool _SaveCredentials;
		private string _proxyUsername;
		private bool _SaveProxyCredentials;

		#endregion Variables

		private PrivevanQOptions() {
		}

		#region Instance

		/// <summary>
		/// The singleton accessor
		/// </summary>
		public static PrivevanQOptions Instance {
			get {
				return _instance.Value;
			}
		}

		#endregion Instance

		#region Properties

		/// <summary>
		/// Gets or sets the stored QServer Username
		/// </summary>
		public string Username {
			get {
				return _username;
			}
			set {
				_username = value;
			}
		}

		/// <summary>
		/// Gets or sets the password and encrypts it for caching.
		/// Gets the encrypted password
		/// </summary>
		public string Password {
			get {
				return _password;
			}
			set {
				_password = AES.Encrypt(value);
			}
		}

		/// <summary>
		/// Gets or sets whether or not the QServer Username and Password should be stored
		/// </summary>
		public bool SaveCredentials {
			get {
				return _SaveCredentials;
			}
			set {
				_SaveCredentials = value;
			}
		}

		/// <summary>
		/// Gets or sets the proxy server username
		/// </summary>
		public string ProxyUsername {
			get {
				return _proxyUsername;
			}
			set {
				_proxyUsername = value;
			}
		}

		/// <summary>
		/// Gets or sets the proxy server password and encrypts it for caching.
		/// Gets the encrypted proxy server password.
		/// </summary>
		public string ProxyPassword {
			get {
				return _proxypassword;
			}
			set {
				_proxypassword = AES.Encrypt(value);
			}
		}

		/// <summary>
		/// Gets or sets whether or not the proxy server username and password should be cached.
		/// </summary>
		public bool SaveProxyCredentials {
			get {
				return _SaveProxyCredentials;
			}
			set {
				_SaveProxyCredentials = value;
			}
		}

		/// <summary>
		/// Gets or sets the last message id for creating message ids
		/// </summary>
		public int LastMessageID {
			get {
				return _lastMsg;
			}
			set {
				_lastMsg = value;
			}
		}

		#endregion Properties

		#region Functions

		/// <summary>
		/// Loads the Question Preferences from the server
		/// </summary>
		/// <param name="dataService">The data service to query the server</param>
		public void LoadPreferences(IDataService dataService) {
			_preferences = dataService.GetPreferences(XMLHelper.Dummy());
		}

		#endregion Functions

		/// <summary>
		/// The general preferences.
		/// Null if not loaded from a server
		/// </summary>
		public Preferences Preferences {
			get {
				if (_preferences != null)
					return _preferences;
				else
					log.Fatal(Model.values.OptionsFailed);
				return _preferences;
			}
		}
	}
}
