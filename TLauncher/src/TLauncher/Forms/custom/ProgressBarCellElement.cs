/*
 * Defines a Telerik grid cell that shows its numeric value as a green progress bar from 0 to 100
 * instead of text, and ProgressBarColumn uses this type for data rows. CreateChildElements adds
 * one bar element when the cell is built. SetContentCore copies the cell value into it each time
 * content is set, and leaves the bar unchanged for null or DBNull.
 */
using System.Drawing;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;
using Telerik.WinControls;

namespace TLauncher.forms.custom
{
    public class ProgressBarCellElement : GridDataCellElement
    {
        private RadProgressBarElement radProgressBarElement;

        public ProgressBarCellElement(GridViewColumn column, GridRowElement row)
            : base(column, row)
        {
        }

        protected override void CreateChildElements()
        {
            base.CreateChildElements();
            this.radProgressBarElement = new RadProgressBarElement();
            this.radProgressBarElement.Minimum = 0;
            this.radProgressBarElement.Maximum = 100;
            this.radProgressBarElement.ForeColor = Color.Green;
            this.Children.Add(this.radProgressBarElement);
        }

        protected override void SetContentCore(object value)
        {
            this.radProgressBarElement.BackColor = Color.White;
            if (this.Value != null && this.Value != DBNull.Value)
            {
                // Convert.ToInt16 throws for non-numeric values or values outside the Int16 range,
                // and rounds fractions, so 42.6 becomes 43.
                this.radProgressBarElement.Value1 = Convert.ToInt16(this.Value);
            }
        }

        protected override Type ThemeEffectiveType
        {
            get
            {
                // Reporting the base cell type lets the theme style this cell like an ordinary
                // data cell.
                return typeof(GridDataCellElement);
            }
        }

        public override bool IsCompatible(GridViewColumn data, object context)
        {
            // Stops the grid from reusing this element for other columns or for non-data rows.
            return data is ProgressBarColumn && context is GridDataRowElement;
        }

    }
}
