/*
 * Wraps the application's REST API behind one service: each public method formats an endpoint from
 * RESTAPIStrings, sends it through the shared APIHelper singleton with the current facilitator
 * token, checks the HTTP status and turns the XML body (always read under the Response and then
 * Data elements) into model objects, booleans or strings. Login sets CurrentFacilitatorId and
 * reLogin sets CurrentFacilitatorToken, and later calls read both, so a login has to come first.
 * Launching or selecting an activity writes into the shared Activity.Instance, whose ID the
 * in-activity calls require to be positive. Proxy-authentication notices from APIHelper are
 * re-raised as this service's own event.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ResponseSystem.Model.Data;
using ResponseSystem.Model.Helpers;
using ResponseSystem.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ResponseSystem.Model
{
    /// <summary>
    /// Failures mostly come back as false, null, an empty string or an empty collection rather than
    /// as exceptions, but fields read with Parse or without a null check will throw if the server
    /// omits or garbles them.
    /// </summary>
    public class DataService : IDataService
    { 
        /// <summary>
        /// Re-raised whenever APIHelper raises its own proxy-authentication event, with this
        /// service as sender and null event args.
        /// </summary>
        public event EventHandler ProxyAuthenticationRequiredEvent;

        /// <summary>
        /// Sent with every call except reLogin; reLogin is the only method here that assigns it.
        /// </summary>
        public string CurrentFacilitatorToken { get { return _currentFacilitatorToken; } set { _currentFacilitatorToken = value; } }
        private string _currentFacilitatorToken = String.Empty;
        /// <summary>
        /// Set by Login from the returned facilitator and inserted into the URLs for activities,
        /// groups, running state and preferences.
        /// </summary>
        public string CurrentFacilitatorId{ get { return _currentFacilitatorId; } set { _currentFacilitatorId = value; } }
        private string _currentFacilitatorId = String.Empty;
         
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataService));

        /// <summary>
        /// Unsubscribes from the static APIHelper instance; without this the singleton keeps a
        /// delegate to this service and keeps it alive.
        /// </summary>
        public void Dispose()
        {
            APIHelper.Instance.ProxyAuthenticationRequiredEvent -= ProxyAuthenticationRequired;
        }

        /// <summary>
        /// The subscription is made here, so every DataService created must be disposed to balance
        /// it.
        /// </summary>
        public DataService()
        {
            APIHelper.Instance.ProxyAuthenticationRequiredEvent += ProxyAuthenticationRequired;
        }

        /// <summary>
        /// The null check skips raising when nothing is subscribed, which would otherwise throw a
        /// NullReferenceException.
        /// </summary>
        void ProxyAuthenticationRequired(object sender, EventArgs e)
        {
            if (ProxyAuthenticationRequiredEvent != null)
            {
                ProxyAuthenticationRequiredEvent(this, null);
            }
        }

        #region Login
        /// <summary>
        /// Maps the outcome into loginProblems: 200, 201 or 202 parse the facilitator and return
        /// it; 422 means expired licence when the body contains tag_expire, otherwise bad
        /// credentials; 503 means service unavailable; a null RequestData means no connection. Any
        /// other status leaves loginProblems as None and returns null, so callers must check the
        /// returned facilitator too.
        /// </summary>
        public Facilitator Login(XElement parameters,out LoginProblems loginProblems)
        {
            loginProblems = LoginProblems.None;
            Facilitator facilitator = null;
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, RESTAPIStrings.FacilitatorLoginAddress, parameters, CurrentFacilitatorToken);

            if (requestData != null)
            {
                if (requestData.ReturnStatus == HttpStatusCode.Accepted || requestData.ReturnStatus == HttpStatusCode.Created || requestData.ReturnStatus == HttpStatusCode.OK)
                {
                    //response: login success
                    facilitator = Facilitator.FromXElement(requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data));
                    // Only the ID is stored here; the token stays as it was until reLogin runs.
                    CurrentFacilitatorId = facilitator.ID.ToString();
                }
                else if (requestData.ReturnStatus == (HttpStatusCode)422)//login fail
                {
                    // The body is lower-cased before the search, so a 422 body carrying the expiry
                    // tag in any letter case is reported as ExpiredLicense rather than as a
                    // password problem.
                    if (requestData.ReturnBody != null && !String.IsNullOrWhiteSpace(requestData.ReturnBody.ToString()) && requestData.ReturnBody.ToString().ToLowerInvariant().Contains(RESTAPIStrings.tag_expire))
                    {
                        loginProblems = LoginProblems.ExpiredLicense;
                    }
                    else
                    {
                        loginProblems = LoginProblems.BadUserNameOrPassword;
                    }
                }
                else if (requestData.ReturnStatus == HttpStatusCode.ServiceUnavailable)
                {
                    loginProblems = LoginProblems.ServiceUnavailable;
                }
            }
            else
            {
                loginProblems = LoginProblems.NoInternetConnection;
            }
            
            return facilitator;
        }

        /// <summary>
        /// Logs in again with the username and password kept on the facilitator and an empty token,
        /// then updates that same object in place; on any failure the facilitator comes back
        /// unchanged, with its old token and expiry.
        /// </summary>
        public Facilitator reLogin(XElement dummy, Facilitator facilitator)
        {
            var parameters = XMLHelper.Login(facilitator.Username, facilitator.Password);
            
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, RESTAPIStrings.FacilitatorLoginAddress, parameters, RESTAPIStrings.Empty);
            
            if (requestData != null)
            {
                if (requestData.ReturnStatus == HttpStatusCode.Accepted || requestData.ReturnStatus == HttpStatusCode.Created || requestData.ReturnStatus == HttpStatusCode.OK)
                {
                    //response: login success
                    string token = requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element(RESTAPIStrings.token).Value.ToString();
                    // The new token is written both to the facilitator and to
                    // CurrentFacilitatorToken, so every later call uses it.
                    facilitator.Token = token;
                    // The server's expiry is taken as a number of seconds from now; for example an
                    // expiry of 3600 at 10:00 local time gives a TokenExpiry of 11:00. A
                    // non-numeric value makes int.Parse throw.
                    facilitator.TokenExpiry = DateTime.Now.AddSeconds(int.Parse(requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element(RESTAPIStrings.expiry).Value));
                    CurrentFacilitatorToken = token;
                }
            }
            return facilitator;
        }

        #endregion

        #region Activity & Batch

        /// <summary>
        /// Only status 200 counts as success; the new activity's ID from the response becomes
        /// Activity.Instance.ID, which the in-activity methods below depend on.
        /// </summary>
        public bool LaunchActivity(XElement parameters, Int32 institutionId)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, string.Format(RESTAPIStrings.LaunchActivityAddress, institutionId), parameters, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                Activity.Instance.ID =
                    Int32.Parse(
                        requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element(RESTAPIStrings.Id)
                            .Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same handling as LaunchActivity, but the address is built from an existing activity ID
        /// instead of an institution ID.
        /// </summary>
        public bool LaunchSpecificActivity(XElement parameters, Int32 activity_id)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, string.Format(RESTAPIStrings.LaunchSpecificActivityAddress, activity_id), parameters, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                Activity.Instance.ID =
                    Int32.Parse(
                        requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element(RESTAPIStrings.Id)
                            .Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// On 200 the response's lti and show_score_type fields are copied onto the shared
        /// Activity.Instance; the lti element is read without a null check, so the response must
        /// contain it.
        /// </summary>
        public bool SetCurrentActivity(XElement dummy, Int32 activity_Id)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.SetCurrentActivityAddress, activity_Id), dummy, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                XElement dataElement = requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data);
                int islti;
                XElement lti = dataElement.Element(RESTAPIStrings.lti);
                // If the value is not a number TryParse leaves islti at 0, so Lti becomes false;
                // only exactly 1 makes it true.
                int.TryParse(lti.Value, out islti);
                Activity.Instance.Lti = islti == 1;

                XElement showScoreTypeElement = dataElement.Element(RESTAPIStrings.show_score_type);
                // The 2 is replaced by TryParse's result either way, so when the element is
                // missing or unparseable DefaultShowScoreType simply keeps its previous value.
                int showScoreType = 2;
                if (showScoreTypeElement != null)
                {
                    if (int.TryParse(showScoreTypeElement.Value, out showScoreType))
                    {
                        Activity.Instance.DefaultShowScoreType = (LaunchActivityShowScoreType)(showScoreType);
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// PUT with no activity ID in the address; success is status 200 only.
        /// </summary>
        public bool StopActivity(XElement dummy)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.PUT, RESTAPIStrings.StopActivityAddress, dummy, CurrentFacilitatorToken);

            return requestData != null && requestData.ReturnStatus == HttpStatusCode.OK;
        }

        /// <summary>
        /// POSTs to the cryokey stop address; success is status 200 only.
        /// </summary>
        public bool CancelCurrentBatchTimer(XElement dummy)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, RESTAPIStrings.StopCryokeyAddress, dummy, CurrentFacilitatorToken);

            return requestData != null && requestData.ReturnStatus == HttpStatusCode.OK;
        }

        /// <summary>
        /// PUT to the activity's question address; the same address is used with GET to read the
        /// current batch and with PUT to set it, so the verb and body decide the action.
        /// </summary>
        public bool StopCurrentQuestion(XElement dummy, int activityId)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.PUT, string.Format(RESTAPIStrings.StopQuestionAddress, activityId), dummy, CurrentFacilitatorToken);

            return requestData != null && requestData.ReturnStatus == HttpStatusCode.OK;
        }
        #endregion

        /// <summary>
        /// The query always requests page 0 with 20 items per page; the group filter is appended
        /// only when institutionGroupID is above -1, e.g. 5 adds "&amp;institution_group_id=5",
        /// while the default -1 lists every group.
        /// </summary>
        public List<Activity> GetPreparedActivitesPageinate(XElement dummy, string institutionId, int institutionGroupID = -1,int limit=10, int offset=0)
        {
            List<Activity> activities = new List<Activity>();
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.GetInstitutionActivitesPageinating, CurrentFacilitatorId, institutionId) + "?page="+"0"+ "&per_page=" + "20" + (institutionGroupID > -1 ? "&institution_group_id=" + institutionGroupID : String.Empty), dummy, CurrentFacilitatorToken);
            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                // Items are the Data children nested inside the outer Data element.
                foreach (XElement activity in requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Elements(RESTAPIStrings.Data))
                {
                    // Each item is parsed in its own try block, so one malformed item (say a
                    // non-numeric id making Int32.Parse throw) is written to the console and
                    // skipped while the rest still load.
                    try
                    {
                        XElement activityId = activity.Element(RESTAPIStrings.Id);
                        XElement activityName = activity.Element(RESTAPIStrings.name);

                        // Items without an id element are dropped silently.
                        if (activityId != null)
                        {
                            Activity newActivity = new Activity()
                            {
                                ID = Int32.Parse(activityId.Value)
                            };
                            if (activityName != null)
                            {
                                newActivity.Name = activityName.Value;
                            }
                            // Each optional setting below is copied only when its element exists
                            // and parses as an integer; otherwise the Activity keeps its
                            // constructor default for that field.
                            XElement defaultGroupAccessKECElement = activity.Element(RESTAPIStrings.access_key);
                            int defaultGroupAccessKey = 0;
                            if (defaultGroupAccessKECElement != null)
                            {
                                if (int.TryParse(defaultGroupAccessKECElement.Value, out defaultGroupAccessKey))
                                {
                                    newActivity.DefaultGroupAccessKey = defaultGroupAccessKey;
                                }
                            }
                            XElement defaultLoginTypeElement = activity.Element(RESTAPIStrings.login_type);
                            int defaultLoginType = 0;
                            if (defaultLoginTypeElement != null)
                            {
                                if (int.TryParse(defaultLoginTypeElement.Value, out defaultLoginType))
                                {
                                    newActivity.DefaultLoginType = (LaunchActivityLoginType)defaultLoginType;
                                }
                            }
                            XElement defaultShowScoreTypeElement = activity.Element(RESTAPIStrings.show_score_type);
                            // As in SetCurrentActivity, the initial 2 is overwritten by TryParse,
                            // so only a parsed value ever reaches the activity.
                            int defaultShowScoreType = 2;
                            if (defaultShowScoreTypeElement != null)
                            {
                                if (int.TryParse(defaultShowScoreTypeElement.Value, out defaultShowScoreType))
                                {
                                    newActivity.DefaultShowScoreType = (LaunchActivityShowScoreType)defaultShowScoreType;
                                }
                            }
                            XElement defaultRandomiseOptionsTypeElement = activity.Element(RESTAPIStrings.randomise_options);
                            int defaultRandomiseOptionsType = 0;
                            if (defaultRandomiseOptionsTypeElement != null)
                            {
                                if (int.TryParse(defaultRandomiseOptionsTypeElement.Value, out defaultRandomiseOptionsType))
                                {
                                    newActivity.DefaultRandomiseOptionsType = (LaunchActivityRandomiseType)defaultRandomiseOptionsType;
                                }
                            }
                            activities.Add(newActivity);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
            return activities;
        }

        /// <summary>
        /// Each element under Data is one row carrying a question; rows are grouped into batches by
        /// looking up a batch whose ID equals the row's question_id, creating one from the row when
        /// none exists yet. Rows with no question_id, a non-numeric one or -1 are skipped.
        /// </summary>
        public List<Batch> GetBatchesFromActivity(XElement dummy, int activityId)
        {
            List<Batch> batches = new List<Batch>();
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.GetBatchesAddress, activityId), dummy, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                foreach (XElement batch in requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Elements())
                {
                    int questionId = -1;
                    XElement question_idElement = batch.Element(RESTAPIStrings.question_id);
                    if (question_idElement != null && int.TryParse(question_idElement.Value, out questionId) && questionId != -1)
                    {
                        Batch b = batches.FirstOrDefault(x => x.ID == questionId);
                        bool newBatch = false;
                        // The first row for a key builds the Batch; later rows with the same key
                        // only add their question to it.
                        if (b == null)
                        {
                            newBatch = true;
                            b = Batch.FromXElement(batch);
                        }
                        // The question is parsed from the same row as the batch, and a null result
                        // is not added.
                        Question question = Question.FromXElement(batch);
                        if(question!=null)
                        {
                            b.Questions.Add(question);
                        }
                        if (newBatch)
                        {
                            batches.Add(b);
                        }
                    }
                }
            }

            // Sorting runs even after a failed request, on an empty list, so the method still
            // returns a usable empty result.
            batches.Sort(Compare);

            foreach (var batch in batches)
            {
                // Questions inside each batch are put in Batch_Question_Order ascending.
                batch.Questions.Sort(Compare);
            }

            return batches;
        }

        #region In-activity
        
        /// <summary>
        /// Returns null without calling the server when no activity has been launched or selected
        /// (ID not positive), and also on any non-200 response.
        /// </summary>
        public Batch GetCurrentBatchFromCurrentActivity(XElement dummy)
        {

            Batch currentBatch = null;

            if (Activity.Instance.ID > 0)
            {
                RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.StopQuestionAddress, Activity.Instance.ID), dummy, CurrentFacilitatorToken);
                
                if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
                {
                    currentBatch = Batch.FromXElement(requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data));
                }
            }

            return currentBatch;
        }

        /// <summary>
        /// PUTs the given parameters to the current activity's question address; false when there
        /// is no current activity or the status is not 200.
        /// </summary>
        public bool SetCurrentBatchForCurrentActivity(XElement parameters)
        {

            if (Activity.Instance.ID > 0)
            {
                RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.PUT, string.Format(RESTAPIStrings.StopQuestionAddress, Activity.Instance.ID), parameters, CurrentFacilitatorToken);

                if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The activity ID is only checked to be positive; the address itself is built from
        /// batchID. Both 200 and 201 count as success.
        /// </summary>
        public bool ReaskBatchForCurrentActivity(XElement dummy, Int32 batchID)
        {

            if (Activity.Instance.ID > 0)
            {
                RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, string.Format(RESTAPIStrings.SetReaskBatchAddress, batchID), dummy, CurrentFacilitatorToken);

                if (requestData != null)
                {
                    if (requestData.ReturnStatus == HttpStatusCode.OK || requestData.ReturnStatus == HttpStatusCode.Created)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the created batch read from Data/batch, or null unless the server answers 201.
        /// </summary>
        public Batch CreateInstantAdhocQuestion(XElement parameters, int adhoc_type, byte[] imgData = null)
        {
            Batch batch = null;
            RequestData requestData;
            // For adhoc types 8 and 10 with image bytes, the image is sent as a multipart POST
            // with no extra form fields and the XML parameters are not sent; any other type, or a
            // null image, goes as a normal XML POST.
            if ((adhoc_type == 8 || adhoc_type == 10) && imgData != null)
            {
                NameValueCollection inputs = null;

                requestData = APIHelper.Instance.MakeMultiPartCallPOST(string.Format(RESTAPIStrings.CreateInstantAdhocAddress, Activity.Instance.ID, adhoc_type), CurrentFacilitatorToken, inputs, imgData, "question_image", "image/png", "image.png");
            }
            else
            {
                requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, string.Format(RESTAPIStrings.CreateInstantAdhocAddress, Activity.Instance.ID, adhoc_type), parameters, CurrentFacilitatorToken);
            }

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.Created)
            {
                batch = Batch.FromXElement(requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element(RESTAPIStrings.batch));
            }
            return batch;

        }

        /// <summary>
        /// Returns group names keyed by group ID; on a failed request the dictionary is empty,
        /// without even the "No Group" entry.
        /// </summary>
        public Dictionary<int, string> GetGroups(XElement dummy, string institutionId)
        {
            Dictionary<int, string> groups = new Dictionary<int, string>();
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.GetGroupsAddress, CurrentFacilitatorId, institutionId), dummy, CurrentFacilitatorToken);



            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                #region groups read

                // must have group?
                if (!PrivevanQOptions.Instance.Preferences.Must_have_group)
                {
                    // Entry 0 is offered only when preferences allow a participant to have no
                    // group, and it is added before the server's groups.
                    groups.Add(0, "No Group");
                }

                bool isEmpty = false;
                // Descendants finds Data elements at any depth under the outer Data element, not
                // just direct children.
                foreach (XElement group in requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Descendants(RESTAPIStrings.Data))
                {
                    if (!isEmpty)
                    {
                        isEmpty = true;
                    }
                    int groupId = -1;
                    // Groups whose id element is missing or not an integer are skipped.
                    if (group.Element(RESTAPIStrings.Id) != null && group.Element(RESTAPIStrings.name).Value != null && int.TryParse(group.Element(RESTAPIStrings.Id).Value, out groupId))
                    {
                        // A repeated ID keeps the first name seen; Dictionary.Add would otherwise
                        // throw on the duplicate key.
                        if (!groups.ContainsKey(groupId))
                        {
                            groups.Add(groupId, group.Element(RESTAPIStrings.name).Value);
                        }
                    }
                }

                #endregion
            }

            return groups;
        }

        /// <summary>
        /// With lastParticipantAnswerId 0 the whole batch's answers are fetched; with a non-zero
        /// value a second address also receives that ID, and the answers from it are returned.
        /// </summary>
        public List<ParticipantAnswer> GetAllParticipantAnswersInBatchFrom(XElement dummy, Int32 batchId, Int32 lastParticipantAnswerId = 0)
        {
            RequestData requestData = null;
            if (lastParticipantAnswerId == 0)
            {
                requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.GetParticipantAnswersAddress, batchId), dummy, CurrentFacilitatorToken);
            }
            else
            {
                requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.GetParticipantAnswersAddressApi, batchId, lastParticipantAnswerId), dummy, CurrentFacilitatorToken);
            }

            // Every field except score is parsed with Parse and no null check, so a missing or
            // non-numeric field makes the whole call throw instead of skipping that answer.
            List<ParticipantAnswer> answers = new List<ParticipantAnswer>();
            var mainViewModel = new ViewModelLocator().Main;

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                foreach (XElement answer in requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Descendants(RESTAPIStrings.Data))
                {
                    ParticipantAnswer a = new ParticipantAnswer();
                    a.ID = Int32.Parse(answer.Element(RESTAPIStrings.Id).Value);
                    
                    a.QuestionId = Int32.Parse(answer.Element(RESTAPIStrings.question_id).Value);
                    a.Answer = answer.Element(RESTAPIStrings.answer).Value;
                    a.ParticipantID = Int32.Parse(answer.Element(RESTAPIStrings.user_id).Value);
                    a.ParticipantName = answer.Element(RESTAPIStrings.user_name).Value;
                    if(answer.Element(RESTAPIStrings.score).Value != String.Empty)
                    {
                        a.Score = Single.Parse(answer.Element(RESTAPIStrings.score).Value);

                    }
                    else
                    {
                        a.Score = -1;//scores do not exist for this quesiton type
                    }
                    a.Status = (AnswerStatus)(Int32.Parse(answer.Element(RESTAPIStrings.status).Value));
                    
                    answers.Add(a);
                }
            }
            // The ID of the last answer returned is stored on the main view model and
            // isResultChanged is set; an empty result leaves both untouched. For example, if
            // answers 101 to 105 arrive, 105 is stored.
            if (answers.Count != 0)
            {
                mainViewModel._lastParticipantAnswerId = answers.Last().ID;
                mainViewModel.isResultChanged = true;
            }
            return answers;
        }

        /// <summary>
        /// PUTs the corrected answer to the address built from the activity and question IDs;
        /// success is status 200 only.
        /// </summary>
        public bool UpdateInstantQuestionCorrectAnswer(XElement parameters, Int32 activityID, Int32 questionID)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.PUT, string.Format(RESTAPIStrings.AllInstantAdhocResultsAddress, activityID, questionID), parameters, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one Participant per Data element found at any depth; ID, name and status are
        /// required and parsed with Parse, while the three totals below are optional.
        /// </summary>
        public List<Participant> GetParticipants(XElement dummy, Int32 activityId)
        {
            List<Participant> participants = new List<Participant>();
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.GetParticipantsAddress, activityId), dummy, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                foreach (XElement element in requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Descendants(RESTAPIStrings.Data))
                {
                    Participant participant = new Participant()
                    {
                        ID = Int32.Parse(element.Element(RESTAPIStrings.Id).Value),
                        Name = element.Element(RESTAPIStrings.name).Value,
                        Status = (ParticipantStatus)(Int32.Parse(element.Element(RESTAPIStrings.status).Value))
                    };


                    // A missing or non-numeric total is stored as null rather than 0, so a real
                    // score of 0 stays distinguishable from no score.
                    XElement totalScoreElement = element.Element(RESTAPIStrings.score_total);
                    double totalScoreParsed = 0.0;
                    if (totalScoreElement != null && Double.TryParse(totalScoreElement.Value, out totalScoreParsed))
                    {
                        participant.Total_Score = totalScoreParsed;
                    }
                    else
                    {
                        participant.Total_Score = null;
                    }

                    // Same null-for-missing rule, parsed as a whole int; a value such as "12.5"
                    // fails int.TryParse and becomes null.
                    XElement totalResponseTime = element.Element(RESTAPIStrings.total_response_time);

                    int totalResponseTimeParsed = 0;
                    if (totalResponseTime != null && int.TryParse(totalResponseTime.Value, out totalResponseTimeParsed))
                    {
                        participant.TotalResponseTime = totalResponseTimeParsed;
                    }
                    else
                    {
                        participant.TotalResponseTime = null;
                    }

                    XElement fastestResponseElement = element.Element(RESTAPIStrings.fastest_response);
                    double fastestResponseElementParsed = 0.0;
                    if (fastestResponseElement != null && Double.TryParse(fastestResponseElement.Value, out fastestResponseElementParsed))
                    {
                        participant.Fastest_Time = fastestResponseElementParsed;
                    }
                    else
                    {
                        participant.Fastest_Time = null;
                    }
                    participants.Add(participant);
                }

            }

            return participants;
        }

        /// <summary>
        /// Decodes the Base64 text in report/file-data and writes the bytes to fileName;
        /// File.Create creates the file or overwrites an existing one.
        /// </summary>
        public bool GetReport(XElement dummy, Int32 activityId, String fileName)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.DownloadReportAddress, activityId), dummy, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                string file = requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element("report").Element("file-data").Value;

                using (FileStream fs = File.Create(fileName))
                {
                    // Decoding happens after the file is created, so text that is not valid Base64
                    // throws a FormatException and leaves an empty file behind.
                    byte[] info = System.Convert.FromBase64String(file);
                    fs.Write(info, 0, info.Length);
                    // Returning inside the using block still disposes the stream, so the bytes are
                    // flushed and the file closed before true reaches the caller.
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Next markers

        /// <summary>
        /// Returns the url from the response on 200, otherwise an empty string, which callers can
        /// test for failure.
        /// </summary>
        public string FacilitatorLoginWeb(XElement parameters)
        {
            string website = String.Empty;
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, RESTAPIStrings.FacilitatorLoginAddressWeb, parameters, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                website = requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element(RESTAPIStrings.url).Value;
            }

            return website;
        }

        /// <summary>
        /// Reports ConnectionError for no response or a status APIHelper classes as a connection
        /// error, ServerError for any other non-200 status, and otherwise compares the server's
        /// running activity ID with the local Activity.Instance.ID.
        /// </summary>
        public ActivityRunningState FacilitatorRunningActivity(XElement dummy)
        {

            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.FacilitatorRunningActivityAddress, CurrentFacilitatorId), dummy, CurrentFacilitatorToken);

            if (requestData == null || APIHelper.checkIfConnectionError(requestData.ReturnStatus))
            {
                return ActivityRunningState.ConnectionError;

            }
            if (requestData.ReturnStatus != HttpStatusCode.OK)
            {
                return ActivityRunningState.ServerError;
            }

            // For example, if the local ID is 42 and the server reports 42 with
            // percentage_complete "75", BatchCompletionPercentage becomes 75 and Running is
            // returned; if the server reports 43, NotRunning is returned and nothing is updated.
            if (Activity.Instance.ID == Int32.Parse(requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element(RESTAPIStrings.Id).Value))
            {

                string percentage = requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data).Element(RESTAPIStrings.percentage_complete).Value;
                // An empty percentage leaves the last known percentage in place rather than
                // resetting it.
                if (percentage != string.Empty)
                {
                    Activity.Instance.BatchCompletionPercentage = Int32.Parse(percentage);
                }
                return ActivityRunningState.Running;
            }
            return ActivityRunningState.NotRunning;
        }

        /// <summary>
        /// Sends the image as a multipart POST with question_id as a form field; only status 201
        /// counts as success.
        /// </summary>
        public bool UploadScreenShot(XElement dummy, Int32 questionId, byte[] imgData)
        {
            var inputs = new System.Collections.Specialized.NameValueCollection();
            inputs.Add("question_id", questionId.ToString());

            RequestData requestData = APIHelper.Instance.MakeMultiPartCallPOST(RESTAPIStrings.UploadScreenShotAddress, CurrentFacilitatorToken, inputs, imgData, "question_image", "image/png", "image.png");

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.Created)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the text content of the Data element as a string, or an empty string on failure.
        /// </summary>
        public string GetFreeUserQuestionLimit(XElement dummy, int neededNum)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.GetFreeUserQuestionLimitAddress, neededNum), dummy, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                XElement limit = requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data);
                return limit.Value;

            }
            return string.Empty;
        }
        
        #region new API 2.4.3
        /// <summary>
        /// Returns null when the request fails or Data is absent; otherwise an UpdateInformation
        /// whose fields are set only for elements that are present and valid, leaving its defaults
        /// for the rest.
        /// </summary>
        public UpdateInformation CheckForUpdate(XElement dummy, string version)
        {
            UpdateInformation message = null;
            // This call goes through MakeBaseUpdateCall rather than MakeCall, with the version
            // inserted into the address.
            RequestData requestData = APIHelper.Instance.MakeBaseUpdateCall(APIHelper.RequestMethod.GET, String.Format(RESTAPIStrings.CheckForUpdateAddress, version), dummy, CurrentFacilitatorToken);
            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                var info = requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data);
                if (info != null)
                {
                    message = new UpdateInformation();

                    int update_condition = -1;
                    if (info.Element(RESTAPIStrings.update_condition) != null)
                    {
                        // When the element exists but is not a number, TryParse sets
                        // update_condition to 0 and that 0 is stored.
                        Int32.TryParse(info.Element(RESTAPIStrings.update_condition).Value, out update_condition);
                        message.update_condition = update_condition;
                    }
                    ReleaseType rt;
                    // ReleaseType is stored only when the text parses as a ReleaseType name or
                    // number; otherwise the message keeps its own default.
                    rt = ReleaseType.Release;
                    if (info.Element(RESTAPIStrings.release_type) != null
                        && Enum.TryParse<ReleaseType>(info.Element(RESTAPIStrings.release_type).Value, out rt))
                    {
                        message.ReleaseType = rt;
                    }
                    if (info.Element(RESTAPIStrings.current_version) != null
                        && !String.IsNullOrWhiteSpace(info.Element(RESTAPIStrings.current_version).Value))
                    {
                        var temp = info.Element(RESTAPIStrings.current_version).Value;
                        // Every "q" is removed from the version string, so "q2.6.1" becomes
                        // "2.6.1".
                        message.latest_version_number = temp.Replace("q", "");
                    }

                    // Popup fields are read only when the popup element has child elements; empty
                    // or whitespace text, url and name are ignored.
                    XElement popup = info.Element(RESTAPIStrings.popup);
                    if (popup != null && popup.HasElements)
                    {
                        int id = -1;
                        XElement popup_id = popup.Element(RESTAPIStrings.Id);
                        if (popup_id != null && Int32.TryParse(popup_id.Value, out id))
                        {
                            message.latest_message_id = id;
                        }

                        XElement text = popup.Element(RESTAPIStrings.text);
                        if (text != null && !String.IsNullOrWhiteSpace(text.Value))
                        {
                            message.message_text = text.Value;
                        }
                        XElement url = popup.Element(RESTAPIStrings.url);
                        if (url != null && !String.IsNullOrWhiteSpace(url.Value))
                        {
                            message.message_url = url.Value;
                        }
                        XElement name = popup.Element(RESTAPIStrings.name);
                        if (name != null && !String.IsNullOrWhiteSpace(name.Value))
                        {
                            message.message_url_name = name.Value;
                        }
                    }

                    // Changes is always assigned, possibly as an empty list, whenever Data was
                    // present.
                    List<Change> changeList = new List<Change>();
                    XElement changes = info.Element(RESTAPIStrings.changes);
                    if (changes != null && changes.HasElements)
                    {
                        // Each data child must contain full-text, vn and rt elements, since
                        // reading Value from a missing element throws.
                        foreach (XElement change in changes.Elements(RESTAPIStrings.data))
                        {
                            Change c = new Change()
                            {
                                ChangeLog = change.Element("full-text").Value,
                                VersionNumber = change.Element("vn").Value,
                                ReleaseType = change.Element("rt").Value
                            };
                            if (c.ChangeLog != null && c.VersionNumber != null && c.ReleaseType != null)
                            {
                                changeList.Add(c);
                            }
                        }
                    }
                    message.Changes = changeList;
                }
            }
            return message;
        }
        #endregion

        #region new API 2.5.5
        /// <summary>
        /// Batches that have already run sort before those that have not; run batches are ordered
        /// by AskedAt ascending and the rest by BatchOrder ascending.
        /// </summary>
        static int Compare(Batch b,Batch c)
        {
            if (b.HasAlreadyRun && c.HasAlreadyRun)
            {
                return b.AskedAt.CompareTo(c.AskedAt);
            }

            if (!b.HasAlreadyRun && !c.HasAlreadyRun)
            {
                return b.BatchOrder.CompareTo(c.BatchOrder);
            }

            // Reached only when exactly one has run: if b has run and c has not,
            // false.CompareTo(true) gives -1, so b sorts first.
            return c.HasAlreadyRun.CompareTo(b.HasAlreadyRun);
        }
        /// <summary>
        /// Sorts questions within a batch by Batch_Question_Order ascending.
        /// </summary>
        static int Compare(Question b, Question c)
        {

            return b.Batch_Question_Order.CompareTo(c.Batch_Question_Order);
        }
        #endregion

        #region new API 2.5.6
        /// <summary>
        /// Returns the raw image bytes from the question image address, or null on any failure or
        /// non-200 status.
        /// </summary>
        public byte[] GetQuesionImageData(int questionId)
        {
            byte[] data = null;

            RequestByteData requestData = APIHelper.Instance.MakeAPIGETCallWithData(string.Format(RESTAPIStrings.GetQuestionImageAPI, questionId), CurrentFacilitatorToken);
            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                data = requestData.Data;
            }
            return data;
        }
        #endregion

        #region new API 2.6
        /// <summary>
        /// POSTs the preference XML to the current facilitator's preferences address; success is
        /// status 200 only.
        /// </summary>
        public bool SetPreferences(XElement parameters)
        {
            RequestData requestData = APIHelper.Instance.MakeCall(APIHelper.RequestMethod.POST, string.Format(RESTAPIStrings.SetUserPreferences, CurrentFacilitatorId), parameters, CurrentFacilitatorToken);

            if (requestData != null && requestData.ReturnStatus == HttpStatusCode.OK)
            {
                return true;
            }

            return false;
        }

        public Preferences GetPreferences(XElement dummmy)
        {
            // The call runs on a thread-pool task, but Result blocks the caller until it finishes,
            // and an exception inside the task surfaces as an AggregateException.
            var task = Task.Factory.StartNew(() => APIHelper.Instance.MakeCall(APIHelper.RequestMethod.GET, string.Format(RESTAPIStrings.GetUserPreferences, CurrentFacilitatorId), dummmy, CurrentFacilitatorToken));
            var requestData = task.Result;
            // Any response, whatever its status, is handed to Preferences, so its body is expected
            // to contain Response and Data.
            if (requestData != null)
            {
                return new Preferences(requestData.ReturnBody.Element(RESTAPIStrings.Response).Element(RESTAPIStrings.Data), this);
            }
            // With no response at all, the failure is logged and a Preferences built from null is
            // returned instead of null.
            log.Fatal("Preference API bug!");
            return new Preferences(null, this);


        }

        #endregion
    }
}
#endregion
