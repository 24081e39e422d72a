/*
 * Abstract base for a question read from XML. FromXElement picks a concrete subclass from the
 * numeric QuestionType element. The protected constructor fills the shared fields and falls back
 * to defaults when optional elements are missing or unparsable. Participant answers are gathered
 * in ParticipantAnswersList, and AddAnswer and ReplaceAnswer call the abstract UpdateResult after
 * changing it. Of the properties here, only IsSelected raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ResponseSystem.Model.Helpers;
using GalaSoft.MvvmLight;
using ResponseSystem.Model.Extras;

namespace ResponseSystem.Model.Data
{
    public abstract class Question : ObservableObject
    {
        /// <summary>
        /// Stays -1 when the XML has no Group_ID; the group converters treat -1 and 0 alike.
        /// </summary>
        private int _batchId = -1;
        private int _batch_Order = 1;
        private int _batch_Question_Order = 1;
        private string _text = String.Empty;
        private string _optionText = String.Empty;
        private string _answerText = String.Empty;
        private string _number = String.Empty;
        private bool isSelected = false;
        private int _questionID = 0;
        private int _questionProgress = 0;
        /// <summary>
        /// Null unless the XML has a non-blank Answer element.
        /// </summary>
        private string[] _correctAnswers;
        private bool _hasQuestionImage = false;
        /// <summary>
        /// Kept as info when the XML has no QuestionType element or its value is not an integer.
        /// </summary>
        private QuestionType _type = QuestionType.info;

        /// <summary>
        /// Protected and so reachable from subclasses. The ResultList getter returns this same
        /// list, so callers can still change its contents.
        /// </summary>
        protected List<IResult> _resultList = new List<IResult>();
        private ObservableCollectionEx<ParticipantAnswer> _participantAnswersList = new ObservableCollectionEx<ParticipantAnswer>();



        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Setting the same value again raises no notification.
                if (value != isSelected)
                {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public int ID
        {
            get { return _questionID; }
            set { _questionID = value; }
        }

        public int BatchID
        {
            get
            {
                return _batchId;
            }
            set
            {
                _batchId = value;
            }
        }

        public int BatchOrder
        {
            get
            {
                return _batch_Order;
            }
            set
            {
                _batch_Order = value;
            }
        }

        public int Batch_Question_Order
        {
            get
            {
                return _batch_Question_Order;
            }
            set
            {
                _batch_Question_Order = value;
            }
        }

        public int QuestionProgress
        {
            get { return _questionProgress; }
            set
            {
                _questionProgress = value;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public string OptionText
        {
            get
            {
                return _optionText;
            }
            set
            {
                _optionText = value;
            }
        }

        public string AnswerText
        {
            get
            {
                return _answerText;
            }
            set
            {
                _answerText = value;
            }

        }

        public string[] CorrectAnswers
        {
            get
            {
                return _correctAnswers;
            }
            set
            {
                _correctAnswers = value;
            }
        }

        public string Number
        {
            get
            {
                return _number;
            }
            set
            {
                _number = value;
            }
        }

        public bool HasQuestionImage
        {
            get
            {
                return _hasQuestionImage;
            }
            set
            {
                _hasQuestionImage = value;
            }
        }

        public QuestionType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public List<IResult> ResultList
        {
            get
            {
                return _resultList;
            }
        }

        public String ViewableText
        {
            get
            {
                // Null, empty or whitespace-only Text gives an empty string instead of a call to
                // Helper.StripHTML.
                if (!String.IsNullOrWhiteSpace(Text))
                {
                    return Helper.StripHTML(Text);
                }
                else
                {
                    return "";
                }
            }
        }

        public ObservableCollectionEx<ParticipantAnswer> ParticipantAnswersList { get { return _participantAnswersList; } }


        /// <summary>
        /// The parameterless constructor keeps every field at its default: ID 0, BatchID -1, both
        /// orders 1, Type info and empty strings.
        /// </summary>
        public Question()
        {
        }

        protected Question(XElement element)
        {
            // ID is required. A missing ID element makes .Value throw NullReferenceException, and
            // a non-integer value makes Int32.Parse throw FormatException.
            ID = Int32.Parse(element.Element("ID").Value);
            XElement batch_id_z = element.Element("Group_ID");
            if (batch_id_z != null)
            {
                // Group_ID is optional, but when present it must be an integer or Int32.Parse
                // throws.
                BatchID = Int32.Parse(batch_id_z.Value);
            }
            int questiontype = 0;
            XElement questiontype_z = element.Element("QuestionType");
            if (questiontype_z != null && Int32.TryParse(questiontype_z.Value, out questiontype))
            {
                // A defined number maps to its enum member, e.g. 4 gives likert; an integer
                // outside 0 to 9, such as 12, gives Unknown.
                if (Enum.IsDefined(typeof(QuestionType), questiontype))
                {
                    Type = (QuestionType)questiontype;
                }
                else
                {
                    Type = QuestionType.Unknown;
                }

            }

            XElement optionText_Element = element.Element("OptionText");
            if (optionText_Element != null)
            {
                // An element that is present but empty yields an empty string, the same as an
                // absent one.
                OptionText = optionText_Element.Value == null ? String.Empty : optionText_Element.Value;
            }
            else
            {
                OptionText = String.Empty;
            }
            XElement text = element.Element("Text");
            if (text != null)
            {
                Text = text.Value == null ? String.Empty : text.Value;
            }
            else
            {
                Text = String.Empty;
            }

            XElement answerElement = element.Element("Answer");
            if (answerElement != null)
            {
                AnswerText = answerElement.Value == null ? String.Empty : answerElement.Value;
                if (!String.IsNullOrWhiteSpace(AnswerText))
                {
                    // Several accepted answers are separated by "//", e.g. "yes//yep" gives two
                    // entries. StringSplitOptions.None keeps empty entries, so "a////b" gives "a",
                    // "", "b".
                    _correctAnswers = AnswerText.Split(new[] { "//" }, StringSplitOptions.None);
                }
            }
            else
            {
                AnswerText = String.Empty;
            }
            XElement number = element.Element("Number");
            if (number != null)
            {
                Number = number.Value == null ? String.Empty : number.Value;
            }
            else
            {
                Number = String.Empty;
            }

            bool hasimage = false;
            XElement hasImage_Element = element.Element("HasQuestionImage");
            if (hasImage_Element != null)
            {
                // bool.TryParse accepts only true or false in any letter case, so "1" or "yes"
                // leaves the flag false.
                bool.TryParse(hasImage_Element.Value, out hasimage);
            }
            HasQuestionImage = hasimage;

            int order = 1;
            XElement batch_question_order_z = element.Element("Batch_Question_Order");
            if (batch_question_order_z != null)
            {
                // A failed parse leaves the default of 1, because the property is set only on
                // success.
                if (int.TryParse(batch_question_order_z.Value, out order))
                {
                    Batch_Question_Order = order;
                }
            }

            int batchorder = 1;
            XElement batchorder_z = element.Element("BatchOrder");
            if (batchorder_z != null)
            {
                if (int.TryParse(batchorder_z.Value, out batchorder))
                {
                    BatchOrder = batchorder;
                }
            }
        }



        /// <summary>
        /// Returns null when QuestionType is missing or not an integer. The cast is unchecked, so
        /// Unknown (9) and any undefined number such as 12 fall to the default branch and build a
        /// ScaleQuestion.
        /// </summary>
        public static Question FromXElement(XElement element)
        {
            Question q = null;
            int questiontype = 0;
            XElement questiontype_z = element.Element("QuestionType");
            if (questiontype_z != null && Int32.TryParse(questiontype_z.Value, out questiontype))
            {
                switch ((QuestionType)questiontype)
                {
                    case QuestionType.Text:
                    case QuestionType.numeric:
                        q = new TextQuestion(element);
                        break;
                    case QuestionType.MC_Single:
                    case QuestionType.MC_Multiple:
                    case QuestionType.likert:
                        q = new MCQuestion(element);
                        break;
                    case QuestionType.hotspot_Single:
                    case QuestionType.hotspot_Multiple:
                        q = new HotspotQuestion(element);
                        break;
                    case QuestionType.label:
                        q = new LabelQuestion(element);
                        break;
                    case QuestionType.info:
                        q = new InfoQuestion(element);
                        break;
                    default:
                        q = new ScaleQuestion(element);
                        break;
                }
            }

            return q;
        }

        public static ParticipantAnswer ConvertXElementToAnswer(XElement element)
        {
            ParticipantAnswer answer = new ParticipantAnswer
            {
            };
            return answer;
        }

        public void AddAnswer(ParticipantAnswer participantAnswer)
        {
            // Duplicates are detected by answer ID, not by participant. An answer whose ID is
            // already present is skipped and UpdateResult is not called, though the log line is
            // still written.
            if (!ParticipantAnswersList.Any(e => (e.ID == participantAnswer.ID)))
            {
                ParticipantAnswersList.Add(participantAnswer);
                UpdateResult();
            }
            Console.WriteLine("Question " + ID + " added answer from participant " + participantAnswer.ID + " | " + ParticipantAnswersList.Count);
        }

        public void ReplaceAnswer(ParticipantAnswer participantAnswer)
        {
            // Matches by ParticipantID. When that participant has no earlier answer, nothing is
            // added and no recalculation happens.
            ParticipantAnswer old = ParticipantAnswersList.FirstOrDefault(e => (e.ParticipantID == participantAnswer.ParticipantID));
            if (old != null)
            {
                ParticipantAnswersList.Remove(old);
                // The new answer goes to the end of the list, not into the old one's position.
                ParticipantAnswersList.Add(participantAnswer);
                UpdateResult();
            }
        }

        /// <summary>
        /// Called after every change made through AddAnswer or ReplaceAnswer.
        /// </summary>
        public abstract void UpdateResult();
    }
}
