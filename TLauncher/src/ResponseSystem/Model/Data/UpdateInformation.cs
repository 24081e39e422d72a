/*
 * Holds the result of an update check. It carries an int condition code from the constants below,
 * an optional message with a link and link text, the latest version and its release type as text,
 * and a list of Change entries. The constructor sets the condition code and message id to
 * NODETAIL, creates an empty change list and sets the release type to Release, so a new instance
 * is usable before any field is filled.
 */
using System.Collections.Generic;

namespace ResponseSystem.Model.Data
{
    public class UpdateInformation
    {
        /// <summary>
        /// NODETAIL (-1) also serves as the unset value for latest_message_id in the constructor.
        /// </summary>
        public const int NODETAIL = -1;
        public const int LATESTUPDATE = 0;
        public const int NONEEDTOUPDATE = 1;
        public const int RECOMMENDEDUPDATE = 2;
        public const int MANDATORYUPDATE = 3;

        public UpdateInformation()
        {
            this.update_condition = NODETAIL;
            this.latest_message_id = NODETAIL;
            this.Changes = new List<Change>();
            // ReleaseType names both the property and its enum type. Here ReleaseType.Release
            // resolves to the enum member, following C#'s rule for a member named like its type.
            this.ReleaseType = ReleaseType.Release;
        }

        private ReleaseType _releaseType;
        public ReleaseType ReleaseType
        {
            get { return _releaseType; }
            set { _releaseType = value; }
        }

        private int _updateCondition;
        public int update_condition
        {
            get { return _updateCondition; }
            set { _updateCondition = value; }
        }

        private int _latestMessageId;
        public int latest_message_id
        {
            get { return _latestMessageId; }
            set { _latestMessageId = value; }
        }

        private string _messageText;
        public string message_text
        {
            get { return _messageText; }
            set { _messageText = value; }
        }

        private string _messageUrl;
        public string message_url
        {
            get { return _messageUrl; }
            set { _messageUrl = value; }
        }

        private string _messageUrlName;
        public string message_url_name
        {
            get { return _messageUrlName; }
            set { _messageUrlName = value; }
        }

        private string _latestVersion;
        public string latest_version_number
        {
            get { return _latestVersion; }
            set { _latestVersion = value; }
        }        

        private string _latestReleaseType;
        /// <summary>
        /// latest_release_type is a raw string kept apart from the typed ReleaseType property, and
        /// nothing here converts between the two.
        /// </summary>
        public string latest_release_type
        {
            get { return _latestReleaseType; }
            set { _latestReleaseType = value; }
        } 

        private List<Change> _changes;
        public List<Change> Changes
        {
            get { return _changes; }
            set { _changes = value; }
        }
    }
}
