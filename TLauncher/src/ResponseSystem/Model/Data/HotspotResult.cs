using ResponseSystem.Model.Extras;
using System;

namespace ResponseSystem.Model.Data {
	/// <summary>
	/// Contains information ont he response to a hotspot question
	/// </summary>
	public class HotspotResult : IResult {
		#region GUI

		private float _xValue = 0;

		/// <summary>
		/// Gets or sets the X Position on the question image clicked
		/// </summary>
		public float XValue {
			get {
				return _xValue;
			}
			set {
				_xValue = value;
			}
		}

		private float _yValue = 0;

		/// <summary>
		/// Gets or sets the Position on the question image clicked
		/// </summary>
		public float YValue {
			get {
				return _yValue;
			}
			set {
				_yValue = value;
			}
		}

		private String _match = values.Blank;

		/// <summary>
		/// Gets or sets the match number of the response
		/// </summary>
		public String Match {
			get {
				return _match;
			}
			set {
				_match = value;
			}
		}

		#endregion GUI

		#region Parsing

		private int _id;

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

		private object _value;

		/// <summary>
		/// Gets the value of the response
		/// </summary>
		public object Value {
			get {
				return _value;
			}
			set {
				_value = value;
			}
		}

		private int _pid;

		/// <summary>
		/// Gets the participant ID of the person who responded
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
		/// Gets or sets whether or not the repsonse was correct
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
