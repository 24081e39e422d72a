/*
 * Plain holder for one changelog entry, pairing change text with a version number and a release
 * type string, with no validation or change notification.
 */
namespace ResponseSystem.Model.Data
{
    public class Change
    {
        private string _changeLog;
        public string ChangeLog
        {
            get { return _changeLog; }
            set { _changeLog = value; }
        }

        private string _versionNumber;
        public string VersionNumber
        {
            get { return _versionNumber; }
            set { _versionNumber = value; }
        }

        private string _releaseType;
        public string ReleaseType
        {
            get { return _releaseType; }
            set { _releaseType = value; }
        }
    }
}
