/*
 * Bindable group entry whose GroupName reads as the fixed label "No Groups" whenever IsNoGroup is
 * set, whatever name is stored.
 */
using GalaSoft.MvvmLight;

namespace ResponseSystem.Model.Data
{
    public class InstitutionGroup : ObservableObject
    {

        public string GroupName
        {
            get
            {
                if (IsNoGroup)
                    return "No Groups";
                return _groupName;
            }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    RaisePropertyChanged("GroupName");
                }
            }
        }
        private string _groupName = string.Empty;

        /// <summary>
        /// GroupID and IsNoGroup are plain fields, so changing them raises no notification and a
        /// bound GroupName does not refresh.
        /// </summary>
        public int GroupID = -1;

        public bool IsNoGroup = false;
    }
}
