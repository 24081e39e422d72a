// Stand-in for Telerik UI for WinForms (not served by any registry): the grid, a DataGridView whose
// columns, rows and cell formatting are seen through the GridView* types. Each formatted cell is
// offered to the handlers as a cell element; what they set (text, colours, font, alignment) is
// shown in the cell. Columns whose GetCellType names another element type are painted from it.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Telerik.WinControls.Primitives;

namespace Telerik.WinControls.UI
{
    public enum GridViewAutoSizeColumnsMode { None, Fill }
    public enum GridViewSelectionMode { FullRowSelect, CellSelect }

    public class TableViewDefinition { }

    public class GridViewTemplate : ISupportInitialize
    {
        /// <summary>
        /// The view definition is stored but nothing here reads it, so assigning another definition
        /// keeps the plain table layout in this stub. In Telerik, a definition such as a
        /// column-groups or HTML view changes how rows and columns are laid out.
        /// </summary>
        public TableViewDefinition ViewDefinition { get; set; } = new TableViewDefinition();
        public bool UseCheckboxRowSelectionOnly { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class MasterGridViewTemplate : GridViewTemplate { }

    public class GridViewColumn
    {
        private string _headerText;
        private int _width = 100;
        private ContentAlignment _textAlign = ContentAlignment.MiddleLeft, _headerAlign = ContentAlignment.MiddleCenter;
        internal DataGridViewColumn Column;

        internal GridViewColumn(string name, string fieldName) { Name = name; FieldName = fieldName; }

        internal string Name { get; }
        public string FieldName { get; }
        public string HeaderText { get => _headerText ?? FieldName; set { _headerText = value; if (Column != null) Column.HeaderText = value; } }
        public int Width { get => Column?.Width ?? _width; set { _width = value; if (Column != null) { Column.Width = Math.Max(value, Column.MinimumWidth); Column.FillWeight = Math.Max(1, value); } } }
        public ContentAlignment TextAlignment { get => _textAlign; set { _textAlign = value; Sync(); } }
        public ContentAlignment HeaderTextAlignment { get => _headerAlign; set { _headerAlign = value; Sync(); } }

        /// <summary>The element type that shows this column's cells in the given row.</summary>
        public virtual Type GetCellType(GridViewRowInfo row)
            => row is GridViewTableHeaderRowInfo ? typeof(GridHeaderCellElement) : typeof(GridDataCellElement);

        internal virtual DataGridViewColumn CreateColumn() => new DataGridViewTextBoxColumn();

        internal void Attach(DataGridViewColumn c)
        {
            Column = c;
            c.Tag = this;
            c.Name = Name;
            c.DataPropertyName = FieldName;
            c.HeaderText = HeaderText;
            c.MinimumWidth = 20;
            c.Width = Math.Max(_width, c.MinimumWidth);
            c.FillWeight = Math.Max(1, _width);
            Sync();
        }

        internal virtual void Sync()
        {
            if (Column == null) return;
            Column.DefaultCellStyle.Alignment = GridMapping.Align(_textAlign);
            Column.HeaderCell.Style.Alignment = GridMapping.Align(_headerAlign);
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        private string _format;
        public GridViewDataColumn(string fieldName) : base(fieldName, fieldName) { }
        internal GridViewDataColumn(string name, string fieldName) : base(name, fieldName) { }

        /// <summary>A composite format such as "{0:dd/MM/yyyy}".</summary>
        public string FormatString { get => _format; set { _format = value; Sync(); } }

        internal override void Sync()
        {
            base.Sync();
            if (Column == null) return;
            // Only the format inside the first {0:...} item is used. For "Due {0:d}" the cell
            // format becomes d and the word Due is not shown, and "{0}" changes nothing. Telerik
            // applies the whole composite string to the value.
            var m = string.IsNullOrEmpty(_format) ? null : System.Text.RegularExpressions.Regex.Match(_format, @"\{0:([^}]*)\}");
            if (m != null && m.Success) Column.DefaultCellStyle.Format = m.Groups[1].Value;
        }
    }

    public class GridViewTextBoxColumn : GridViewDataColumn
    {
        public GridViewTextBoxColumn(string fieldName) : base(fieldName) { }
        internal GridViewTextBoxColumn(string name, string fieldName) : base(name, fieldName) { }
    }

    public class GridViewCommandColumn : GridViewDataColumn
    {
        public GridViewCommandColumn(string fieldName) : base(fieldName) { }

        public override Type GetCellType(GridViewRowInfo row)
            => row is GridViewTableHeaderRowInfo ? typeof(GridHeaderCellElement) : typeof(GridCommandCellElement);

        internal override DataGridViewColumn CreateColumn() => new DataGridViewButtonColumn { FlatStyle = FlatStyle.Flat };
    }

    public class GridViewDateTimeColumn : GridViewDataColumn
    {
        private string _custom;
        public GridViewDateTimeColumn(string fieldName) : base(fieldName) { }

        public DateTimePickerFormat Format { get; set; } = DateTimePickerFormat.Short;
        public string CustomFormat { get => _custom; set { _custom = value; Sync(); } }

        internal override void Sync()
        {
            if (Column != null && string.IsNullOrEmpty(FormatString))
                Column.DefaultCellStyle.Format = Format == DateTimePickerFormat.Custom && !string.IsNullOrEmpty(_custom) ? _custom
                    : Format == DateTimePickerFormat.Long ? "D" : Format == DateTimePickerFormat.Time ? "T" : "d";
            base.Sync();
        }
    }

    public class GridViewRowInfo
    {
        internal readonly DataGridViewRow Row;
        internal GridViewRowInfo(DataGridViewRow row) { Row = row; }

        public object DataBoundItem => Row?.DataBoundItem;
        public bool IsSelected { get => Row?.Selected ?? false; set { if (Row != null) Row.Selected = value; } }

        internal static GridViewRowInfo For(DataGridViewRow row)
        {
            if (row == null) return new GridViewTableHeaderRowInfo();
            if (row.Tag is GridViewRowInfo info) return info;
            info = new GridViewDataRowInfo(row);
            if (row.Index >= 0) row.Tag = info;
            return info;
        }
    }

    public class GridViewDataRowInfo : GridViewRowInfo
    {
        internal GridViewDataRowInfo(DataGridViewRow row) : base(row) { }
    }

    public class GridViewTableHeaderRowInfo : GridViewRowInfo
    {
        internal GridViewTableHeaderRowInfo() : base(null) { }
    }

    public class GridViewColumnCollection : Collection<GridViewDataColumn>
    {
        private readonly RadGridView _owner;
        internal bool Silent;
        internal GridViewColumnCollection(RadGridView owner) { _owner = owner; }

        protected override void InsertItem(int index, GridViewDataColumn item)
        {
            base.InsertItem(index, item);
            if (!Silent) _owner.AddColumn(item, index);
        }

        protected override void RemoveItem(int index)
        {
            var c = this[index];
            base.RemoveItem(index);
            if (!Silent && c.Column != null && c.Column.DataGridView != null) _owner.BaseColumns.Remove(c.Column);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            if (!Silent) _owner.BaseColumns.Clear();
        }
    }

    public class GridViewRowCollection : IEnumerable<GridViewRowInfo>
    {
        private readonly RadGridView _owner;
        internal GridViewRowCollection(RadGridView owner) { _owner = owner; }

        private IEnumerable<DataGridViewRow> DataRows => _owner.BaseRows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow);
        public int Count => DataRows.Count();
        public GridViewRowInfo this[int index] => GridViewRowInfo.For(_owner.BaseRows[index]);
        public IEnumerator<GridViewRowInfo> GetEnumerator() => DataRows.Select(GridViewRowInfo.For).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GridViewSelectedRowsCollection : ReadOnlyCollection<GridViewRowInfo>
    {
        internal GridViewSelectedRowsCollection(IList<GridViewRowInfo> rows) : base(rows) { }
    }

    // ---- elements ----

    public class GridVisualElement : LightVisualElement { }

    public class GridTableElement : GridVisualElement
    {
        public int RowHeight { get => Get("RowHeight", 24); set => Set("RowHeight", value); }
        public int RowHeaderColumnWidth { get => Get("RowHeaderColumnWidth", 0); set => Set("RowHeaderColumnWidth", value); }
    }

    public class GridRowElement : GridVisualElement
    {
        internal GridRowElement(GridViewRowInfo row) { RowInfo = row; }
        internal GridViewRowInfo RowInfo { get; }
    }

    public class GridDataRowElement : GridRowElement
    {
        internal GridDataRowElement(GridViewRowInfo row) : base(row) { }
    }

    public class GridTableHeaderRowElement : GridRowElement
    {
        internal GridTableHeaderRowElement(GridViewRowInfo row) : base(row) { }
    }

    public class GridCellElement : GridVisualElement
    {
        internal GridCellElement(GridViewColumn column, GridRowElement row)
        {
            ColumnInfo = column;
            RowElement = row;
        }

        public GridViewColumn ColumnInfo { get; }
        public GridRowElement RowElement { get; }
        internal GridViewRowInfo RowInfo => RowElement?.RowInfo;
        public object Value { get; private set; }

        /// <summary>Shows a value: the base puts its text in Text.</summary>
        protected virtual void SetContentCore(object value) => Text = value?.ToString() ?? "";

        public virtual bool IsCompatible(GridViewColumn data, object context) => true;

        internal void SetContent(object value, string text)
        {
            Value = value;
            SetContentCore(value);
            if (text != null) Text = text;
        }
    }

    public class GridDataCellElement : GridCellElement
    {
        public GridDataCellElement(GridViewColumn column, GridRowElement row) : base(column, row) { }
    }

    public class GridHeaderCellElement : GridCellElement
    {
        internal GridHeaderCellElement(GridViewColumn column, GridRowElement row) : base(column, row) { }
    }

    /// <summary>A cell holding one button (Children[0]).</summary>
    public class GridCommandCellElement : GridDataCellElement
    {
        internal GridCommandCellElement(GridViewColumn column, GridRowElement row) : base(column, row) { }

        protected override void CreateChildElements()
        {
            base.CreateChildElements();
            CommandButton = new RadButtonElement();
            Children.Add(CommandButton);
        }

        internal RadButtonElement CommandButton { get; private set; }
    }

    public class GridViewCellEventArgsBase : EventArgs
    {
        internal GridViewCellEventArgsBase(GridViewRowInfo row, GridViewColumn column) { Row = row; Column = column; }
        public GridViewRowInfo Row { get; }
        public GridViewColumn Column { get; }
    }

    public class GridViewCellEventArgs : GridViewCellEventArgsBase
    {
        internal GridViewCellEventArgs(GridViewRowInfo row, GridViewColumn column) : base(row, column) { }
    }

    public class CellFormattingEventArgs : GridViewCellEventArgsBase
    {
        internal CellFormattingEventArgs(GridCellElement cellElement) : base(cellElement.RowInfo, cellElement.ColumnInfo) { CellElement = cellElement; }
        public GridCellElement CellElement { get; }
    }

    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);
    public delegate void CellFormattingEventHandler(object sender, CellFormattingEventArgs e);

    internal static class GridMapping
    {
        public static DataGridViewContentAlignment Align(ContentAlignment a) => a switch
        {
            ContentAlignment.TopLeft => DataGridViewContentAlignment.TopLeft,
            ContentAlignment.TopCenter => DataGridViewContentAlignment.TopCenter,
            ContentAlignment.TopRight => DataGridViewContentAlignment.TopRight,
            ContentAlignment.MiddleCenter => DataGridViewContentAlignment.MiddleCenter,
            ContentAlignment.MiddleRight => DataGridViewContentAlignment.MiddleRight,
            ContentAlignment.BottomLeft => DataGridViewContentAlignment.BottomLeft,
            ContentAlignment.BottomCenter => DataGridViewContentAlignment.BottomCenter,
            ContentAlignment.BottomRight => DataGridViewContentAlignment.BottomRight,
            _ => DataGridViewContentAlignment.MiddleLeft,
        };

        /// <summary>Copies what the handlers set on an element into a cell style.</summary>
        public static void ApplyStyle(LightVisualElement el, DataGridViewCellStyle style)
        {
            if (!el.BackColor.IsEmpty) style.BackColor = el.BackColor;
            if (!el.ForeColor.IsEmpty) style.ForeColor = el.ForeColor;
            if (el.Font != null) style.Font = el.Font;
            if (el.HasLocalValue("TextAlignment")) style.Alignment = Align(el.TextAlignment);
        }
    }

    /// <summary>A column whose cells are painted from the element type its GridViewColumn names.</summary>
    internal class ElementColumn : DataGridViewColumn
    {
        public ElementColumn() : base(new ElementCell()) { }
    }

    internal class ElementCell : DataGridViewTextBoxCell
    {
        protected override void Paint(Graphics g, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates state,
            object value, object formattedValue, string errorText, DataGridViewCellStyle style, DataGridViewAdvancedBorderStyle border, DataGridViewPaintParts parts)
        {
            base.Paint(g, clipBounds, cellBounds, rowIndex, state, value, formattedValue, errorText, style, border, parts & ~DataGridViewPaintParts.ContentForeground);
            if (DataGridView is not RadGridView grid || rowIndex < 0) return;
            var el = grid.CellElementFor(ColumnIndex, rowIndex);
            if (el == null) return;
            el.SetContent(value, null);
            var r = Rectangle.Inflate(cellBounds, -3, -3);
            foreach (var child in el.Children)
                if (child is RadProgressBarElement pb && pb.Visibility == ElementVisibility.Visible) pb.Paint(g, r, style.Font);
        }
    }

    /// <summary>
    /// In this stub the grid is a DataGridView underneath, and Columns, Rows, SelectionMode,
    /// SelectedRows, AutoSizeColumnsMode, CellFormatting and CellDoubleClick hide the base members
    /// with new. Telerik's RadGridView is not a DataGridView, so the base members reached through
    /// BaseColumns, BaseRows or a cast exist only here.
    /// </summary>
    public class RadGridView : DataGridView, IElementHost
    {
        private readonly Dictionary<(int, int), GridCellElement> _customCells = new Dictionary<(int, int), GridCellElement>();
        private GridViewSelectionMode _selectionMode = GridViewSelectionMode.FullRowSelect;
        private GridViewAutoSizeColumnsMode _autoSize;
        private bool _showSelectColumn, _alternating;
        private DataGridViewCheckBoxColumn _selectColumn;
        private CellFormattingEventHandler _viewCellFormatting;

        public RadGridView()
        {
            Columns = new GridViewColumnCollection(this);
            Rows = new GridViewRowCollection(this);
            TableElement = new GridTableElement { Host = this };
            MasterTemplate = new MasterGridViewTemplate();
            base.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            RowHeadersVisible = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            BackgroundColor = SystemColors.Window;
            BorderStyle = BorderStyle.FixedSingle;
            RowTemplate.Height = TableElement.RowHeight;
        }

        internal DataGridViewColumnCollection BaseColumns => base.Columns;
        internal DataGridViewRowCollection BaseRows => base.Rows;

        public new GridViewColumnCollection Columns { get; }
        public new GridViewRowCollection Rows { get; }
        public GridTableElement TableElement { get; }
        public MasterGridViewTemplate MasterTemplate { get; }
        /// <summary>
        /// Grouping is only stored and has no effect in this stub. In Telerik, enabling it shows a
        /// group panel into which column headers can be dragged to group the rows.
        /// </summary>
        public bool EnableGrouping { get; set; }
        public bool AllowAddNewRow { get => AllowUserToAddRows; set => AllowUserToAddRows = value; }
        public bool AllowDeleteRow { get => AllowUserToDeleteRows; set => AllowUserToDeleteRows = value; }
        public bool AllowEditRow { get => !ReadOnly; set => ReadOnly = !value; }

        public bool EnableAlternatingRowColor
        {
            get => _alternating;
            set { _alternating = value; AlternatingRowsDefaultCellStyle.BackColor = value ? Color.FromArgb(242, 245, 250) : Color.Empty; }
        }

        public new GridViewSelectionMode SelectionMode
        {
            get => _selectionMode;
            set { _selectionMode = value; base.SelectionMode = value == GridViewSelectionMode.CellSelect ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect; }
        }

        public new GridViewAutoSizeColumnsMode AutoSizeColumnsMode
        {
            get => _autoSize;
            set { _autoSize = value; base.AutoSizeColumnsMode = value == GridViewAutoSizeColumnsMode.Fill ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None; }
        }

        /// <summary>A check box column in front that selects rows one by one.</summary>
        public bool ShowSelectColumn
        {
            get => _showSelectColumn;
            set
            {
                _showSelectColumn = value;
                if (value && _selectColumn == null)
                {
                    _selectColumn = new DataGridViewCheckBoxColumn { Width = 28, HeaderText = "", Resizable = DataGridViewTriState.False, FillWeight = 1, ReadOnly = true };
                    base.Columns.Insert(0, _selectColumn);
                }
                else if (!value && _selectColumn != null)
                {
                    base.Columns.Remove(_selectColumn);
                    _selectColumn = null;
                }
            }
        }

        /// <summary>The selected rows; in cell selection the rows of the selected cells.</summary>
        public new GridViewSelectedRowsCollection SelectedRows
        {
            get
            {
                IEnumerable<DataGridViewRow> rows = _selectionMode == GridViewSelectionMode.CellSelect
                    ? SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).Distinct()
                    : base.SelectedRows.Cast<DataGridViewRow>();
                return new GridViewSelectedRowsCollection(rows.Where(r => !r.IsNewRow).OrderBy(r => r.Index).Select(GridViewRowInfo.For).ToList());
            }
        }

        public new event CellFormattingEventHandler CellFormatting;
        public new event GridViewCellEventHandler CellDoubleClick;

        /// <summary>Raised for data and header cells.</summary>
        public event CellFormattingEventHandler ViewCellFormatting
        {
            // Header cells reach the handlers only here, after a column is added and after data
            // binding completes, and what they set is copied into the header style once. Telerik
            // raises the event whenever a visible cell element is formatted, so there a header is
            // formatted again on later repaints.
            add { _viewCellFormatting += value; FormatHeaders(); }
            remove { _viewCellFormatting -= value; }
        }

        public void BestFitColumns()
        {
            if (_autoSize != GridViewAutoSizeColumnsMode.Fill) AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
        }

        void IElementHost.ElementChanged(RadElement element, string property)
        {
            if (element != TableElement) return;
            switch (property)
            {
                case "RowHeight":
                    RowTemplate.Height = TableElement.RowHeight;
                    foreach (DataGridViewRow r in base.Rows) r.Height = TableElement.RowHeight;
                    break;
                case "DrawBorder": BorderStyle = TableElement.DrawBorder ? BorderStyle.FixedSingle : BorderStyle.None; break;
                case "RowHeaderColumnWidth":
                    RowHeadersVisible = TableElement.RowHeaderColumnWidth > 0;
                    if (RowHeadersVisible) RowHeadersWidth = Math.Max(4, TableElement.RowHeaderColumnWidth);
                    break;
                case "BackColor": if (!TableElement.BackColor.IsEmpty) BackgroundColor = TableElement.BackColor; break;
            }
        }

        internal void AddColumn(GridViewDataColumn column, int index)
        {
            var probe = column.GetCellType(new GridViewDataRowInfo(null));
            var c = probe == typeof(GridDataCellElement) || probe == typeof(GridCommandCellElement) ? column.CreateColumn() : new ElementColumn();
            column.Attach(c);
            int offset = _selectColumn != null ? 1 : 0;
            base.Columns.Insert(Math.Min(index + offset, base.Columns.Count), c);
        }

        protected override void OnColumnAdded(DataGridViewColumnEventArgs e)
        {
            base.OnColumnAdded(e);
            if (e.Column.Tag is not GridViewColumn && e.Column != _selectColumn)
            {
                // A generated column: give it a GridViewColumn without adding it twice.
                var wrap = new GridViewTextBoxColumn(e.Column.Name, e.Column.DataPropertyName) { HeaderText = e.Column.HeaderText };
                wrap.Column = e.Column;
                e.Column.Tag = wrap;
                Columns.Silent = true;
                try { Columns.Add(wrap); } finally { Columns.Silent = false; }
            }
            FormatHeaders();
        }

        protected override void OnColumnRemoved(DataGridViewColumnEventArgs e)
        {
            base.OnColumnRemoved(e);
            if (e.Column.Tag is GridViewDataColumn g && Columns.Contains(g))
            {
                Columns.Silent = true;
                try { Columns.Remove(g); } finally { Columns.Silent = false; }
            }
        }

        protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
        {
            base.OnDataBindingComplete(e);
            _customCells.Clear();
            foreach (DataGridViewRow r in base.Rows) r.Height = TableElement.RowHeight;
            FormatHeaders();
        }

        private static GridViewColumn ColumnOf(DataGridViewColumn c) => c?.Tag as GridViewColumn;

        /// <summary>The element that paints a custom cell, created once per cell from GetCellType.</summary>
        internal GridCellElement CellElementFor(int columnIndex, int rowIndex)
        {
            if (_customCells.TryGetValue((columnIndex, rowIndex), out var el)) return el;
            var column = ColumnOf(base.Columns[columnIndex]);
            if (column == null) return null;
            var row = GridViewRowInfo.For(base.Rows[rowIndex]);
            var rowElement = new GridDataRowElement(row);
            var type = column.GetCellType(row);
            el = typeof(GridCellElement).IsAssignableFrom(type)
                ? (GridCellElement)Activator.CreateInstance(type, column, rowElement)
                : new GridDataCellElement(column, rowElement);
            if (!el.IsCompatible(column, rowElement)) el = new GridDataCellElement(column, rowElement);
            _customCells[(columnIndex, rowIndex)] = el;
            return el;
        }

        /// <summary>Offers each column header to ViewCellFormatting and shows what it set.</summary>
        private void FormatHeaders()
        {
            if (_viewCellFormatting == null) return;
            var headerRow = new GridTableHeaderRowElement(new GridViewTableHeaderRowInfo());
            foreach (DataGridViewColumn c in base.Columns)
            {
                var info = ColumnOf(c);
                if (info == null) continue;
                var el = new GridHeaderCellElement(info, headerRow);
                el.SetContent(c.HeaderText, c.HeaderText);
                _viewCellFormatting(this, new CellFormattingEventArgs(el));
                if (!el.BackColor.IsEmpty || !el.ForeColor.IsEmpty) EnableHeadersVisualStyles = false;
                GridMapping.ApplyStyle(el, c.HeaderCell.Style);
                if (el.Text != c.HeaderText) c.HeaderText = TextPrimitiveUtils.HtmlText.ToPlain(el.Text);
            }
        }

        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var dgvColumn = base.Columns[e.ColumnIndex];
            if (dgvColumn == _selectColumn) { e.Value = base.Rows[e.RowIndex].Selected; return; }
            var column = ColumnOf(dgvColumn);
            if (column == null || (CellFormatting == null && _viewCellFormatting == null)) return;

            var row = GridViewRowInfo.For(base.Rows[e.RowIndex]);
            var rowElement = new GridDataRowElement(row);
            // Every formatting call builds a fresh cell element, so colours or text a handler set
            // for one cell never carry over to another. Telerik reuses cell elements across rows
            // while scrolling and keeps such values until a handler resets them.
            GridCellElement el = dgvColumn is DataGridViewButtonColumn ? new GridCommandCellElement(column, rowElement) : new GridDataCellElement(column, rowElement);
            string text = FormatValue(e.Value, e.CellStyle);
            el.SetContent(e.Value, text);

            var args = new CellFormattingEventArgs(el);
            _viewCellFormatting?.Invoke(this, args);
            CellFormatting?.Invoke(this, args);

            GridMapping.ApplyStyle(el, e.CellStyle);
            if (el is GridCommandCellElement cmd && cmd.CommandButton.HasLocalValue("Text"))
            {
                var b = cmd.CommandButton;
                e.Value = b.Text;
                var back = !b.ButtonFillElement.BackColor.IsEmpty ? b.ButtonFillElement.BackColor : b.BackColor;
                if (!back.IsEmpty) e.CellStyle.BackColor = e.CellStyle.SelectionBackColor = back;
                var fore = !b.TextElement.ForeColor.IsEmpty ? b.TextElement.ForeColor : b.ForeColor;
                if (!fore.IsEmpty) e.CellStyle.ForeColor = e.CellStyle.SelectionForeColor = fore;
                if (b.TextElement.Font != null) e.CellStyle.Font = b.TextElement.Font;
                e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                e.FormattingApplied = true;
            }
            else if (el.Text != text)
            {
                // With HTML rendering enabled, markup is stripped and only its plain text is
                // shown, and FormatHeaders strips header text the same way. Telerik draws the
                // markup's fonts and colours.
                string shown = el.DisableHTMLRendering ? el.Text : TextPrimitiveUtils.HtmlText.ToPlain(el.Text);
                e.Value = shown;
                if (shown.Contains('\n')) e.CellStyle.WrapMode = DataGridViewTriState.True;
                e.FormattingApplied = true;
            }
        }

        private static string FormatValue(object value, DataGridViewCellStyle style)
        {
            if (value == null || value == DBNull.Value) return "";
            if (value is IFormattable f && !string.IsNullOrEmpty(style.Format)) return f.ToString(style.Format, style.FormatProvider);
            return value.ToString();
        }

        protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
        {
            base.OnCellDoubleClick(e);
            CellDoubleClick?.Invoke(this, CellArgs(e));
        }

        private GridViewCellEventArgs CellArgs(DataGridViewCellEventArgs e)
        {
            var row = e.RowIndex >= 0 ? GridViewRowInfo.For(base.Rows[e.RowIndex]) : new GridViewTableHeaderRowInfo();
            var column = e.ColumnIndex >= 0 ? ColumnOf(base.Columns[e.ColumnIndex]) : null;
            return new GridViewCellEventArgs(row, column);
        }

        protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
        {
            // A click in the select column toggles that row alone, keeping the other selected rows.
            if (_selectColumn != null && e.ColumnIndex == _selectColumn.Index && e.RowIndex >= 0 && e.Button == MouseButtons.Left)
            {
                var r = base.Rows[e.RowIndex];
                r.Selected = !r.Selected;
                InvalidateCell(e.ColumnIndex, e.RowIndex);
                return;
            }
            if (MasterTemplate.UseCheckboxRowSelectionOnly && _selectColumn != null && e.RowIndex >= 0) return;
            base.OnCellMouseDown(e);
        }

        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_selectColumn != null) InvalidateColumn(_selectColumn.Index);
        }
    }
}
