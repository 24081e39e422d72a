using GalaSoft.MvvmLight;
using ResponseSystem.Model.Extras;
using System;
using System.Windows.Media;

namespace ResponseSystem.Model.Data {
	/// <summary>
	/// The view model for Multiple Choice results
	/// </summary>
	public class MultipleChoiceResult : IResult {
		#region GUI

		private MultiChoiceBarState _answerState = MultiChoiceBarState.NotShowingCorrectAnswer;

		/// <summary>
		/// Gets or sets the answer state (bar color state)
		/// </summary>
		public MultiChoiceBarState AnswerState {
			get {
				return _answerState;
			}
			set {
				_answerState = value;
			}
		}

		private String _label = values.Blank;
		private String _oLabel = values.Blank;

		/// <summary>
		/// Gets or sets the API label of the response
		/// </summary>
		public String APILabel {
			get {
				return _label.ToUpper();
			}
			set {
				_label = value;
			}
		}

		/// <summary>
		/// Gets or sets the question option label
		/// </summary>
		public String OptionLabel {
			get {
				return _oLabel.ToUpper();
			}
			set {
				_oLabel = value;
			}
		}

		private int _votes;

		/// <summary>
		/// Gets or sets the number of votes a response got
		/// </summary>
		public int Votes {
			get {
				return _votes;
			}
			set {
				_votes = value;
			}
		}

		/// <summary>
		/// Gets the responses bar color
		/// </summary>
		public Brush BarColor {
			get {
				switch (_answerState) {
					case MultiChoiceBarState.CorrectAnswer:
						var greenBrush = new SolidColorBrush();
						greenBrush.Color = (Color)ColorConverter.ConvertFromString(values.BarGreen);
						return greenBrush;
					case MultiChoiceBarState.WrongAnswer:
						var redBrush = new SolidColorBrush();
						redBrush.Color = (Color)ColorConverter.ConvertFromString(values.BarRed);
						return redBrush;
					case MultiChoiceBarState.NotShowingCorrectAnswer:
					default:
						var lightBlue = new SolidColorBrush();
						lightBlue.Color = (Color)ColorConverter.ConvertFromString(values.BarBlue);
						return lightBlue;
				}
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

		private object _value;

		/// <summary>
		/// Gets the response value
		/// </summary>
		public object Value {
			get {
				return _value;
			}
			set {
				_value = value;
			}
		}

		private bool _iscorrect;

		/// <summary>
		/// Gets whether or not the answer was correct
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
