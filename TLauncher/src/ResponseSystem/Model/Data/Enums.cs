/*
 * Enumerations for release channel, rank icons, answer status, multiple-choice bar display and
 * activity run state, plus IResult, which pairs one participant's answer value with its
 * correctness.
 */
using ResponseSystem.Model.Helpers;

namespace ResponseSystem.Model.Data
{
    public enum ReleaseType
    {
        Release = 0,
        Beta = 1,
    }

    public enum RankIconType
    {
        First = 0,
        FirstEqual,
        Second,
        SecondEqual,
        Third,
        ThirdEqual,
        Fourth,
        FourthEqual,
        Fifth,
        FifthEqual,

        /// <summary>
        /// None comes after the five ranked pairs, so it is 10. Each Equal variant is one above its
        /// plain rank, for example Second is 2 and SecondEqual is 3.
        /// </summary>
        None,

    }

    public enum AnswerStatus
    {
        Original = 0,
        Extra,
        Replace,
    }

    public enum MultiChoiceBarState
    {
        CorrectAnswer = 0,
        WrongAnswer,
        NotShowingCorrectAnswer,
    }

    public enum ActivityRunningState
    {
        Running = 0,
        NotRunning,
        ConnectionError,
        ServerError,
    }

    public interface IResult
    {
        int ID { get; set;}
        object Value { get; set;}
        int ParticipantID { get; set; }

        bool IsCorrectAnswer { get; set; }
    }
}
