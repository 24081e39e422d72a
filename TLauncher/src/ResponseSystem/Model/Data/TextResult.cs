using ResponseSystem.Model.Extras;
using System;
using System.Windows;

namespace ResponseSystem.Model.Data {
	/// <summary>
	/// The view model for Text results.
	/// </summary>
	public class TextResult : IResult {
		#region Names

		/// <summary>
		/// Controls the name that responders get
		/// </summary>
		public Visibility AnonymousNameVisibility {
			get {
				return new ViewModel.ViewModelLocator().Main.AnonymousNameVisibility;
			}
		}

		private String _name = String.Empty;

		/// <summary>
		/// Gets the Anonymous name for a responder
		/// </summary>
		public String Name {
			get {
				return _name + values.Colon;
			}
			set {
				_name = value;
			}
		}

		/// <summary>
		/// Gets the name for a responder
		/// </summary>
		public string RawName {
			get {
				return _name;
			}
		}

		#endregion Names

		#region Parsing

		private int _id;
		private String _value = String.Empty;

		/// <summary>
		/// Gets the ID of the message
		/// </summary>
		public int ID {
			get {
				return _id;
			}
			set {
				_id = value;
			}
		}

		/// <summary>
		/// Gets the Value of the message (response)
		/// </summary>
		public Object Value {
			get {
				return _value;
			}
			set {
				_value = value.ToString();
			}
		}

		private int _pid;

		/// <summary>
		/// Gets the ParticipantID of the person who responded
		/// </summary>
		public int ParticipantID {
			get {
				return _pid;
			}
			set {
				_pid = value;
			}
		}

		private bool _iscorrect;

		/// <summary>
		/// Gets whether or not the response was correct
		/// </summary>
		public bool IsCorrectAnswer {
			get {
				return _iscorrect;
			}
			set {
				_iscorrect = value;
			}
		}

		#endregion Parsing
	}
}
