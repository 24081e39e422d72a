/*
 * Enumerations for answer rules, participant status, login failure reasons, activity launch
 * options for login, score display and randomising, and question kinds.
 */
namespace ResponseSystem.Model.Helpers {
    public enum QuestionRules
    {
        MultipleAnswers = 0,
        SingleAnswer,
    }

    public enum ParticipantStatus
    {
        JustIn = 0,
        Ready,
        Progress,
        All_Answered,
        Sleep,
        Muted,
    }

    public enum LoginProblems
    {
        None = 0,
        NoInternetConnection,
        ExpiredLicense,
        ServiceUnavailable,
        BadUserNameOrPassword,
    }

    public enum LaunchActivityLoginType
    {
        ID_Alias = 0,
        Alias,
        ID,
        SelectedGroup,
    }

    public enum LaunchActivityShowScoreType
    {
        None = 0,
        End_Only,
        Both,
        During_Only,
    }

    public enum LaunchActivityRandomiseType
    {
        Not_Randomise = 0,
        Randomise,
    }

    public enum QuestionType
    {
        Text = 0,
        MC_Single = 1,
        MC_Multiple = 2,
        info = 3,
        numeric = 4,
        likert = 5,
        hotspot_Single = 6,
        hotspot_Multiple = 7,
        /// <summary>
        /// These values are explicit and not contiguous: 8 is unused, label is 9 and Unknown is 99.
        /// Casting an int gives a named value only for the listed numbers.
        /// </summary>
        label = 9,
        Unknown = 99
    }
}
