/*
 * Grid column whose data-row cells are progress bars through ProgressBarCellElement; other rows
 * keep the default cell type.
 */
using Telerik.WinControls.UI;

namespace TLauncher.forms.custom
{
    public class ProgressBarColumn : GridViewDataColumn
    {
        public ProgressBarColumn(string fieldName) : base(fieldName)
        {
        }

        public override Type GetCellType(GridViewRowInfo row)
        {
            if (row is GridViewDataRowInfo)
                return typeof(ProgressBarCellElement);
            return base.GetCellType(row);
        }
    }
}
