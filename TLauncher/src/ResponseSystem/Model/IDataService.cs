/*
 * Contract for the data operations the application uses. These cover facilitator login and
 * re-login, launching, selecting, re-asking and stopping activities and batches, and reading
 * participants, answers, groups, reports and preferences. It also covers uploading images and
 * checking for updates. Nearly every method takes an XElement as its first argument. The current
 * facilitator token is kept as a property of the service.
 */
using System.Xml.Linq;

namespace ResponseSystem.Model
{
    using System.Collections.Generic;
    using ResponseSystem.Model.Data;
    using ResponseSystem.Model.Helpers;

    public interface IDataService
    {
        string CurrentFacilitatorToken { get; set; }

        /// <summary>
        /// Login gives its failure reason through the out parameter. None, the zero value of
        /// LoginProblems, means no problem.
        /// </summary>
        Facilitator Login(XElement emailAndPassword, out LoginProblems loginProblems);
        Facilitator reLogin(XElement dummy, Facilitator facilitator);

        List<ParticipantAnswer> GetAllParticipantAnswersInBatchFrom(XElement dummy, int batchId,
            int lastParticipantAnswerId);

        bool UpdateInstantQuestionCorrectAnswer(XElement parameters, int activityID, int questionID);
        List<Participant> GetParticipants(XElement dummy, int activityId);

        bool StopActivity(XElement dummy);
        bool StopCurrentQuestion(XElement dummy, int activityId);

        string GetFreeUserQuestionLimit(XElement dummy, int neededNum);

        bool LaunchActivity(XElement parameters, int institutionId);
        bool LaunchSpecificActivity(XElement parameters, int activity_id);

        bool SetCurrentActivity(XElement dummy, int activity_Id);

        Batch GetCurrentBatchFromCurrentActivity(XElement dummy);

        bool SetCurrentBatchForCurrentActivity(XElement parameters);

        bool ReaskBatchForCurrentActivity(XElement dummy, int batchID);
        bool CancelCurrentBatchTimer(XElement dummy);

        /// <summary>
        /// When the defaults are used, the call asks with limit 10, offset 0 and institutionGroupID
        /// -1.
        /// </summary>
        List<Activity> GetPreparedActivitesPageinate(XElement dummy, string institutionId, int institutionGroupID = -1,
            int limit = 10, int offset = 0);

        List<Batch> GetBatchesFromActivity(XElement dummy, int activityId);

        /// <summary>
        /// imgData defaults to null when the caller omits it.
        /// </summary>
        Batch CreateInstantAdhocQuestion(XElement parameters, int adhoc_type, byte[] imgData = null);

        Dictionary<int, string> GetGroups(XElement dummy, string institutionId);
        bool GetReport(XElement dummy, int activityId, string fileName);

        string FacilitatorLoginWeb(XElement parameters);
        ActivityRunningState FacilitatorRunningActivity(XElement dummy);
        bool UploadScreenShot(XElement dummy, int questionId, byte[] imgData);

        UpdateInformation CheckForUpdate(XElement dummy, string version);
        
        /// <summary>
        /// Unlike the other members, this one takes only the question ID and no XElement.
        /// </summary>
        byte[] GetQuesionImageData(int questionId);

        bool SetPreferences(XElement parameters);
        Preferences GetPreferences(XElement dummmy);
    }
}
