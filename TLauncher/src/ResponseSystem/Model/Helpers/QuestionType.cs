/*
 * Lists the question types and maps them to and from string keys. QuestionTypeOf reads one set of
 * keys, QuestionAnswerType reads a partly different set, and ToReadableString writes the first
 * set. Its output therefore parses back through QuestionTypeOf for the seven answerable types,
 * while label, info and Unknown read back as Unknown.
 */
using System;


namespace ResponseSystem.Model.Helpers
{
    /// <summary>
    /// Members take the default values 0 to 9 in order, which Question matches against the numeric
    /// QuestionType element, e.g. 5 is hotspot_Single.
    /// </summary>
    public enum QuestionType
    {
        Text,
        MC_Single,
        MC_Multiple,
        numeric,
        likert,
        hotspot_Single,
        hotspot_Multiple,
        label,
        info,
        Unknown
    }

    public static class QuestionTypeConversion
    {
        public static QuestionType QuestionTypeOf(string stringVal)
        {
            // Null is turned into an empty string and the key is trimmed, so " schaal " gives
            // likert and null gives Unknown.
            stringVal = stringVal == null ? string.Empty : stringVal;
            switch (stringVal.Trim())
            {
                case "teksteingave":
                    return QuestionType.Text;
                case "meerkeuze_enkel":
                    return QuestionType.MC_Single;
                case "meerkeuze_multipel":
                    return QuestionType.MC_Multiple;
                case "numeriek":
                    return QuestionType.numeric;
                case "schaal":
                    return QuestionType.likert;
                case "klikvraag_enkel":
                    return QuestionType.hotspot_Single;
                case "klikvraag_multipel":
                    return QuestionType.hotspot_Multiple;

                default:
                    return QuestionType.Unknown;
            }
        }

        /// <summary>
        /// Matches exactly, with no trimming, and null matches no case, giving Unknown. Only
        /// "teksteingave", "numeriek" and "schaal" are shared with QuestionTypeOf; the choice and
        /// hotspot keys differ, e.g. "many" gives MC_Multiple.
        /// </summary>
        public static QuestionType QuestionAnswerType(string typ)
        {
            switch (typ)
            {
                case "teksteingave":
                    return QuestionType.Text;
                case "multipel":
                    return QuestionType.MC_Single;
                case "many":
                    return QuestionType.MC_Multiple;
                case "numeriek":
                    return QuestionType.numeric;
                case "schaal":
                    return QuestionType.likert;
                case "hotsingle":
                    return QuestionType.hotspot_Single;
                case "hotspot_multipel":
                    return QuestionType.hotspot_Multiple;
            }
            return QuestionType.Unknown;
        }

        public static string ToReadableString(this QuestionType qType)
        {
            switch (qType)
            {
                case QuestionType.Text:
                    return "teksteingave";
                case QuestionType.MC_Single:
                    return "meerkeuze_enkel";
                case QuestionType.MC_Multiple:
                    return "meerkeuze_multipel";
                case QuestionType.numeric:
                    return "numeriek";
                case QuestionType.likert:
                    return "schaal";
                case QuestionType.hotspot_Single:
                    return "klikvraag_enkel";
                case QuestionType.hotspot_Multiple:
                    return "klikvraag_multipel";
                case QuestionType.label:
                    return "label";
                case QuestionType.info:
                    return "info";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Goes through QuestionTypeOf, so the strings "label" and "info" count as invalid.
        /// </summary>
        public static bool QuestionTypeIsValid(string stringVal)
        {
            if (QuestionTypeOf(stringVal) != QuestionType.Unknown)
                return true;
            else return false;
        }

        /// <summary>
        /// Every member except Unknown is valid, including label and info.
        /// </summary>
        public static bool QuestionTypeIsValid(QuestionType questionType)
        {
            if (questionType != QuestionType.Unknown)
                return true;
            else return false;
        }
    }
}
