/*
 * Runs the facilitator's main window as an MVVM Light view model. It logs the host in through the
 * data service, then steps through institution, group and activity selection by replacing the
 * single child of MainGrid, and then launches or resumes an activity and shows its questions with
 * live results. A System.Timers.Timer fires every 2500 ms on a thread-pool thread: it polls
 * participants and answers, stops itself while a tick runs, and hands collection updates to the UI
 * dispatcher. Activity.Instance holds the shared state; its asked and displayed batch and question
 * decide which answer control is visible and what SetResults draws. Instant questions come from
 * the toolbar, the jump list, the command line or a screen capture, and all of them go through
 * UpdateOrCreatingBatch and UpdateAndSetCurrentQuestion. Init must run first, because it creates
 * the answer controls that the display code uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using log4net;
using log4net.Config;
using ResponseSystem.Controls;
using ResponseSystem.Model;
using ResponseSystem.Model.Culture;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Extras;
using ResponseSystem.Model.Helpers;
using ScreenCaptureLib;

namespace ResponseSystem.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvmlocator</strong> snippet to add ViewModel properties to this Viewmodel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        

        #region fields

        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(MainViewModel));

        /// <summary>
        /// Used for every server call in this class. At run time it must be a DataService, because
        /// the constructor casts it to subscribe to proxy-authentication requests and
        /// MainWindowClosing casts it again to dispose it and unsubscribe.
        /// </summary>
        private readonly IDataService _dataService;

        /// <summary>
        /// Screen capture used for hotspot instant questions. The constructor connects its
        /// ScreenCaptured event to ShowScreenShot and its ScreenCaptureCancelled event to
        /// TaskBarOpenWindow, so capture always finishes in one of those two handlers.
        /// </summary>
        private readonly ScreenCapture capture = new ScreenCapture();

        /// <summary>
        /// Size of the last captured bitmap. It stays null until the first capture completes, and
        /// it is passed to StartCapture on every later hotspot request.
        /// </summary>
        private Size? captureScreenSize;

        /// <summary>
        /// Set to false when the window is hidden for a capture, and back to true when a screenshot
        /// arrives or the window reopens.
        /// </summary>
        private bool mainWindowOpen;

        /// <summary>
        /// True only while the prepared-question dialog is open, because ViewPreparedQuestions sets
        /// it just before ShowDialog and clears it just after. The group and search-text setters
        /// query or filter prepared activities only while it is set, so assigning those properties
        /// at any other time only stores the value.
        /// </summary>
        private bool dispatcherTimerGuard;

        /// <summary>
        /// Set when the server reports that the activity is no longer running. The polling tick
        /// then closes the main window instead of restarting the timer, and MainWindowClosing sees
        /// the flag, skips its confirmation dialog, and returns after cleanup.
        /// </summary>
        private bool exited;

        /// <summary>
        /// Polling timer. Being a System.Timers.Timer, its Elapsed handler runs on a thread-pool
        /// thread, not the UI thread, so every UI change in the handler goes through
        /// MainDispatcher. Setting Enabled in FinaliseOnCreateActivityExecute or UpdateQuestionType
        /// starts it.
        /// </summary>
        private System.Timers.Timer dispatcherTimer;

        /// <summary>
        /// Facilitator returned by the data service at login. It carries the session token and its
        /// expiry, the join URL, institutions, the chosen institution ID, credentials and the
        /// running-activity flags. It is null until login succeeds, and ProcessCommandLineArgs uses
        /// that null check to decide whether a command-line question can be created at once or must
        /// wait.
        /// </summary>
        private Facilitator fix;

        /// <summary>
        /// Activity screen built in Init. It holds the four answer controls, the QR and image rows
        /// and the countdown timer control. Many display methods resize its rows or drive its timer
        /// directly, so they must not run before Init.
        /// </summary>
        private MainControl fixedMainControl;

        private GroupSelection groupSelectionWindow;

        private InstitutionSelection institutionSelectionWindow;

        private Loading loadingControl;

        /// <summary>
        /// Holds the TextAnswers control used for text and numeric questions. Init adds it to row 1
        /// of the activity grid.
        /// </summary>
        private TextAnswers mainControl;

        private MultipleChoiceAnswers multipleChoiceControl;

        /// <summary>
        /// Hotspot answers control. ResetQuestionVariables clears its result list and
        /// ResolveHotspotResultsAgainstQr draws into it, so Init must have created it first.
        /// </summary>
        private HotspotAnswers hotspotControl;

        private FloatingMenu floatingControl;

        /// <summary>
        /// Shared slot for modal messages. Each caller creates a new MessageWindow, sets its owner
        /// and button layout, fills InformationText (and sometimes TitleInformationText), and then
        /// calls ShowDialog.
        /// </summary>
        private MessageWindow messageWindow;

        /// <summary>
        /// Most recent expanded QR window. OnExpandQRCommand replaces it on every call, and
        /// OnCloseQRCommand closes only this latest one.
        /// </summary>
        private ExpandedQRWindow expandedQRWindow;

        /// <summary>
        /// Word cloud window opened by ToggleWordcloudWindow. SetResults pushes new text results
        /// into it whenever the field is not null and there is at least one result.
        /// </summary>
        private WordcloudWindow wordcloudWindow;

        /// <summary>
        /// Set by ProcessCommandLineArgs when an instant question arrives before it can be created.
        /// FinaliseOnCreateActivityExecute checks this flag, with the two fields below, and creates
        /// the question once the activity screen is up.
        /// </summary>
        private bool waitForImageLoad;

        /// <summary>
        /// Text and options parsed from the command line, kept until
        /// FinaliseOnCreateActivityExecute creates the question.
        /// </summary>
        private Question _questionFromJump;

        /// <summary>
        /// this tells which parameter was jumped from single instance launch
        /// </summary>
        private string _parameterFromJump;

        /// <summary>
        /// Sent to the answers API as the starting answer ID for every fetch in UpdateAnswers.
        /// </summary>
        public int _lastParticipantAnswerId;

        /// <summary>
        /// When true, the polling tick redraws results through SetResults, provided results are
        /// shown and at least one participant is logged in. SetResults sets it back to false;
        /// ResetQuestionVariables and ToggleQRCodeVisibilityMode set it to true.
        /// </summary>
        public bool isResultChanged = true;

        /// <summary>
        /// Backing field for QuestionImageSource. ShowVisualImagePanel also uses it as a one-entry
        /// cache for the question whose ID is stored in currentlyDisplayedQuestionID.
        /// </summary>
        private ImageSource _questionImageSource;

        private bool _showLegend = false;

        private bool _showWordcloud = false;

        /// <summary>
        /// ID of the question whose image was last requested, or -1 before any request. Together
        /// with a non-null QuestionImageSource, it lets the image panel skip downloading the same
        /// image again.
        /// </summary>
        private int currentlyDisplayedQuestionID = -1;

        /// <summary>
        /// Activity code passed to CreateInstantAdhocQuestion. SelectQuestionFromTaskBar sets it
        /// according to the question type. ShowScreenShot reads it later, after an asynchronous
        /// capture, so its value must survive between those two calls.
        /// </summary>
        private int taskBarActivity;

        /// <summary>
        /// Cancellation source for the current question-image download. ShowVisualImagePanel
        /// creates a new one for each download.
        /// </summary>
        private CancellationTokenSource _questionImageSourceCancellationTokenSource;

        /// <summary>
        /// Backing field for FastestParticipant.
        /// </summary>
        private Participant fastestParticipant;

        private Visibility _anonymousNameVisibility;

        private Visibility _closeButtonVisibility;

        /// <summary>
        /// Backing field for MutePopupIsOpen. Its setter notifies on every assignment.
        /// </summary>
        private bool _mutePopupIsOpen;

        private Visibility _loggingLoading = Visibility.Hidden;

        /// <summary>
        /// Backing field for LoginErrorString, which Login fills with the message for the reported
        /// login problem.
        /// </summary>
        private string _problemFound = Strings.Zero;

        private Visibility _multipleChoiceVisibility = Visibility.Hidden;

        private Visibility _groupSelectionErrorVisibility = Visibility.Hidden;

        private string _groupSelectionError = Strings.Zero;

        private Visibility _loadingVisibility;

        private Visibility _textAnswersVisibility = Visibility.Hidden;

        private Visibility _hotspotAnswersVisibility = Visibility.Hidden;

        private Visibility _connectionErrorVisibility = Visibility.Collapsed;

        private Visibility _serverErrorVisibility = Visibility.Collapsed;

        private bool _submitIsEnabled = true;

        private bool _continueExistingActivityIsEnabled;

        private Visibility _qrCodeVisibility;

        private Visibility _questionImageVisibility = Visibility.Collapsed;

        private Visibility _questionImageResultsVisibility = Visibility.Collapsed;

        private string _qrCodeVisibilityImage = Strings.QrCodeVisVisible;

        /// <summary>
        /// Starts as true. OnStartActivityExecute, SetStartCancelButton, ReaskCurrentQuestion and
        /// UpdateOrCreatingBatch all branch on it.
        /// </summary>
        private bool _isPreparedQuestion = true;

        /// <summary>
        /// Starts as true. Launching, stopping and continuing an activity set it explicitly; the
        /// start branch of OnStartActivityExecute runs only while it is false.
        /// </summary>
        private bool _isStartedToggle = true;

        private Visibility _startStopBtnVisibility;

        private Visibility _timerControlVisibility;

        private Visibility _reaskBtnVisibility = Visibility.Collapsed;

        private Visibility _btnRealTimeVisibility;

        private Visibility _legendBtnVisibility;

        /// <summary>
        /// Progress line shown under a question. It switches between Strings.BatchInProgress,
        /// Strings.Ended and Strings.PreparedBatchPrompt as batches start and stop.
        /// </summary>
        private string _progressText = Strings.WaitStudentsToComplete;

        private string loggedInNumber = Strings.Zero;

        private string _activeNumber = Strings.Zero;

        private string _passiveNumber = Strings.Zero;

        private int _proportionRemainingAsInt;

        private bool _showLeadersParticpantsPanel;

        /// <summary>
        /// Starts as true, so by default the participant popup lists passive participants rather
        /// than everyone logged in.
        /// </summary>
        private bool _showInactiveParticpantsPanel = true;

        private bool _showLeaderBoardOnActivityFinish = true;

        private bool _showFastestParticpantsPanel = true;

        private Brush popupBackground = Brushes.Red;

        private bool _activityPopupIsOpen;

        private bool popupLegendIsOpen;

        private bool _wordcloudPopupIsOpen;

        private bool _showResults;

        /// <summary>
        /// Names start shown. FinaliseOnCreateActivityExecute toggles them off once if the saved
        /// preference hides names.
        /// </summary>
        private bool _showNames = true;

        private string _titleInformationText = Strings.Zero;

        private string _informationText = Strings.Zero;

        private LaunchActivityLoginType _selectedLoginType;

        private int _selectedGroupKey;

        private Visibility _randomiseMcOptionsVisibility = Visibility.Hidden;

        /// <summary>
        /// Both show-score boxes start checked, which GetSelectedShowScoreStype maps to
        /// LaunchActivityShowScoreType.Both.
        /// </summary>
        private bool isCheckedShowScoreDuringActivity = true;

        private bool isCheckedShowResultAtTheEnd = true;

        private bool isCheckedRandomiseMcOptions;

        private int _selectedInstitution;

        private string _username = Strings.Zero;

        private string _password = Strings.Zero;

        private bool _saveCredentialsIsChecked;

        private string _proxyUsername = Strings.Zero;

        private string _proxyPassword = Strings.Zero;

        private bool _saveProxyCredentialsIsChecked;

        private Visibility _previousQuestionVisibility = Visibility.Collapsed;

        private Visibility _nextQuestionVisibility = Visibility.Collapsed;

        private InstitutionGroup _userSelectedGroup;

        private string _userSelectedActivitySearchString;

        private Activity _userSelectedActivity;

        private Question _userSelectedQuestion;

        /// <summary>
        /// While true, the UserSelectedQuestion setter returns immediately.
        /// UpdateAndSetCurrentQuestion sets it while it removes a batch from CurrentBatches and
        /// inserts it again, so selection writes during that move are ignored.
        /// </summary>
        private bool _ignoreGroup;

        private ObservableCollectionEx<Participant> _popupDataContext = new ObservableCollectionEx<Participant>();

        private string _messageText = Strings.Zero;

        /// <summary>
        /// Built from Strings.URLParameterBlank when the view model is constructed; the Uri(string)
        /// constructor throws unless that string forms an absolute URI.
        /// </summary>
        private Uri _messageURL = new Uri(Strings.URLParameterBlank);

        private string _messageURLName = Strings.Blank;

        private Visibility _changesVisibility = Visibility.Collapsed;

        /// <summary>
        /// Full list of prepared activities from the last fetch. The list below is the filtered
        /// copy that UpdatePrepQuestionsByActivityName rebuilds from this one.
        /// </summary>
        private ObservableCollectionEx<Activity> _userSelectPreparedQuestionsSource = new ObservableCollectionEx<Activity>();

        private ObservableCollectionEx<Activity> _userSelectPreparedQuestions = new ObservableCollectionEx<Activity>();

        private ObservableCollectionEx<InstitutionGroup> _preparedQuestionWindowGroups = new ObservableCollectionEx<InstitutionGroup>();

        /// <summary>
        /// Static, so every MainViewModel shares one Strings instance. LocalizedStrings exposes it,
        /// and SetCulture raises its property change so bound text is read again.
        /// </summary>
        private static readonly Strings LocStrings = new Strings();
        #endregion

        #region question type helpers

        /// <summary>
        /// Whether the displayed question is a text or numeric question.
        /// </summary>
        private static bool IsTextQuestion()
        {
            // Numeric questions count as text here, so they use the text answers control and text
            // results. Returns false when no question is displayed.
            return Activity.Instance.CurrentlyDisplayedQuestion != null
                && (Activity.Instance.CurrentlyDisplayedQuestion.Type == QuestionType.Text || Activity.Instance.CurrentlyDisplayedQuestion.Type == QuestionType.numeric);
        }

        /// <summary>
        /// Whether the displayed question is a multiple choice or likert question.
        /// </summary>
        private static bool IsMultipleChoiceQuestion()
        {
            // Likert questions share the multiple-choice control and chart with single-answer and
            // multiple-answer questions.
            return Activity.Instance.CurrentlyDisplayedQuestion != null
                && (Activity.Instance.CurrentlyDisplayedQuestion.Type == QuestionType.MC_Single || Activity.Instance.CurrentlyDisplayedQuestion.Type == QuestionType.MC_Multiple || Activity.Instance.CurrentlyDisplayedQuestion.Type == QuestionType.likert);
        }

        /// <summary>
        /// Whether the displayed question is a hotspot question.
        /// </summary>
        private static bool IsHotspotQuestion()
        {
            // Covers both hotspot variants. The three helpers test disjoint sets of types, so at
            // most one of them is true for any displayed question.
            return Activity.Instance.CurrentlyDisplayedQuestion != null
                && (Activity.Instance.CurrentlyDisplayedQuestion.Type == QuestionType.hotspot_Single || Activity.Instance.CurrentlyDisplayedQuestion.Type == QuestionType.hotspot_Multiple);
        }

        #endregion

        #region properties

        #region observable ones

        /// <summary>
        /// The <see cref="QrSource" /> property's name.
        /// </summary>
        public const string QrSourcePropertyName = "QrSource";

        /// <summary>
        /// Address of the QR code image. Login builds it from fix.URL, and CopyQR and SaveQR load
        /// the image again from this address.
        /// </summary>
        private string _qrSource = Strings.ImagesQrcodeJpg;

        /// <summary>
        /// Sets and gets the QRcodeSource property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string QrSource
        {
            get
            {
                return _qrSource;
            }
            set
            {
                // Like most setters in this class, it raises PropertyChanged only when the value
                // really changes, so assigning the same value again leaves bindings untouched.
                if (_qrSource != value)
                {
                    _qrSource = value;
                    RaisePropertyChanged(QrSourcePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="QuestionImageSource" /> property's name.
        /// </summary>
        public const string QuestionImageSourcePropertyName = "QuestionImageSource";

        /// <summary>
        /// Sets and gets the QuestionImageSource property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ImageSource QuestionImageSource
        {
            get
            {
                return _questionImageSource;
            }
            set
            {
                if (_questionImageSource != value)
                {
                    // Set to null before each new download so the previous question's image
                    // disappears, then set to the decoded image by ShowImage.
                    _questionImageSource = value;
                    RaisePropertyChanged(QuestionImageSourcePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="LoggingLoading" /> property's name.
        /// </summary>
        public const string LoggingLoadingPropertyName = "LoggingLoading";

        /// <summary>
        /// Holds the bare facilitator URL from fix.URL; the FacilitatorURL getter adds the prefix
        /// on each read.
        /// </summary>
        private string _facilitatorUrl = string.Empty;

        /// <summary>
        /// The <see cref="FacilitatorURL" /> property's name.
        /// </summary>
        public const string FacilitatorUrlPropertyName = "FacilitatorURL";

        /// <summary>
        /// Sets and gets the LoggingLoading property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility LoggingLoading
        {
            get
            {
                return _loggingLoading;
            }
            set
            {
                if (_loggingLoading != value)
                {
                    _loggingLoading = value;
                    RaisePropertyChanged(LoggingLoadingPropertyName);
                }
            }
        }

        /// <summary>
        /// Sets and gets the FacilitatorURL property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string FacilitatorURL
        {
            get
            {
                // The prefix is added only on read, so the setter's equality test compares bare
                // URLs, not the prefixed string that bindings see.
                return Strings.URLParameterBlank + _facilitatorUrl;
            }
            set
            {
                if (_facilitatorUrl != value)
                {
                    _facilitatorUrl = value;
                    RaisePropertyChanged(FacilitatorUrlPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="QManagementEnabled" /> property's name.
        /// </summary>
        public const string QuestionManagementPropertyName = "QManagementEnabled";

        /// <summary>
        /// Starts as true; nothing in this class changes it.
        /// </summary>
        private bool _qManagementEnabled = true;

        /// <summary>
        /// Sets and gets the QManagementEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool QManagementEnabled
        {
            get
            {
                return _qManagementEnabled;
            }
            set
            {
                if (_qManagementEnabled != value)
                {
                    _qManagementEnabled = value;
                    RaisePropertyChanged(QuestionManagementPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowLegend" /> property's name.
        /// </summary>
        public const string ShowLegendPropertyName = "ShowLegend";

        /// <summary>
        /// Sets and gets the ShowLegend property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowLegend
        {
            get
            {
                return _showLegend;
            }
            set
            {
                if (_showLegend != value)
                {
                    _showLegend = value;
                    RaisePropertyChanged(ShowLegendPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowWordcloud" /> property's name.
        /// </summary>
        public const string ShowWordcloudPropertyName = "ShowWordcloud";

        /// <summary>
        /// Sets and gets the ShowWordcloud property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowWordcloud
        {
            get
            {
                return _showWordcloud;
            }
            set
            {
                if (_showWordcloud != value)
                {
                    _showWordcloud = value;
                    RaisePropertyChanged(ShowWordcloudPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowQRCode" /> property's name.
        /// </summary>
        public const string ShowQRCodePropertyName = "ShowQRCode";

        /// <summary>
        /// Starts as true. ToggleQRCodeVisibilityMode flips it, SetLTILayout and
        /// ManageResultsVisibility clear it, and ManagePartiicpantFeedbackMode shows or hides the
        /// QR panel according to it.
        /// </summary>
        private bool _showQrCode = true;

        /// <summary>
        /// Sets and gets the ShowQRCode property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowQRCode
        {
            get
            {
                return _showQrCode;
            }
            set
            {
                if (_showQrCode != value)
                {
                    _showQrCode = value;
                    RaisePropertyChanged(ShowQRCodePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="LoginInfoVisibility" /> property's name.
        /// </summary>
        public const string LoginInfoVisibilityPropertyName = "LoginInfoVisibility";

        /// <summary>
        /// Starts hidden; Login shows it when authentication fails so LoginErrorString becomes
        /// visible.
        /// </summary>
        private Visibility _loginInfoVisibility = Visibility.Hidden;

        /// <summary>
        /// Sets and gets the LoginInfoVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility LoginInfoVisibility
        {
            get
            {
                return _loginInfoVisibility;
            }
            set
            {
                if (_loginInfoVisibility != value)
                {
                    _loginInfoVisibility = value;
                    RaisePropertyChanged(LoginInfoVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="LoginErrorString" /> property's name.
        /// </summary>
        public const string LoginErrorStringPropertyName = "LoginErrorString";

        /// <summary>
        /// Sets and gets the LoginErrorString property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string LoginErrorString
        {
            get
            {
                // Returns _problemFound, which starts as Strings.Zero.
                return _problemFound;
            }
            set
            {
                if (_problemFound != value)
                {
                    _problemFound = value;
                    RaisePropertyChanged(LoginErrorStringPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="GroupSelectionErrorVisibility" /> property's name.
        /// </summary>
        public const string GroupSelectionErrorVisibilityPropertyName = "GroupSelectionErrorVisibility";

        /// <summary>
        /// Sets and gets the GroupSelectionErrorVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility GroupSelectionErrorVisibility
        {
            get
            {
                return _groupSelectionErrorVisibility;
            }
            set
            {
                if (_groupSelectionErrorVisibility != value)
                {
                    _groupSelectionErrorVisibility = value;
                    RaisePropertyChanged(GroupSelectionErrorVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="GroupSelectionErrorString" /> property's name.
        /// </summary>
        public const string GroupSelectionErrorStringPropertyName = "GroupSelectionErrorString";

        /// <summary>
        /// Sets and gets the GroupSelectionErrorString property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string GroupSelectionErrorString
        {
            get
            {
                return _groupSelectionError;
            }
            set
            {
                if (_groupSelectionError != value)
                {
                    _groupSelectionError = value;
                    RaisePropertyChanged(GroupSelectionErrorStringPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="CloseButtonVisibility" /> property's name.
        /// </summary>
        public const string CloseButtonVisibilityPropertyName = "CloseButtonVisibility";

        /// <summary>
        /// Sets and gets the CloseButtonVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get
            {
                return _closeButtonVisibility;
            }
            set
            {
                if (_closeButtonVisibility != value)
                {
                    _closeButtonVisibility = value;
                    RaisePropertyChanged(CloseButtonVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="LoadingVisibility" /> property's name.
        /// </summary>
        public const string LoadingVisibilityPropertyName = "LoadingVisibility";

        /// <summary>
        /// Sets and gets the LoadingVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility LoadingVisibility
        {
            get
            {
                return _loadingVisibility;
            }
            set
            {
                if (_loadingVisibility != value)
                {
                    _loadingVisibility = value;
                    // Set to visible while results are hidden during a running batch, and hidden
                    // when results are revealed.
                    RaisePropertyChanged(LoadingVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="TextAnswersVisibility" /> property's name.
        /// </summary>
        public const string TextAnswersVisibilityPropertyName = "TextAnswersVisibility";

        /// <summary>
        /// Sets and gets the TextAnswersVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility TextAnswersVisibility
        {
            get
            {
                return _textAnswersVisibility;
            }
            set
            {
                if (_textAnswersVisibility != value)
                {
                    _textAnswersVisibility = value;
                    RaisePropertyChanged(TextAnswersVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="MultipleChoiceAnswersVisibility" /> property's name.
        /// </summary>
        public const string MultipleChoiceVisibilityPropertyName = "MultipleChoiceAnswersVisibility";

        /// <summary>
        /// Sets and gets the MultipleChoiceAnswersVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility MultipleChoiceAnswersVisibility
        {
            get
            {
                return _multipleChoiceVisibility;
            }
            set
            {
                if (_multipleChoiceVisibility != value)
                {
                    _multipleChoiceVisibility = value;
                    RaisePropertyChanged(MultipleChoiceVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="HotspotAnswersVisibility" /> property's name.
        /// </summary>
        public const string HotspotAnswersVisibilityPropertyName = "HotspotAnswersVisibility";

        /// <summary>
        /// Sets and gets the HotspotAnswersVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility HotspotAnswersVisibility
        {
            get
            {
                return _hotspotAnswersVisibility;
            }
            set
            {
                if (_hotspotAnswersVisibility != value)
                {
                    _hotspotAnswersVisibility = value;
                    RaisePropertyChanged(HotspotAnswersVisibilityPropertyName);
                }
            }
        }


        /// <summary>
        /// The <see cref="ConnectionErrorVisibility" /> property's name.
        /// </summary>
        public const string ConnectionErrorVisibilityPropertyName = "ConnectionErrorVisibility";

        /// <summary>
        /// Sets and gets the ConnectionErrorVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility ConnectionErrorVisibility
        {
            get
            {
                return _connectionErrorVisibility;
            }
            set
            {
                if (_connectionErrorVisibility != value)
                {
                    _connectionErrorVisibility = value;
                    RaisePropertyChanged(ConnectionErrorVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ServerErrorVisibility" /> property's name.
        /// </summary>
        public const string ServerErrorVisibilityPropertyName = "ServerErrorVisibility";

        /// <summary>
        /// Sets and gets the ServerErrorVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility ServerErrorVisibility
        {
            get
            {
                return _serverErrorVisibility;
            }
            set
            {
                if (_serverErrorVisibility != value)
                {
                    _serverErrorVisibility = value;
                    RaisePropertyChanged(ServerErrorVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="SubmitIsEnabled" /> property's name.
        /// </summary>
        public const string SubmitIsEnabledPropertyName = "SubmitIsEnabled";

        /// <summary>
        /// Sets and gets the SubmitIsEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool SubmitIsEnabled
        {
            get
            {
                return _submitIsEnabled;
            }
            set
            {
                if (_submitIsEnabled != value)
                {
                    _submitIsEnabled = value;
                    RaisePropertyChanged(SubmitIsEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ContinueExistingActivityIsEnabled" /> property's name.
        /// </summary>
        public const string ContinueExistingActivityIsEnabledPropertyName = "ContinueExistingActivityIsEnabled";

        /// <summary>
        /// Sets and gets the ContinueExistingActivityIsEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ContinueExistingActivityIsEnabled
        {
            get
            {
                return _continueExistingActivityIsEnabled;
            }
            set
            {
                if (_continueExistingActivityIsEnabled != value)
                {
                    _continueExistingActivityIsEnabled = value;
                    RaisePropertyChanged(ContinueExistingActivityIsEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// Sets and gets the AnonymousNameVisibility property.
        /// </summary>
        public Visibility AnonymousNameVisibility
        {
            get
            {
                return _anonymousNameVisibility;
            }
            set
            {
                // Unlike the other setters, this one raises no PropertyChanged.
                // ToggleTextResultNames therefore calls Items.Refresh on the text results list
                // after changing it, and CtrlLeftClicked reads it directly when building dragged
                // text.
                if (_anonymousNameVisibility != value)
                {
                    _anonymousNameVisibility = value;
                }
            }
        }

        /// <summary>
        /// The <see cref="QRCodeVisibility" /> property's name.
        /// </summary>
        public const string QRCodeVisibilityPropertyName = "QRCodeVisibility";

        /// <summary>
        /// Sets and gets the QRCodeVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility QRCodeVisibility
        {
            get
            {
                return _qrCodeVisibility;
            }
            set
            {
                if (_qrCodeVisibility != value)
                {
                    _qrCodeVisibility = value;
                    RaisePropertyChanged(QRCodeVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="QuestionImageVisibility" /> property's name.
        /// </summary>
        public const string QuestionImageVisibilityPropertyName = "QuestionImageVisibility";

        /// <summary>
        /// Sets and gets the QuestionImageVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility QuestionImageVisibility
        {
            get
            {
                return _questionImageVisibility;
            }
            set
            {
                if (_questionImageVisibility != value)
                {
                    _questionImageVisibility = value;
                    RaisePropertyChanged(QuestionImageVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="QuestionImageResultsVisibility" /> property's name.
        /// </summary>
        public const string QuestionImageResultsVisibilityPropertyName = "QuestionImageResultsVisibility";

        /// <summary>
        /// Sets and gets the QuestionImageResultsVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility QuestionImageResultsVisibility
        {
            get
            {
                return _questionImageResultsVisibility;
            }
            set
            {
                if (_questionImageResultsVisibility != value)
                {
                    _questionImageResultsVisibility = value;
                    RaisePropertyChanged(QuestionImageResultsVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="QRCodeVisibilityImage" /> property's name.
        /// </summary>
        public const string QRCodeVisibilityImagePropertyName = "QRCodeVisibilityImage";

        /// <summary>
        /// Sets and gets the QRCodeVisibilityImage property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string QRCodeVisibilityImage
        {
            get
            {
                return _qrCodeVisibilityImage;
            }
            set
            {
                if (_qrCodeVisibilityImage != value)
                {
                    _qrCodeVisibilityImage = value;
                    RaisePropertyChanged(QRCodeVisibilityImagePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="IsPreparedQuestion" /> property's name.
        /// </summary>
        public const string IsPreparedQuestionPropertyName = "IsPreparedQuestion";

        /// <summary>
        /// Sets and gets the IsPreparedQuestion property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsPreparedQuestion
        {
            get
            {
                return _isPreparedQuestion;
            }
            set
            {
                if (_isPreparedQuestion != value)
                {
                    _isPreparedQuestion = value;
                    RaisePropertyChanged(IsPreparedQuestionPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="IsStartedToggle" /> property's name.
        /// </summary>
        public const string IsStartedTogglePropertyName = "IsStartedToggle";

        /// <summary>
        /// Sets and gets the IsStartedToggle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsStartedToggle
        {
            get
            {
                return _isStartedToggle;
            }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is the same.
                _isStartedToggle = value;
                RaisePropertyChanged(IsStartedTogglePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="StartStopBtnVisibility" /> property's name.
        /// </summary>
        public const string StartStopBtnVisibilityPropertyName = "StartStopBtnVisibility";

        /// <summary>
        /// Sets and gets the StartStopBtnVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility StartStopBtnVisibility
        {
            get
            {
                return _startStopBtnVisibility;
            }
            set
            {
                if (_startStopBtnVisibility != value)
                {
                    _startStopBtnVisibility = value;
                    RaisePropertyChanged(StartStopBtnVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="TimerControlVisibility" /> property's name.
        /// </summary>
        public const string TimerControlVisibilityPropertyName = "TimerControlVisibility";

        /// <summary>
        /// Sets and gets the TimerControlVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility TimerControlVisibility
        {
            get
            {
                return _timerControlVisibility;
            }
            set
            {
                if (_timerControlVisibility != value)
                {
                    _timerControlVisibility = value;
                    RaisePropertyChanged(TimerControlVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ReaskBtnVisibility" /> property's name.
        /// </summary>
        public const string ReaskBtnVisibilityPropertyName = "ReaskBtnVisibility";

        /// <summary>
        /// Sets and gets the ReaskBtnVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility ReaskBtnVisibility
        {
            get
            {
                return _reaskBtnVisibility;
            }
            set
            {
                if (_reaskBtnVisibility != value)
                {
                    _reaskBtnVisibility = value;
                    RaisePropertyChanged(ReaskBtnVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="BtnRealTimeVisibility" /> property's name.
        /// </summary>
        public const string BtnRealTimeVisibilityPropertyName = "BtnRealTimeVisibility";

        /// <summary>
        /// Sets and gets the BtnRealTimeVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility BtnRealTimeVisibility
        {
            get
            {
                return _btnRealTimeVisibility;
            }
            set
            {
                if (_btnRealTimeVisibility != value)
                {
                    _btnRealTimeVisibility = value;
                    RaisePropertyChanged(BtnRealTimeVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="LegendBtnVisibility" /> property's name.
        /// </summary>
        public const string LegendBtnVisibilityPropertyName = "LegendBtnVisibility";

        /// <summary>
        /// Sets and gets the LegendBtnVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility LegendBtnVisibility
        {
            get
            {
                return _legendBtnVisibility;
            }
            set
            {
                if (_legendBtnVisibility != value)
                {
                    _legendBtnVisibility = value;
                    RaisePropertyChanged(LegendBtnVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ProgressText" /> property's name.
        /// </summary>
        public const string ProgressTextPropertyName = "ProgressText";

        /// <summary>
        /// Sets and gets the ProgressText property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                if (_progressText != value)
                {
                    _progressText = value;
                    RaisePropertyChanged(ProgressTextPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="LoggedInNumber" /> property's name.
        /// </summary>
        public const string LoggedInNumberPropertyName = "LoggedInNumber";

        /// <summary>
        /// Sets and gets the LoggedInNumber property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string LoggedInNumber
        {
            get
            {
                return loggedInNumber;
            }
            set
            {
                if (loggedInNumber != value)
                {
                    loggedInNumber = value;
                    RaisePropertyChanged(LoggedInNumberPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ActiveNumber" /> property's name.
        /// </summary>
        public const string ActiveNumberPropertyName = "ActiveNumber";

        /// <summary>
        /// Sets and gets the ActiveNumber property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ActiveNumber
        {
            get
            {
                return _activeNumber;
            }
            set
            {
                if (_activeNumber != value)
                {
                    _activeNumber = value;
                    RaisePropertyChanged(ActiveNumberPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="PassiveNumber" /> property's name.
        /// </summary>
        public const string PassiveNumberPropertyName = "PassiveNumber";

        /// <summary>
        /// Sets and gets the PassiveNumber property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string PassiveNumber
        {
            get
            {
                return _passiveNumber;
            }
            set
            {
                if (_passiveNumber != value)
                {
                    _passiveNumber = value;
                    RaisePropertyChanged(PassiveNumberPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="BatchCompletionPercentage" /> property's name.
        /// </summary>
        public const string BatchCompletionPercentagePropertyName = "BatchCompletionPercentage";

        /// <summary>
        /// Sets and gets the BatchCompletionPercentage property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int BatchCompletionPercentage
        {
            get
            {
                // Backing field _proportionRemainingAsInt. Each polling tick copies
                // Activity.Instance.BatchCompletionPercentage into it.
                return _proportionRemainingAsInt;
            }
            set
            {
                if (_proportionRemainingAsInt != value)
                {
                    _proportionRemainingAsInt = value;
                    RaisePropertyChanged(BatchCompletionPercentagePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowLeadersParticpantsPanel" /> property's name.
        /// </summary>
        public const string ShowLeadersParticpantsPanelPropertyName = "ShowLeadersParticpantsPanel";

        /// <summary>
        /// Sets and gets the ShowLeadersParticpantsPanel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowLeadersParticpantsPanel
        {
            get
            {
                return _showLeadersParticpantsPanel;
            }
            set
            {
                if (_showLeadersParticpantsPanel != value)
                {
                    _showLeadersParticpantsPanel = value;
                    RaisePropertyChanged(ShowLeadersParticpantsPanelPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowInactiveParticpantsPanel" /> property's name.
        /// </summary>
        public const string ShowInactiveParticpantsPanelPropertyName = "ShowInactiveParticpantsPanel";

        /// <summary>
        /// Sets and gets the ShowInactiveParticpantsPanel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowInactiveParticpantsPanel
        {
            get
            {
                return _showInactiveParticpantsPanel;
            }
            set
            {
                if (_showInactiveParticpantsPanel != value)
                {
                    _showInactiveParticpantsPanel = value;
                    RaisePropertyChanged(ShowInactiveParticpantsPanelPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowLeaderBoardOnActivityFinish" /> property's name.
        /// </summary>
        public const string ShowLeaderBoardOnActivityFinishPropertyName = "ShowLeaderBoardOnActivityFinish";

        /// <summary>
        /// Sets and gets the ShowLeaderBoardOnActivityFinish property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowLeaderBoardOnActivityFinish
        {
            get
            {
                return _showLeaderBoardOnActivityFinish;
            }
            set
            {
                if (_showLeaderBoardOnActivityFinish != value)
                {
                    _showLeaderBoardOnActivityFinish = value;
                    RaisePropertyChanged(ShowLeaderBoardOnActivityFinishPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowFastestParticpantsPanel" /> property's name.
        /// </summary>
        public const string ShowFastestParticpantsPanelPropertyName = "ShowFastestParticpantsPanel";

        /// <summary>
        /// Sets and gets the ShowFastestParticpantsPanel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowFastestParticpantsPanel
        {
            get
            {
                return _showFastestParticpantsPanel;
            }
            set
            {
                if (_showFastestParticpantsPanel != value)
                {
                    _showFastestParticpantsPanel = value;
                    RaisePropertyChanged(ShowFastestParticpantsPanelPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="PopupBackground" /> property's name.
        /// </summary>
        public const string PopupBackgroundPropertyName = "PopupBackground";

        /// <summary>
        /// Sets and gets the PopupBackground property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Brush PopupBackground
        {
            get
            {
                return popupBackground;
            }
            set
            {
                if (popupBackground != value)
                {
                    popupBackground = value;
                    RaisePropertyChanged(PopupBackgroundPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="MutePopupIsOpen" /> property's name.
        /// </summary>
        public const string MutePopupIsOpenPropertyName = "MutePopupIsOpen";

        /// <summary>
        /// Sets and gets the MutePopupIsOpen property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool MutePopupIsOpen
        {
            get
            {
                return _mutePopupIsOpen;
            }
            set
            {
                // Raises PropertyChanged on every assignment, including repeats of the same value.
                _mutePopupIsOpen = value;
                RaisePropertyChanged(MutePopupIsOpenPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ActivityPopupIsOpen" /> property's name.
        /// </summary>
        public const string ActivityPopupIsOpenPropertyName = "ActivityPopupIsOpen";

        /// <summary>
        /// Sets and gets the ActivityPopupIsOpen property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ActivityPopupIsOpen
        {
            get
            {
                return _activityPopupIsOpen;
            }
            set
            {
                if (_activityPopupIsOpen != value)
                {
                    _activityPopupIsOpen = value;
                    RaisePropertyChanged(ActivityPopupIsOpenPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="LegendPopupIsOpen" /> property's name.
        /// </summary>
        public const string LegendPopupIsOpenPropertyName = "LegendPopupIsOpen";

        /// <summary>
        /// Sets and gets the LegendPopupIsOpen property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool LegendPopupIsOpen
        {
            get
            {
                return popupLegendIsOpen;
            }
            set
            {
                if (popupLegendIsOpen != value)
                {
                    popupLegendIsOpen = value;
                    RaisePropertyChanged(LegendPopupIsOpenPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="WordcloudPopupIsOpen" /> property's name.
        /// </summary>
        public const string WordcloudPopupIsOpenPropertyName = "WordcloudPopupIsOpen";

        /// <summary>
        /// Sets and gets the WordcloudPopupIsOpen property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool WordcloudPopupIsOpen
        {
            get
            {
                return _wordcloudPopupIsOpen;
            }
            set
            {
                if (_wordcloudPopupIsOpen != value)
                {
                    _wordcloudPopupIsOpen = value;
                    RaisePropertyChanged(WordcloudPopupIsOpenPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowResults" /> property's name.
        /// </summary>
        public const string ShowResultsPropertyName = "ShowResults";

        /// <summary>
        /// Sets and gets the ShowResults property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowResults
        {
            get
            {
                return _showResults;
            }
            set
            {
                if (_showResults != value)
                {
                    _showResults = value;
                    RaisePropertyChanged(ShowResultsPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ShowNames" /> property's name.
        /// </summary>
        public const string ShowNamesPropertyName = "ShowNames";

        /// <summary>
        /// Sets and gets the ShowNames property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowNames
        {
            get
            {
                return _showNames;
            }
            set
            {
                if (_showNames != value)
                {
                    _showNames = value;
                    RaisePropertyChanged(ShowNamesPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="TitleInformationText" /> property's name.
        /// </summary>
        public const string TitleInformationTextPropertyName = "TitleInformationText";

        /// <summary>
        /// Sets and gets the TitleInformationText property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string TitleInformationText
        {
            get
            {
                return _titleInformationText;
            }
            set
            {
                if (_titleInformationText != value)
                {
                    _titleInformationText = value;
                    RaisePropertyChanged(TitleInformationTextPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="InformationText" /> property's name.
        /// </summary>
        public const string InformationTextPropertyName = "InformationText";

        /// <summary>
        /// Sets and gets the InformationText property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string InformationText
        {
            get
            {
                return _informationText;
            }
            set
            {
                if (_informationText != value)
                {
                    _informationText = value;
                    RaisePropertyChanged(InformationTextPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="SelectedLoginType" /> property's name.
        /// </summary>
        public const string SelectedLoginTypePropertyName = "SelectedLoginType";

        /// <summary>
        /// Sets and gets the SelectedLoginType property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public LaunchActivityLoginType SelectedLoginType
        {
            get
            {
                return _selectedLoginType;
            }
            set
            {
                if (_selectedLoginType != value)
                {
                    _selectedLoginType = value;
                    RaisePropertyChanged(SelectedLoginTypePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="SelectedGroupKey" /> property's name.
        /// </summary>
        public const string SelectedGroupKeyPropertyName = "SelectedGroupKey";

        /// <summary>
        /// Sets and gets the SelectedGroupKey property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int SelectedGroupKey
        {
            get
            {
                return _selectedGroupKey;
            }
            set
            {
                if (_selectedGroupKey != value)
                {
                    _selectedGroupKey = value;
                    RaisePropertyChanged(SelectedGroupKeyPropertyName);
                    // Any new group choice also hides the group error that
                    // UserStartActivityExecute displays.
                    GroupSelectionErrorVisibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The <see cref="RandomiseMcOptionsVisibility" /> property's name.
        /// </summary>
        public const string RandomiseMcOptionsVisibilityPropertyName = "RandomiseMcOptionsVisibility";

        /// <summary>
        /// Sets and gets the RandomiseMcOptionsVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility RandomiseMcOptionsVisibility
        {
            get
            {
                return _randomiseMcOptionsVisibility;
            }
            set
            {
                if (_randomiseMcOptionsVisibility != value)
                {
                    _randomiseMcOptionsVisibility = value;
                    RaisePropertyChanged(RandomiseMcOptionsVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="IsCheckedShowScoreDuringActivity" /> property's name.
        /// </summary>
        public const string IsCheckedShowScoreDuringActivityPropertyName = "IsCheckedShowScoreDuringActivity";

        /// <summary>
        /// Sets and gets the IsCheckedShowScoreDuringActivity property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsCheckedShowScoreDuringActivity
        {
            get
            {
                return isCheckedShowScoreDuringActivity;
            }
            set
            {
                if (isCheckedShowScoreDuringActivity != value)
                {
                    isCheckedShowScoreDuringActivity = value;
                    RaisePropertyChanged(IsCheckedShowScoreDuringActivityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="IsCheckedShowResultAtTheEnd" /> property's name.
        /// </summary>
        public const string IsCheckedShowResultAtTheEndPropertyName = "IsCheckedShowResultAtTheEnd";

        /// <summary>
        /// Sets and gets the IsCheckedShowResultAtTheEnd property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsCheckedShowResultAtTheEnd
        {
            get
            {
                return isCheckedShowResultAtTheEnd;
            }
            set
            {
                if (isCheckedShowResultAtTheEnd != value)
                {
                    isCheckedShowResultAtTheEnd = value;
                    RaisePropertyChanged(IsCheckedShowResultAtTheEndPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="IsCheckedRandomiseMcOptions" /> property's name.
        /// </summary>
        public const string IsCheckedRandomiseMcOptionsPropertyName = "IsCheckedRandomiseMcOptions";

        /// <summary>
        /// Sets and gets the IsCheckedRandomiseMcOptions property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsCheckedRandomiseMcOptions
        {
            get
            {
                return isCheckedRandomiseMcOptions;
            }
            set
            {
                if (isCheckedRandomiseMcOptions != value)
                {
                    isCheckedRandomiseMcOptions = value;
                    RaisePropertyChanged(IsCheckedRandomiseMcOptionsPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="SelectedInstitution" /> property's name.
        /// </summary>
        public const string SelectedInstitutionPropertyName = "SelectedInstitution";

        /// <summary>
        /// Sets and gets the SelectedInstitution property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int SelectedInstitution
        {
            get
            {
                return _selectedInstitution;
            }
            set
            {
                if (_selectedInstitution != value)
                {
                    _selectedInstitution = value;
                    RaisePropertyChanged(SelectedInstitutionPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="Username" /> property's name.
        /// </summary>
        public const string UsernamePropertyName = "Username";

        /// <summary>
        /// Sets and gets the Username property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                if (_username != value)
                {
                    _username = value;
                    // The new value is also written to the shared options object. Login later
                    // overwrites that copy with the credentials it actually used.
                    PrivevanQOptions.Instance.Username = value;
                    RaisePropertyChanged(UsernamePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="Password" /> property's name.
        /// </summary>
        public const string PasswordPropertyName = "Password";

        /// <summary>
        /// Sets and gets the Password property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    // Also written to the shared options object, like Username. OnLoadedExecute
                    // fills it from the decrypted saved password.
                    PrivevanQOptions.Instance.Password = value;
                    RaisePropertyChanged(PasswordPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="SaveCredentialsIsChecked" /> property's name.
        /// </summary>
        public const string SaveCredentialsIsCheckedPropertyName = "SaveCredentialsIsChecked";

        /// <summary>
        /// Sets and gets the SaveCredentialsIsChecked property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool SaveCredentialsIsChecked
        {
            get
            {
                return _saveCredentialsIsChecked;
            }
            set
            {
                if (_saveCredentialsIsChecked != value)
                {
                    _saveCredentialsIsChecked = value;
                    // Mirrored into the options object. Login writes it there again after a
                    // successful login.
                    PrivevanQOptions.Instance.SaveCredentials = value;
                    RaisePropertyChanged(SaveCredentialsIsCheckedPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ProxyUsername" /> property's name.
        /// </summary>
        public const string ProxyUsernamePropertyName = "ProxyUsername";

        /// <summary>
        /// Sets and gets the ProxyUsername property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ProxyUsername
        {
            get
            {
                return _proxyUsername;
            }
            set
            {
                if (_proxyUsername != value)
                {
                    _proxyUsername = value;
                    // Mirrored into the options object. The proxy authentication handler also sets
                    // it when the user chooses to save proxy credentials.
                    PrivevanQOptions.Instance.ProxyUsername = value;
                    RaisePropertyChanged(ProxyUsernamePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ProxyPassword" /> property's name.
        /// </summary>
        public const string ProxyPasswordPropertyName = "ProxyPassword";

        /// <summary>
        /// Sets and gets the ProxyPassword property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ProxyPassword
        {
            get
            {
                return _proxyPassword;
            }
            set
            {
                if (_proxyPassword != value)
                {
                    _proxyPassword = value;
                    // Mirrored into the options object, in the same way as ProxyUsername.
                    PrivevanQOptions.Instance.ProxyPassword = value;
                    RaisePropertyChanged(ProxyPasswordPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="SaveProxyCredentialsIsChecked" /> property's name.
        /// </summary>
        public const string SaveProxyCredentialsIsCheckedPropertyName = "SaveProxyCredentialsIsChecked";

        /// <summary>
        /// Sets and gets the SaveProxyCredentialsIsChecked property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool SaveProxyCredentialsIsChecked
        {
            get
            {
                return _saveProxyCredentialsIsChecked;
            }
            set
            {
                if (_saveProxyCredentialsIsChecked != value)
                {
                    _saveProxyCredentialsIsChecked = value;
                    // Mirrored into the options object. OnLoadedExecute sets it to true when saved
                    // proxy credentials are restored.
                    PrivevanQOptions.Instance.SaveProxyCredentials = value;
                    RaisePropertyChanged(SaveProxyCredentialsIsCheckedPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="PreviousQuestionVisibility" /> property's name.
        /// </summary>
        public const string PreviousQuestionVisibilityPropertyName = "PreviousQuestionVisibility";

        /// <summary>
        /// Sets and gets the PreviousQuestionVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility PreviousQuestionVisibility
        {
            get
            {
                return _previousQuestionVisibility;
            }
            set
            {
                if (_previousQuestionVisibility != value)
                {
                    _previousQuestionVisibility = value;
                    RaisePropertyChanged(PreviousQuestionVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="NextQuestionVisibility" /> property's name.
        /// </summary>
        public const string NextQuestionVisibilityPropertyName = "NextQuestionVisibility";

        /// <summary>
        /// Sets and gets the NextQuestionVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility NextQuestionVisibility
        {
            get
            {
                return _nextQuestionVisibility;
            }
            set
            {
                if (_nextQuestionVisibility != value)
                {
                    _nextQuestionVisibility = value;
                    RaisePropertyChanged(NextQuestionVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="UserSelectedInstitutionGroup" /> property's name.
        /// </summary>
        public const string UserSelectedInstitutionGroupPropertyName = "UserSelectedInstitutionGroup";

        /// <summary>
        /// Sets and gets the UserSelectedInstitutionGroup property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public InstitutionGroup UserSelectedInstitutionGroup
        {
            get
            {
                return _userSelectedGroup;
            }
            set
            {
                // Null is ignored, so the stored group cannot be cleared through this setter.
                // While the prepared-question dialog is open, choosing a different group reloads
                // the prepared activities for that group's ID.
                if (value != null && value != _userSelectedGroup)
                {
                    _userSelectedGroup = value;
                    RaisePropertyChanged(UserSelectedInstitutionGroupPropertyName);
                    if (dispatcherTimerGuard)
                    {
                        SetPrepQuestionsForFacilitator(_userSelectedGroup.GroupID);
                    }
                }
            }
        }

        /// <summary>
        /// The <see cref="UserSelectedActivitySearchString" /> property's name.
        /// </summary>
        public const string UserSelectedActivitySearchStringPropertyName = "UserSelectedActivitySearchString";

        /// <summary>
        /// Sets and gets the UserSelectedActivitySearchString property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string UserSelectedActivitySearchString
        {
            get
            {
                return _userSelectedActivitySearchString;
            }
            set
            {
                if (value != _userSelectedActivitySearchString)
                {
                    _userSelectedActivitySearchString = value;
                    RaisePropertyChanged(UserSelectedActivitySearchStringPropertyName);
                    // Filters only while the dialog is open. SetPrepQuestionsForFacilitator clears
                    // the guard before it resets the text to null, so that reset does not trigger
                    // a filter on the list it is about to fill.
                    if (dispatcherTimerGuard)
                    {
                        UpdatePrepQuestionsByActivityName(_userSelectedActivitySearchString);
                    }
                }
            }
        }

        /// <summary>
        /// The <see cref="UserSelectedActivity" /> property's name.
        /// </summary>
        public const string UserSelectedActivityPropertyName = "UserSelectedActivity";

        /// <summary>
        /// Sets and gets the UserSelectedActivity property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Activity UserSelectedActivity
        {
            get
            {
                return _userSelectedActivity;
            }
            set
            {
                // No equality check: every assignment raises PropertyChanged.
                // ViewPreparedQuestions assigns the saved activity back when the dialog is
                // cancelled.
                _userSelectedActivity = value;
                RaisePropertyChanged(UserSelectedActivityPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="UserSelectedQuestion" /> property's name.
        /// </summary>
        public const string UserSelectedQuestionPropertyName = "UserSelectedQuestion";

        /// <summary>
        /// Sets and gets the UserSelectedQuestion property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public object UserSelectedQuestion
        {
            get
            {
                return _userSelectedQuestion;
            }
            set
            {
                // Writes are dropped while UpdateAndSetCurrentQuestion is moving a batch within
                // CurrentBatches.
                if (_ignoreGroup)
                {
                    return;
                }

                // When a batch is selected, its first question is selected instead. The recursive
                // call does the full update, and this call then continues with question null, so
                // nothing more happens.
                var value1 = value as Batch;
                if (value1 != null && value1.Questions.Count > 0)
                {
                    UserSelectedQuestion = value1.Questions[0];
                }

                var question = value as Question;

                if (question != null)
                {
                    // Marked as selected even when it is already the current selection; re-marking
                    // it is all that assigning the same question does.
                    question.IsSelected = true;
                }

                if (question != null && question != _userSelectedQuestion)
                {
                    bool questionChanged = _userSelectedQuestion == null || _userSelectedQuestion != value;
                    _userSelectedQuestion = (Question) value;
                    _userSelectedQuestion.IsSelected = true;

                    // isCurrent tells us the the question being displayed is the last asked one.
                    Question currentlyAskedQuestion = Activity.Instance.CurrentlyAskedQuestion;
                    // True whenever a selection and an asked question both exist. It does not
                    // compare the two; the batch-ID test further down does that.
                    bool isCurrentQuestion = (_userSelectedQuestion != null && currentlyAskedQuestion != null);

                    // The displayed question follows the selection, and the displayed batch is the
                    // one in CurrentBatches that contains it, or null if no batch does.
                    Activity.Instance.CurrentlyDisplayedQuestion = _userSelectedQuestion;
                    Activity.Instance.CurrentlyDisplayedBatch = CurrentBatches.FirstOrDefault(b => b.Questions.Contains(Activity.Instance.CurrentlyDisplayedQuestion));
                    RaisePropertyChanged(UserSelectedQuestionPropertyName);
                    // The correct-answer menu flag depends on the selected question, so its
                    // binding is refreshed together with the selection.
                    RaisePropertyChanged("ShowContextMenuSetCorrectAnswer");

                    if (questionChanged)
                    {
                        // Clears all result collections so that UpdateQuestionType and SetResults
                        // below fill them for the new question only.
                        ResetQuestionVariables();
                    }

                    if (isCurrentQuestion && IsPreparedQuestion)
                    {
                        // In prepared mode, the start/stop toggle shows "started" only when the
                        // selected question belongs to the batch being asked. Example: while batch
                        // 5 is asked, selecting a question from batch 7 sets the toggle to false.
                        IsStartedToggle = currentlyAskedQuestion.BatchID == _userSelectedQuestion.BatchID;
                    }

                    if (questionChanged)
                    {
                        UpdateQuestionType();
                    }

                    // These three read the displayed batch and question set above, so they must
                    // come after those assignments.
                    SetStartCancelButton();
                    ManageTimerControlVisibility();
                    SetResults();
                }
            }
        }

        public bool ShowContextMenuSetCorrectAnswer
        {
            get
            {
                // True only when the selected question's batch is found, that batch has BatchOrder
                // 0 or the question text equals Strings.Blank, and the matching question in the
                // batch has no correct answers yet.
                if (_userSelectedQuestion == null)
                {
                    return false;
                }
                Batch currentBatch = this.CurrentBatches.FirstOrDefault(b => b.ID == this._userSelectedQuestion.BatchID);
                if (currentBatch != null && (currentBatch.BatchOrder == 0 || _userSelectedQuestion.Text == Strings.Blank))
                {
                    Question q = currentBatch.Questions.FirstOrDefault(question => question.ID == _userSelectedQuestion.ID);
                    if (q.CorrectAnswers == null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string SetCorrectMCContextMenuHeader
        {
            get
            {
                // Picks the menu header according to whether the selected question's batch is
                // running. It needs a selected question and a batch with the matching ID in
                // CurrentBatches.
                Batch currentBatch = this.CurrentBatches.FirstOrDefault(b => b.ID == this._userSelectedQuestion.BatchID);
                if (currentBatch.IsRunning)
                {
                    return Strings.SetCorrectMCAnswerWhenRunning;
                }
                else
                {
                    return Strings.SetCorrectMCAnswerWhenNotRunning;
                }
            }
        }
        /// <summary>
        /// The <see cref="MessageText" /> property's name.
        /// </summary>
        public const string MessageTextPropertyName = "MessageText";

        /// <summary>
        /// Sets and gets the MessageText property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string MessageText
        {
            get
            {
                return _messageText;
            }
            set
            {
                if (_messageText != value)
                {
                    _messageText = value;
                    RaisePropertyChanged(MessageTextPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="MessageURL" /> property's name.
        /// </summary>
        public const string MessageURLPropertyName = "MessageURL";

        /// <summary>
        /// Sets and gets the MessageURL property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Uri MessageURL
        {
            get
            {
                return _messageURL;
            }
            set
            {
                if (_messageURL != value)
                {
                    // UpdateUpdateInformation sets this to null and then to the new address, so a
                    // notification is raised even when the address is unchanged.
                    _messageURL = value;
                    RaisePropertyChanged(MessageURLPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="MessageURLName" /> property's name.
        /// </summary>
        public const string MessageURLNamePropertyName = "MessageURLName";

        /// <summary>
        /// Sets and gets the MessageURLName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string MessageURLName
        {
            get
            {
                return _messageURLName;
            }
            set
            {
                if (_messageURLName != value)
                {
                    // Set to null, then to the URL name, in UpdateUpdateInformation.
                    _messageURLName = value;
                    RaisePropertyChanged(MessageURLNamePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="ChangesVisibility" /> property's name.
        /// </summary>
        public const string ChangesVisibilityPropertyName = "ChangesVisibility";

        /// <summary>
        /// Sets and gets the ChangesVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility ChangesVisibility
        {
            get
            {
                return _changesVisibility;
            }
            set
            {
                if (_changesVisibility != value)
                {
                    _changesVisibility = value;
                    RaisePropertyChanged(ChangesVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="Changes" /> property's name.
        /// </summary>
        public const string ChangesPropertyName = "Changes";

        private List<Change> _changes;

        /// <summary>
        /// Sets and gets the Changes property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<Change> Changes
        {
            get
            {
                return _changes;
            }
            set
            {
                // Filled only for update conditions 2 and 3 that come with a change list;
                // ChangesVisibility shows it.
                if (_changes != value)
                {
                    _changes = value;
                    RaisePropertyChanged(ChangesPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="LocalizedStrings" /> property's name.
        /// </summary>
        public const string LocalizedStringsPropertyName = "LocalizedStrings";

        /// <summary>
        /// Holds localized strings.
        /// </summary>
        public Strings LocalizedStrings
        {
            get
            {
                // Same static instance for every view model; SetCulture raises this property so
                // bound text picks up the new UI culture.
                return LocStrings;
            }
        }
        #endregion observable ones

        /// <summary>
        /// List of institutions to display in combo box for user selection.
        /// </summary>
        public Dictionary<int, string> Institutions { get; set; }

        /// <summary>
        /// List of groups to display in combo box for user selection.
        /// </summary>
        public Dictionary<int, string> Groups { get; set; }

        /// <summary>
        /// List of launch types to display in combo box for user selection.
        /// </summary>
        public Dictionary<LaunchActivityLoginType, string> AccessLoginTypes { get; set; }

        #region helpers
        /// <summary>
        /// Gets the current main window.
        /// </summary>
        public Window MainWindow
        {
            get
            {
                // Every helper reads Application.Current on each access, so they work only while
                // the application is running.
                return Application.Current.MainWindow;
            }
        }

        /// <summary>
        /// Gets the current main window grid.
        /// </summary>
        public Grid MainGrid
        {
            get
            {
                // Casts the main window to MainWindow. Its MainContentGrid is a single-slot host:
                // the login, institution, group and activity screens are each swapped in by
                // removing child 0 and adding the next screen.
                return ((MainWindow)Application.Current.MainWindow).MainContentGrid;
            }
        }

        /// <summary>
        /// Gets the current main window border.
        /// </summary>
        public Border MainBorder
        {
            get
            {
                // Returns the window element exposed as MainGrid, a Border. ShowWindow and
                // CollapseWindow show or collapse it.
                return ((MainWindow)Application.Current.MainWindow).MainGrid;
            }
        }

        /// <summary>
        /// Gets the current main window Facilitator url box.
        /// </summary>
        public TextBox MainFacilitatorURLTextBox
        {
            get
            {
                // The facilitator URL box, made visible when an activity starts and rewritten with
                // information text in the LTI layout.
                return ((MainWindow)Application.Current.MainWindow).MainFacilitatorURLTextBox;
            }
        }

        /// <summary>
        /// Gets the current Application Dispatcher.
        /// </summary>
        public Dispatcher MainDispatcher
        {
            get
            {
                // Dispatcher of the application. The timer thread, background tasks and the proxy
                // handler use it to get back onto the UI thread.
                return Application.Current.Dispatcher;
            }
        }

        /// <summary>
        /// Gets the current main window participant tooltip popup.
        /// </summary>
        private Popup ParticipantPopup
        {
            get
            {
                // Searched by name in the window's visual tree on every access. UpdateParticipants
                // does nothing until this search finds the popup.
                return UIHelper.FindChild<Popup>(MainWindow, "popupResult");
            }
        }

        /// <summary>
        /// Gets the floating menu.
        /// </summary>
        private FloatingMenu FloatingMenu
        {
            get
            {
                // Also searched by name on each access; FinaliseOnCreateActivityExecute stores the
                // result in floatingControl.
                return UIHelper.FindChild<FloatingMenu>(MainWindow, "floatingMenu");
            }
        }

        #endregion helpers

        #region observable sources

        /// <summary>
        /// Batches of the current activity in display order. A batch being started is moved just
        /// before the first batch that has not run yet.
        /// </summary>
        public ObservableCollectionEx<Batch> CurrentBatches { get; set; }

        public ObservableCollectionEx<TextResult> TextResults { get; set; }

        public ObservableCollectionEx<HotspotResult> HotspotResults { get; set; }

        /// <summary>
        /// Copies rebuilt by UpdateMCReults for the chart. InitMultipleChoiceResultsList keeps one
        /// entry per option and holds the vote counts and correct flags.
        /// </summary>
        public ObservableCollectionEx<MultipleChoiceResult> MultipleChoiceResults1 { get; set; }

        public ObservableCollectionEx<MultipleChoiceResult> InitMultipleChoiceResultsList { get; set; }

        /// <summary>
        /// Points at LoggedInParticipants or PassiveParticipants itself, not at a copy, so the
        /// popup follows later changes to whichever list is chosen.
        /// </summary>
        public ObservableCollectionEx<Participant> PopupDataContext
        {
            get
            {
                return _popupDataContext;
            }
            set
            {
                if (_popupDataContext != value)
                {
                    _popupDataContext = value;
                    RaisePropertyChanged("PopupDataContext");
                }
            }
        }

        /// <summary>
        /// Sets and gets the UserSelectPreparedQuestionsSource property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollectionEx<Activity> UserSelectPreparedQuestionsSource
        {
            get
            {
                return _userSelectPreparedQuestionsSource;
            }
            set
            {
                if (_userSelectPreparedQuestionsSource != value)
                {
                    _userSelectPreparedQuestionsSource = value;
                    RaisePropertyChanged("UserSelectPreparedQuestionsSource");
                }
            }
        }

        /// <summary>
        /// Sets and gets the UserSelectPreparedQuestions property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollectionEx<Activity> UserSelectPreparedQuestions
        {
            get
            {
                return _userSelectPreparedQuestions;
            }
            set
            {
                if (_userSelectPreparedQuestions != value)
                {
                    _userSelectPreparedQuestions = value;
                    RaisePropertyChanged("UserSelectPreparedQuestions");
                }
            }
        }

        /// <summary>
        /// Sets and gets the PreparedQuestionWindowGroups property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollectionEx<InstitutionGroup> PreparedQuestionWindowGroups
        {
            get
            {
                return _preparedQuestionWindowGroups;
            }
            set
            {
                if (_preparedQuestionWindowGroups != value)
                {
                    _preparedQuestionWindowGroups = value;
                    RaisePropertyChanged("PreparedQuestionWindowGroups");
                }
            }
        }

        /// <summary>
        /// These four lists are refilled on the UI thread by UpdateParticipants each polling tick.
        /// </summary>
        public ObservableCollectionEx<Participant> LoggedInParticipants { get; private set; }

        public ObservableCollectionEx<Participant> ActiveParticipants { get; private set; }

        public ObservableCollectionEx<Participant> PassiveParticipants { get; private set; }

        /// <summary>
        /// Holds at most five participants, each with a ranking icon set by UpdateParticipants.
        /// </summary>
        public ObservableCollectionEx<Participant> TopScores { get; private set; }

        private ObservableCollectionEx<Question> _currentRunningBatchQuestions;

        /// <summary>
        /// Gets the CurrentRunningBatchQuestions property.
        /// </summary>
        public ObservableCollectionEx<Question> CurrentRunningBatchQuestions
        {
            get
            {
                return _currentRunningBatchQuestions;
            }
            private set
            {
                if (_currentRunningBatchQuestions != value)
                {
                    // No change notification is raised. InitAllLists creates the single instance,
                    // and UpdateRunningBatchProgress only clears and refills it.
                    _currentRunningBatchQuestions = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a fastest participant of current question.
        /// </summary>
        public Participant FastestParticipant
        {
            get
            {
                return fastestParticipant;
            }
            set
            {
                // Notifies on every assignment. It is set to null when a batch is started or
                // re-asked, and to the fastest active participant by the polling tick.
                fastestParticipant = value;
                RaisePropertyChanged("FastestParticipant");
            }
        }
        #endregion observable sources

        #region commands

        /// <summary>
        /// Gets the ExitPrivevanQCommand.
        /// </summary>
        public RelayCommand ExitPrivevanQCommand { get; private set; }

        /// <summary>
        /// Gets the WindowLoadedCommand.
        /// </summary>
        public RelayCommand WindowLoadedCommand { get; private set; }

        /// <summary>
        /// Gets the SubmitLoginCommand.
        /// </summary>
        public RelayCommand SubmitLoginCommand { get; private set; }

        /// <summary>
        /// Gets the SubmitGroupCommand.
        /// </summary>
        public RelayCommand SubmitGroupCommand { get; private set; }

        /// <summary>
        /// Gets the ContinueRunningActivityCommand.
        /// </summary>
        public RelayCommand ContinueRunningActivityCommand { get; private set; }

        /// <summary>
        /// Gets the OpenPreparedQuestionCommand.
        /// </summary>
        public RelayCommand OpenPreparedQuestionCommand { get; private set; }

        /// <summary>
        /// Gets the SubmitInstitutionCommand.
        /// </summary>
        public RelayCommand SubmitInstitutionCommand { get; private set; }

        /// <summary>
        /// Gets the NewQuestion Command.
        /// </summary>
        public RelayCommand<string> NewQuestionCommand { get; private set; }

        /// <summary>
        /// Gets the ShowResultCommand.
        /// </summary>
        public RelayCommand ShowResultCommand { get; private set; }

        /// <summary>
        /// Gets the ToggleTextResultNamesCommand.
        /// </summary>
        public RelayCommand ToggleTextResultNamesCommand { get; private set; }

        /// <summary>
        /// Gets the ShowLegendCommand.
        /// </summary>
        public RelayCommand ShowLegendCommand { get; private set; }

        /// <summary>
        /// Gets the ShowWordcloudCommand.
        /// </summary>
        public RelayCommand ShowWordcloudCommand { get; private set; }

        /// <summary>
        /// Gets the AliasAccessCommand.
        /// </summary>
        public RelayCommand AliasAccessCommand { get; private set; }

        /// <summary>
        /// Gets the IdAccessCommand.
        /// </summary>
        public RelayCommand IdAccessCommand { get; private set; }

        /// <summary>
        /// Gets the GroupAccessCommand.
        /// </summary>
        public RelayCommand GroupAccessCommand { get; private set; }
        
        /// <summary>
        /// Passes true, while WaitingPassiveCommand passes false. In both cases the popup's list is
        /// chosen by ShowInactiveParticpantsPanel.
        /// </summary>
        public RelayCommand<RoutedEventArgs> PassiveCommand { get; private set; }

        public RelayCommand<RoutedEventArgs> WaitingPassiveCommand { get; private set; }

        /// <summary>
        /// Gets the ToggleParticpantsPanelViewingCommand.
        /// </summary>
        public RelayCommand ToggleParticpantsPanelViewingCommand { get; private set; }

        /// <summary>
        /// Gets the DeleteTextCommmand.
        /// </summary>
        public RelayCommand<TextResult> DeleteTextCommand { get; private set; }

        /// <summary>
        /// Gets the MuteDeleteTextCommmand.
        /// </summary>
        public RelayCommand<TextResult> MuteDeleteTextCommand { get; private set; } // Mute and delete text

        /// <summary>
        /// Gets the MuteParticipantCommand.
        /// </summary>
        public RelayCommand<Participant> MuteParticipantCommand { get; private set; }

        /// <summary>
        /// Gets the UnmuteParticipantCommand.
        /// </summary>
        public RelayCommand<Participant> UnmuteParticipantCommand { get; private set; }

        /// <summary>
        /// Gets the ClosingWindowCommand.
        /// </summary>
        public RelayCommand<CancelEventArgs> ClosingWindowCommand { get; private set; }

        /// <summary>
        /// Gets the PreviewMouseLeftButtonDownCommand.
        /// </summary>
        public RelayCommand<MouseButtonEventArgs> PreviewMouseLeftButtonDownCommand { get; private set; }

        /// <summary>
        /// Gets the PreviewLeftTouchButtonDownCommand.
        /// </summary>
        public RelayCommand<TouchEventArgs> PreviewLeftTouchButtonDownCommand { get; private set; }

        /// <summary>
        /// Gets the QRCodeVisibilityToggleCommand.
        /// </summary>
        public RelayCommand QRCodeVisibilityToggleCommand { get; private set; }

        /// <summary>
        /// Gets the ShowQRCodeCommand.
        /// </summary>
        public RelayCommand ShowQRCodeCommand { get; private set; }

        /// <summary>
        /// Gets the ShowQuestionImageCommand.
        /// </summary>
        public RelayCommand ShowQuestionImageCommand { get; private set; }

        /// <summary>
        /// Gets the DragDeltaPopUpCommand.
        /// </summary>
        public RelayCommand<DragDeltaEventArgs> DragDeltaPopUpCommand { get; private set; }

        /// <summary>
        /// Gets the DragDeltaResizePopUpCommand.
        /// </summary>
        public RelayCommand<DragDeltaEventArgs> DragDeltaResizePopUpCommand { get; private set; }

        /// <summary>
        /// Gets the CloseActivityPopupCommand.
        /// </summary>
        public RelayCommand CloseActivityPopupCommand { get; private set; }

        /// <summary>
        /// Gets the CloseLegendCommand.
        /// </summary>
        public RelayCommand CloseLegendPopupCommand { get; private set; }

        /// <summary>
        /// Gets the CloseWordcloudWindowCommand.
        /// </summary>
        public RelayCommand CloseWordcloudWindowCommand { get; private set; }

        /// <summary>
        /// Gets the VisitQFCommand.
        /// </summary>
        public RelayCommand VisitQFCommand { get; private set; }

        /// <summary>
        /// Gets the CopyQRCommand.
        /// </summary>
        public RelayCommand<Image> CopyQRCommand { get; private set; }

        /// <summary>
        /// Gets the SaveQRCommand.
        /// </summary>
        public RelayCommand SaveQRCommand { get; private set; }

        /// <summary>
        /// Gets the PrintQRCommand.
        /// </summary>
        public RelayCommand<Image> PrintQRCommand { get; private set; }

        /// <summary>
        /// Gets the ExpandQRCommand.
        /// </summary>
        public RelayCommand ExpandQRCommand { get; private set; }

        /// <summary>
        /// Gets the CloseQRCommand. Only to be used when clicked via floating menu.
        /// </summary>
        public RelayCommand CloseQRCommand { get; private set; }

        /// <summary>
        /// Gets the PreviousQuestionCommand.
        /// </summary>
        public RelayCommand PreviousQuestionCommand { get; private set; }

        /// <summary>
        /// Gets the NextQuestionCommand.
        /// </summary>
        public RelayCommand NextQuestionCommand { get; private set; }

        /// <summary>
        /// Gets the ToggleStartStopCurrentQuestionCommand.
        /// </summary>
        public RelayCommand ToggleStartStopCurrentQuestionCommand { get; private set; }

        /// <summary>
        /// Goes down the same stop path as ToggleStartStopCurrentQuestionCommand, but with
        /// continueExisting set, which skips both the start branch and the server stop call.
        /// </summary>
        public RelayCommand ToggleStartStopCurrentQuestionCommandWithoutCallingStopAPI { get; private set; }

        /// <summary>
        /// Gets the ReaskQuestionCommand.
        /// </summary>
        public RelayCommand ReaskQuestionCommand { get; private set; }

        /// <summary>
        /// Gets the CancelCurrentBatchTimerCommand.
        /// </summary>
        public RelayCommand CancelCurrentBatchTimerCommand { get; private set; }

        /// <summary>
        /// Gets the ClearActivityTextSearchCommand.
        /// </summary>
        public RelayCommand ClearActivityTextSearchCommand { get; private set; }

        /// <summary>
        /// Gets the SetCorrectMCAnswerCommand.
        /// </summary>
        public RelayCommand<object> SetCorrectMCAnswerCommand { get; private set; }

        /// <summary>
        /// Gets the OpenHyperlinkCommand.
        /// </summary>
        public RelayCommand<string> OpenHyperlinkCommand { get; private set; }

        /// <summary>
        /// Gets the CopyWordCloudCommand.
        /// </summary>
        public RelayCommand<WebBrowser> CopyWordCloudCommand { get; private set; }

        /// <summary>
        /// Gets the SaveWordCloudCommand.
        /// </summary>
        public RelayCommand<WebBrowser> SaveWordCloudCommand { get; private set; }
        #endregion commands

        #endregion properties

        #region constructors

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(IDataService dataService)
        {
            // The cast to DataService is needed to reach ProxyAuthenticationRequiredEvent.
            // MainWindowClosing removes the subscription with the same cast.
            _dataService = dataService;
            ((DataService)_dataService).ProxyAuthenticationRequiredEvent += dataService_ProxyAuthenticationRequiredEvent;

            // 2500 ms interval. The timer is created stopped and starts only when an activity
            // screen sets Enabled.
            dispatcherTimer = new System.Timers.Timer(2500);
            dispatcherTimer.Elapsed += new ElapsedEventHandler(RetrieveDataForUpdates);

            // A completed capture becomes a hotspot question in ShowScreenShot; a cancelled
            // capture only shows the main window again.
            capture.ScreenCaptured += ShowScreenShot;
            capture.ScreenCaptureCancelled += TaskBarOpenWindow;

            // Lists are created before commands so that no handler ever meets a null collection.
            InitAllLists();
            InitAllCommands();
            // Runs once at construction, before any window containing a WebBrowser, such as the
            // word cloud, can be opened.
            WebBrowserHelper.FixBrowserVersion();
        }

        /// <summary>
        /// Initializes all of the commands.
        /// </summary>
        private void InitAllCommands()
        {
            #region main window commands

            // No CanExecute delegates are given, so every command here can always execute; buttons
            // are hidden or shown through the visibility properties instead.
            ExitPrivevanQCommand = new RelayCommand(() => MainWindow.Close());
            WindowLoadedCommand = new RelayCommand(OnLoadedExecute);
            SubmitLoginCommand = new RelayCommand(OnSubmitLoginExecute);
            SubmitGroupCommand = new RelayCommand(UserStartActivityExecute);
            ContinueRunningActivityCommand = new RelayCommand(LaunchLastActivityFromLoginData);
            OpenPreparedQuestionCommand = new RelayCommand(ViewPreparedQuestions);
            // Toolbar instant questions pass Strings.Zero as both question text and options.
            NewQuestionCommand = new RelayCommand<string>((type) => SelectQuestionFromTaskBar(type, Strings.Zero, Strings.Zero));
            SubmitInstitutionCommand = new RelayCommand(OnSubmitInstitutionExecute);
            ClosingWindowCommand = new RelayCommand<CancelEventArgs>(MainWindowClosing);
            ShowResultCommand = new RelayCommand(ManagePartiicpantFloatingMenuMode);
            ToggleTextResultNamesCommand = new RelayCommand(ToggleTextResultNames);
            ShowLegendCommand = new RelayCommand(ToggleLegendWindow);
            ShowWordcloudCommand = new RelayCommand(ToggleWordcloudWindow);
            // Both popup commands call BtnPopupOnClick with the routed event arguments, which it
            // uses to find the clicked button.
            PassiveCommand = new RelayCommand<RoutedEventArgs>((e) => { BtnPopupOnClick(e, true); });
            WaitingPassiveCommand = new RelayCommand<RoutedEventArgs>((e) => { BtnPopupOnClick(e, false); });
            ToggleParticpantsPanelViewingCommand = new RelayCommand(ToggleInactiveParticpantListPanel);
            PreviewMouseLeftButtonDownCommand = new RelayCommand<MouseButtonEventArgs>(OnPreviewMouseLeftButtonDown);
            PreviewLeftTouchButtonDownCommand = new RelayCommand<TouchEventArgs>(OnPreviewLeftTouchButtonDown);
            QRCodeVisibilityToggleCommand = new RelayCommand(ToggleQRCodeVisibilityMode);
            ShowQRCodeCommand = new RelayCommand(ShowQRcodePanel);
            ShowQuestionImageCommand = new RelayCommand(ShowVisualImage);
            #endregion main windows commands

            #region text results commands

            DeleteTextCommand = new RelayCommand<TextResult>(OnDeleteText);
            MuteDeleteTextCommand = new RelayCommand<TextResult>(OnMuteDeleteText);
            MuteParticipantCommand = new RelayCommand<Participant>(OnMuteParticipantCommand);
            UnmuteParticipantCommand = new RelayCommand<Participant>(OnUnmuteParticipantCommand);
            #endregion text results commands

            #region floating menu commands
            DragDeltaPopUpCommand = new RelayCommand<DragDeltaEventArgs>(OnDragDeltaPopUp);
            DragDeltaResizePopUpCommand = new RelayCommand<DragDeltaEventArgs>(OnDragDeltaResizePopUp);
            CloseActivityPopupCommand = new RelayCommand(() => ActivityPopupIsOpen = false);
            // Closing the legend also flips ShowLegend, matching ToggleLegendWindow, which flips
            // both values.
            CloseLegendPopupCommand = new RelayCommand(() => { LegendPopupIsOpen = false; ShowLegend = !ShowLegend; });
            CloseWordcloudWindowCommand = new RelayCommand(CloseWordcloudWindow);
            VisitQFCommand = new RelayCommand(VisitQuestionForum);
            CopyQRCommand = new RelayCommand<Image>(CopyQR);
            SaveQRCommand = new RelayCommand(SaveQR);
            PrintQRCommand = new RelayCommand<Image>(PrintQR);
            ExpandQRCommand = new RelayCommand(OnExpandQRCommand);
            CloseQRCommand = new RelayCommand(OnCloseQRCommand);
            // Despite their names, the previous and next question commands only make the
            // start/stop and real-time buttons visible.
            PreviousQuestionCommand = new RelayCommand(ShowResultsWhenChartClicked);
            NextQuestionCommand = new RelayCommand(ShowResultsWhenHotspotImageClicked);
            ToggleStartStopCurrentQuestionCommand = new RelayCommand(() => OnStartActivityExecute(false));
            ToggleStartStopCurrentQuestionCommandWithoutCallingStopAPI = new RelayCommand(() => OnStartActivityExecute(true));
            ReaskQuestionCommand = new RelayCommand(ReaskCurrentQuestion);
            // Setting the search text to null makes the visible list the full source again while
            // the dialog is open.
            ClearActivityTextSearchCommand = new RelayCommand(() => UserSelectedActivitySearchString = null);
            SetCorrectMCAnswerCommand = new RelayCommand<object>(OnSetCorrectMCAnswerCommand);
            CancelCurrentBatchTimerCommand = new RelayCommand(CancelBatch);
            OpenHyperlinkCommand = new RelayCommand<string>(OnOpenHyperlinkCommand);
            CopyWordCloudCommand = new RelayCommand<WebBrowser>(CopyWordCloud);
            SaveWordCloudCommand = new RelayCommand<WebBrowser>(SaveWordCloud);

            #endregion floating menu commands
        }

        /// <summary>
        /// Launches a browser window with the results of the current activity, logged in as the facilitator.
        /// </summary>
        private void VisitQuestionForum()
        {
            // Asks the server for a web login that leads to this activity's results page, using
            // the credentials stored on fix at login. The browser opens only if the returned value
            // differs from Strings.Zero.
            string url = _dataService.FacilitatorLoginWeb(XMLHelper.LoginWeb(fix.Username, fix.Password, Strings.LinkToXorroweb + string.Format(Strings.ActivityResultsPageFormat, Activity.Instance.ID)));

            if (url != Strings.Zero)
            {
                try
                {
                    // Process.Start with a URL opens it through the shell's default handler;
                    // failures are only logged.
                    System.Diagnostics.Process.Start(url);
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat(Strings.CouldntOpenURLToMyAccount, ex);
                }
            }
        }

        /// <summary>
        /// Copies the QR code to clipboard.
        /// </summary>
        /// <param name="image">QR image to copy.</param>
        private void CopyQR(Image image)
        {
            // The image argument is used only for this null check. The bitmap that goes to the
            // clipboard comes from downloading QrSource again, synchronously on the UI thread.
            if (image == null)
            {
                return;
            }

            System.Net.WebClient wc = new System.Net.WebClient();
            byte[] bytes = wc.DownloadData(QrSource);
            MemoryStream ms = new MemoryStream(bytes);
            System.Drawing.Image img1 = System.Drawing.Image.FromStream(ms);

            IDataObject data = new DataObject();
            // Placed as a bitmap with autoConvert enabled. SetDataObject with copy set to true
            // leaves the data on the clipboard after the application exits.
            data.SetData(DataFormats.Bitmap, img1, true);
            Clipboard.SetDataObject(data, true);
        }

        /// <summary>
        /// Saves QR code to a user provided location.
        /// </summary>
        private void SaveQR()
        {
            // The frame is decoded from QrSource before the dialog opens, so the image is fetched
            // even if the user then cancels.
            PngBitmapEncoder pCrEdit = new PngBitmapEncoder();
            pCrEdit.Frames.Add(BitmapFrame.Create(new Uri(QrSource)));
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = Strings.PrivevanQRCode;
            dlg.DefaultExt = Strings.PNG;
            dlg.Filter = Strings.PortableNetworkGraphicsPNGDefault;

            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, so only an explicit true saves. FileMode.Create
            // replaces any existing file with that name.
            if (result == true)
            {
                // Save document
                using (FileStream fS = new FileStream(dlg.FileName, FileMode.Create))
                {
                    pCrEdit.Save(fS);
                }
            }
        }

        /// <summary>
        /// Prints QR code.
        /// </summary>
        /// <param name="qrImage">Local QR code image.</param>
        private void PrintQR(Image qrImage)
        {
            if (qrImage == null)
            {
                return;
            }

            // A new Image outside the visual tree is printed. It has a fixed 595 by 841 size, a
            // 15-unit margin and uniform stretch, and it shares the source of the QR image shown
            // on screen.
            var printableImage = new Image();
            printableImage.Margin = new Thickness(15);
            printableImage.Width = 595;
            printableImage.Height = 841;
            printableImage.Source = qrImage.Source;
            printableImage.Stretch = Stretch.Uniform;

            PrintDialog printDialog = new PrintDialog();
            bool?result = printDialog.ShowDialog();

            if (result == true)
            {
                // Because it is not in any window, it has no layout until it is measured against
                // the printable area and arranged at the origin, which PrintVisual needs.
                printableImage.Measure(new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight));
                printableImage.Arrange(new Rect(new Point(0, 0), printableImage.DesiredSize));
                printDialog.PrintVisual(printableImage, Strings.PrivevanQRCode);
            }
        }

        /// <summary>
        /// Expands QR code to fullscreen.
        /// </summary>
        private void OnExpandQRCommand()
        {
            // Opens a new window on every call. Ownership by the main window keeps it above the
            // main window and closes it with the main window.
            expandedQRWindow = new ExpandedQRWindow();
            expandedQRWindow.Owner = MainWindow;
            expandedQRWindow.Show();
        }

        /// <summary>
        /// Closes the expanded QR window.
        /// </summary>
        private void OnCloseQRCommand()
        {
            // Closes only the most recent expanded window; earlier ones opened by repeated expand
            // commands stay open.
            if (expandedQRWindow != null)
            {
                expandedQRWindow.Close();
            }
        }

        /// <summary>
        /// Copies the current word cloud image to clipboard
        /// </summary>
        /// <param name="wordcloud">Current webbrowser</param>
        private void CopyWordCloud(WebBrowser wordcloud)
        {
            if (wordcloud == null)
            {
                return;
            }

            // a way of capturing the webbrowser
            // a situation this is useful is to capture the rendered word-cloud produced by the tagcloud javascript
            var bounds = VisualTreeHelper.GetDescendantBounds(wordcloud);
            // The offset is the browser's top-left corner in screen coordinates. Everything at
            // that screen position is copied, including any window covering the browser.
            var offset = wordcloud.PointToScreen(bounds.TopLeft);

            var source = new System.Drawing.Point((int)offset.X, (int)offset.Y);
            var target = new System.Drawing.Point(0, 0);

            System.Drawing.Bitmap bitmap1 = new System.Drawing.Bitmap((int)bounds.Width, (int)bounds.Height);
            System.Drawing.Graphics graphic1 = System.Drawing.Graphics.FromImage(bitmap1);

            // Copies the browser area from the screen into the bitmap, starting at its top-left
            // corner.
            graphic1.CopyFromScreen(source.X, source.Y, target.X, target.Y, new System.Drawing.Size((int)bounds.Width, (int)bounds.Height));
            IDataObject data = new DataObject();
            // The bitmap goes to the clipboard in the same way as CopyQR, kept after the
            // application exits.
            data.SetData(DataFormats.Bitmap, bitmap1, true);
            Clipboard.SetDataObject(data, true);
        }

        /// <summary>
        /// Saves the current word cloud image to a user provided location.
        /// Uses the current webbrowser - a situation this is useful is to capture the rendered word-cloud produced by the tagcloud javascript
        /// </summary>
        /// <param name="wordcloud">Current webbrowser</param>
        private void SaveWordCloud(WebBrowser wordcloud)
        {
            if (wordcloud == null)
            {
                return;
            }

            // a way of capturing the webbrowser
            // a situation this is useful is to capture the rendered word-cloud produced by the tagcloud javascript
            var bounds = VisualTreeHelper.GetDescendantBounds(wordcloud);
            var offset = wordcloud.PointToScreen(bounds.TopLeft);

            var source = new System.Drawing.Point((int)offset.X, (int)offset.Y);
            var target = new System.Drawing.Point(0, 0);

            System.Drawing.Bitmap bitmap1 = new System.Drawing.Bitmap((int)bounds.Width, (int)bounds.Height);
            System.Drawing.Graphics graphic1 = System.Drawing.Graphics.FromImage(bitmap1);

            graphic1.CopyFromScreen(source.X, source.Y, target.X, target.Y, new System.Drawing.Size((int)bounds.Width, (int)bounds.Height));

            // The captured GDI bitmap is turned into a WPF BitmapSource sized to the browser's
            // ActualWidth and ActualHeight, and then PNG-encoded for saving.
            int screenWidth = (int)wordcloud.ActualWidth;
            int screenHeight = (int)wordcloud.ActualHeight;
            BitmapSource source1 = Imaging.CreateBitmapSourceFromHBitmap(bitmap1.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(screenWidth, screenHeight));

            PngBitmapEncoder pCrEdit = new PngBitmapEncoder();
            pCrEdit.Frames.Add(BitmapFrame.Create(source1));
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = Strings.PrivevanWordcloud;
            dlg.DefaultExt = Strings.PNG;
            dlg.Filter = Strings.PortableNetworkGraphicsPNGDefault;

            // Only an explicit true from the dialog writes the file; FileMode.Create replaces an
            // existing file.
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // Save document
                using (FileStream fS = new FileStream(dlg.FileName, FileMode.Create))
                {
                    pCrEdit.Save(fS);
                }
            }
        }

        /// <summary>
        /// Bound to PreviousQuestionCommand. It only makes the start/stop and real-time buttons
        /// visible.
        /// </summary>
        private void ShowResultsWhenChartClicked()
        {
            StartStopBtnVisibility = Visibility.Visible;
            BtnRealTimeVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Bound to NextQuestionCommand. Its body is the same as ShowResultsWhenChartClicked.
        /// </summary>
        private void ShowResultsWhenHotspotImageClicked()
        {
            StartStopBtnVisibility = Visibility.Visible;
            BtnRealTimeVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Stops the selected batch if it is running and sets the given option as correct answer.
        /// </summary>
        /// <param name="answer">Option to set as correct answer.</param>
        private void OnSetCorrectMCAnswerCommand(object answer)
        {
            // If the selected question's batch is running, it is stopped first, using the same
            // steps as the stop branch of OnStartActivityExecute, so a correct answer is always
            // set on a stopped batch.
            if (CurrentBatches.FirstOrDefault(b => b.ID == _userSelectedQuestion.BatchID).IsRunning)
            {
                try
                {
                    ProgressText = Strings.Ended;
                    if (!IsPreparedQuestion)
                    {
                        StartStopBtnVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        StartStopBtnVisibility = Visibility.Collapsed;
                        ReaskBtnVisibility = Visibility.Visible;
                    }

                    // A failed stop call only shows a message; the local reset below still runs.
                    if (!_dataService.StopCurrentQuestion(XMLHelper.Dummy(), Activity.Instance.ID))
                    {
                        messageWindow = new MessageWindow();
                        messageWindow.Owner = MainWindow;
                        messageWindow.ArrangeButtons(MessageWindow.MessageButtons.Ok);
                        InformationText = Strings.CouldntConnectToServer;
                        messageWindow.ShowDialog();
                    }
                    // Timed batches have their countdown stopped and reset to the batch's full
                    // limit.
                    if (Activity.Instance.CurrentlyAskedBatch.TimeLimit > 0)
                    {
                        fixedMainControl.countDownTimerControl.StopTimer();
                        fixedMainControl.countDownTimerControl.resetTimer((int)Activity.Instance.CurrentlyAskedBatch.TimeLimit);
                    }
                    // After this nothing is asked, and every batch is marked as not running.
                    Activity.Instance.CurrentlyAskedQuestion = null;
                    Activity.Instance.CurrentlyAskedBatch = null;
                    foreach (Batch batch in CurrentBatches)
                    {
                        batch.IsRunning = false;
                    }
                    IsStartedToggle = false;

                    // Results are revealed once the batch ends; SetResults then redraws them.
                    ShowResults = true;
                    ManageResultsVisibility();
                    SetResults();
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to complete operation!", ex);
                }
            }

            // A null answer only stops the batch.
            if (answer != null)
            {
                // Returned bool is success of call
                bool OK = _dataService.UpdateInstantQuestionCorrectAnswer(XMLHelper.UpdateQuestionScore(answer.ToString()), Activity.Instance.ID, Activity.Instance.CurrentlyDisplayedQuestion.ID);
                // The local correct answer is replaced by the single chosen option only after the
                // server accepts it, so SetResults can then colour the chart bars as correct or
                // wrong.
                if (OK)
                {
                    Activity.Instance.CurrentlyDisplayedQuestion.CorrectAnswers = new string[] { answer.ToString() };

                    SetResults();
                }
            }
        }

        /// <summary>
        /// Updates the data model with data retrieved from API, for live updates.
        /// </summary>
        /// <param name="source">Timer object that triggers .</param>
        /// <param name="e">Arguments for elapsed time.</param>
        private void RetrieveDataForUpdates(object source, ElapsedEventArgs e)
        {
            // This is to ensure session will not expire during the activity.
            if (fix.TokenExpiry.AddSeconds(-30) < DateTime.Now)
            {
                // The session is renewed on the first tick where the token expires within 30
                // seconds. Example: a token expiring at 10:00:00 is renewed on any tick from
                // 09:59:30 onward. The returned facilitator replaces fix.
                fix = _dataService.reLogin(XMLHelper.Dummy(), fix);
            }
            // Stopping the timer inside the try means the finally block always restarts it, unless
            // exited is set or the timer is gone.
            try
            {
                // Prevent timer from fireing again until previous ticks have completed.
                dispatcherTimer.Stop();
                // Server polling happens only once an activity ID is set; without one, only the
                // result and popup refreshes further down run.
                if (Activity.Instance.ID > 0)
                {
                    // One server call reports whether the activity still runs. Connection and
                    // server errors each show their own banner and end the tick early, but the
                    // finally block still restarts the timer.
                    var activityState = _dataService.FacilitatorRunningActivity(XMLHelper.Dummy());

                    if (activityState == ActivityRunningState.NotRunning)
                    {
                        // Invoke blocks this pool thread until the user closes the timeout
                        // message. Setting exited then makes the finally block close the main
                        // window instead of restarting the timer.
                        MainDispatcher.Invoke(new Action(() =>
                        {
                            messageWindow = new MessageWindow();
                            messageWindow.Owner = MainWindow;
                            messageWindow.ArrangeButtons(MessageWindow.MessageButtons.Ok);
                            InformationText = Strings.ThisActivityHasTimedOut;
                            messageWindow.ShowDialog();
                            exited = true;
                        }));
                    }
                    else if (activityState == ActivityRunningState.ConnectionError)
                    {
                        // The two banners exclude each other: showing one always hides the other.
                        ConnectionErrorVisibility = Visibility.Visible;
                        ServerErrorVisibility = Visibility.Collapsed;
                        return;
                    }
                    else if (activityState == ActivityRunningState.ServerError)
                    {
                        ServerErrorVisibility = Visibility.Visible;
                        ConnectionErrorVisibility = Visibility.Collapsed;
                        return;
                    }

                    // A successful status check clears both error banners and refreshes the batch
                    // progress percentage.
                    BatchCompletionPercentage = Activity.Instance.BatchCompletionPercentage;
                    ConnectionErrorVisibility = Visibility.Collapsed;
                    ServerErrorVisibility = Visibility.Collapsed;

                    // A fresh participant list is fetched each tick. The active and passive
                    // sequences below are lazy queries over it, and they become lists before being
                    // passed to the UI thread.
                    List<Participant> currentlyLoggedInParticipantsListCopy = _dataService.GetParticipants(XMLHelper.Dummy(), Activity.Instance.ID);

                    // A participant is active only with status All_Answered; everyone else is
                    // passive.
                    List<int> answeredParticipantIds = currentlyLoggedInParticipantsListCopy.Where(participant => participant.Status == ParticipantStatus.All_Answered).Select(participant => participant.ID).ToList();
                    var activeParticipants = currentlyLoggedInParticipantsListCopy.Where(participant => answeredParticipantIds.Contains(participant.ID));
                    var passiveParticipants = currentlyLoggedInParticipantsListCopy.Where(participant => !answeredParticipantIds.Contains(participant.ID));
                    // Top five by total score, highest first, with ties broken by the smaller
                    // total response time. Participants without a score are left out.
                    var topScores = activeParticipants.Where(participant => participant.Total_Score.HasValue).OrderByDescending(participant => participant.Total_Score).ThenBy(participant => participant.TotalResponseTime).Take(5).ToList();
                    // The participant with the smallest Fastest_Time value is picked; participants
                    // without a value are left out.
                    var fastestParticipant = activeParticipants.Where(participant => participant.Fastest_Time.HasValue).OrderBy(participant => participant.Fastest_Time).FirstOrDefault();

                    // All collection changes are made on the UI thread through Invoke, so the
                    // bound collections are only ever changed by that thread.
                    MainDispatcher.Invoke(new Action(() => { UpdateParticipants(currentlyLoggedInParticipantsListCopy, activeParticipants.ToList(), passiveParticipants.ToList(), topScores.ToList(), fastestParticipant); }));

                    // New answers for the asked batch are merged into the copy of that batch held
                    // in CurrentBatches, found by ID.
                    if (Activity.Instance.CurrentlyAskedBatch != null)
                    {
                        UpdateAnswers(CurrentBatches.FirstOrDefault(batch => batch.ID == Activity.Instance.CurrentlyAskedBatch.ID));
                    }
                }

                // Results are redrawn only when they are shown, at least one participant is logged
                // in and isResultChanged is set.
                if (ShowResults && LoggedInParticipants.Count > 0 && isResultChanged)
                {
                    SetResults();
                }

                // Progress bars in the activity popup are recomputed only while the popup is open.
                if (ActivityPopupIsOpen)
                {
                    UpdateRunningBatchProgress();
                }
            }
            catch (Exception exception)
            {
                // Any failure in a tick goes to the console only; the finally block still runs.
                System.Console.WriteLine(exception);
            }
            finally
            {
                // After a timeout the window is closed on the UI thread; otherwise the timer
                // restarts for the next tick.
                if (exited)
                {
                    MainDispatcher.Invoke(new Action(() => MainWindow.Close()));
                }
                else
                {
                    try
                    {
                        // Start runs only if the timer still exists; any exception from starting
                        // it is swallowed.
                        if (dispatcherTimer != null)
                        {
                            dispatcherTimer.Start();
                        }
                    }
                    catch { /* can occur when activity is already finished */ }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke from the polling tick. It rebuilds the three
        /// participant lists, publishes their counts as strings, replaces the fastest participant
        /// when one exists, and ranks the top scores with icons.
        /// </summary>
        private void UpdateParticipants(List<Participant> currentlyLoggedInParticipantsListCopy,
            List<Participant> activeParticipants, List<Participant> passiveParticipants,
            List<Participant> topScores, Participant fastestParticipant)
        {
            // Nothing is updated while the participant popup cannot be found in the window.
            if (ParticipantPopup == null)
            {
                return;
            }

            // Update status icons for all the participants
            currentlyLoggedInParticipantsListCopy.ForEach(participant => { UpdateParticipantStatus(participant); });
            // The active and passive lists hold the same Participant objects as the full list, so
            // a muted mark made through any of them shows in all of them.
            activeParticipants.ForEach(participant => UpdateParticipantStatus(participant));
            passiveParticipants.ForEach(participant => UpdateParticipantStatus(participant));

            // Update logged in participants
            LoggedInParticipants.Clear();
            // Inserting at index 0 reverses the server order, so the last participant returned is
            // listed first.
            currentlyLoggedInParticipantsListCopy.ForEach(participant => LoggedInParticipants.Insert(0, participant));

            // Update active participants
            ActiveParticipants.Clear();
            activeParticipants.ForEach(participant => ActiveParticipants.Insert(0, participant));
            ActiveNumber = ActiveParticipants.Count.ToString();

            // Update inactive participants
            PassiveParticipants.Clear();
            passiveParticipants.ForEach(participant => PassiveParticipants.Insert(0, participant));
            PassiveNumber = PassiveParticipants.Count.ToString();

            // Update fastest participant
            if (fastestParticipant != null)
            {
                // A tick without any answer times keeps the previous fastest participant.
                FastestParticipant = fastestParticipant;
            }
            // Update top scores

            if (topScores.Count > 0)
            {
                // Rank rules: a score equal to the previous one stays on the same rank and
                // increases position; a lower score moves rank past the whole tied group. Example
                // with scores 10, 10, 8, 8, 5: First, FirstEqual, Third, ThirdEqual, Fifth.
                TopScores.Clear();
                RankIconType iconPosition = RankIconType.None;
                int rank = 1;
                int position = 1;
                int previousScore = 0;
                if (topScores.Count > 0)
                {
                    // Scores are compared after conversion to int, which truncates, so 7.9 and 7.2
                    // count as tied.
                    double temp = (double)topScores[0].Total_Score;
                    previousScore = (int)temp;
                }
                for (int i = 0; i < topScores.Count; i++)
                {
                    Participant top = topScores[i];
                    // The leader always gets First, even when the next score ties it; the tied
                    // participants after it get FirstEqual.
                    if (i == 0)
                    {
                        top.ScorePosition = RankIconType.First;
                        TopScores.Add(top);
                    }
                    else
                    {
                        if ((int)top.Total_Score == previousScore)
                        {
                            position++;
                        }
                        else
                        {
                            // Rank jumps by the size of the tied group that just ended. Example:
                            // after two participants at rank 1, the next lower score gets rank 3.
                            rank = rank + position;
                            position = 1;
                        }

                        // With at most five entries, rank never goes above 5, so every case is
                        // covered by the switch.
                        switch(rank)
                        {
                            case 1: if (position == 1) iconPosition = RankIconType.First;
                                    else iconPosition = RankIconType.FirstEqual;
                                    break;
                            case 2: if (position == 1) iconPosition = RankIconType.Second;
                                    else iconPosition = RankIconType.SecondEqual;
                                    break;
                            case 3: if (position == 1) iconPosition = RankIconType.Third;
                                    else iconPosition = RankIconType.ThirdEqual;
                                    break;
                            case 4: if (position == 1) iconPosition = RankIconType.Fourth;
                                    else iconPosition = RankIconType.FourthEqual;
                                    break;
                            case 5: if (position == 1) iconPosition = RankIconType.Fifth;
                                    else iconPosition = RankIconType.FifthEqual;
                                    break;
                        }
                        previousScore = (int)top.Total_Score;
                        top.ScorePosition = iconPosition;
                        TopScores.Add(top);

                    }
                }
            }
        }

        /// <summary>
        /// Updates if participant has been muted so that his/her results will not be included in results
        /// </summary>
        private void UpdateParticipantStatus(Participant participant)
        {
            // Muted IDs kept locally override whatever status the server sent, on every tick, so
            // muting survives each refresh.
            if (Activity.Instance.MutedParticipants.Contains(participant.ID))
            {
                participant.Status = ParticipantStatus.Muted;
                participant.Muted = true;
            }
        }

        /// <summary>
        /// Executes when the client requests the logging in process.
        /// </summary>
        private void OnSubmitLoginExecute()
        {
             Login();
        }

        /// <summary>
        /// Executes when the user clicks either start or stop button of the current question.
        /// </summary>
        private void OnStartActivityExecute(bool continueExisting = false)
        {
            try
            {
                // The start branch runs only when the toggle shows stopped, the activity is
                // prepared and the call is not a continue; every other call goes to the stop
                // branch.
                if (!IsStartedToggle && IsPreparedQuestion && !continueExisting)
                {
                    // Stops here if the question limit message was shown.
                    if (!CheckLimitation(false))
                    {
                        return;
                    }

                    // The selected question's batch is started on the server. Only when that call
                    // succeeds does it become the asked and displayed batch locally.
                    var newQuestionBatch = UserSelectedQuestion as Question;
                    Batch nextBatch = null;
                    if (newQuestionBatch != null && newQuestionBatch.BatchID > 0)
                    {
                        nextBatch = CurrentBatches.FirstOrDefault(x => x.ID == newQuestionBatch.BatchID);

                        foreach (var batch in CurrentBatches)
                        {
                            batch.IsRunning = false;
                        }

                        // The fastest participant from the previous batch is cleared before the
                        // new batch starts.
                        FastestParticipant = null;
                        if (_dataService.SetCurrentBatchForCurrentActivity(XMLHelper.SetCurrentBatch(newQuestionBatch.BatchID)))
                        {
                            UpdateAndSetCurrentQuestion(newQuestionBatch, nextBatch);
                        }
                        // Timed batches load their full limit into the countdown and start it.
                        if (nextBatch.TimeLimit > 0)
                        {
                            fixedMainControl.countDownTimerControl.SetTimer((int)nextBatch.TimeLimit, true, true);
                            fixedMainControl.countDownTimerControl.StartTimer();
                        }
                    }
                }
                else
                {
                    // The stop branch selects the asked question again, so the view returns to it
                    // before its results are revealed.
                    ProgressText = Strings.Ended;
                    UserSelectedQuestion = Activity.Instance.CurrentlyAskedQuestion;

                    if (!IsPreparedQuestion)
                    {
                        StartStopBtnVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        StartStopBtnVisibility = Visibility.Collapsed;
                        ReaskBtnVisibility = Visibility.Visible;
                    }

                    // continueExisting skips the server stop call but still runs the local reset
                    // below.
                    if (!continueExisting && !_dataService.StopCurrentQuestion(XMLHelper.Dummy(), Activity.Instance.ID))
                    {
                        messageWindow = new MessageWindow();
                        messageWindow.Owner = MainWindow;
                        messageWindow.ArrangeButtons(MessageWindow.MessageButtons.Ok);
                        InformationText = Strings.CouldntConnectToServer;
                        logger.Error(Strings.CouldntConnectToServer);
                        messageWindow.ShowDialog();
                    }
                    // Timed batches have their countdown stopped and reset to the full limit, as
                    // in OnSetCorrectMCAnswerCommand.
                    if (Activity.Instance.CurrentlyAskedBatch.TimeLimit > 0)
                    {
                        fixedMainControl.countDownTimerControl.StopTimer();
                        fixedMainControl.countDownTimerControl.resetTimer((int)Activity.Instance.CurrentlyAskedBatch.TimeLimit);
                    }
                    // Nothing is asked after this, and every batch is marked as not running.
                    Activity.Instance.CurrentlyAskedQuestion = null;
                    Activity.Instance.CurrentlyAskedBatch = null;

                    foreach (var batch in CurrentBatches)
                    {
                        batch.IsRunning = false;
                    }

                    IsStartedToggle = false;

                    // Results are revealed once the batch stops.
                    ShowResults = true;

                    ManageResultsVisibility();
                    SetResults();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unable to complete operation!", ex);
            }
        }

        /// <summary>
        /// Updating and Setting current question with a batch provided
        /// </summary>
        /// <param name="question">Current Question of which will be displayed</param>
        /// <param name="batch">Current batch of which will be displayed</param>
        private void UpdateAndSetCurrentQuestion(Question question, Batch batch)
        {
            // Marks the batch as run and running, then moves it to just before the first batch
            // that has not run yet, or to the end when all have run. Example: with A and B already
            // run, starting D in [A, B, C, D] gives [A, B, D, C].
            if (batch != null)
            {
                batch.HasAlreadyRun = true;
                batch.IsRunning = true;
                // While the batch is out of the collection, writes to UserSelectedQuestion are
                // ignored.
                _ignoreGroup = true;

                if (CurrentBatches.Contains(batch))
                {
                    CurrentBatches.Remove(batch);
                }
                // insert before the first batch that has not run yet
                var tempUpdatedBatch = CurrentBatches.FirstOrDefault(b => !b.HasAlreadyRun);

                int newbatchIndex = CurrentBatches.Count;
                if (tempUpdatedBatch != null)
                {
                    newbatchIndex = CurrentBatches.IndexOf(tempUpdatedBatch);
                    if (newbatchIndex < 0)
                    {
                        newbatchIndex = 0;
                    }
                }
                CurrentBatches.Insert(newbatchIndex, batch);

                Activity.Instance.CurrentlyAskedBatch = Activity.Instance.CurrentlyDisplayedBatch = batch;
                _ignoreGroup = false;

                // Any running countdown is cancelled; callers start a new one after this returns
                // if the batch has a time limit.
                fixedMainControl.countDownTimerControl.CancelCurrentTimer();

            }

            // The chained assignment sets the displayed question first, then the asked one, then
            // the selection, so the UserSelectedQuestion setter already sees the new displayed
            // question.
            UserSelectedQuestion = Activity.Instance.CurrentlyAskedQuestion = Activity.Instance.CurrentlyDisplayedQuestion = question;
            UpdateQuestionType();
            ProgressText = Strings.BatchInProgress;
            IsStartedToggle = true;

            // Results stay hidden while the batch runs, and the loading view shows instead.
            ShowResults = false;
            ManageResultsVisibility();
        }

        /// <summary>
        /// Re-asks the currently selected question.
        /// </summary>
        public void ReaskCurrentQuestion()
        {
            // The limit is checked with the number of questions in the displayed batch.
            if (!CheckLimitation(false))
            {
                return;
            }

            // The buttons switch to stop mode before the server call, whatever the call returns.
            ReaskBtnVisibility = Visibility.Collapsed;
            StartStopBtnVisibility = Visibility.Visible;
            // Re-asks only when nothing is marked as started.
            if (!IsStartedToggle)
            {
                
                Question newQuestion = UserSelectedQuestion as Question;

                if (newQuestion != null && newQuestion.BatchID > 0)
                {
                    foreach (Batch b in CurrentBatches)
                    {
                        b.IsRunning = false;
                    }
                    FastestParticipant = null;

                    Batch currentBatch = null;
                    // The server re-asks the batch. The current batch it returns, not the local
                    // copy, becomes the asked batch, and its first question is shown.
                    var result = _dataService.ReaskBatchForCurrentActivity(XMLHelper.Dummy(), newQuestion.BatchID);

                    if (result == true)
                    {
                        currentBatch = _dataService.GetCurrentBatchFromCurrentActivity(XMLHelper.Dummy());

                        if (currentBatch != null)
                        {
                            var question = currentBatch.Questions[0];
                            UpdateAndSetCurrentQuestion(question, currentBatch);
                            if (currentBatch.TimeLimit > 0)
                            {
                                fixedMainControl.countDownTimerControl.SetTimer((int)currentBatch.TimeLimit, true, true);
                                fixedMainControl.countDownTimerControl.StartTimer();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server whether a free user may ask count more questions: 1 for instant
        /// questions, otherwise the number of questions in the displayed batch. Any reply other
        /// than Strings.Zero is shown as a notice with OK and buy buttons; a false dialog result
        /// opens the web link. In that case the method returns false and the caller stops.
        /// </summary>
        private bool CheckLimitation(bool reaskClicked = false)
        {
            int count = 1;
            if (reaskClicked)
            {
                count = 1;
            }
            else
            {
                count = Activity.Instance.CurrentlyDisplayedBatch.Questions.Count();
            }

            var limitationMsg = _dataService.GetFreeUserQuestionLimit(XMLHelper.Dummy(), count);
            if (limitationMsg != Strings.Zero)
            {
                messageWindow = new MessageWindow();
                TitleInformationText = Strings.Notification;
                messageWindow.Owner = MainWindow;
                messageWindow.ArrangeButtons(MessageWindow.MessageButtons.OkBuy);
                InformationText = limitationMsg;
                var dialogResult = messageWindow.ShowDialog();
                if (dialogResult == false)
                {
                    System.Diagnostics.Process.Start(Strings.LinkToXorroweb);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cancels the timer of the currently asked batch.
        /// </summary>
        private void CancelBatch()
        {
            // On success the local countdown is cancelled and the asked batch's TimeLimit is set
            // to 0. ManageTimerControlVisibility then hides the timer when that batch is also the
            // one displayed. On failure only a message is shown.
            if (_dataService.CancelCurrentBatchTimer(XMLHelper.Dummy()))
            {
                fixedMainControl.countDownTimerControl.CancelCurrentTimer();
                Batch batch = CurrentBatches.FirstOrDefault(b => b.ID == Activity.Instance.CurrentlyAskedBatch.ID);
                if (batch != null)
                {
                    batch.TimeLimit = 0;
                }
                ManageTimerControlVisibility();
            }
            else
            {
                messageWindow = new MessageWindow();
                messageWindow.Owner = MainWindow;
                messageWindow.ArrangeButtons(MessageWindow.MessageButtons.Ok);
                InformationText = Strings.CouldntConnectToServer;
                messageWindow.ShowDialog();
            }
        }
        /// <summary>
        /// Updates the questions of the currently running batch and their progress.
        /// </summary>
        private void UpdateRunningBatchProgress()
        {
            // Rebuilds the running-batch list from the asked batch's questions; it stays empty
            // when nothing is asked.
            CurrentRunningBatchQuestions.Clear();
            if (Activity.Instance.CurrentlyAskedBatch != null)
            {
                foreach (var question in Activity.Instance.CurrentlyAskedBatch.Questions)
                {
                    CurrentRunningBatchQuestions.Add(question);
                }

                int count = 0;
                foreach (Question question in Activity.Instance.CurrentlyAskedBatch.Questions)
                {
                    count += question.ParticipantAnswersList.Count();
                    // Progress is an integer percentage, for example 7 answers of 20 participants
                    // gives 35. It divides by the logged-in count and stays 0 while nobody is
                    // logged in.
                    question.QuestionProgress = LoggedInParticipants.Count() > 0 ? question.ParticipantAnswersList.Count() * 100 / LoggedInParticipants.Count() : 0;
                }
            }
        }
        #endregion constructors

        #region login functions
        /// <summary>
        /// Prepares institution selection user control.
        /// </summary>
        private void SetInstitutions()
        {
            // Replaces the login screen with institution selection; the list comes from the
            // facilitator record.
            Institutions = fix.Institutions;
            institutionSelectionWindow = new InstitutionSelection();
            MainGrid.Children.RemoveAt(0);
            MainGrid.Children.Add(institutionSelectionWindow);
            institutionSelectionWindow.Focus();
        }

        /// <summary>
        /// Executes when the client requests the loading of user specified institution.
        /// </summary>
        private void OnSubmitInstitutionExecute()
        {
            // The chosen institution is stored on fix before its groups are fetched on a
            // background task. That task hands the groups to SetGroups on the UI thread with
            // BeginInvoke.
            fix.InstitutionId = SelectedInstitution;
            Task t = Task.Factory.StartNew(new Action(RetrieveAllActivities));
            t.WaitWithPumping();
        }

        /// <summary>
        /// Prepares the activity selection user control.
        /// </summary>
        /// <param name="groupsToList">List of groups in id/activity pairs.</param>
        private void SetGroups(Dictionary<int, string> groupsToList)
        {
            // Runs on the UI thread. Access types are filled before the group screen is created,
            // so its lists are ready when it appears.
            Groups = groupsToList;
            PopuateAccessTypes();

            groupSelectionWindow = new GroupSelection();
            MainGrid.Children.RemoveAt(0);
            MainGrid.Children.Add(groupSelectionWindow);
        }

        /// <summary>
        /// Populates accesstype if PrivevanQOption settings allow
        /// </summary>
        private void PopuateAccessTypes()
        {
            // Adds one display string for each login type in the preferences. Dictionary.Add
            // throws on a type that is already present, so the preference list and the dictionary
            // must not share a type when this runs.
            foreach (LaunchActivityLoginType loginType in PrivevanQOptions.Instance.Preferences.Login_types)
            {
                switch (loginType)
                {
                    case (LaunchActivityLoginType.ID_Alias):
                        AccessLoginTypes.Add(loginType, Strings.IDAliasAccessType);
                        break;

                    case (LaunchActivityLoginType.Alias):
                        AccessLoginTypes.Add(loginType, Strings.AliasAccessType);
                        break;

                    case (LaunchActivityLoginType.ID):
                        AccessLoginTypes.Add(loginType, Strings.IDAccessType);
                        break;

                    case (LaunchActivityLoginType.SelectedGroup):
                        AccessLoginTypes.Add(loginType, Strings.GroupAccessType);
                        break;

                    default:
                        break;
                }
            }
            // The preselected login type comes from preferences, whether or not it was added
            // above.
            SelectedLoginType = PrivevanQOptions.Instance.Preferences.Default_login_type;
  
            // Maps the preferred show-score type to the two check boxes: None clears both,
            // End_Only and During_Only each check one, and any other value checks both.
            switch (PrivevanQOptions.Instance.Preferences.Show_score_type)
            {
                case LaunchActivityShowScoreType.None:
                    IsCheckedShowResultAtTheEnd = false;
                    IsCheckedShowScoreDuringActivity = false;
                    break;
                case LaunchActivityShowScoreType.End_Only:
                    IsCheckedShowResultAtTheEnd = true;
                    IsCheckedShowScoreDuringActivity = false;
                    break;
                case LaunchActivityShowScoreType.During_Only:
                    IsCheckedShowResultAtTheEnd = false;
                    IsCheckedShowScoreDuringActivity = true;
                    break;
                default:
                    IsCheckedShowResultAtTheEnd = true;
                    IsCheckedShowScoreDuringActivity = true;
                    break;
            }
        }

        /// <summary>
        /// Executes when the client requests the create new activity.
        /// </summary>
        private void OnCreateActivityExecute()
        {
            // Launches a new activity for the current institution with the chosen group, login
            // type, show-score type and randomise option.
            var selectedGroup = SelectedGroupKey;
            var selectedLoginType = SelectedLoginType;

            LaunchActivityRandomiseType randomiseOptions = GetSelectedRandomiseMcOptions();
            LaunchActivityShowScoreType showScore = GetSelectedShowScoreStype();

            XElement launchXML = XMLHelper.LaunchActivity(selectedLoginType, showScore, randomiseOptions, selectedGroup);
            // A failed launch returns without a message and leaves the group screen in place.
            if (!_dataService.LaunchActivity(launchXML, fix.InstitutionId))
            {
                // fail of launching
                return;
            }

            FinaliseOnCreateActivityExecute();
        }

        /// <summary>
        /// Reverse of the mapping in PopuateAccessTypes: both boxes unchecked gives None, only the
        /// end box gives End_Only, only the during box gives During_Only, and both checked gives
        /// Both.
        /// </summary>
        private LaunchActivityShowScoreType GetSelectedShowScoreStype()
        {
            var showScore = LaunchActivityShowScoreType.Both;
            if (IsCheckedShowResultAtTheEnd == false && IsCheckedShowScoreDuringActivity == false)
            {
                showScore = LaunchActivityShowScoreType.None;
            }
            //End only
            else if (IsCheckedShowResultAtTheEnd == true && IsCheckedShowScoreDuringActivity == false)
            {
                showScore = LaunchActivityShowScoreType.End_Only;
            }
            //During only
            else if (IsCheckedShowResultAtTheEnd == false && IsCheckedShowScoreDuringActivity == true)
            {
                showScore = LaunchActivityShowScoreType.During_Only;
            }
            else
            {
                // default option
                showScore = LaunchActivityShowScoreType.Both;
            }

            return showScore;
        }

        /// <summary>
        /// Checked gives Randomise; anything else gives Not_Randomise.
        /// </summary>
        private LaunchActivityRandomiseType GetSelectedRandomiseMcOptions()
        {
            var randomiseOptions = LaunchActivityRandomiseType.Not_Randomise;
            if (IsCheckedRandomiseMcOptions == true)
            {
                randomiseOptions = LaunchActivityRandomiseType.Randomise;
            }
            else
            {
                randomiseOptions = LaunchActivityRandomiseType.Not_Randomise;
            }
            return randomiseOptions;
        }
        /// <summary>
        /// Checks the group choice, then launches either a new activity or the prepared activity
        /// chosen earlier. Group keys 0 and -1 both mean no group: they fail when preferences
        /// require a group and when participants log in by selected group.
        /// </summary>
        public void UserStartActivityExecute()
        {
            // The error area is shown first; a later change of SelectedGroupKey hides it again.
            GroupSelectionErrorVisibility = Visibility.Visible;

            if (PrivevanQOptions.Instance.Preferences.Must_have_group == true)
            {
                if (SelectedGroupKey == 0 || SelectedGroupKey == -1)
                {
                    GroupSelectionErrorString = Strings.MustSetGroup;
                    return;
                }
            }
            if (SelectedLoginType == LaunchActivityLoginType.SelectedGroup)
            {
                if (SelectedGroupKey == 0 || SelectedGroupKey == -1)
                {
                    GroupSelectionErrorString = Strings.MustSelectForLogin;
                    return;
                }
            }

            // No selected prepared activity creating a new one with default value inside database
            if (UserSelectedActivity == null)
            {
                // No prepared activity was picked, so a new activity is created.
                OnCreateActivityExecute();
            }
            else
            {
                LaunchPreparedActivity(false);
            }
        }

        /// <summary>
        /// Sets all the UI components up so as to display the host's part of the application.
        /// </summary>
        private void FinaliseOnCreateActivityExecute()
        {
            // The floating menu is found by name and given the subtype orders from preferences.
            floatingControl = FloatingMenu;
            if (floatingControl != null)
            {
                floatingControl.Visibility = Visibility.Visible;
                floatingControl.SetTwoChoicesSubtypeOrder(PrivevanQOptions.Instance.Preferences.Two_choices_subtype_order);
                floatingControl.SetTxtSubtypeOrder(PrivevanQOptions.Instance.Preferences.Txt_subtype_order);
            }

            // The group screen at index 0 of MainGrid is replaced by the activity control built in
            // Init.
            MainGrid.Children.RemoveAt(0);
            MainGrid.Children.Add(fixedMainControl);
            MainFacilitatorURLTextBox.Visibility = Visibility.Visible;

            BringGridFocusedToTheTop();
            // Names start shown, so a single toggle applies a saved preference to hide them.
            if (PrivevanQOptions.Instance.Preferences.Show_names == Preferences.TextResultsViewMode.HideName)
            {
                ToggleTextResultNames();
            }

            // With nothing to show, the window collapses and polling is not started here;
            // otherwise polling starts and the window is shown.
            if (Activity.Instance.SomethingToShow == false)
            {
                CollapseWindow();
            }
            else
            {
                dispatcherTimer.Enabled = true;
                ManagePartiicpantFloatingMenuMode();
                ShowWindow();
            }

            // All three counters start at the logged-in count; the first polling tick recomputes
            // the active and passive counts.
            LoggedInNumber = LoggedInParticipants.Count.ToString();
            ActiveNumber = LoggedInParticipants.Count.ToString();
            PassiveNumber = LoggedInParticipants.Count.ToString();

            UpdateRunningBatchProgress();
            SetStartCancelButton();
            // A question requested on the command line before the activity existed is created now,
            // with the prefix removed from the stored parameter.
            if (waitForImageLoad && _questionFromJump != null && !string.IsNullOrWhiteSpace(_parameterFromJump))
            {
                CreateQuestionFromJump(_parameterFromJump.Replace(Strings.URLParameterBlank, Strings.Zero), _questionFromJump.Text ?? Strings.Zero, _questionFromJump.OptionText ?? Strings.Zero);
            }

            // Activities flagged as LTI hide the QR panel and show information text in place of
            // the join URL.
            if (Activity.Instance.Lti)
            {
                SetLTILayout();
            }
        }

        /// <summary>
        /// Hides the QR panel by setting its row height to zero, and turns the URL box into a fixed
        /// information line with its own size and colour.
        /// </summary>
        private void SetLTILayout()
        {
            // Hide QR code popup
            QRCodeVisibilityImage = Strings.QrCodeVisCollapsed;
            QRCodeVisibility = Visibility.Collapsed;
            fixedMainControl.mainGrid.Height = new GridLength(0, GridUnitType.Pixel);
            fixedMainControl.qr.Visibility = Visibility.Hidden;
            ShowQRCode = false;

            // Display URL instead of session code
            MainFacilitatorURLTextBox.Text = Strings.InformationURL;
            MainFacilitatorURLTextBox.FontSize = 14;
            MainFacilitatorURLTextBox.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(Strings.MainWindowFacilitatorTextBoxLTIColor);

            // Raised so bindings on FacilitatorURL are read again after the layout change.
            RaisePropertyChanged(FacilitatorUrlPropertyName);
        }

        /// <summary>
        /// Launches, or with continueActivityClicked resumes, the activity in UserSelectedActivity.
        /// It loads batches and answers, works out from server times whether a batch is still
        /// running, selects the question to show, runs one poll and switches to the activity
        /// screen. Any exception shows a connection message and returns false.
        /// </summary>
        private bool LaunchPreparedActivity(bool continueActivityClicked = false)
        {
            try
            {
                int selectedGroup;
                LaunchActivityLoginType selectedLoginType;
                LaunchActivityRandomiseType randomiseOptions;
                LaunchActivityShowScoreType showScore;

                // Activity.Instance takes the selected ID before launch. After
                // LaunchSpecificActivity, the value in Activity.Instance.ID is copied back onto
                // the selected activity.
                Activity.Instance.ID = UserSelectedActivity.ID;
                // The batch list is rebuilt from scratch for the activity being launched.
                CurrentBatches.Clear();

                if (!continueActivityClicked)
                {
                    selectedGroup = SelectedGroupKey;
                    selectedLoginType = SelectedLoginType;
                    randomiseOptions = GetSelectedRandomiseMcOptions();
                    showScore = GetSelectedShowScoreStype();

                    XElement launchXML = XMLHelper.LaunchSpecificActivity(UserSelectedActivity.Name, selectedLoginType, showScore, randomiseOptions, selectedGroup);
                    _dataService.LaunchSpecificActivity(launchXML, UserSelectedActivity.ID);
                    UserSelectedActivity.ID = Activity.Instance.ID;
                }

                // The activity is made current on the server before its batches and current batch
                // are requested.
                _dataService.SetCurrentActivity(XMLHelper.Dummy(), Activity.Instance.ID);
                var batches = _dataService.GetBatchesFromActivity(XMLHelper.Dummy(), UserSelectedActivity.ID);

                // Answers are merged into each batch before the batch is added to the list.
                foreach (Batch batch in batches)
                {
                    UpdateAnswers(batch);
                    CurrentBatches.Add(batch);
                }

                Batch currentBatch = _dataService.GetCurrentBatchFromCurrentActivity(XMLHelper.Dummy());

                int remainingCountdown = -1;
                bool expiredTimer = false;
                // An untimed batch, or no current batch, keeps remainingCountdown at -1 and counts
                // as not expired.
                if (currentBatch != null && currentBatch.TimeLimit > 0)
                {
                    // Seconds left equal the limit minus the seconds since the batch was asked,
                    // measured on the server clock. Example: limit 60, asked 45 s ago gives 15,
                    // and the countdown resumes at 15; asked 70 s ago gives -10, and the batch
                    // counts as expired.
                    remainingCountdown = (int)currentBatch.TimeLimit - (int)((currentBatch.ServerTime - currentBatch.AskedAt).TotalSeconds);
                    if (remainingCountdown <= 0)
                    {
                        expiredTimer = true;
                    }
                    else
                    {
                        expiredTimer = false;
                    }
                }

                // Only a resume with a batch still live restores the running state; otherwise a
                // prepared activity with batches shows its first question, stopped.
                if (continueActivityClicked && currentBatch != null && expiredTimer == false)
                {
                    // The running batch is looked up in the freshly loaded list by the ID the
                    // server reported.
                    Batch displayingBatch = CurrentBatches.FirstOrDefault(batch => batch.ID == currentBatch.ID);
                    displayingBatch.IsRunning = true;

                    if (remainingCountdown > 0)
                    {
                        // The countdown resumes from the remaining seconds, not from the full
                        // limit.
                        fixedMainControl.countDownTimerControl.SetTimer(remainingCountdown, true, false);
                        fixedMainControl.countDownTimerControl.StartTimer();
                    }

                    var question = displayingBatch.Questions[0];
                    Activity.Instance.CurrentlyAskedBatch = Activity.Instance.CurrentlyDisplayedBatch = displayingBatch;
                    UserSelectedQuestion = Activity.Instance.CurrentlyAskedQuestion = Activity.Instance.CurrentlyDisplayedQuestion = question;
                    RaisePropertyChanged(UserSelectedQuestionPropertyName);

                    IsPreparedQuestion = true;
                    IsStartedToggle = true;
                    ProgressText = Strings.BatchInProgress;
                }
                else if (CurrentBatches != null && CurrentBatches.Count > 0)
                {
                    // Prepared activity with nothing running: show the first batch's first
                    // question with the start prompt.
                    ProgressText = Strings.PreparedBatchPrompt;
                    IsPreparedQuestion = true;
                    IsStartedToggle = false;

                    UserSelectedQuestion = Activity.Instance.CurrentlyDisplayedQuestion = CurrentBatches[0].Questions[0];
                    Activity.Instance.CurrentlyDisplayedBatch = CurrentBatches[0];
                }

                // One poll runs synchronously on the UI thread, so participants and answers are up
                // to date before the screen appears. Its finally block also starts the polling
                // timer.
                RetrieveDataForUpdates(this, null);

                FinaliseOnCreateActivityExecute();
                // Assigning the same question again only re-marks it as selected in the setter.
                UserSelectedQuestion = UserSelectedQuestion;

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from server or data, ends here with a connection message and a
                // false result.
                System.Console.WriteLine(ex);
                logger.Error("Unable to launch activity!", ex);
                messageWindow = new MessageWindow();
                messageWindow.Owner = MainWindow;
                messageWindow.ArrangeButtons(MessageWindow.MessageButtons.Ok);
                InformationText = Strings.CouldntConnectToServer;
                messageWindow.ShowDialog();
            }
            return false;
        }

        /// <summary>
        /// Update the list with answers for particular batch
        /// </summary>
        /// <param name="batch"></param>
        public void UpdateAnswers(Batch batch)
        {
            // This API should give the latest ParticipantAnswerID
            List<ParticipantAnswer> answers = _dataService.GetAllParticipantAnswersInBatchFrom(XMLHelper.Dummy(), batch.ID, _lastParticipantAnswerId);
            foreach (var answer in answers)
            {
                // Answers are matched to questions by question ID; answers for questions not in
                // this batch are dropped.
                var question = batch.Questions.FirstOrDefault(x => x.ID == answer.QuestionId);

                if (question != null)
                {
                    // Replace answers overwrite the participant's earlier answer, Normal and Extra
                    // answers are added, and other statuses are ignored.
                    if (answer.Status == AnswerStatus.Replace)
                    {
                        question.ReplaceAnswer(answer);
                    }
                    else if (answer.Status == AnswerStatus.Normal || answer.Status == AnswerStatus.Extra)
                    {
                        question.AddAnswer(answer);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the prepared question window.
        /// </summary>
        public void ViewPreparedQuestions()
        {
            // load all prepared questions
            SetPrepQuestionsForFacilitator(-1);
            PreparedQuestionWindowGroups.Clear();
            // The group list starts with an entry flagged IsNoGroup, followed by every known group
            // with a positive ID.
            InstitutionGroup InstitutionAll = new InstitutionGroup();
            InstitutionAll.IsNoGroup = true;
            UserSelectedInstitutionGroup = null;
            PreparedQuestionWindowGroups.Add(InstitutionAll);

            foreach (var data in Groups)
            {
                InstitutionGroup group = new InstitutionGroup() { GroupName = data.Value, GroupID = data.Key };
                if (group.GroupID > 0)
                {
                    PreparedQuestionWindowGroups.Add(group);
                }
            }
            // The current selection is saved so a cancelled dialog can restore it.
            var userSelectedActivity = UserSelectedActivity;
            // The guard is on only while the modal dialog runs, so group and search changes query
            // the server only during that time.
            dispatcherTimerGuard = true;
            PreparedQuestionWindow preparedQuestionWindow = new PreparedQuestionWindow();
            preparedQuestionWindow.Owner = MainWindow;
            var result = preparedQuestionWindow.ShowDialog();
            dispatcherTimerGuard = false;
            // On OK the launch options are preset from the chosen activity's defaults, or from
            // preferences when no activity was picked.
            if (result == true)
            {
                if (UserSelectedActivity != null)
                {
                    // We are going to launch prepared activity, so apply launch options from prepared activity
                    SelectedGroupKey = UserSelectedActivity.DefaultGroupAccessKey;
                    // The activity's default login type is used only if it is one of the types
                    // offered; otherwise the preferred default applies.
                    if (AccessLoginTypes.ContainsKey(UserSelectedActivity.DefaultLoginType))
                    {
                        SelectedLoginType = UserSelectedActivity.DefaultLoginType;
                    }
                    else
                    {
                        SelectedLoginType = PrivevanQOptions.Instance.Preferences.Default_login_type;
                    }

                    // The randomise option is offered only when launching a prepared activity.
                    RandomiseMcOptionsVisibility = Visibility.Visible;
                    if (UserSelectedActivity.DefaultRandomiseOptionsType == LaunchActivityRandomiseType.Randomise)
                    {
                        IsCheckedRandomiseMcOptions = true;
                    }
                    else
                    {
                        IsCheckedRandomiseMcOptions = false;
                    }

                    // Same show-score mapping as in PopuateAccessTypes, applied to the activity's
                    // default.
                    switch (UserSelectedActivity.DefaultShowScoreType)
                    {
                        case LaunchActivityShowScoreType.None:
                            IsCheckedShowResultAtTheEnd = false;
                            IsCheckedShowScoreDuringActivity = false;
                            break;
                        case LaunchActivityShowScoreType.End_Only:
                            IsCheckedShowResultAtTheEnd = true;
                            IsCheckedShowScoreDuringActivity = false;
                            break;
                        case LaunchActivityShowScoreType.During_Only:
                            IsCheckedShowResultAtTheEnd = false;
                            IsCheckedShowScoreDuringActivity = true;
                            break;
                        default:
                            IsCheckedShowResultAtTheEnd = true;
                            IsCheckedShowScoreDuringActivity = true;
                            break;
                    }
                }
                else
                {
                    // We are going to launch new activity, so apply launch options from settings or defaults here
                    SelectedGroupKey = 0;
                    // A new activity starts with no group, the preferred login type, randomising
                    // off and the preferred show-score type.
                    SelectedLoginType = PrivevanQOptions.Instance.Preferences.Default_login_type; 
                    RandomiseMcOptionsVisibility = Visibility.Hidden;
                    IsCheckedRandomiseMcOptions = false;

                    switch (PrivevanQOptions.Instance.Preferences.Show_score_type)
                    {
                        case LaunchActivityShowScoreType.None:
                            IsCheckedShowResultAtTheEnd = false;
                            IsCheckedShowScoreDuringActivity = false;
                            break;
                        case LaunchActivityShowScoreType.End_Only:
                            IsCheckedShowResultAtTheEnd = true;
                            IsCheckedShowScoreDuringActivity = false;
                            break;
                        case LaunchActivityShowScoreType.During_Only:
                            IsCheckedShowResultAtTheEnd = false;
                            IsCheckedShowScoreDuringActivity = true;
                            break;
                        default:
                            IsCheckedShowResultAtTheEnd = true;
                            IsCheckedShowScoreDuringActivity = true;
                            break;
                    }
                }
            }
            else
            {
                // Cancelling the dialog restores the activity that was selected before it opened.
                UserSelectedActivity = userSelectedActivity;
            }
        }

        /// <summary>
        /// Retrieves all the prepared questions for a particular group and updates it to observable collection.<br />
        /// </summary>
        /// <param name="pageinate">Pages value wise.</param>
        private void SetPrepQuestionsForFacilitator(int pageinate)
        {
            // Called with -1 when the dialog opens and with a group ID when a group is chosen. The
            // value is sent as the third argument, together with the current institution ID.
            List<Activity> preparedQuestions = _dataService.GetPreparedActivitesPageinate(XMLHelper.Dummy(), fix.InstitutionId.ToString(), pageinate, -1, -1);
            // A null result leaves both lists and the selection untouched.
            if (preparedQuestions != null)
            {
                UserSelectPreparedQuestionsSource.Clear();
                UserSelectPreparedQuestions.Clear();

                // The guard is dropped while the search text is reset, so the reset does not
                // filter the lists that are about to be filled.
                var tempTimerGuard = dispatcherTimerGuard;
                dispatcherTimerGuard = false;
                UserSelectedActivitySearchString = null;
                dispatcherTimerGuard = tempTimerGuard;
                // Clears any picked activity, since it may not be in the new list.
                UserSelectedActivity = null;

                // Each activity goes into both the full source and the visible list, so the
                // visible list starts unfiltered.
                foreach (Activity prepQuestion in preparedQuestions)
                {
                    UserSelectPreparedQuestionsSource.Add(prepQuestion);
                    UserSelectPreparedQuestions.Add(prepQuestion);
                }
            }
        }

        /// <summary>
        /// Filters the prepared questions by activity name.<br />
        /// </summary>
        /// <param name="value">Acivity name to search for.</param>
        private void UpdatePrepQuestionsByActivityName(string value)
        {
            // Rebuilds the visible list from the full source. Blank text shows everything;
            // otherwise a case-insensitive substring match on the trimmed text is used. Example: "
            // Quiz " matches "Weekly quiz 3".
            UserSelectPreparedQuestions.Clear();
            if (!string.IsNullOrWhiteSpace(value))
            {
                var searchString = value.Trim().ToLowerInvariant();
                var matches = UserSelectPreparedQuestionsSource.Where(activity => activity.Name.ToLowerInvariant().Contains(searchString));
                foreach (Activity activity in matches)
                {
                    UserSelectPreparedQuestions.Add(activity);
                }
            }
            else
            {
                foreach (Activity activity in UserSelectPreparedQuestionsSource)
                {
                    UserSelectPreparedQuestions.Add(activity);
                }
            }
        }

        /// <summary>
        /// Shows the window contents.
        /// </summary>
        internal void ShowWindow()
        {
            // Restores the resize grip and shows the main border; CollapseWindow undoes both.
            MainWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
            MainBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Restores windows if there is something to show.
        /// </summary>
        internal void RestoreWindow()
        {
            // Shows the window only when the activity reports something to show.
            if (Activity.Instance.SomethingToShow == true)
            {
                ShowWindow();
            }
        }

        /// <summary>
        /// Collapses windows.
        /// </summary>
        internal void CollapseWindow()
        {
            MainWindow.ResizeMode = ResizeMode.CanResize;
            MainBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Creates an instant question of the given type. Types that start with
        /// Strings.URLParameterBlank carry text and options as three space-separated parts; other
        /// types get that prefix added. Hotspot types hide the window and start a screen capture
        /// that finishes in ShowScreenShot; all other types create the question at once.
        /// </summary>
        private void SelectQuestionFromTaskBar(string strInstantQuestionType, string question = "", string option = "")
        {
            // An instant question counts as one question for the limit check.
            if (!CheckLimitation(true))
            {
                return;
            }

            // Default activity code; the branches below may replace it.
            taskBarActivity = 1;
            Batch newQuestionBatch = null;
            //Reset button visibility
            StartStopBtnVisibility = Visibility.Visible;
            ProgressText = Strings.BatchInProgress;

            if (strInstantQuestionType.StartsWith(Strings.URLParameterBlank))
            {
                string[] param = strInstantQuestionType.Split(' ');
                // Only a three-part parameter is unpacked; any other length keeps the text and
                // options passed in.
                if (param.Length == 3)
                {
                    strInstantQuestionType = param[0];
                    question = param[1].Replace(Strings.URLPlus, Strings.URLDecodedPlus);
                    option = param[2].Replace(Strings.URLPlus, Strings.URLDecodedPlus);

                    // The option part also selects the activity code for numeric and text
                    // questions.
                    if (option == Strings.Numeric)
                    {
                        taskBarActivity = 7;
                    }
                    else if (option == Strings.Text2)
                    {
                        taskBarActivity = 2;
                    }
                }
            }
            else
            {
                strInstantQuestionType = Strings.URLParameterBlank + strInstantQuestionType;

                if (strInstantQuestionType.StartsWith(Strings.InstantQuestionMC))
                {
                    // The character at index 3 of the prefixed type is read as a digit, and the
                    // code becomes that digit plus one (e.g. 4 gives 5). If it is not a digit,
                    // TryParse sets taskBarActivity to 0 and nothing is added.
                    if (Int32.TryParse(strInstantQuestionType[3].ToString(), out taskBarActivity)) // index MC choice number
                    {
                        taskBarActivity += 1; // The type of multiple is manage by making 2, 3 or 4 multiple choice options. Option 0 is a reserved number
                    }
                }
            }

            //Zero-ing visibility
            HotspotAnswersVisibility = Visibility.Collapsed;
            // All answer views are collapsed and old results cleared before the new question is
            // made.
            TextAnswersVisibility = Visibility.Collapsed;
            MultipleChoiceAnswersVisibility = Visibility.Collapsed;
            ShowResults = false;
            ResetQuestionVariables();

            if (strInstantQuestionType == Strings.InstantQuestionHS1)
            {
                taskBarActivity = 8;
                // The window is hidden, and then the dispatcher runs an empty delegate at
                // Background priority, so higher-priority work such as rendering finishes and the
                // window is gone before the capture starts.
                MainWindow.Hide();
                mainWindowOpen = false;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                // The question is created later from the captured image, in ShowScreenShot.
                capture.StartCapture(captureScreenSize);
            }
            else if (strInstantQuestionType == Strings.InstantQuestionHS2)
            {
                taskBarActivity = 10;
                MainWindow.Hide();
                mainWindowOpen = false;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                capture.StartCapture(captureScreenSize);
            }
            else if (strInstantQuestionType == Strings.InstantQuestionText)
            {
                // Text questions are created without question XML, using only the activity code.
                newQuestionBatch = _dataService.CreateInstantAdhocQuestion(XMLHelper.Dummy(), taskBarActivity, null); // CREATION OF INSTANT ADHOC QUESTION
            }
            else if (strInstantQuestionType == Strings.InstantQuestionSort)
            {
                taskBarActivity = 9;
                newQuestionBatch = _dataService.CreateInstantAdhocQuestion(XMLHelper.Dummy(), taskBarActivity, null); // CREATION OF INSTANT ADHOC QUESTION
            }
            else
            {
                // Every other type is built as a single-answer multiple-choice question from the
                // given text and options.
                QuestionType questionType = QuestionType.MC_Single;
                if (strInstantQuestionType == Strings.InstantQuestionText)
                {
                    questionType = QuestionType.Text;
                }

                XElement questionXML = XMLHelper.CreateQuestion(questionType, QuestionRules.SingleAnswer, question, option, Strings.Zero);

                newQuestionBatch = _dataService.CreateInstantAdhocQuestion(questionXML, taskBarActivity, null); // CREATION OF INSTANT ADHOC QUESTION
            }

            // newQuestionBatch is still null for hotspot types, and UpdateOrCreatingBatch ignores
            // null.
            UpdateOrCreatingBatch(newQuestionBatch);
        }

        /// <summary>
        /// Creates an instant question requested through a jump list or command line.
        /// </summary>
        private void CreateQuestionFromJump(string strInstantQuestionType, string question = "", string option = "")
        {
            // Command-line and jump-list questions also count as one question for the limit.
            if (!CheckLimitation(true))
            {
                return;
            }

            // These questions always use activity code 0.
            int questionActivity = 0;
            Batch newQuestionBatch = null;
            StartStopBtnVisibility = Visibility.Visible;
            ProgressText = Strings.BatchInProgress;

            HotspotAnswersVisibility = Visibility.Collapsed;
            TextAnswersVisibility = Visibility.Collapsed;
            MultipleChoiceAnswersVisibility = Visibility.Collapsed;
            ShowResults = false;
            ResetQuestionVariables();

            QuestionType questionType = QuestionType.MC_Single;
            QuestionRules questionRules = QuestionRules.SingleAnswer;
            // Text types allow multiple answers; all other types become single-answer multiple
            // choice.
            if (strInstantQuestionType == Strings.JumpQuestionText)
            {
                questionType = QuestionType.Text;
                questionRules = QuestionRules.MultipleAnswers;
            }

            XElement questionXML = XMLHelper.CreateQuestion(questionType, questionRules, question, option, Strings.Zero);
            newQuestionBatch = _dataService.CreateInstantAdhocQuestion(questionXML, questionActivity, null);

            UpdateOrCreatingBatch(newQuestionBatch);
        }

        /// <summary>
        /// Accepts only a batch that holds exactly one non-null question and ignores anything else.
        /// The batch is placed into CurrentBatches and made the asked and displayed batch, and a
        /// screenshot of the desktop may be uploaded for it.
        /// </summary>
        private void UpdateOrCreatingBatch(Batch newQuestionBatch)
        {
            if (newQuestionBatch != null && newQuestionBatch.Questions.Count == 1 && newQuestionBatch.Questions[0] != null)
            {
                // Makes sure that the new batch of questions with one question will be flagged as a pushed one to the participants.
                // Without the flag, it will pass unanswered
                newQuestionBatch.IsRunning = true;
                newQuestionBatch.HasAlreadyRun = true;

                Question newQuestion = newQuestionBatch.Questions[0];

                // In prepared mode the other batches are stopped and the new batch goes before the
                // first batch that has not run (index 0 if all have run); otherwise it goes first.
                // UpdateAndSetCurrentQuestion then removes it and inserts it again by its own
                // rule, which decides the final position.
                if (IsPreparedQuestion == true)
                {
                    foreach (var batch in CurrentBatches)
                    {
                        batch.IsRunning = false;
                    }
                    // insert before the first batch that has not run yet
                    var tempUpdatedBatch = CurrentBatches.FirstOrDefault(b => !b.HasAlreadyRun);
                    int newbatchIndex = 0;
                    if (tempUpdatedBatch != null)
                    {
                        newbatchIndex = CurrentBatches.IndexOf(tempUpdatedBatch);
                        if (newbatchIndex < 0)
                        {
                            newbatchIndex = 0;
                        }
                    }
                    CurrentBatches.Insert(newbatchIndex, newQuestionBatch);
                }
                else
                {
                    CurrentBatches.Insert(0, newQuestionBatch);
                }


                UpdateAndSetCurrentQuestion(newQuestion, newQuestionBatch);
                // Sets the same question and batch again after UpdateAndSetCurrentQuestion; since
                // nothing changes, the setter only re-marks the question as selected.
                UserSelectedQuestion = Activity.Instance.CurrentlyAskedQuestion = Activity.Instance.CurrentlyDisplayedQuestion = newQuestion;

                Activity.Instance.CurrentlyDisplayedBatch = newQuestionBatch;
                Activity.Instance.CurrentlyAskedBatch = newQuestionBatch;
                IsStartedToggle = true;


                // A null preference means the user has not been asked yet. The answer is stored as
                // true or false, so the prompt appears only once.
                if (PrivevanQOptions.Instance.Preferences.Save_screenshot == null)
                {
                    messageWindow = new MessageWindow() { Owner = MainWindow };
                    messageWindow.ArrangeButtons(MessageWindow.MessageButtons.ScreenshotOption);
                    TitleInformationText = Strings.ScreenShotOption;
                    InformationText = Strings.AskUserAboutScreenShot;
                    MessageURL = new Uri(Strings.LinkToXorroweb);
                    MessageURLName = Strings.IndexFaq;

                    var result = messageWindow.ShowDialog();
                    if (result.Value) PrivevanQOptions.Instance.Preferences.Save_screenshot = true;
                    else PrivevanQOptions.Instance.Preferences.Save_screenshot = false;
                }

                // Hotspot questions already carry a captured image, so only other types upload a
                // screenshot.
                if (PrivevanQOptions.Instance.Preferences.Save_screenshot == true && newQuestionBatch.Questions[0].Type != QuestionType.hotspot_Multiple && newQuestionBatch.Questions[0].Type != QuestionType.hotspot_Single)
                {
                    try
                    {
                        System.Windows.PresentationSource source = PresentationSource.FromVisual(MainWindow);
                        // 96 is WPF's device-independent units per inch; the composition transform
                        // scales the work area to physical pixels. Example: at 150 % scaling M11
                        // is 1.5, so a work area 1280 units wide is captured as 1920 pixels.
                        double dpiX = 96.0;
                        double dpiY = 96.0;
                        if (source != null)
                        {
                            dpiX = 96.0 * source.CompositionTarget.TransformToDevice.M11;
                            dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;
                        }
                        BitmapSource imgTask = UIHelper.CaptureRegion(0, 0, (int)((double)SystemParameters.WorkArea.Width * dpiX / 96.0), (int)((double)SystemParameters.WorkArea.Height * dpiY / 96.0));
                        byte[] img = UIHelper.BitmapSourceToByteArray(imgTask, new PngBitmapEncoder());

                        // The upload runs on a pool task and only logs failures. It reads the
                        // displayed question's ID when the task runs, not when it is queued.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                _dataService.UploadScreenShot(XMLHelper.Dummy(), Activity.Instance.CurrentlyDisplayedQuestion.ID, img);
                            }
                            catch (Exception ex)
                            {
                                logger.Error("Unable to update the screenshot", ex);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Unable to prepare screenshot for uploading.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Capture was cancelled, so the hidden window is shown again.
        /// </summary>
        private void TaskBarOpenWindow(object sender, System.EventArgs e)
        {
            mainWindowOpen = false;
            MainWindow.Show();
        }

        /// <summary>
        /// Capture finished. Its size is kept for the next capture, the PNG bytes are sent with the
        /// activity code chosen in SelectQuestionFromTaskBar, and the window is shown again even if
        /// creating the question fails.
        /// </summary>
        private void ShowScreenShot(object sender, ScreenCapturedEventArgs e)
        {
            captureScreenSize = new Size(e.Bmp.Width, e.Bmp.Height);
            BitmapSource imgTask = e.Bmp;
            mainWindowOpen = true;
            try
            {
                Console.WriteLine("ScreenShot shown...");
                byte[] img = UIHelper.BitmapSourceToByteArray(imgTask, new PngBitmapEncoder());
                Batch newQuestionBatch = _dataService.CreateInstantAdhocQuestion(XMLHelper.Dummy(), taskBarActivity, img);

                UpdateOrCreatingBatch(newQuestionBatch);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            MainWindow.Show();
        }


        #endregion

        #region faciliator features
        /// <summary>
        /// Manage the question to apply the correct templates and xamls
        /// </summary>
        private void UpdateQuestionType()
        {
            // Switches the answer area to the displayed question's type, prepares option slots for
            // multiple choice, then shows the window, starts polling and refreshes results and
            // buttons. Does nothing when no question is displayed.
            Question displayingQuestion = Activity.Instance.CurrentlyDisplayedQuestion;
            if (displayingQuestion != null)
            {
                // Any open word cloud closes, since it belongs to the previous question's text
                // results.
                CloseWordcloudWindow();

                if (IsMultipleChoiceQuestion())
                {
                    if (!string.IsNullOrWhiteSpace(displayingQuestion.OptionText))
                    {
                        var options = displayingQuestion.OptionText;
                        // The number of option slots equals the number of segments after splitting
                        // on Strings.OptionSeperator, empty segments included. A blank option text
                        // keeps the previous slots.
                        var a = options.Split(new String[] { Strings.OptionSeperator }, StringSplitOptions.None);
                        InitMultipleChoiceResultsListChoices(a.Count());
                    }

                    this.MultipleChoiceAnswersVisibility = Visibility.Visible;
                    this.TextAnswersVisibility = Visibility.Collapsed;
                    this.HotspotAnswersVisibility = Visibility.Collapsed;
                    this.QuestionImageResultsVisibility = Visibility.Collapsed;
                }
                else if (IsTextQuestion())
                {
                    // The text and hotspot controls are laid out before they become visible.
                    this.mainControl.UpdateLayout();
                    this.LegendPopupIsOpen = false;
                    this.TextAnswersVisibility = Visibility.Visible;
                    this.MultipleChoiceAnswersVisibility = Visibility.Collapsed;
                    this.HotspotAnswersVisibility = Visibility.Collapsed;
                    this.QuestionImageResultsVisibility = Visibility.Collapsed;
                }
                else if (IsHotspotQuestion())
                {
                    this.LegendPopupIsOpen = false;
                    this.hotspotControl.UpdateLayout();
                    this.TextAnswersVisibility = Visibility.Collapsed;
                    this.MultipleChoiceAnswersVisibility = Visibility.Collapsed;
                    this.HotspotAnswersVisibility = Visibility.Visible;
                    this.QuestionImageResultsVisibility = Visibility.Visible;
                }
                BringGridFocusedToTheTop();
                ShowWindow();
                // Setting Enabled starts polling if it is not already running.
                dispatcherTimer.Enabled = true;
                ManageResultsVisibility();
                SetStartCancelButton();
            }

        }

        /// <summary>
        /// Shows Reask instead of Start/Stop only for a prepared activity whose selected batch has
        /// already run, is not running, and while the toggle is off. Every other case shows
        /// Start/Stop.
        /// </summary>
        private void SetStartCancelButton()
        {
            Question selectedQuestion = UserSelectedQuestion as Question;
            if (selectedQuestion != null)
            {
                Batch currentBatch = CurrentBatches.FirstOrDefault(b => b.ID == selectedQuestion.BatchID);
                if (currentBatch != null && IsPreparedQuestion == true && currentBatch.HasAlreadyRun == true && IsStartedToggle == false && currentBatch.IsRunning == false)
                {
                    StartStopBtnVisibility = Visibility.Collapsed;
                    ReaskBtnVisibility = Visibility.Visible;
                    return;
                }
            }

            StartStopBtnVisibility = Visibility.Visible;
            ReaskBtnVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The timer shows only when the displayed batch has a time limit. It is loaded with that
        /// limit and counts down only while the batch is running.
        /// </summary>
        private void ManageTimerControlVisibility()
        {
            if (Activity.Instance.CurrentlyDisplayedBatch.TimeLimit > 0)
            {
                TimerControlVisibility = Visibility.Visible;
                fixedMainControl.countDownTimerControl.SetTimer((int)Activity.Instance.CurrentlyDisplayedBatch.TimeLimit, Activity.Instance.CurrentlyDisplayedBatch.IsRunning, false);
            }
            else
            {
                TimerControlVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Toggle the QR code visibility when clicked <br />
        /// </summary>
        private void ToggleQRCodeVisibilityMode()
        {
            // Flips ShowQRCode. When the question has an image, the QR panel and the image swap
            // places according to the current QRCodeVisibility; otherwise the QR panel follows
            // ShowQRCode. Results are then flagged for a redraw.
            Question displayingQuestion = Activity.Instance.CurrentlyDisplayedQuestion;
            ShowQRCode = !ShowQRCode;

            if (displayingQuestion != null && (bool)displayingQuestion.HasQuestionImage)
            {
                if (QRCodeVisibility == Visibility.Collapsed)
                {
                    ShowQRcodePanel();
                    QuestionImageResultsVisibility = Visibility.Collapsed;
                }
                else
                {
                    // The image row is set to zero first, and ShowVisualImagePanel then sets its
                    // height again.
                    fixedMainControl.visualImageRow.Height = new GridLength(0, GridUnitType.Pixel);
                    ShowVisualImagePanel();
                    if (ShowResults)
                    {
                        // Hotspot results over the image return only while results are shown.
                        QuestionImageResultsVisibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                QuestionImageVisibility = Visibility.Collapsed;
                ManagePartiicpantFeedbackMode();
            }
            isResultChanged = true;
        }

        /// <summary>
        /// Shows or hides the QR code panel according to ShowQRCode.
        /// </summary>
        private void ManagePartiicpantFeedbackMode()
        {
            // Despite the name, it only shows or hides the QR panel according to ShowQRCode;
            // hiding sets the QR row height to zero.
            if (!ShowQRCode)
            {
                QRCodeVisibilityImage = Strings.QrCodeVisCollapsed;
                QRCodeVisibility = Visibility.Collapsed;
                fixedMainControl.mainGrid.Height = new GridLength(0, GridUnitType.Pixel);
            }
            else
            {
                ShowQRcodePanel();
            }
        }

        /// <summary>
        /// Setting variable values for entering Qr panel mode
        /// </summary>
        private void ShowQRcodePanel()
        {
            // The QR row takes all the space (1*) and the image row none; ShowVisualImage does the
            // reverse.
            QuestionImageVisibility = Visibility.Collapsed;
            QRCodeVisibilityImage = Strings.QrCodeVisVisible;
            QRCodeVisibility = Visibility.Visible;
            fixedMainControl.mainGrid.Height = new GridLength(1, GridUnitType.Star);
            fixedMainControl.visualImageRow.Height = new GridLength(0, GridUnitType.Pixel);
        }

        /// <summary>
        /// Setting variable values for entering image panel mode
        /// </summary>
        private void ShowVisualImage()
        {
            // Switches to the question image and hides the QR panel.
            QuestionImageVisibility = Visibility.Visible;
            QRCodeVisibilityImage = Strings.QrCodeVisCollapsed;
            QRCodeVisibility = Visibility.Collapsed;
            // While results are shown, the image row keeps its current height, which
            // ManageResultsVisibility sets to zero.
            if (ShowResults == false)
            {
                fixedMainControl.visualImageRow.Height = new GridLength(1, GridUnitType.Star);
            }
            fixedMainControl.mainGrid.Height = new GridLength(0, GridUnitType.Pixel);
        }

        /// <summary>
        /// Shows the question image, loading it from the server if it is not cached yet.
        /// </summary>
        private void ShowVisualImagePanel()
        {
            Question displayingQuestion = Activity.Instance.CurrentlyDisplayedQuestion;
            if (displayingQuestion != null && (bool)displayingQuestion.HasQuestionImage)
            {
                // The cached image is reused only when one exists and belongs to the same question
                // ID.
                if (QuestionImageSource != null && currentlyDisplayedQuestionID > -1 && currentlyDisplayedQuestionID == displayingQuestion.ID)
                {
                    ShowVisualImage();
                }
                else
                {
                    // Cleared first, so the previous question's image does not show while the new
                    // one loads.
                    QuestionImageSource = null;
                    ShowVisualImage();

                    int id = currentlyDisplayedQuestionID = displayingQuestion.ID;

                    // Captured here on the UI thread so the continuation that applies the image
                    // runs on that thread.
                    var currentTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                    _questionImageSourceCancellationTokenSource = new CancellationTokenSource();
                    Task<byte[]> t1 = Task<byte[]>.Factory.StartNew(() => _dataService.GetQuesionImageData(id), _questionImageSourceCancellationTokenSource.Token);
                    // The continuation runs only if the download ran to completion; a fault or
                    // cancellation leaves the image empty.
                    t1.ContinueWith((x) => ShowImage(t1.Result), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, currentTaskScheduler);
                    Console.WriteLine("Image shown.");
                }

            }
        }

        /// <summary>
        /// Ignores null or empty data and images that fail to decode.
        /// </summary>
        private void ShowImage(byte[] byteArray)
        {
            if (byteArray != null && byteArray.LongLength > 0)
            {
                ImageSource image = Helper.ByteArrayToImageSource(byteArray);
                if (image != null)
                {
                    QuestionImageSource = image;
                    ShowVisualImage();
                }
            }
        }

        /// <summary>
        /// Manage the mode of the window/par floating menu by hiding results.
        /// </summary>
        private void ManagePartiicpantFloatingMenuMode()
        {
            // In FoxMode the floating menu switches back to menu mode and results are revealed
            // before visibility is recalculated.
            if (floatingControl != null && floatingControl.CurrentMenuMode == FloatingMenu.FloatingMenuMode.FoxMode)
            {
                floatingControl.switchToMenuMode();
                ShowResults = true;
            }
            ManageResultsVisibility();
        }

        /// <summary>
        /// Manage the visibility of the results for the current instance question
        /// </summary>
        private void ManageResultsVisibility()
        {
            // With results shown, the image row collapses, the loading view hides and the matching
            // results control appears. Hotspot results are drawn over the image unless the QR
            // panel covers it.
            if (ShowResults == true)
            {
                fixedMainControl.visualImageRow.Height = new GridLength(0, GridUnitType.Pixel);
                LoadingVisibility = Visibility.Hidden;
                if (IsMultipleChoiceQuestion())
                {
                    MultipleChoiceAnswersVisibility = Visibility.Visible;
                }
                else if (IsTextQuestion())
                {
                    TextAnswersVisibility = Visibility.Visible;
                }
                else if (IsHotspotQuestion())
                {
                    HotspotAnswersVisibility = Visibility.Visible;
                    ResolveHotspotResultsAgainstQr();
                }
            }
            else
            {
                // if question has image than collapse mainControl's results window
                Question displayingQuestion = Activity.Instance.CurrentlyDisplayedQuestion;
                // With results hidden, a question image replaces the QR panel; without an image
                // the QR setting decides. The loading view shows and all result views collapse.
                if (displayingQuestion != null && (bool)displayingQuestion.HasQuestionImage)
                {
                    ShowQRCode = false;
                    ShowVisualImagePanel();
                }
                else
                {
                    fixedMainControl.visualImageRow.Height = new GridLength(0, GridUnitType.Pixel);
                    ManagePartiicpantFeedbackMode();
                }

                LoadingVisibility = Visibility.Visible;
                MultipleChoiceAnswersVisibility = Visibility.Collapsed;
                QuestionImageResultsVisibility = HotspotAnswersVisibility = TextAnswersVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Bring the control corresponding to the instant question to the front.
        /// </summary>
        private void BringGridFocusedToTheTop()
        {
            // Brings the answer control for the displayed type to the front of the shared grid
            // cell, and reveals its results when ShowResults is set.
            if (IsTextQuestion())
            {
                if (ShowResults == true)
                {
                    TextAnswersVisibility = Visibility.Visible;
                }
                UIHelper.BringToFront(mainControl);
            }
            else if (IsMultipleChoiceQuestion())
            {
                if (ShowResults == true)
                {
                    MultipleChoiceAnswersVisibility = Visibility.Visible;
                }
                UIHelper.BringToFront(multipleChoiceControl);
            }
            else if (IsHotspotQuestion())
            {
                if (ShowResults == true)
                {
                    HotspotAnswersVisibility = Visibility.Visible;
                }
                UIHelper.BringToFront(hotspotControl);
            }
        }

        /// <summary>
        /// Shows the previous question button if there is more than one question inside the asked batch.
        /// </summary>
        private void ShowPreviousButtonIfMoreThanOneQuestion()
        {
            // Can only show the button; it never hides it.
            if (Activity.Instance.CurrentlyAskedBatch != null && Activity.Instance.CurrentlyAskedBatch.Questions.Count > 1)
            {
                PreviousQuestionVisibility = Visibility.Visible;
            }
        }


        #region Text response feature

        /// <summary>
        /// Delete response from list of text responses.
        /// </summary>
        /// <param name="textResult">Text that is to be removed.</param>
        private void OnDeleteText(TextResult textResult)
        {
            IResult result;

            // Removes the answer and its result, matched by the TextResult ID, from the displayed
            // question only, then redraws. This happens locally and no data service call is made.
            var answer = Activity.Instance.CurrentlyDisplayedQuestion.ParticipantAnswersList.FirstOrDefault(x => x.ID == textResult.ID);
            Activity.Instance.CurrentlyDisplayedQuestion.ParticipantAnswersList.Remove(answer);
            result = Activity.Instance.CurrentlyDisplayedQuestion.ResultList.FirstOrDefault(x => x.ID == textResult.ID);
            Activity.Instance.CurrentlyDisplayedQuestion.ResultList.Remove(result);

            SetResults();
        }

        /// <summary>
        /// Adds participant to the muted list and delete text
        /// </summary>
        private void OnMuteDeleteText(TextResult textResult)
        {
            OnDeleteText(textResult);
            // A bare Participant carrying only the ID is enough, because muting works by ID.
            Participant participant = new Participant();
            participant.ID = textResult.ParticipantID;
            OnMuteParticipantCommand(participant);
        }

        /// <summary>
        /// Adds participant to the muted list and updates data context.
        /// </summary>
        private void OnMuteParticipantCommand(Participant selectedParticipant)
        {
            // Muting is recorded by ID in Activity.Instance.MutedParticipants, without duplicates.
            // The popup binding is refreshed and results are redrawn without the participant's
            // text and hotspot answers.
            if (Activity.Instance.MutedParticipants.Contains(selectedParticipant.ID) == false)
            {
                Activity.Instance.MutedParticipants.Add(selectedParticipant.ID);
            }
            RaisePropertyChanged("PopupDataContext");
            SetResults();
        }

        /// <summary>
        /// Removes participant from the muted list and updates data context.
        /// </summary>
        /// <param name="selectedParticipant">Participant.</param>
        private void OnUnmuteParticipantCommand(Participant selectedParticipant)
        {
            // The reverse of muting: the ID is removed if present, and the popup and results are
            // refreshed.
            if (Activity.Instance.MutedParticipants.Contains(selectedParticipant.ID))
            {
                Activity.Instance.MutedParticipants.Remove(selectedParticipant.ID);
            }
            RaisePropertyChanged("PopupDataContext");
            SetResults();
        }

        /// <summary>
        /// Toggle anonymous names visibility
        /// </summary>
        private void ToggleTextResultNames()
        {
            // XOR with true flips the flag; the choice is saved to preferences so the next
            // activity starts the same way.
            ShowNames ^= true;

            if (ShowNames == false)
            {
                AnonymousNameVisibility = Visibility.Collapsed;
                PrivevanQOptions.Instance.Preferences.Show_names = Preferences.TextResultsViewMode.HideName;
            }
            else
            {
                AnonymousNameVisibility = Visibility.Visible;
                PrivevanQOptions.Instance.Preferences.Show_names = Preferences.TextResultsViewMode.ShowName;
            }
            Console.WriteLine("setting of Show_names  = " + ShowNames);
            // The list is found by name under the activity grid and refreshed so its items pick up
            // the new name visibility.
            ListBox txtResults = UIHelper.FindChild<ListBox>(fixedMainControl.mainWindow, "listBoxTextResults");
            if (txtResults != null)
            {
                txtResults.Items.Refresh();
            }
        }

        #endregion text response

        /// <summary>
        /// Clears all previous results for all types of questions.<br />
        /// Useful when changing questions.
        /// </summary>
        private void ResetQuestionVariables()
        {
            // Needs Init to have created hotspotControl. Setting isResultChanged lets the next
            // tick draw the new question's results.
            TextResults.Clear();
            MultipleChoiceResults1.Clear();
            HotspotResults.Clear();
            hotspotControl.HotspotResultsList.Clear();
            isResultChanged = true;
        }

        /// <summary>
        /// Process list of results for the displayed question and updates the results of its type.
        /// </summary>
        private void SetResults()
        {
            // Reads the results and correct answers of the displayed question, found by ID inside
            // the displayed batch, so both must be set. Each type is drawn through the dispatcher,
            // because this method also runs from the timer thread.
            var resultList = Activity.Instance.CurrentlyDisplayedBatch.Questions.FirstOrDefault(q => q.ID == Activity.Instance.CurrentlyDisplayedQuestion.ID).ResultList;
            var correctAnswers = Activity.Instance.CurrentlyDisplayedBatch.Questions.FirstOrDefault(q => q.ID == Activity.Instance.CurrentlyDisplayedQuestion.ID).CorrectAnswers;
            
            if (IsTextQuestion())
            {
                TextResults.Clear();
                // The text list is emptied first because UpdateTextReults only adds.
                this.MainDispatcher.Invoke(new Action<IEnumerable<IResult>>(UpdateTextReults), resultList);
                RaisePropertyChanged("TextResults");

                // An open word cloud receives the new text results whenever there are any.
                if (wordcloudWindow != null && TextResults.Count > 0)
                {
                    MainDispatcher.Invoke(new Action(() =>
                    {
                        wordcloudWindow.Update(TextResults);
                    }));
                }

            }
            else if (IsMultipleChoiceQuestion())
            {
                MainDispatcher.Invoke(new Action(() =>
                {
                    UpdateMCReults(resultList, correctAnswers);
                }));
                RaisePropertyChanged("MultipleChoiceResults1");
            }
            else if (IsHotspotQuestion())
            {
                HotspotResults.Clear();
                this.MainDispatcher.Invoke(new Action<IEnumerable<IResult>>(UpdateHotspotReults), resultList);
                RaisePropertyChanged("HotspotResults");
            }

            // Cleared after every draw; the polling tick draws again only once something sets it.
            isResultChanged = false;
        }

        /// <summary>
        /// Initializes multiple choice to empty answers
        /// </summary>
        private void InitMultipleChoiceResultsListChoices(int count)
        {
            // Creates one zero-vote entry per option, with ID i and both labels taken from
            // Helper.OPTS[i]. count must not exceed the number of entries in Helper.OPTS.
            InitMultipleChoiceResultsList.Clear();
            List<MultipleChoiceResult> tempList = new List<MultipleChoiceResult>();
            for (int i = 0; i < count; i++)
            {
                string label;
                label = Helper.OPTS[i].ToString();
                tempList.Add(new MultipleChoiceResult() { ID = i, APILabel = Helper.OPTS[i].ToString(), OptionLabel = label, Votes = 0 });
            }
            foreach (var result in tempList)
            {
                InitMultipleChoiceResultsList.Add(result);
            }
        }

        /// <summary>
        /// Adds each result that is not muted and not already present by ID at the front, so later
        /// results appear above earlier ones. It never removes anything, which is why SetResults
        /// clears the list first.
        /// </summary>
        private void UpdateTextReults(IEnumerable<IResult> resultList)
        {
            // Original Question associated with the random question
            Question currentDisplayedQuestion = Activity.Instance.CurrentlyDisplayedQuestion;

            if (currentDisplayedQuestion != null && resultList != null)
            {
                foreach (IResult result in resultList)
                {
                    if (result != null && !Activity.Instance.MutedParticipants.Contains(result.ParticipantID))
                    {
                        // Do not to show the same result twice
                        if (!TextResults.Any(item => item.ID == result.ID))
                        {
                            TextResults.Insert(0, (TextResult)result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds every non-muted result at the front, with no duplicate check, then redraws
        /// according to the QR state.
        /// </summary>
        private void UpdateHotspotReults(IEnumerable<IResult> resultList)
        {
            Question currentDisplayedQuestion = Activity.Instance.CurrentlyDisplayedQuestion;

            if (currentDisplayedQuestion != null && resultList != null)
            {
                foreach (IResult result in resultList)
                {
                    if (result != null && !Activity.Instance.MutedParticipants.Contains(result.ParticipantID))
                    {
                        HotspotResults.Insert(0, (HotspotResult)result);
                    }
                }
            }

            ResolveHotspotResultsAgainstQr();
        }

        /// <summary>
        /// Shows results according to Qr visibility.
        /// Hides everything if Qr is visible.
        /// </summary>
        private void ResolveHotspotResultsAgainstQr()
        {
            // Hotspot results are copied into the control's list and drawn only while results are
            // shown and the QR code is not visible.
            if (ShowResults && QRCodeVisibility != Visibility.Visible)
            {
                ShowVisualImagePanel();
                if (HotspotResults.Count > 0)
                {
                    hotspotControl.HotspotResultsList.Clear();
                    foreach (var item in HotspotResults)
                    {
                        hotspotControl.HotspotResultsList.Add(item);
                    }

                    hotspotControl.DrawHotspotResults();
                }
                QuestionImageResultsVisibility = Visibility.Visible;
            }
            else
            {
                QuestionImageResultsVisibility = Visibility.Collapsed;
            }
        }

        // Pop up charts
        private void UpdateMCReults(List<IResult> resultList, String[] correctAnswers)
        {
            // Reset vote count

            foreach (MultipleChoiceResult item in InitMultipleChoiceResultsList)
            {
                // Correct options are flagged only when scores show during the activity (Both or
                // During_Only) and the displayed batch is stopped.
                if (Activity.Instance.DefaultShowScoreType == LaunchActivityShowScoreType.Both || Activity.Instance.DefaultShowScoreType == LaunchActivityShowScoreType.During_Only)
                {
                    if (Activity.Instance.CurrentlyDisplayedBatch.IsRunning == false)
                    {
                        if (correctAnswers != null)
                        {
                            foreach (String id in correctAnswers)
                            {
                                if (id == item.APILabel)
                                {
                                    item.IsCorrectAnswer = true;
                                }
                            }
                        }
                    }
                }

                // Votes are counted from zero on each call, so repeated calls never double-count.
                item.Votes = 0;
            }

            // Each result adds a vote to the first option with the same API label; unknown labels
            // are dropped. Example: three results with the first, second and first option's labels
            // give votes 2, 1 and 0 for a three-option question.
            foreach (IResult result in resultList)
            {
                foreach (MultipleChoiceResult item in InitMultipleChoiceResultsList)
                {
                    if (item.APILabel == ((MultipleChoiceResult)result).APILabel)
                    {
                        item.Votes++;
                        break;
                    }
                }
            }

            // The chart gets fresh copies. Each copy is marked as a correct or wrong bar under the
            // same conditions used for flagging, and stays unmarked otherwise.
            MultipleChoiceResults1.Clear();
            foreach (MultipleChoiceResult item in InitMultipleChoiceResultsList)
            {
                var tempItem = new MultipleChoiceResult() { ID = item.ID, APILabel = item.APILabel, OptionLabel = item.OptionLabel, Votes = item.Votes, IsCorrectAnswer = item.IsCorrectAnswer };
                if (Activity.Instance.DefaultShowScoreType == LaunchActivityShowScoreType.Both || Activity.Instance.DefaultShowScoreType == LaunchActivityShowScoreType.During_Only)
                {
                    if (Activity.Instance.CurrentlyDisplayedBatch.IsRunning == false)
                    {
                        if (correctAnswers != null)
                        {
                            if (tempItem.IsCorrectAnswer == true)
                            {
                                tempItem.AnswerState = MultiChoiceBarState.CorrectAnswer;
                            }
                            else
                            {
                                tempItem.AnswerState = MultiChoiceBarState.WrongAnswer;
                            }
                        }
                    }
                }
                MultipleChoiceResults1.Add(tempItem);
            }
        }

        /// <summary>
        /// Calls the CtrlLeftClicked and CtrLeftClickedTouch methods
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only the left button starts a copy; touch always does.
            if (e.ChangedButton == MouseButton.Left)
            {
                CtrlLeftClicked(e.OriginalSource);
            }
        }

        /// <summary>
        /// Gets original source and clicking along with the butotn MouseButtonEventArgs.Left
        /// </summary>
        private void OnPreviewLeftTouchButtonDown(TouchEventArgs e)
        {
            CtrlLeftClicked(e.OriginalSource);
        }

        /// <summary>
        /// Activates the CopyToClipboard method to enable the drang and drop trigger.
        /// </summary>
        /// <param name="sender">The result to be dragged.</param>
        private void CtrlLeftClicked(object sender)
        {
            // Clicks on a Run element are ignored.
            if (sender is Run)
            {
                return;
            }

            Chart chart = UIHelper.FindAncestor<Chart>(sender as DependencyObject);
            object objectToDrag = null;
            
            // Text questions copy the clicked result, multiple-choice questions copy the chart,
            // and hotspot questions copy the image with its marks.
            if (sender != null && sender is DependencyObject && ((IsTextQuestion() == true)))
            {
                var listBox = UIHelper.FindAncestor<ListBox>((DependencyObject)sender);
                var listBoxItem = UIHelper.FindAncestor<ListBoxItem>((DependencyObject)sender);

                if (listBox != null && listBoxItem != null)
                {
                    // The clicked container is mapped back to its data item; only TextResult items
                    // are dragged.
                    var parentItem = listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);
                    if (parentItem is TextResult)
                    {
                        TextResult r = (TextResult)listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);
                        // Dragged text is the name, a line break and the value while names are
                        // visible; otherwise it is the value alone.
                        objectToDrag = (AnonymousNameVisibility == Visibility.Visible ? r.Name + Environment.NewLine : Strings.Zero) + r.Value;
                        // start the drag/drop/copy operation
                        CopyResultItemToDrop(objectToDrag, listBoxItem, null);
                        return;
                    }
                }
            }
            else if (chart != null && IsMultipleChoiceQuestion() == true)
            {
                // The chart is found by name in the window, and its enclosing grid is what gets
                // captured.
                var resultsChart = UIHelper.FindChild<Chart>(this.MainWindow, Strings.MultipleChoiceChartName);
                var grid = UIHelper.FindAncestor<Grid>(resultsChart);
                if (grid != null)
                {
                    // The legend button is hidden during the capture so it does not appear in the
                    // picture, then shown again.
                    LegendBtnVisibility = Visibility.Hidden;
                    byte[] img = UIHelper.CaptureControl(grid);
                    System.Drawing.Bitmap image = Helper.ByteArrayToBitmap(img);
                    LegendBtnVisibility = Visibility.Visible;
                    CopyResultItemToDrop(image, grid, img);
                    return;
                }
            }
            else if (sender != null && IsHotspotQuestion() == true)
            {
                // The hotspot canvas is found by name, and its enclosing grid is captured with the
                // marks drawn on it.
                var visualImageControl = UIHelper.FindChild<Canvas>(this.MainWindow, "imageForHotspot");
                var grid = UIHelper.FindAncestor<Grid>(visualImageControl);
                if (grid != null)
                {
                    byte[] img = UIHelper.CaptureControl(grid);
                    System.Drawing.Bitmap image = Helper.ByteArrayToBitmap(img);
                    CopyResultItemToDrop(image, grid, img);
                }
            }
        }

        /// <summary>
        /// Starts a drag and drop operation with the given result.
        /// </summary>
        /// <param name="dropObject">Response wrapped up to be dragged and dropped.</param>
        /// <param name="dependObjet">Referal object for drop down.</param>
        private void CopyResultItemToDrop(object dropObject, DependencyObject dependObjet, byte[] img)
        {
            if (dropObject == null)
            {
                return;
            }

            // Text is offered as plain text, HTML and Unicode text, with line breaks turned into
            // tags for the HTML version. Bitmaps also go out as a temporary PNG file drop when the
            // image bytes are given.
            DataObject dataObj = new DataObject();
            DragDropEffects effect = DragDropEffects.Copy;
            StringCollection filePaths = new StringCollection();

            if (dropObject is string)
            {
                string cellContent = dropObject.ToString() + Environment.NewLine;
                dataObj = new DataObject(DataFormats.Text, cellContent, false);

                string htmlContent = cellContent;
                htmlContent = htmlContent.Replace(Environment.NewLine, Strings.BreakHtmlTag);
                htmlContent = Strings.StartHTML + htmlContent + Strings.EndHTML;

                // The HTML is wrapped by Helper.CreateHtmlDataForDrop before being set as the HTML
                // format.
                string htmlData = Helper.CreateHtmlDataForDrop(htmlContent); 
                dataObj.SetText(htmlData, TextDataFormat.Html);
                dataObj.SetText(cellContent, TextDataFormat.UnicodeText);
            }
            else if (dropObject is System.Drawing.Bitmap)
            {
                dataObj = new DataObject(DataFormats.Bitmap, dropObject);

                string filePath = null;

                // A file drop is added only if the temporary PNG was saved and a path came back.
                if (img != null)
                {
                    if (Helper.SaveTempImage(img, Strings.ResultPNG, out filePath) == true && !string.IsNullOrWhiteSpace(filePath))
                    {
                        filePaths.Add(filePath);
                        dataObj.SetFileDropList(filePaths);
                    }
                }
            }

            // Perform the drag and drop operation
            try
            {
                // DoDragDrop runs the drag until the user drops or cancels; any error is logged.
                DragDrop.DoDragDrop(dependObjet, dataObj, effect);
            }
            catch (Exception ex)
            {
                logger.Error("Unable to copy item to drag and drop!", ex);
            }
        }

        /// <summary>
        /// Toggle pop up legend window for multiple choice
        /// </summary>
        private void ToggleLegendWindow()
        {
            // Both flags flip together; CloseLegendPopupCommand flips them the same way.
            ShowLegend ^= true;
            LegendPopupIsOpen = !LegendPopupIsOpen;
        }

        /// <summary>
        /// Toggle pop up workclound window for the actual dataset
        /// </summary>
        private void ToggleWordcloudWindow()
        {
            // Opens a new word cloud window next to the main window, or closes the open one.
            if (ShowWordcloud == false)
            {
                wordcloudWindow = new WordcloudWindow(TextResults);
                wordcloudWindow.Owner = MainWindow;
                
                // Placed to the right of the main window if the primary screen has room, otherwise
                // to its left. Example: screen 1920, owner left 1000 and width 600 leaves 320; a
                // 400-wide cloud does not fit, so its left edge goes to 600.
                if (SystemParameters.PrimaryScreenWidth - wordcloudWindow.Owner.Left - wordcloudWindow.Owner.Width > wordcloudWindow.Width)
                {
                    wordcloudWindow.Left = wordcloudWindow.Owner.Left + wordcloudWindow.Owner.Width;
                }
                else
                {
                    wordcloudWindow.Left = wordcloudWindow.Owner.Left - wordcloudWindow.Width;
                }
                wordcloudWindow.Top = wordcloudWindow.Owner.Top;
                
                ShowWordcloud = true;
                wordcloudWindow.Show();
            }
            else
            {
                CloseWordcloudWindow();
            }
        }

        /// <summary>
        /// Closes word cloud feature.
        /// </summary>
        private void CloseWordcloudWindow()
        {
            // ShowWordcloud is cleared so the next toggle opens a new window.
            if (wordcloudWindow != null)
            {
                ShowWordcloud = false;
                wordcloudWindow.Close();
            }
        }
   
        /// <summary>
        /// Opens the given hyperlink in the browser.
        /// </summary>
        private void OnOpenHyperlinkCommand(string url)
        {
            // Opens the URL through the shell unless it equals Strings.Zero; failures are logged.
            if (url != Strings.Zero)
            {
                try
                {
                    System.Diagnostics.Process.Start(url);
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat(Strings.CouldntOpenURLToQuestionForum, ex);
                }
            }
        }
        #endregion

        #region floating menu features
        /// <summary>
        /// Toggles logged in participants panel.
        /// </summary>
        /// <param name="e">Event args.</param>
        /// <param name="passive">Toggle between active or inactive participants.</param>
        private void BtnPopupOnClick(RoutedEventArgs e, bool passive)
        {
            // With the popup closed and nobody logged in, clicks do nothing. Otherwise the popup
            // is anchored to the Border around the clicked button, its list is chosen again, and
            // it opens or closes.
            if (!this.ParticipantPopup.IsOpen && LoggedInParticipants.Count == 0)
            {
                return;
            }
            Button button = e.OriginalSource as Button;
            this.ParticipantPopup.PlacementTarget = UIHelper.FindAncestor<Border>(button);
            ToggleInactiveParticpantListPanel();
            this.ParticipantPopup.IsOpen = !this.ParticipantPopup.IsOpen;
        }

        /// <summary>
        /// Toggle participants panel viewing 
        /// </summary>
        private void ToggleInactiveParticpantListPanel()
        {
            // Shows everyone logged in when the inactive-panel flag is off, and only passive
            // participants when it is on.
            if (ShowInactiveParticpantsPanel == false)
            {
                PopupDataContext = LoggedInParticipants;
            }
            else
            {
                PopupDataContext = PassiveParticipants;
            }
        }

        /// <summary>
        /// Easy drag and drop Moving of the participants panel.
        /// </summary>
        /// <param name="e">DragDeltaEventArgs e.</param>
        private void OnDragDeltaPopUp(DragDeltaEventArgs e)
        {
            // Moves the popup by the thumb's drag change; the popup is the logical ancestor of the
            // dragged thumb.
            Popup PopupResultsPanel = UIHelper.FindLogicalAncestor<Popup>((Thumb)e.OriginalSource);
            PopupResultsPanel.HorizontalOffset += e.HorizontalChange;
            PopupResultsPanel.VerticalOffset += e.VerticalChange;
        }

        /// <summary>
        /// Easy resizement of the participants panel.
        /// </summary>
        /// <param name="e">DragDeltaEventArgs e.</param>
        private void OnDragDeltaResizePopUp(DragDeltaEventArgs e)
        {
            Popup PopupResultsPanel = UIHelper.FindLogicalAncestor<Popup>((Thumb)e.OriginalSource);
            FrameworkElement el = PopupResultsPanel.Child as FrameworkElement;

            // The new size is the current size plus the drag change, and it is applied only if it
            // is positive and not smaller than the content's desired size. Example: width 300 and
            // change -50 give 250; with a desired width of 280 the width stays 300.
            double newWidth = el.ActualWidth + e.HorizontalChange;
            double newHeight = el.ActualHeight + e.VerticalChange;
            Size desiredSize = el.DesiredSize;
            if (newWidth > 0 && !double.IsNaN(newWidth) && newWidth >= desiredSize.Width)
            {
                PopupResultsPanel.Width = newWidth;
            }
            if (newHeight > 0 && !double.IsNaN(newHeight) && newHeight >= desiredSize.Height)
            {
                PopupResultsPanel.Height = newHeight;
            }
        }

        /// <summary>
        /// Sorts participants by name.
        /// </summary>
        private ObservableCollectionEx<Participant> SortParticipantsByName(ObservableCollectionEx<Participant> participants)
        {
            // Orders by Name ascending with the default string comparer.
            return participants.OrderBy(participant => participant.Name).ToObservableCollectionEx();
        }
        #endregion floating menu features

        #region other functions

        /// <summary>
        /// This is run after the UI is fully initialised
        /// (initialise anything with respect to initial appearance of UI here) 
        /// </summary>
        public void Init()
        {
            //configure log4net
            try
            {
                // Reads log4net settings from log4net.config, resolved against the working
                // directory; any failure is ignored.
                FileInfo fi = new FileInfo("log4net.config");
                XmlConfigurator.Configure(fi);
            }
            catch
            {
            }

            //configure controls
            loadingControl = new Loading();
            // The loading view and the three answer controls all share row 1 across two columns of
            // the activity grid; BringGridFocusedToTheTop decides which one is on top.
            fixedMainControl = new MainControl();
            InitJumpList();

            fixedMainControl.mainWindow.Children.Add(loadingControl);
            Grid.SetRow(loadingControl, 1);
            Grid.SetColumnSpan(loadingControl, 2);
            mainControl = new TextAnswers();
            fixedMainControl.mainWindow.Children.Add(mainControl);
            Grid.SetRow(mainControl, 1);
            Grid.SetColumnSpan(mainControl, 2);
            hotspotControl = new HotspotAnswers();
            fixedMainControl.mainWindow.Children.Add(hotspotControl);
            Grid.SetRow(hotspotControl, 1);
            Grid.SetColumnSpan(hotspotControl, 2);
            multipleChoiceControl = new MultipleChoiceAnswers();
            fixedMainControl.mainWindow.Children.Add(multipleChoiceControl);
            Grid.SetRow(multipleChoiceControl, 1);
            Grid.SetColumnSpan(multipleChoiceControl, 2);
            
            logger.Debug("Initialised.");
        }

        /// <summary>
        /// Creates the taskbar jump list with the instant question tasks.
        /// </summary>
        private void InitJumpList()
        {
            logger.Debug(Strings.LogCreatingJumpList);
            // Without taskbar support no jump list is created.
            if (!Helper.TaskbarSupport())
            {
                return;
            }

            JumpList jumpList = new JumpList();
            JumpList.SetJumpList(Application.Current, jumpList);

            // Four multiple-choice tasks for 2 to 5 options, one text task and one exit task. Each
            // one starts this executable again with its command as argument, and those commands
            // reach ProcessCommandLineArgs.
            for (int i = 2; i <= 5; i++)
            {
                JumpTask multipleChoiceTask = new JumpTask();
                multipleChoiceTask.Title = Strings.JumpListMultipleChoiceTitle + i.ToString();
                multipleChoiceTask.Description = Strings.JumpListMultipleChoiceDescription + i.ToString() + Strings.JumpListMultipleChoiceDescriptionEnd;
                multipleChoiceTask.ApplicationPath = Assembly.GetEntryAssembly().Location;
                multipleChoiceTask.Arguments = Strings.InstantQuestionMC + i.ToString();
                jumpList.JumpItems.Add(multipleChoiceTask);
            }

            JumpTask textTask = new JumpTask();
            textTask.Title = Strings.JumpListTextTitle;
            textTask.Description = Strings.JumpListTextDescription;
            textTask.ApplicationPath = Assembly.GetEntryAssembly().Location;
            textTask.Arguments = Strings.InstantQuestionText;
            jumpList.JumpItems.Add(textTask);

            JumpTask exitTask = new JumpTask();
            exitTask.Title = Strings.JumpListExitTitle;
            exitTask.Description = Strings.JumpListExitDescription;
            exitTask.ApplicationPath = Assembly.GetEntryAssembly().Location;
            exitTask.Arguments = Strings.ExitCommand;
            jumpList.JumpItems.Add(exitTask);

            jumpList.Apply();
            logger.Debug(Strings.LogJumpListCreated);
        }
        
        /// <summary>
        /// Adding list to the observable collections object.
        /// </summary>
        private void InitAllLists()
        {
            // Every collection is created once here; the rest of the class only clears and refills
            // them, so bindings keep the same instances.
            CurrentBatches = new ObservableCollectionEx<Batch>();
            CurrentRunningBatchQuestions = new ObservableCollectionEx<Question>();
            TextResults = new ObservableCollectionEx<TextResult>();
            MultipleChoiceResults1 = new ObservableCollectionEx<MultipleChoiceResult>();
            InitMultipleChoiceResultsList = new ObservableCollectionEx<MultipleChoiceResult>();
            HotspotResults = new ObservableCollectionEx<HotspotResult>();
            LoggedInParticipants = new ObservableCollectionEx<Participant>();
            ActiveParticipants = new ObservableCollectionEx<Participant>();
            PassiveParticipants = new ObservableCollectionEx<Participant>();
            TopScores = new ObservableCollectionEx<Participant>();
            FastestParticipant = null;
            Institutions = new Dictionary<int, string>();
            Groups = new Dictionary<int, string>();
            AccessLoginTypes = new Dictionary<LaunchActivityLoginType, string>();
        }

        /// <summary>
        /// Processes the command line arguments.
        /// </summary>
        /// <param name="args">List of args or NULL.</param>
        /// <returns>True if goes well.</returns>
        public bool ProcessCommandLineArgs(IList<string> args)
        {
            logger.Debug("processing command line args");
            // args[0] is not examined; with fewer than two arguments there is nothing to do.
            // Commands are compared against args[1] in lower case.
            if (args == null || args.Count < 2)
            {
                return true;
            }

            //equal list console command from taskbar to force exit 
            if (args[1].ToLowerInvariant() == Strings.QuitCommand)
            {
                // Closing may run before the window exists, so any exception is swallowed.
                try
                {
                    MainWindow.Close();
                }
                catch
                {
                    //don't crash on exit
                }
                return true;
            }

            if (args[1].ToLowerInvariant() == Strings.PrivevanWebCommand)
            {
                try
                {
                    System.Diagnostics.Process.Start(Strings.LinkToXorroweb);
                }
                catch
                {
                }
                return true;
            }

            //equal list console command from taskbar to force language
            if (args[1].ToLowerInvariant() == Strings.SetLanguageCommand)
            {
                string strLang = Strings.Zero;
                // A language is read only when exactly three arguments are given; otherwise
                // SetCulture receives Strings.Zero.
                if (args.Count == 3)
                {
                    strLang = args[2];
                }
                SetCulture(strLang);
                return true;
            }

            string strInstantQuestionType = args[1].ToLowerInvariant();

            Question newquestion = new PrivevanQLib.PrivevanQuestion();
            // With four or more arguments, args[2] and args[3] become the question text and
            // options, and Strings.NoQuestion stands for none.
            if (args.Count >= 4)
            {
                newquestion.Text = args[2] == Strings.NoQuestion ? Strings.Zero : args[2].Replace(Strings.URLPlus, Strings.URLDecodedPlus);
                newquestion.OptionText = args[3] == Strings.NoQuestion ? Strings.Zero : args[3].Replace(Strings.URLPlus, Strings.URLDecodedPlus);
            }

            // After login, multiple-choice and text questions are created at once; before login,
            // or for other types, the request is stored and created in
            // FinaliseOnCreateActivityExecute.
            if (fix != null && (strInstantQuestionType.StartsWith(Strings.InstantQuestionMC) || strInstantQuestionType == Strings.InstantQuestionText))
            {
                this.CreateQuestionFromJump(strInstantQuestionType.Replace(Strings.URLParameterBlank, Strings.Zero), newquestion.Text ?? Strings.Zero, newquestion.OptionText ?? Strings.Zero);
            }
            else
            {
                waitForImageLoad = true;
                _questionFromJump = newquestion;
                _parameterFromJump = strInstantQuestionType;
            }
            logger.Debug("returned from command line processing");
            return true;
        }

        private void OnLoadedExecute()
        {
            try
            {
                // Switches off SizeToContent so the window keeps the size the user gives it; a
                // failure is ignored.
                MainWindow.SizeToContent = SizeToContent.Manual;
            }
            catch
            {
                //don't let this setting blow-up
            }
            logger.Debug("loading user settings");

            var userConfig = Helper.GetUserConfig();
            // Saved credentials are restored only when the save flag element exists and parses as
            // true; the stored passwords are decrypted with AES. Boolean.Parse throws on any other
            // text.
            if (userConfig != null)
            {
                //load preferences from config
                if (userConfig.Element(Strings.ConfigRoot).Element(Strings.ConfigSaveCredentials) != null && Boolean.Parse(userConfig.Element(Strings.ConfigRoot).Element(Strings.ConfigSaveCredentials).Value) == true)
                {
                    Username = userConfig.Element(Strings.ConfigRoot).Element(Strings.ConfigUsername).Value;
                    Password = AES.Decrypt(userConfig.Element(Strings.ConfigRoot).Element(Strings.ConfigPassword).Value);
                    SaveCredentialsIsChecked = true;
                }

                if (userConfig.Element(Strings.ConfigRoot).Element(Strings.ConfigSaveProxyCredentials) != null && Boolean.Parse(userConfig.Element(Strings.ConfigRoot).Element(Strings.ConfigSaveProxyCredentials).Value) == true)
                {
                    ProxyUsername = userConfig.Element(Strings.ConfigRoot).Element(Strings.ConfigProxyUsername).Value;
                    ProxyPassword = AES.Decrypt(userConfig.Element(Strings.ConfigRoot).Element(Strings.ConfigProxyPassword).Value);
                    SaveProxyCredentialsIsChecked = true;
                }

                int messageID = -1;
                // The last message ID is taken only if it parses as an integer, so old messages
                // are not shown again.
                if (userConfig.Element(Strings.ConfigRoot).Element(PrivevanQOptions.LastMessageIDElement) != null && Int32.TryParse(userConfig.Element(Strings.ConfigRoot).Element(PrivevanQOptions.LastMessageIDElement).Value, out messageID) == true)
                {
                    PrivevanQOptions.Instance.LastMessageID = messageID;
                }
            }

            logger.Debug("checking for updates");
            logger.Debug(Strings.LogRetrievingVersion);
            Assembly assembly = Assembly.GetExecutingAssembly();
            string fullName = assembly.FullName;
            string temp = fullName.Split(',')[1];
            string version = temp.Split('=')[1];
            string product = version.Replace('.', '_');
            // The update check runs on a background task, and the result is handled on the UI
            // thread.
            Task.Factory.StartNew(() =>
            {
                UpdateInformation updateInformation = _dataService.CheckForUpdate(XMLHelper.Dummy(), product);

                if (MainDispatcher != null)
                {
                    MainDispatcher.Invoke(new Action<UpdateInformation>(UpdateUpdateInformation), updateInformation);
                }
            });
        }

        /// <summary>
        /// Processes update information from the server.
        /// </summary>
        /// <param name="updateInformation">UpdateInformation object from app metadata.</param>
        private void UpdateUpdateInformation(UpdateInformation updateInformation)
        {
            // Does nothing when no information came back or update_condition is -1.
            if (updateInformation != null && updateInformation.update_condition != -1)
            {
                bool showMsgWindow = false;
                ChangesVisibility = Visibility.Collapsed;
                var lastMessageID = PrivevanQOptions.Instance.LastMessageID;
                // A message is shown when its ID is newer than the stored one and both its text
                // and URL are present. Otherwise conditions 2 and 3 show the update window, with
                // the change list when one is sent.
                if (updateInformation.latest_message_id != -1 && updateInformation.latest_message_id > lastMessageID
                    && !string.IsNullOrWhiteSpace(updateInformation.message_text) && !string.IsNullOrWhiteSpace(updateInformation.message_url))
                {
                    showMsgWindow = true;
                }
                else if (updateInformation.update_condition == 2 || updateInformation.update_condition == 3)
                {
                    showMsgWindow = true;
                    if (updateInformation.Changes != null && updateInformation.Changes.Count > 0)
                    {
                        ChangesVisibility = Visibility.Visible;
                        Changes = updateInformation.Changes;
                    }
                }

                if (showMsgWindow)
                {
                    // The shown message ID is stored so the same message does not appear again.
                    if (updateInformation.latest_message_id > -1)
                    {
                        PrivevanQOptions.Instance.LastMessageID = updateInformation.latest_message_id;
                    }

                    MessageText = updateInformation.message_text;

                    try
                    {
                        // Both are reset to null first, so the new values raise notifications even
                        // if they equal the old ones. The URL gets the Strings.URLHTTP prefix
                        // unless it already starts with it.
                        MessageURL = null;
                        MessageURLName = null;
                        MessageURL = new Uri((updateInformation.message_url.IndexOf(Strings.URLHTTP) != 0 ? Strings.URLHTTP : Strings.Zero) + updateInformation.message_url);
                        MessageURLName = updateInformation.message_url_name ?? Strings.Zero;
                    }
                    catch (Exception exception)
                    {
                        logger.Error("Exception parsing message url", exception);
                    }

                    MessageWindow.MessageButtons messageWindowOptionalUpgradeOption = MessageWindow.MessageButtons.OptionalUpdate;
                    // Conditions 0 and 1 use the notification buttons, 2 the optional update, and
                    // 3 the mandatory update; any other value keeps the optional-update buttons.
                    switch (updateInformation.update_condition)
                    {
                        case 0:
                        case 1:
                            TitleInformationText = Strings.Notification;
                            messageWindowOptionalUpgradeOption = MessageWindow.MessageButtons.PrivevanMessageFromUpdate;
                            break;

                        case 2:
                            TitleInformationText = Strings.SoftwareUpdateAvailable;
                            InformationText = Strings.AUpdateIsAvailableForPrivevanQ;
                            break;

                        case 3:
                            TitleInformationText = Strings.SoftwareUpdateRequired;
                            InformationText = Strings.AMandatoryUpdateIsAvailable;
                            messageWindowOptionalUpgradeOption = MessageWindow.MessageButtons.MandatoryUpdate;
                            break;
                    }

                    messageWindow = new MessageWindow();
                    messageWindow.Owner = MainWindow;
                    messageWindow.ArrangeButtons(messageWindowOptionalUpgradeOption);
                    var result = messageWindow.ShowDialog();

                    // Confirming conditions 1 to 3 opens the web link and closes the window;
                    // declining condition 3 also closes it.
                    if (result != null && result == true)
                    {
                        if (updateInformation.update_condition == 2 || updateInformation.update_condition == 1 || updateInformation.update_condition == 3)
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Strings.LinkToXorroweb)); 
                            if (floatingControl != null)
                            {
                                floatingControl.Visibility = Visibility.Hidden;
                            }
                            MainWindow.Close();
                        }
                    }
                    else
                    {
                        if (updateInformation.update_condition == 3)
                        {
                            if (floatingControl != null)
                            {
                                floatingControl.Visibility = Visibility.Hidden;
                            }
                            MainWindow.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the window closing. After a timeout (exited) it only cleans up and returns.
        /// Otherwise a running activity asks whether to view results, exit or cancel, then stops
        /// the activity, saves settings, disposes services and ends the process.
        /// </summary>
        private void MainWindowClosing(CancelEventArgs e)
        {
            logger.Debug("closing main window");
            try
            {
                // The timeout path skips the question and does not call Environment.Exit.
                if (exited)
                {
                    Helper.SaveUserConfig();
                    ((DataService)_dataService).Dispose();
                    ((DataService)_dataService).ProxyAuthenticationRequiredEvent -= dataService_ProxyAuthenticationRequiredEvent;
                    dispatcherTimer.Close();
                    dispatcherTimer.Dispose();
                    ViewModelLocator.Cleanup();
                    if (floatingControl != null)
                    {
                        floatingControl.Visibility = Visibility.Hidden;
                    }
                    return;
                }

                // With an activity running, cancel sets e.Cancel and keeps the window open;
                // viewing results or exiting both stop the activity on the server.
                if (Activity.Instance.ID != 0)
                {
                    messageWindow = new MessageWindow() { Owner = MainWindow };
                    messageWindow.ArrangeButtons(MessageWindow.MessageButtons.ViewResultExitCancel);
                    TitleInformationText = Strings.ClosePrivevanQ;
                    InformationText = Strings.CofirmFinish;

                    if (messageWindow.ShowDialog().Value)
                    {
                        string url = Strings.ResultsLinkStart + Activity.Instance.ID.ToString() + Strings.ResultsLinkEnd;
                        OnOpenHyperlinkCommand(url);
                    }
                    else if (messageWindow.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                    _dataService.StopActivity(XMLHelper.Dummy());
                }

                Helper.SaveUserConfig();
                // Temporary files, such as PNGs saved for drag and drop, are removed on exit.
                Helper.DeleteTemporaryFolder();
                ((DataService)_dataService).Dispose();
                ((DataService)_dataService).ProxyAuthenticationRequiredEvent -= dataService_ProxyAuthenticationRequiredEvent;
                dispatcherTimer.Close();
                dispatcherTimer.Dispose();

                ViewModelLocator.Cleanup();

                if (floatingControl != null)
                {
                    floatingControl.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Error while trying to exit.", ex);
            }
            logger.Debug("client exiting");
            // Ends the process with code 0 once cleanup is done, even if it failed.
            Environment.Exit(0);
        }

        /// <summary>
        /// Raised by the data service when a proxy asks for credentials, possibly on a thread other
        /// than the UI thread.
        /// </summary>
        private void dataService_ProxyAuthenticationRequiredEvent(object sender, EventArgs e)
        {
            logger.Debug("proxy authentication requested");
            if (Application.Current == null)
            {
                logger.Warn("proxy authentication requested, but application has already exited");
                return;
            }

            // Off the UI thread, the handler calls itself again synchronously through the
            // dispatcher, so the requesting thread waits for the user's answer.
            if (MainDispatcher.CheckAccess())
            {
                messageWindow = new MessageWindow();
                messageWindow.Owner = MainWindow;
                messageWindow.ArrangeButtons(MessageWindow.MessageButtons.Proxy);

                var result = messageWindow.ShowDialog();

                if (result.Value)
                {
                    // Credentials go to the process-wide default web proxy. Saving them also
                    // copies them into the view model and the options object.
                    WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(messageWindow.ProxyUsername, messageWindow.ProxyPassword);

                    if (messageWindow.SaveProxyCredentials)
                    {
                        ProxyUsername = PrivevanQOptions.Instance.ProxyUsername = messageWindow.ProxyUsername;
                        ProxyPassword = PrivevanQOptions.Instance.ProxyPassword = messageWindow.ProxyPassword;
                        SaveProxyCredentialsIsChecked = PrivevanQOptions.Instance.SaveProxyCredentials = messageWindow.SaveProxyCredentials;
                    }
                }
                else
                {
                    // Declining the proxy prompt closes the application.
                    if (floatingControl != null)
                    {
                        floatingControl.Visibility = Visibility.Hidden;
                    }
                    MainWindow.Close();
                }
            }
            else
            {
                MainDispatcher.Invoke(new Action<object, EventArgs>(dataService_ProxyAuthenticationRequiredEvent), sender, e);
            }

            logger.Debug("proxy authentication resolved");
        }

        protected void SetCulture(string culture)
        {
            // Changes only the current thread's UI culture, and only when its name differs. The
            // LocalizedStrings notification makes bound text re-read the strings.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name != culture)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
                RaisePropertyChanged(LocalizedStringsPropertyName);
            }
        }
        #endregion

        #region API overrides

        /// <summary>
        /// Logs and tries to authorise the host user.
        /// </summary>
        private void Login()
        {
            // Disables submit and shows the loading indicator; both are restored at the end,
            // whether login fails or succeeds.
            SubmitIsEnabled = false;
            LoggingLoading = Visibility.Visible;
            LoginInfoVisibility = Visibility.Hidden;
            LoginProblems loginProblem = LoginProblems.None;
            // Credentials are read from the Username TextBox and the Password PasswordBox, found
            // by name in the window, not from the bound properties.
            TextBox usernameTextbox = UIHelper.FindChild<TextBox>(this.MainWindow, "Username");
            PasswordBox passwordTextbox = UIHelper.FindChild<PasswordBox>(this.MainWindow, "Password");
            XElement userData = XMLHelper.Login(usernameTextbox.Text, passwordTextbox.Password);
            // Login runs on a task, and WaitWithPumping waits for it on the UI thread; the task
            // sets fix and loginProblem.
            Task t = Task.Factory.StartNew(() => fix = _dataService.Login(userData, out loginProblem));
            try
            {
                t.WaitWithPumping();
                // Success needs a facilitator back and neither input blank.
                if (fix != null && !string.IsNullOrWhiteSpace(usernameTextbox.Text) && !string.IsNullOrWhiteSpace(passwordTextbox.Password))
                {
                    LoginInfoVisibility = Visibility.Hidden;

                    // maintain the facilitator session
                    _dataService.CurrentFacilitatorToken = fix.Token.ToString();
                    // The session token is handed to the data service for later calls, and the
                    // join URL feeds FacilitatorURL and the QR image address.
                    FacilitatorURL = fix.URL;
                    QrSource = string.Format(Strings.GoogleQRCode, 400, Strings.URLParameterBlank + fix.URL);
                    fix.Username = usernameTextbox.Text;
                    fix.Password = passwordTextbox.Password;

                    // When an activity is already running, the user chooses whether to continue it
                    // or stop it on the server.
                    if (fix.HasRunningActivityAtLogin == true)
                    {
                        messageWindow = new MessageWindow() { Owner = MainWindow };
                        messageWindow.ArrangeButtons(MessageWindow.MessageButtons.ContinueClose);
                        TitleInformationText = Strings.Attention; // Attention
                        this.InformationText = Strings.YouHaveAnActiveActivityDoYouWantToContinue; //You have an active activity, do you want to continue?
    
                        var response = messageWindow.ShowDialog();
                        if (response != null && response != null && (bool)response)
                        {
                            ContinueExistingActivityIsEnabled = true;
                        }
                        else
                        {
                            StopActivity();
                        }
                    }

                    PrivevanQOptions.Instance.Username = fix.Username;
                    PrivevanQOptions.Instance.Password = fix.Password;
                    PrivevanQOptions.Instance.SaveCredentials = SaveCredentialsIsChecked;
                    // Preferences are loaded after the session is set up, since the data service
                    // now holds the token.
                    PrivevanQOptions.Instance.LoadPreferences(_dataService);

                    // Next screen: resume the running activity, pick an institution when there is
                    // more than one, or go straight to the group list.
                    if (ContinueExistingActivityIsEnabled)
                    {
                        LaunchLastActivityFromLoginData();
                    }
                    else if (fix.Institutions.Count > 1)
                    {
                        SetInstitutions();
                    }
                    else
                    {
                        Task listGroups = Task.Factory.StartNew(new Action(RetrieveAllActivities));
                        listGroups.WaitWithPumping();
                    }
                }
                else
                {
                    LoggingLoading = Visibility.Hidden;
                    LoginInfoVisibility = Visibility.Visible;

                    // Each known problem gets its own message; bad credentials and any other
                    // problem both show Strings.LoginError.
                    if (loginProblem != LoginProblems.None)
                    {
                        if (loginProblem == LoginProblems.NoInternetConnection)
                        {
                            LoginErrorString = Strings.NoInternetConnection;
                        }
                        else if (loginProblem == LoginProblems.ExpiredLicense)
                        {
                            LoginErrorString = Strings.ExpiredLicense;
                        }
                        else if (loginProblem == LoginProblems.BadUserNameOrPassword)
                        {
                            LoginErrorString = Strings.LoginError;
                        }
                        else
                        {
                            LoginErrorString = Strings.LoginError;
                        }
                    }
                }
                SubmitIsEnabled = true;
                LoggingLoading = Visibility.Hidden;
                return;
            }
            catch (AggregateException ae)
            {
                // Exceptions are written to the console only; the lines after the catch blocks
                // restore the submit button and hide the loading indicator.
                foreach (var e in ae.Flatten().InnerExceptions)
                {
                    Console.Out.WriteLine(e.Message.ToString());
                }
            }
            catch (Exception e1)
            {
                Console.Out.WriteLine(e1.Message.ToString());
            }
            SubmitIsEnabled = true;
            LoggingLoading = Visibility.Hidden;
        }

        private bool StopActivity()
        {
            try
            {
                //Tidy up UI
                StartStopBtnVisibility = Visibility.Collapsed;
                // The start/stop and re-ask buttons are hidden before the server call, whatever
                // its result.
                ReaskBtnVisibility = Visibility.Collapsed;

                // A failed stop shows a connection message and returns false; an exception is
                // logged and the method still returns true.
                if (!_dataService.StopActivity(XMLHelper.Dummy()))
                {
                    messageWindow = new MessageWindow();
                    messageWindow.Owner = MainWindow;
                    messageWindow.ArrangeButtons(MessageWindow.MessageButtons.Ok);
                    InformationText = Strings.CouldntConnectToServer;
                    messageWindow.ShowDialog();
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unable to stop current batch!", ex);
            }
            return true;
        }

        /// <summary>
        /// Retrieves the groups of the selected institution and shows the group selection.
        /// </summary>
        private void RetrieveAllActivities()
        {
            // Despite the name, fetches the groups of the chosen institution. It runs on a
            // background task, and BeginInvoke hands the groups to SetGroups on the UI thread.
            Dictionary<int, string> groups = _dataService.GetGroups(XMLHelper.Dummy(), fix.InstitutionId.ToString());

            if (MainDispatcher != null)
            {
                MainDispatcher.BeginInvoke(new Action<Dictionary<int, string>>(SetGroups), groups);
            }
        }

        /// <summary>
        /// Launches the activity that was running when the facilitator logged in.
        /// </summary>
        private void LaunchLastActivityFromLoginData()
        {
            // Resumes the activity running at login by wrapping its ID in a new Activity and
            // launching it with continueActivityClicked set to true.
            if (fix != null && fix.HasRunningActivityAtLogin == true)
            {
                var activity = new Activity();
                activity.ID = fix.LoginActivityID;
                UserSelectedActivity = activity;
                this.LaunchPreparedActivity(true);
            }
        }
        #endregion
    }
}
