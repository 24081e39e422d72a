using GalaSoft.MvvmLight;
using ResponseSystem.Model.Helpers;
using System;
using System.Windows.Media;

namespace ResponseSystem.Model.Data {
	/// <summary>
	/// Contains partially parsed participant information
	/// </summary>
	public class Participant : ObservableObject {

		private Double? _FastestTime = null;
		private Double? _TScore = null;
		private RankIconType _ScorePosition = RankIconType.None;
		private int? _TotalTime;

		/// <summary>
		/// Gets or sets the participant's ID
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
		/// Gets or sets the Participant's name
		/// </summary>
		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		/// <summary>
		/// Gets or sets the participant's status
		/// </summary>
		public ParticipantStatus Status {
			get {
				return _status;
			}
			set {
				_status = value;
			}
		}

		/// <summary>
		/// Gets or sets whether or not the user is muted
		/// </summary>
		public Boolean Muted {
			get {
				return _muted;
			}
			set {
				_muted = value;
			}
		}

		private string _name;
		private int _id;
		private ParticipantStatus _status;
		private Boolean _muted;

		/// <summary>
		/// Gets the fastest time in seconds to a question
		/// </summary>
		public double? Fastest_Time {
			get {
				return _FastestTime;
			}
			set {
				_FastestTime = value;
				RaisePropertyChanged(nameof(Fastest_Time));
			}
		}

		/// <summary>
		/// Gets the total score
		/// </summary>
		public double? Total_Score {
			get {
				return _TScore;
			}
			set {
				_TScore = value;
				RaisePropertyChanged(nameof(Total_Score));
			}
		}

		/// <summary>
		/// Gets or sets the rank icon of the user
		/// </summary>
		public RankIconType ScorePosition {
			get {
				return _ScorePosition;
			}
			set {
				_ScorePosition = value;
				RaisePropertyChanged(nameof(ScorePosition));
			}
		}

		/// <summary>
		/// Gets or sets the amount of time spent responding to questions
		/// </summary>
		public int? TotalResponseTime {
			get {
				return _TotalTime;
			}
			set {
				_TotalTime = value;
				RaisePropertyChanged(nameof(TotalResponseTime));
			}
		}

		/// <summary>
		/// Gets a brush for the active color of the user
		/// </summary>
		public Brush Active {
			get {
				switch (Status) {
					case ParticipantStatus.All_Answered:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.DodgerBlue);
					case ParticipantStatus.Progress:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.MediumSeaGreen);
					case ParticipantStatus.Sleep:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.InactiveBorderSleep);
					case ParticipantStatus.Muted:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.InactiveBorderMuted);
					default:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.InactiveBorderDisconnected);
				}
			}
		}

		/// <summary>
		/// Gets an inactive forground color for the user
		/// </summary>
		public Brush InactiveForeground {
			get {
				if (Status == ParticipantStatus.Sleep)
					return (SolidColorBrush)new BrushConverter().ConvertFrom(values.DarkGray);
				else
					return (SolidColorBrush)new BrushConverter().ConvertFrom(values.InactiveFore);
			}
		}

		/// <summary>
		/// Gets an inactive border color for the user
		/// </summary>
		public Brush InactiveBorderColor {
			get {
				switch (Status) {
					case ParticipantStatus.All_Answered:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.DodgerBlue);
					case ParticipantStatus.Progress:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.MediumSeaGreen);
					case ParticipantStatus.Sleep:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.DarkGray);
					case ParticipantStatus.Muted:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.InactiveBorderMuted);
					default:
						return (SolidColorBrush)new BrushConverter().ConvertFrom(values.InactiveBorderDisconnected);
				}
			}
		}

		/// <summary>
		/// Gets the stroke dash type for the border of the user
		/// </summary>
		public DoubleCollection StrokeDash {
			get {
				var s = new DoubleCollection();
				if (Status == ParticipantStatus.Sleep)
					s.Add(2);
				else {
					s.Add(1);
					s.Add(0);
				}
				return s;
			}
		}
	}
}
