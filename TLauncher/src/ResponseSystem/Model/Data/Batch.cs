/*
 * Bindable model of a batch of questions, built from XML by FromXElement. FromXElement reads
 * batch_id, batch_name, time_limit, order, asked_at and servertime from the element's direct
 * children. It creates a Batch only when the id parses to a positive number, then fills Questions
 * in one of two ways: from the element itself when it is named question, or from a
 * questions/question list. HasAlreadyRun is set when asked_at has non-blank text, and it also
 * drives BackgroundBrush, so setting it notifies both properties.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace ResponseSystem.Model.Data
{
    public class Batch : ObservableObject
    {
        /// <summary>
        /// MinValue means no asked_at time was read. FromXElement overwrites it only for batches
        /// that have already run and whose text parses as a date.
        /// </summary>
        public DateTime AskedAt = DateTime.MinValue;
        public DateTime ServerTime = DateTime.MinValue;

        /// <summary>
        /// -1 until assigned. A Batch returned by FromXElement always has a positive id.
        /// </summary>
        private int _id = -1;
        private string _name = string.Empty;
        private List<Question> _questions = new List<Question>();
        private bool _hasAlreadyRun = false;
        private bool _isRunning = false;
        private int _batchOrder;
        private long _timeLimit;

        public bool HasAlreadyRun
        {
            get { return _hasAlreadyRun; }
            set
            {
                // Notifies only on a real change. It also raises BackgroundBrush, because that
                // getter is computed from this flag and has no setter.
                if (value != _hasAlreadyRun)
                {
                    _hasAlreadyRun = value;
                    RaisePropertyChanged("HasAlreadyRun");
                    RaisePropertyChanged("BackgroundBrush");
                }
            }
        }

        public Brush BackgroundBrush
        {
            get
            {
                if (this.HasAlreadyRun)
                {
                    // A new vertical gradient brush, running from top (0.5,0) to bottom (0.5,1),
                    // is built on every read.
                    return new LinearGradientBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"), (Color)ColorConverter.ConvertFromString("#DCDCDC"), new Point(0.5, 0), new Point(0.5, 1));
                }
                else
                {
                    return Brushes.Transparent;
                }
            }
        }

        public Boolean IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                // Unlike HasAlreadyRun, this raises a notification on every set, even when the
                // value is unchanged.
                _isRunning = value;
                this.RaisePropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// ID, Name, TimeLimit and BatchOrder raise no change notification, so bindings do not see
        /// later assignments.
        /// </summary>
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Read-only reference. Callers add to the returned list directly, as FromXElement does.
        /// </summary>
        public List<Question> Questions
        {
            get { return _questions; }
        }

        public long TimeLimit
        {
            get
            {
                return _timeLimit;
            }
            set
            {
                _timeLimit = value;
            }
        }

       /// <summary>
       /// Returns null when batch_id is missing, unparsable or not positive, or when any exception
       /// is thrown while reading. Exceptions are written to the console, not rethrown.
       /// </summary>
       public static Batch FromXElement(XElement returnEle)
        {
            Batch newBatch = null;
            try
            {
                int results_batch_id = -1; //batch_id is always given at the root element
                XElement batchIDRoot = returnEle.Element("batch_id");
                if (batchIDRoot != null)
                {
                    // int.TryParse sets its out value to 0 on failure, so an unparsable batch_id
                    // becomes 0 rather than staying -1. It then fails the positive-id check below.
                    int.TryParse(batchIDRoot.Value, out results_batch_id);
                }

                string results_batch_name = String.Empty; //batch_name is always given at the root element                
                XElement batchNameRoot = returnEle.Element("batch_name");
                if (batchNameRoot != null && !String.IsNullOrWhiteSpace(batchNameRoot.Value))
                {
                    results_batch_name = batchNameRoot.Value;
                }

                // A missing time_limit leaves -1, but text that fails to parse yields 0. For
                // example, "abc" gives TimeLimit 0.
                int timeLimit = -1;
                XElement batchTimeLimit = returnEle.Element("time_limit");
                if (batchTimeLimit != null)
                {
                    int.TryParse(batchTimeLimit.Value, out timeLimit);
                }

                // A missing or unparsable order gives 0, which ViewableHeaderString treats as no
                // order.
                int order = 0;
                XElement order_xml = returnEle.Element("order");
                if (order_xml != null)
                {
                    int.TryParse(order_xml.Value, out order);
                }

                XElement asked_at = returnEle.Element("asked_at");
                XElement servertime_xml = returnEle.Element("servertime");

                // Only the presence of non-blank text counts. A value that is not a date still
                // marks the batch as run, and AskedAt then stays MinValue because the parse below
                // fails.
                bool hasBatchAlreadyRun = (asked_at != null && !String.IsNullOrWhiteSpace(asked_at.Value));

                if (results_batch_id > 0) //if we get to the point where we could generate the object
                {
                    newBatch = new Batch() { ID = results_batch_id, Name = results_batch_name, TimeLimit = timeLimit, HasAlreadyRun = hasBatchAlreadyRun, BatchOrder = order };

                    DateTime askedAtDateTime = DateTime.MinValue;
                    DateTime servertimeXML = DateTime.MinValue;
                    if (asked_at != null)
                    {
                        if (hasBatchAlreadyRun && DateTime.TryParse(asked_at.Value, out askedAtDateTime))
                        {
                            newBatch.AskedAt = askedAtDateTime;
                        }                       
                    }

                    if (servertime_xml != null)
                    {
                        // servertime is taken only for batches that have run, so it is ignored on
                        // a batch never asked.
                        if (hasBatchAlreadyRun && DateTime.TryParse(servertime_xml.Value, out servertimeXML))
                        {
                            newBatch.ServerTime = servertimeXML;
                        }
                    }

                    // The element's own name decides its shape. A lone question element supplies
                    // both the batch fields and the single question.
                    if (returnEle.Name == "question")
                    {
                        //this is just the question on its own, we need to add it to our Batch object                
                        Question newQuestain = Question.FromXElement(returnEle);
                        //just in case we have a question, let's make sure our Batch object is not null and it is not an empty response
                        if (newQuestain != null)
                        {
                            newBatch.Questions.Add(newQuestain);
                        }
                    }
                    else if (returnEle.Element("questions") != null)
                    {
                        //this is all the questions based off of a batchID, let's handle all of them
                        IEnumerable<XElement> questions = returnEle.Element("questions").Elements("question");
                        if (questions != null)
                        {
                            foreach (XElement question_xml in questions)
                            {
                                Question newQuestain = Question.FromXElement(question_xml);
                                // Questions whose BatchID is -1 inherit this batch's id, so every
                                // question in the list points back to the batch.
                                if (newQuestain != null && newQuestain.BatchID == -1)
                                {
                                    newQuestain.BatchID = results_batch_id;
                                }
                                newBatch.Questions.Add(newQuestain);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            { Console.WriteLine(e); }

            return newBatch;
        }

        public int BatchOrder
        {
            get
            {
                return _batchOrder;
            }
            set
            {
                _batchOrder = value;
            }
        }


        /// <summary>
        /// The header falls back from Name to BatchOrder. For example, a blank name with order 3
        /// gives "3", and with order 0 or below the header is an empty string.
        /// </summary>
        public string ViewableHeaderString
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.Name))
                {
                    return this.Name;
                }

                if(this.BatchOrder > 0)
                {
                    return this.BatchOrder.ToString();
                }

                return "";
            }
        }
    }
}
