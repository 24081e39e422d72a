using ResponseSystem.Model.Data;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
namespace ResponseSystem.Model.Helpers {
	/// <summary>
	/// Defines question preferences from the server
	/// </summary>
	public class Preferences {
		#region Enums

		/// <summary>
		/// Determines the method of freeform question name obscurement
		/// </summary>
		public enum TextResultsViewMode {
			ShowName = 1,
			HideName = 0
		}

		/// <summary>
		/// Determines ordering of conflicting 2 choice question subtypes.
		/// </summary>
		public enum TwoChoicesSubtypeOrder {
			MCABFirst,
			TFFirst,
			YNFirst
		}

		/// <summary>
		/// Determines ordering of conflicting Freeform Text subtypes.
		/// Returns Text if not specified
		/// </summary>
		public enum TxtSubtypeOrder {
			TxtFirst,
			NumFirst
		}

		/// <summary>
		/// Determines ordering of conflicting MultipleChoice Short/Short subtypes.
		/// Returns SHS if not specified
		/// </summary>
		public enum SSSubtypeOrder {
			SSFirst,
			MSFirst
		}

		#endregion Enums

		private IDataService _dataservice;
		
		private bool? _ShowScoresDuringQuestion = null;
		private TextResultsViewMode _ShowTextResponses = TextResultsViewMode.ShowName;
		private TwoChoicesSubtypeOrder _2ChoicesOrder;
		private TxtSubtypeOrder _TxtOrder;
		private LaunchActivityShowScoreType _ShowScores = LaunchActivityShowScoreType.Both;
		private bool _MustHaveGroup = false;
		private LaunchActivityLoginType _DefaultLoginType = LaunchActivityLoginType.Alias;
		private LaunchActivityLoginType[] _LoginTypes = new LaunchActivityLoginType[] {
				LaunchActivityLoginType.Alias,
				LaunchActivityLoginType.ID,
				LaunchActivityLoginType.ID_Alias,
				LaunchActivityLoginType.SelectedGroup
		};
		private SSSubtypeOrder _SSSubOrder;

		/// <summary>
		/// Whether or not to auto save screenshot on Question Start
		/// </summary>
		public bool? Save_screenshot {
			get {
				return _ShowScoresDuringQuestion;
			}
			set {
				_ShowScoresDuringQuestion = value;
				Task.Factory.StartNew(() =>
				{
					var v = new Dictionary<string, string>
				{
					{ SaveScreenshot, value.ToString() }
				};
					_dataservice.SetPreferences(XMLHelper.Preferences(v));
				});
			}
		}

		/// <summary>
		/// Whether or not to show free text names of responders to each other
		/// </summary>
		public TextResultsViewMode Show_names {
			get {
				return _ShowTextResponses;
			}
			set {
				_ShowTextResponses = value;
				Task.Factory.StartNew(() =>
				{
					var v = new Dictionary<string, string>
				{
					{ ShowNames, ((int)value).ToString() }
				};
					_dataservice.SetPreferences(XMLHelper.Preferences(v));
				});
			}
		}

		/// <summary>
		/// The info of which question subtype will have priority for True/False and YesNo questions
		/// </summary>
		public TwoChoicesSubtypeOrder Two_choices_subtype_order {
			get {
				return _2ChoicesOrder;
			}
			set {
				_2ChoicesOrder = value;
				Task.Factory.StartNew(() =>
				{
					var v = new Dictionary<string, string>
				{
					{ TwoChoiceSubtypeOrder, value.ToString() }
				};
					_dataservice.SetPreferences(XMLHelper.Preferences(v));
				});
			}
		}

		/// <summary>
		/// The ordering of Freeform Number and Text Question Subtypes
		/// </summary>
		public TxtSubtypeOrder Txt_subtype_order {
			get {
				return _TxtOrder;
			}
			set {
				_TxtOrder = value;
				Task.Factory.StartNew(() =>
				{
					var v = new Dictionary<string, string>
				{
					{ TextSubtypeOrder, value.ToString() }
				};
					_dataservice.SetPreferences(XMLHelper.Preferences(v));
				});
			}
		}

		/// <summary>
		/// the setting on the Ordering of the conflicting Multiple Choice short short and multiple short Question Subtypes
		/// </summary>
		public SSSubtypeOrder SS_subtype_order {
			get {
				return _SSSubOrder;
			}
			set {
				_SSSubOrder = value;
				Task.Factory.StartNew(() =>
				{
					var v = new Dictionary<string, string>
				{
					{ MultiSubtypeOrder, value.ToString() }
				};
					_dataservice.SetPreferences(XMLHelper.Preferences(v));
				});
			}
		}

		/// <summary>
		/// Whether or not to display scores during the question
		/// </summary>
		public LaunchActivityShowScoreType Show_score_type {
			get {
				return _ShowScores;
			}
		}

		/// <summary>
		/// Whether or not the user is required to select a group to login
		/// </summary>
		public bool Must_have_group {
			get {
				return _MustHaveGroup;
			}
		}

		/// <summary>
		/// The defult login type from the server
		/// </summary>
		public LaunchActivityLoginType Default_login_type {
			get {
				return _DefaultLoginType;
			}
		}

		/// <summary>
		/// The allowed login types from the server
		/// </summary>
		public LaunchActivityLoginType[] Login_types {
			get {
				return _LoginTypes;
			}
		}

		/******************************Constants*******************************/

		/// <summary>
		/// Tag for auto saving a screenshot on question start
		/// </summary>
		readonly string SaveScreenshot = values.SaveScreenshotElement;

		/// <summary>
		/// Tag for hiding the names of responders
		/// </summary>
		readonly string ShowNames = values.ShowTextResponsesElement;

		/// <summary>
		/// Tag for ordering of conflicting 2 choice questions
		/// </summary>
		readonly string TwoChoiceSubtypeOrder = values.TwoChoicesSubtypeOrderElement;

		/// <summary>
		/// Tag for ordering of conflicting freeform questions
		/// </summary>
		readonly string TextSubtypeOrder = values.FreeFormatSubtypeOrderElement;

		/// <summary>
		/// Tag for multiple choice short short and shortshort multiple subtype
		/// </summary>
		readonly string MultiSubtypeOrder = values.MultiSubtypeOrder;

		/// <summary>
		/// Tag for the score showing options
		/// </summary>
		readonly string ShowScores = values.ShowScoreTypeElement;

		/// <summary>
		/// Tag for if required to select a group
		/// </summary>
		readonly string MustHaveGroup = values.MustHaveGroup;

		/// <summary>
		/// Tag for default login type
		/// </summary>
		readonly string DefaultLoginType = values.DefaultLoginType;

		/// <summary>
		/// Tag for login types
		/// </summary>
		readonly string LoginTypes = values.LoginTypes;

		/// <summary>
		/// Constructor for the preferences parser
		/// </summary>
		/// <param name="data">The data with preferences tahs</param>
		/// <param name="dataservice">The communication service to the server</param>
		public Preferences(XElement data, IDataService dataservice) {
			_dataservice = dataservice;
			if (data != null) {
				//Save_screenshot
				bool Result;
				if (data.Element(SaveScreenshot) != null)
					if (Boolean.TryParse(data.Element(SaveScreenshot).Value, out Result))
						_ShowScoresDuringQuestion = Result;
				Console.WriteLine(values.ParsingSS + _ShowScoresDuringQuestion);

				//Show_names
				if (data.Element(ShowNames) != null)
					Enum.TryParse<TextResultsViewMode>(data.Element(ShowNames).Value, out _ShowTextResponses);
				Console.WriteLine(values.ParsingTextResponses + _ShowTextResponses);

				//Two_choices_subtype_order
				if (data.Element(TwoChoiceSubtypeOrder) != null)
					Enum.TryParse<TwoChoicesSubtypeOrder>(data.Element(TwoChoiceSubtypeOrder).Value, out _2ChoicesOrder);
				Console.WriteLine(values.ParsingTwoChoices + _2ChoicesOrder);

				//Txt_Subtype_order
				if (data.Element(TextSubtypeOrder) != null)
					Enum.TryParse<TxtSubtypeOrder>(data.Element(TextSubtypeOrder).Value, out _TxtOrder);
				Console.WriteLine(values.ParsingFF + _TxtOrder);

				//ShowScores
				if (data.Element(ShowScores) != null)
					Enum.TryParse<LaunchActivityShowScoreType>(data.Element(ShowScores).Value, out _ShowScores);
				Console.WriteLine(values.ParsingShowScores + _ShowScores);

				//MustHaveGroup
				if (data.Element(MustHaveGroup) != null)
					Boolean.TryParse(data.Element(MustHaveGroup).Value, out _MustHaveGroup);
				Console.WriteLine(values.ParsingMHG + _MustHaveGroup);

				//DefaultLoginType
				if (data.Element(DefaultLoginType) != null)
					Enum.TryParse<LaunchActivityLoginType>(data.Element(DefaultLoginType).Value, out _DefaultLoginType);
				Console.WriteLine(values.ParsingDLT + _DefaultLoginType);

				//LoginTypes
				if (data.Element(LoginTypes) != null) {
					List<LaunchActivityLoginType> arr = new List<LaunchActivityLoginType>();
					LaunchActivityLoginType v = LaunchActivityLoginType.Alias;
					Console.Write(values.ParsingLT);
					foreach (var element in data.Element(LoginTypes).Elements()) {
						if (Enum.TryParse<LaunchActivityLoginType>(element.Value, out v))
							arr.Add(v);
						Console.Write(v + values.CommaSpace);
					}
					Console.WriteLine(values.Blank);
					_LoginTypes = arr.ToArray();
					Console.WriteLine(values.ParsingLTCount + _LoginTypes.Length);
				}
				else
					Console.WriteLine(values.ParsingNULL);
			}
		}
	}
}
