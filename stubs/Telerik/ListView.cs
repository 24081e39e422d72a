// Stand-in for Telerik UI for WinForms (not served by any registry): the list view. In list and icon
// view every item is shown by a visual item, a small control laid out in a scrolling panel (rows or
// tiles); a custom visual item (a subclass) can hold its own controls. The details view is a plain
// ListView in details mode. Binding makes one column per property of the bound type and one item per
// row; items can be dragged onto each other through the DragDropService events.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Telerik.WinControls.TextPrimitiveUtils;

namespace Telerik.WinControls
{
    public class PreviewDragStartEventArgs : CancelEventArgs
    {
        internal PreviewDragStartEventArgs(object dragInstance) { DragInstance = dragInstance; }
        public object DragInstance { get; }
    }

    public class RadDragOverEventArgs : EventArgs
    {
        internal RadDragOverEventArgs(object dragInstance, object hitTarget) { DragInstance = dragInstance; HitTarget = hitTarget; }
        public object DragInstance { get; }
        public object HitTarget { get; }
        public bool CanDrop { get; set; }
    }

    public class RadDropEventArgs : HandledEventArgs
    {
        internal RadDropEventArgs(object hitTarget) { HitTarget = hitTarget; }
        public object HitTarget { get; }
    }
}

namespace Telerik.WinControls.UI
{
    public enum ListViewType { ListView, IconsView, DetailsView }

    public class ListViewDataItem
    {
        private readonly string _text;
        private RadSvgImage _svg;
        private Color _fore = Color.Empty;

        internal ListViewDataItem() { }
        public ListViewDataItem(string text) { _text = text; }

        internal RadListView ListView { get; set; }
        public object DataBoundItem { get; internal set; }

        /// <summary>The given text, else the bound object's ToString().</summary>
        public string Text => _text ?? DataBoundItem?.ToString() ?? "";

        public RadSvgImage SvgImage { get => _svg; set { _svg = value; Changed(); } }
        public TextImageRelation TextImageRelation { get; set; } = TextImageRelation.ImageBeforeText;
        public ContentAlignment ImageAlignment { get; set; } = ContentAlignment.MiddleLeft;
        public Color ForeColor { get => _fore; set { _fore = value; Changed(); } }

        internal bool Selected => ListView?.SelectedItemsList.Contains(this) ?? false;

        /// <summary>The value of a column, read from the bound object's property of that field.</summary>
        public object this[string column]
        {
            get
            {
                if (DataBoundItem == null) return Text;
                string field = ListView?.Columns[column]?.FieldName ?? column;
                return TypeDescriptor.GetProperties(DataBoundItem)[field]?.GetValue(DataBoundItem);
            }
        }

        internal Image Image => _svg?.Image;

        private void Changed() => ListView?.ItemChanged(this);
    }

    public class ListViewDataItemCollection : Collection<ListViewDataItem>
    {
        private readonly RadListView _owner;
        internal bool Silent;
        internal ListViewDataItemCollection(RadListView owner) { _owner = owner; }

        protected override void InsertItem(int index, ListViewDataItem item)
        {
            item.ListView = _owner;
            base.InsertItem(index, item);
            if (!Silent) _owner.ItemsChanged();
        }

        protected override void RemoveItem(int index)
        {
            _owner.SetSelected(this[index], false);
            base.RemoveItem(index);
            if (!Silent) _owner.ItemsChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            if (!Silent) _owner.ItemsChanged();
        }
    }

    public class ListViewDetailColumn
    {
        private int _width = 200;
        private string _header;
        private bool _visible = true;
        internal RadListView Owner;

        internal ListViewDetailColumn(string name, string headerText) { Name = name; FieldName = name; _header = headerText; }

        internal string Name { get; }
        public string FieldName { get; }
        public string HeaderText { get => _header ?? Name; set { _header = value; Owner?.ColumnChanged(); } }
        public int Width { get => _width; set { _width = Math.Max(value, MinWidth); Owner?.ColumnChanged(); } }
        public int MinWidth { get; set; } = 20;
        public bool Visible { get => _visible; set { _visible = value; Owner?.ColumnChanged(); } }
    }

    public class ListViewColumnCollection : Collection<ListViewDetailColumn>
    {
        private readonly RadListView _owner;
        internal ListViewColumnCollection(RadListView owner) { _owner = owner; }

        public ListViewDetailColumn this[string name] => this.FirstOrDefault(c => c.Name == name) ?? this.FirstOrDefault(c => c.FieldName == name);
        public int IndexOf(string name) => IndexOf(this[name]);

        public void Move(int oldIndex, int newIndex)
        {
            if (oldIndex < 0 || oldIndex >= Count || newIndex < 0 || newIndex >= Count) return;
            var c = this[oldIndex];
            base.RemoveItem(oldIndex);
            base.InsertItem(newIndex, c);
            _owner.ColumnChanged();
        }

        protected override void InsertItem(int index, ListViewDetailColumn item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
            _owner.ColumnChanged();
        }

        protected override void RemoveItem(int index) { base.RemoveItem(index); _owner.ColumnChanged(); }
        protected override void ClearItems() { base.ClearItems(); _owner.ColumnChanged(); }
    }

    // ---- visual items ----

    /// <summary>
    /// The control that shows one item. Subclasses may add their own child controls; mouse input on
    /// them is passed to the list (selection, item events, dragging). SynchronizeProperties runs each
    /// time the item is bound or the list is synchronized.
    /// </summary>
    public class BaseListViewVisualItem : Panel
    {
        private Point _downAt;
        private bool _pressed;

        public BaseListViewVisualItem()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            Hook(this);
        }

        public ListViewDataItem Data { get; private set; }
        internal RadListView Owner { get; set; }
        public ImageLayout ImageLayout { get; set; } = ImageLayout.None;
        public ContentAlignment ImageAlignment { get; set; } = ContentAlignment.MiddleLeft;
        public bool TextWrap { get; set; }
        public RadElement ScreenTip { get; set; }
        private TextImageRelation _textImageRelation = TextImageRelation.ImageBeforeText;
        private bool IsSelected => Data?.Selected ?? false;

        [Browsable(true)]
        public override string Text { get => base.Text; set { base.Text = value; Invalidate(); } }

        internal void Attach(ListViewDataItem data, RadListView owner)
        {
            Data = data;
            Owner = owner;
            Text = data.Text;
            if (!data.ForeColor.IsEmpty) ForeColor = data.ForeColor;
            ImageAlignment = data.ImageAlignment;
            _textImageRelation = data.TextImageRelation;
            SynchronizeProperties();
        }

        /// <summary>Refreshes what the item shows from its Data.</summary>
        internal void Synchronize()
        {
            if (Data == null) return;
            Text = Data.Text;
            if (!Data.ForeColor.IsEmpty) ForeColor = Data.ForeColor;
            SynchronizeProperties();
            Invalidate();
        }

        /// <summary>Where a subclass shows its Data; runs on binding and on SynchronizeVisualItems.</summary>
        protected virtual void SynchronizeProperties() { }

        /// <summary>The height this item wants in list view, given the list's item height.</summary>
        public virtual int MeasureHeight(int defaultHeight) => defaultHeight;

        private void Hook(Control c)
        {
            c.MouseDown += (s, e) => OnItemMouseDown((Control)s, e);
            c.MouseMove += (s, e) => OnItemMouseMove((Control)s, e);
            c.MouseUp += (s, e) => OnItemMouseUp((Control)s, e);
            c.MouseDoubleClick += (s, e) => Owner?.RaiseItemDoubleClick(this, Owner.PointToClient(((Control)s).PointToScreen(e.Location)), e);
            c.MouseHover += (s, e) => Owner?.ShowScreenTip(this);
            c.ControlAdded += (s, e) => Hook(e.Control);
            foreach (Control child in c.Controls) Hook(child);
        }

        private void OnItemMouseDown(Control source, MouseEventArgs e)
        {
            _downAt = source.PointToScreen(e.Location);
            _pressed = e.Button == MouseButtons.Left;
            Owner?.RaiseItemMouseDown(this, Owner.PointToClient(_downAt), e);
        }

        private void OnItemMouseMove(Control source, MouseEventArgs e)
        {
            if (Owner == null) return;
            var screen = source.PointToScreen(e.Location);
            if (Owner.Dragging) { Owner.DragMove(screen); return; }
            var drag = SystemInformation.DragSize;
            if (_pressed && Owner.AllowDragDrop && (Math.Abs(screen.X - _downAt.X) > drag.Width || Math.Abs(screen.Y - _downAt.Y) > drag.Height))
            {
                _pressed = false;
                Owner.BeginDrag(this, source);
            }
        }

        private void OnItemMouseUp(Control source, MouseEventArgs e)
        {
            _pressed = false;
            if (Owner != null && Owner.Dragging) Owner.EndDrag(source.PointToScreen(e.Location));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            var r = new Rectangle(Padding.Left + 2, Padding.Top + 2, Width - Padding.Horizontal - 4, Height - Padding.Vertical - 4);
            if (IsSelected)
                using (var b = new SolidBrush(Color.FromArgb(60, SystemColors.Highlight))) g.FillRectangle(b, ClientRectangle);
            if (Controls.Count > 0) return;
            var img = Data?.Image;
            var textRect = r;
            if (img != null)
            {
                var ir = RadLabel.AlignIn(r, img.Size, ImageAlignment);
                if (_textImageRelation == TextImageRelation.ImageAboveText || this is IconListViewVisualItem)
                {
                    ir.Y = r.Y;
                    textRect = new Rectangle(r.X, ir.Bottom + 2, r.Width, Math.Max(0, r.Bottom - ir.Bottom - 2));
                }
                else
                {
                    ir.X = r.X;
                    textRect = new Rectangle(ir.Right + 4, r.Y, Math.Max(0, r.Right - ir.Right - 4), r.Height);
                }
                g.DrawImage(img, ir);
            }
            var align = this is IconListViewVisualItem ? ContentAlignment.TopCenter : ContentAlignment.MiddleLeft;
            if (Primitives.TextPrimitiveHtmlImpl.IsHtml(Text))
                HtmlText.Draw(g, HtmlText.Parse(Text), Font, ForeColor, textRect, align);
            else
            {
                var flags = TextFormatFlags.EndEllipsis | (TextWrap || this is IconListViewVisualItem ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine)
                    | (align is ContentAlignment.TopCenter or ContentAlignment.MiddleCenter or ContentAlignment.BottomCenter ? TextFormatFlags.HorizontalCenter : 0)
                    | (align is ContentAlignment.MiddleLeft or ContentAlignment.MiddleCenter or ContentAlignment.MiddleRight ? TextFormatFlags.VerticalCenter : 0);
                TextRenderer.DrawText(g, Text, Font, textRect, Enabled ? ForeColor : SystemColors.GrayText, flags);
            }
        }
    }

    public class SimpleListViewVisualItem : BaseListViewVisualItem { }
    public class IconListViewVisualItem : BaseListViewVisualItem { }
    public class BaseListViewGroupVisualItem : BaseListViewVisualItem { }

    // ---- elements ----

    /// <summary>The part of the list that holds the visual items.</summary>
    public class BaseListViewElement : LightVisualElement
    {
        internal RadListView Owner;

        /// <summary>The visual item that shows a data item, or null when it has none.</summary>
        public BaseListViewVisualItem GetElement(ListViewDataItem item) => item == null ? null : Owner?.VisualFor(item);
    }

    public class SimpleListViewElement : BaseListViewElement { }
    public class IconListViewElement : SimpleListViewElement { }
    public class DetailListViewElement : BaseListViewElement { }

    public class ListViewDragDropService
    {
        public event EventHandler<PreviewDragStartEventArgs> PreviewDragStart;
        public event EventHandler<RadDragOverEventArgs> PreviewDragOver;
        public event EventHandler<RadDropEventArgs> PreviewDragDrop;

        internal bool OnStart(PreviewDragStartEventArgs e) { PreviewDragStart?.Invoke(this, e); return !e.Cancel; }
        internal void OnOver(RadDragOverEventArgs e) => PreviewDragOver?.Invoke(this, e);
        internal void OnDrop(RadDropEventArgs e) => PreviewDragDrop?.Invoke(this, e);
    }

    public class RadListViewElement : LightVisualElement
    {
        private readonly RadListView _owner;
        internal RadListViewElement(RadListView owner) { _owner = owner; }

        public ListViewDragDropService DragDropService { get; } = new ListViewDragDropService();
        public BaseListViewElement ViewElement => _owner.CurrentViewElement;

        /// <summary>Re-binds every visual item to its data item and formats it again.</summary>
        public void SynchronizeVisualItems() => _owner.SynchronizeVisualItems();
    }

    public class DetailListViewCellElement : LightVisualElement
    {
        internal DetailListViewCellElement() { }
    }

    public class DetailListViewHeaderCellElement : DetailListViewCellElement { internal DetailListViewHeaderCellElement() { } }
    public class DetailListViewDataCellElement : DetailListViewCellElement { internal DetailListViewDataCellElement() { } }

    // ---- event args ----

    public class ListViewItemEventArgs : EventArgs
    {
        internal ListViewItemEventArgs(ListViewDataItem item) { Item = item; }
        public ListViewDataItem Item { get; }
    }

    public class ListViewItemMouseEventArgs : ListViewItemEventArgs
    {
        internal ListViewItemMouseEventArgs(ListViewDataItem item, MouseEventArgs original) : base(item) { OriginalEventArgs = original; }
        public MouseEventArgs OriginalEventArgs { get; }
    }

    public class ListViewVisualItemEventArgs : EventArgs
    {
        internal ListViewVisualItemEventArgs(BaseListViewVisualItem visualItem) { VisualItem = visualItem; }
        public BaseListViewVisualItem VisualItem { get; }
    }

    public class ListViewVisualItemCreatingEventArgs : EventArgs
    {
        internal ListViewVisualItemCreatingEventArgs(BaseListViewVisualItem visualItem) { VisualItem = visualItem; }
        public BaseListViewVisualItem VisualItem { get; set; }
    }

    public class ListViewColumnCreatingEventArgs : EventArgs
    {
        internal ListViewColumnCreatingEventArgs(ListViewDetailColumn column) { Column = column; }
        public ListViewDetailColumn Column { get; }
    }

    public class ListViewCellFormattingEventArgs : EventArgs
    {
        internal ListViewCellFormattingEventArgs(DetailListViewCellElement cellElement) { CellElement = cellElement; }
        public DetailListViewCellElement CellElement { get; }
    }

    public delegate void ListViewItemEventHandler(object sender, ListViewItemEventArgs e);
    public delegate void ListViewItemMouseEventHandler(object sender, ListViewItemMouseEventArgs e);
    public delegate void ListViewVisualItemEventHandler(object sender, ListViewVisualItemEventArgs e);
    public delegate void ListViewVisualItemCreatingEventHandler(object sender, ListViewVisualItemCreatingEventArgs e);
    public delegate void ListViewColumnCreatingEventHandler(object sender, ListViewColumnCreatingEventArgs e);
    public delegate void ListViewCellFormattingEventHandler(object sender, ListViewCellFormattingEventArgs e);

    // ---- the control ----

    public class RadListView : RadControl
    {
        private readonly Panel _panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = SystemColors.Window };
        private readonly ListView _details = new ListView { Dock = DockStyle.Fill, View = View.Details, HideSelection = false, Visible = false };
        private readonly Dictionary<ListViewDataItem, BaseListViewVisualItem> _visuals = new Dictionary<ListViewDataItem, BaseListViewVisualItem>();
        private readonly SimpleListViewElement _simpleView = new SimpleListViewElement();
        private readonly IconListViewElement _iconView = new IconListViewElement();
        private readonly DetailListViewElement _detailView = new DetailListViewElement();
        private readonly ToolTip _tip = new ToolTip();
        internal readonly List<ListViewDataItem> SelectedItemsList = new List<ListViewDataItem>();
        private ListViewType _viewType = ListViewType.ListView;
        private object _dataSource;
        private IBindingList _bindingList;
        private Size _itemSize = new Size(200, 20);
        private int _itemSpacing;
        private bool _syncingDetails;
        private BaseListViewVisualItem _dragItem;
        private Control _dragCapture;
        private bool _canDrop;

        public RadListView()
        {
            Items = new ListViewDataItemCollection(this);
            Columns = new ListViewColumnCollection(this);
            ListViewElement = new RadListViewElement(this);
            RootElement.Children.Add(ListViewElement);
            foreach (var v in new BaseListViewElement[] { _simpleView, _iconView, _detailView }) v.Owner = this;
            Controls.Add(_panel);
            Controls.Add(_details);
            _panel.Resize += (s, e) => LayoutVisuals();
            _panel.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) ClearSelection(); OnMouseDown(e); };
            _details.SelectedIndexChanged += (s, e) => DetailsSelectionChanged();
            _details.MouseDown += (s, e) => DetailsMouse(e, false);
            _details.MouseDoubleClick += (s, e) => DetailsMouse(e, true);
            _details.ColumnWidthChanged += (s, e) => { if (!_syncingDetails && e.ColumnIndex < _details.Columns.Count && _details.Columns[e.ColumnIndex].Tag is ListViewDetailColumn c) c.Width = _details.Columns[e.ColumnIndex].Width; };
            ElementTree.HitTest = p => VisualAt(PointToScreen(p));
            BackColor = SystemColors.Window;
        }

        public ListViewDataItemCollection Items { get; }
        public ListViewColumnCollection Columns { get; }
        public RadListViewElement ListViewElement { get; }
        internal BaseListViewElement CurrentViewElement => _viewType switch { ListViewType.IconsView => _iconView, ListViewType.DetailsView => _detailView, _ => _simpleView };

        /// <summary>
        /// AllowEdit and AllowRemove are only stored here, so no editor opens and the Delete key
        /// removes nothing. In Telerik's list view, these settings let the user edit an item and
        /// delete the selected items.
        /// </summary>
        public bool AllowEdit { get; set; } = true;
        public bool AllowRemove { get; set; } = true;
        public bool AllowArbitraryItemHeight { get; set; }
        public bool AllowDragDrop { get; set; }
        public bool MultiSelect { get; set; }
        public int GroupIndent { get; set; }
        public bool ShowGridLines { get => _details.GridLines; set => _details.GridLines = value; }
        public bool FullRowSelect { get => _details.FullRowSelect; set => _details.FullRowSelect = value; }
        public Size ItemSize { get => _itemSize; set { _itemSize = value; LayoutVisuals(); } }
        public int ItemSpacing { get => _itemSpacing; set { _itemSpacing = value; LayoutVisuals(); } }

        public ListViewType ViewType
        {
            get => _viewType;
            set
            {
                if (_viewType == value) return;
                _viewType = value;
                ClearVisuals();
                RebuildVisuals();
            }
        }

        /// <summary>An IList, IListSource or IBindingList; a binding list's changes rebind the items.</summary>
        public object DataSource
        {
            get => _dataSource;
            set
            {
                if (_bindingList != null) _bindingList.ListChanged -= BindingListChanged;
                _dataSource = value;
                _bindingList = value as IBindingList;
                if (_bindingList != null) _bindingList.ListChanged += BindingListChanged;
                Bind();
            }
        }

        /// <summary>
        /// SelectedItem can only be read here, unlike Telerik's, which can be set to select an
        /// item. Here it gives the last entry of SelectedItemsList, that is, the item selected most
        /// recently.
        /// </summary>
        public ListViewDataItem SelectedItem => SelectedItemsList.Count > 0 ? SelectedItemsList[SelectedItemsList.Count - 1] : null;

        public ReadOnlyCollection<ListViewDataItem> SelectedItems => SelectedItemsList.AsReadOnly();

        public event ListViewColumnCreatingEventHandler ColumnCreating;
        public event ListViewCellFormattingEventHandler CellFormatting;
        public event ListViewVisualItemCreatingEventHandler VisualItemCreating;
        public event ListViewVisualItemEventHandler VisualItemFormatting;
        public event EventHandler BindingCompleted;
        public event ListViewItemEventHandler ItemDataBound;
        public event ListViewItemMouseEventHandler ItemMouseDown;
        public event ListViewItemMouseEventHandler ItemMouseDoubleClick;

        public void Select(ListViewDataItem[] items)
        {
            ClearSelection();
            foreach (var i in items ?? new ListViewDataItem[0]) SetSelected(i, true);
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            _panel.ContextMenuStrip = ContextMenuStrip;
            _details.ContextMenuStrip = ContextMenuStrip;
        }

        // ---- binding ----

        private void BindingListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && e.NewIndex >= 0 && e.NewIndex < Items.Count)
            {
                var item = Items[e.NewIndex];
                if (_visuals.TryGetValue(item, out var v)) { v.Synchronize(); Format(v); }
                else if (_viewType == ListViewType.DetailsView) RebuildVisuals();
                return;
            }
            Bind();
        }

        private void Bind()
        {
            var selected = SelectedItemsList.Select(i => i.DataBoundItem).Where(o => o != null).ToList();
            SelectedItemsList.Clear();
            Items.Silent = true;
            try
            {
                Items.Clear();
                if (_dataSource == null) { Columns.Clear(); return; }
                var list = _dataSource is IListSource ls ? ls.GetList() : _dataSource as System.Collections.IEnumerable;
                Columns.Clear();
                foreach (PropertyDescriptor p in ListBindingHelper.GetListItemProperties(_dataSource))
                {
                    var args = new ListViewColumnCreatingEventArgs(new ListViewDetailColumn(p.Name, p.DisplayName));
                    ColumnCreating?.Invoke(this, args);
                    if (args.Column != null) Columns.Add(args.Column);
                }
                if (list != null)
                    foreach (var o in list)
                    {
                        var item = new ListViewDataItem { DataBoundItem = o };
                        Items.Add(item);
                        ItemDataBound?.Invoke(this, new ListViewItemEventArgs(item));
                    }
            }
            finally
            {
                Items.Silent = false;
                foreach (var item in Items.Where(i => selected.Contains(i.DataBoundItem))) SelectedItemsList.Add(item);
                RebuildVisuals();
            }
            BindingCompleted?.Invoke(this, EventArgs.Empty);
        }

        internal void ItemsChanged() => RebuildVisuals();
        internal void ColumnChanged() { if (_viewType == ListViewType.DetailsView && !_syncingDetails) RebuildVisuals(); }

        internal void ItemChanged(ListViewDataItem item)
        {
            if (_visuals.TryGetValue(item, out var v)) { v.Synchronize(); Format(v); }
        }

        // ---- visual items ----

        internal BaseListViewVisualItem VisualFor(ListViewDataItem item) => _visuals.TryGetValue(item, out var v) ? v : null;

        private void RebuildVisuals()
        {
            bool details = _viewType == ListViewType.DetailsView;
            _details.Visible = details;
            _panel.Visible = !details;
            if (details) { FillDetails(); ClearVisuals(); return; }

            var wanted = new HashSet<ListViewDataItem>(Items);
            foreach (var gone in _visuals.Keys.Where(k => !wanted.Contains(k)).ToList())
            {
                _panel.Controls.Remove(_visuals[gone]);
                _visuals[gone].Dispose();
                _visuals.Remove(gone);
            }
            _panel.SuspendLayout();
            foreach (var item in Items)
            {
                if (_visuals.ContainsKey(item)) continue;
                BaseListViewVisualItem visual = _viewType == ListViewType.IconsView ? new IconListViewVisualItem() : new SimpleListViewVisualItem();
                var args = new ListViewVisualItemCreatingEventArgs(visual);
                VisualItemCreating?.Invoke(this, args);
                if (args.VisualItem != visual) visual.Dispose();
                visual = args.VisualItem ?? new SimpleListViewVisualItem();
                visual.Font = Font;
                visual.Attach(item, this);
                _visuals[item] = visual;
                _panel.Controls.Add(visual);
                Format(visual);
            }
            _panel.ResumeLayout(false);
            LayoutVisuals();
        }

        private void ClearVisuals()
        {
            foreach (var v in _visuals.Values) { _panel.Controls.Remove(v); v.Dispose(); }
            _visuals.Clear();
        }

        private void Format(BaseListViewVisualItem v) => VisualItemFormatting?.Invoke(this, new ListViewVisualItemEventArgs(v));

        internal void SynchronizeVisualItems()
        {
            if (_viewType == ListViewType.DetailsView) { FillDetails(); return; }
            RebuildVisuals();
            foreach (var v in _visuals.Values) { v.Synchronize(); Format(v); }
            LayoutVisuals();
        }

        private void LayoutVisuals()
        {
            if (_viewType == ListViewType.DetailsView) return;
            var ordered = Items.Where(i => _visuals.ContainsKey(i)).Select(i => _visuals[i]).ToList();
            var scroll = _panel.AutoScrollPosition;
            int width = _panel.ClientSize.Width;
            int x = 0, y = 0, rowHeight = 0;
            foreach (var v in ordered)
            {
                if (_viewType == ListViewType.IconsView)
                {
                    if (x > 0 && x + _itemSize.Width > width) { x = 0; y += rowHeight + _itemSpacing; rowHeight = 0; }
                    v.Bounds = new Rectangle(x + scroll.X, y + scroll.Y, _itemSize.Width, _itemSize.Height);
                    x += _itemSize.Width + _itemSpacing;
                    rowHeight = Math.Max(rowHeight, _itemSize.Height);
                }
                else
                {
                    int h = AllowArbitraryItemHeight ? v.MeasureHeight(_itemSize.Height) : _itemSize.Height;
                    v.Bounds = new Rectangle(scroll.X, y + scroll.Y, Math.Max(20, width), Math.Max(1, h));
                    y += h + _itemSpacing;
                }
            }
        }

        // ---- selection ----

        internal void SetSelected(ListViewDataItem item, bool selected)
        {
            if (item == null) return;
            bool has = SelectedItemsList.Contains(item);
            if (selected && !has) SelectedItemsList.Add(item);
            else if (!selected && has) SelectedItemsList.Remove(item);
            else return;
            VisualFor(item)?.Invalidate();
            if (_viewType == ListViewType.DetailsView && !_syncingDetails)
                foreach (ListViewItem li in _details.Items) if (li.Tag == item) li.Selected = selected;
        }

        private void ClearSelection()
        {
            foreach (var i in SelectedItemsList.ToList()) SetSelected(i, false);
        }

        internal void RaiseItemMouseDown(BaseListViewVisualItem v, Point listPoint, MouseEventArgs e)
        {
            var item = v.Data;
            if (item != null)
            {
                // Only Ctrl+click toggles an item into or out of a multiple selection here.
                // Telerik's list view also selects a range with Shift+click.
                bool toggle = MultiSelect && (ModifierKeys & Keys.Control) != 0;
                if (toggle) SetSelected(item, !item.Selected);
                else if (!(e.Button == MouseButtons.Right && item.Selected)) { ClearSelectionExcept(item); SetSelected(item, true); }
            }
            var args = new MouseEventArgs(e.Button, e.Clicks, listPoint.X, listPoint.Y, e.Delta);
            ItemMouseDown?.Invoke(this, new ListViewItemMouseEventArgs(item, args));
            OnMouseDown(args);
        }

        private void ClearSelectionExcept(ListViewDataItem keep)
        {
            foreach (var i in SelectedItemsList.Where(i => i != keep).ToList()) SetSelected(i, false);
        }

        internal void RaiseItemDoubleClick(BaseListViewVisualItem v, Point listPoint, MouseEventArgs e)
        {
            var args = new MouseEventArgs(e.Button, e.Clicks, listPoint.X, listPoint.Y, e.Delta);
            ItemMouseDoubleClick?.Invoke(this, new ListViewItemMouseEventArgs(v.Data, args));
            OnMouseDoubleClick(args);
        }

        internal void ShowScreenTip(BaseListViewVisualItem v)
        {
            string text = v.ScreenTip switch
            {
                RadOffice2007ScreenTipElement st => st.PlainText,
                RadItem i => HtmlText.ToPlain(i.Text),
                _ => null,
            };
            if (string.IsNullOrEmpty(text)) return;
            var p = v.PointToClient(Cursor.Position);
            _tip.Show(text, v, p.X + 12, p.Y + 16, 8000);
        }

        // ---- drag and drop ----

        internal bool Dragging => _dragItem != null;

        private object VisualAt(Point screen)
        {
            var p = _panel.PointToClient(screen);
            if (!_panel.ClientRectangle.Contains(p)) return null;
            foreach (var v in _visuals.Values)
                if (v.Visible && v.Bounds.Contains(p)) return v;
            return CurrentViewElement;
        }

        internal void BeginDrag(BaseListViewVisualItem item, Control capture)
        {
            if (!ListViewElement.DragDropService.OnStart(new PreviewDragStartEventArgs(item))) return;
            _dragItem = item;
            _dragCapture = capture;
            capture.Capture = true;
        }

        internal void DragMove(Point screen)
        {
            var target = VisualAt(screen);
            var e = new RadDragOverEventArgs(_dragItem, target) { CanDrop = target is BaseListViewVisualItem v && v != _dragItem };
            ListViewElement.DragDropService.OnOver(e);
            _canDrop = e.CanDrop && target != null;
            if (_dragCapture != null) _dragCapture.Cursor = _canDrop ? Cursors.Hand : Cursors.No;
        }

        internal void EndDrag(Point screen)
        {
            var item = _dragItem;
            _dragItem = null;
            if (_dragCapture != null) { _dragCapture.Capture = false; _dragCapture.Cursor = Cursors.Default; _dragCapture = null; }
            var target = VisualAt(screen);
            if (_canDrop && target != null && target != item)
                ListViewElement.DragDropService.OnDrop(new RadDropEventArgs(target));
        }

        // ---- details view ----

        private void FillDetails()
        {
            _syncingDetails = true;
            try
            {
                _details.BeginUpdate();
                _details.Items.Clear();
                _details.Columns.Clear();
                _details.MultiSelect = MultiSelect;
                var columns = Columns.Where(c => c.Visible).ToList();
                if (columns.Count == 0) columns.Add(new ListViewDetailColumn("Text", "Text"));
                foreach (var c in columns)
                {
                    var header = new DetailListViewHeaderCellElement();
                    CellFormatting?.Invoke(this, new ListViewCellFormattingEventArgs(header));
                    var ch = _details.Columns.Add(c.HeaderText, c.Width, HorizontalOf(header.TextAlignment));
                    ch.Tag = c;
                }
                foreach (var item in Items)
                {
                    ListViewItem li = null;
                    foreach (var c in columns)
                    {
                        var cell = new DetailListViewDataCellElement();
                        cell.Text = c.Name == "Text" && Columns.Count == 0 ? item.Text : Convert.ToString(item[c.Name]);
                        CellFormatting?.Invoke(this, new ListViewCellFormattingEventArgs(cell));
                        string text = HtmlText.ToPlain(cell.Text);
                        if (li == null) { li = new ListViewItem(text) { Tag = item, UseItemStyleForSubItems = false }; }
                        else li.SubItems.Add(text);
                        var sub = li.SubItems[li.SubItems.Count - 1];
                        var fore = !cell.ForeColor.IsEmpty ? cell.ForeColor : item.ForeColor;
                        if (!fore.IsEmpty) sub.ForeColor = fore;
                        if (!cell.BackColor.IsEmpty) sub.BackColor = cell.BackColor;
                        if (cell.Font != null) sub.Font = cell.Font;
                    }
                    li.Selected = item.Selected;
                    _details.Items.Add(li);
                }
            }
            finally
            {
                _details.EndUpdate();
                _syncingDetails = false;
            }
        }

        private static HorizontalAlignment HorizontalOf(ContentAlignment a)
            => a is ContentAlignment.TopCenter or ContentAlignment.MiddleCenter or ContentAlignment.BottomCenter ? HorizontalAlignment.Center
             : a is ContentAlignment.TopRight or ContentAlignment.MiddleRight or ContentAlignment.BottomRight ? HorizontalAlignment.Right
             : HorizontalAlignment.Left;

        private void DetailsSelectionChanged()
        {
            if (_syncingDetails) return;
            _syncingDetails = true;
            try
            {
                SelectedItemsList.Clear();
                foreach (ListViewItem li in _details.SelectedItems)
                    if (li.Tag is ListViewDataItem d) SelectedItemsList.Add(d);
            }
            finally { _syncingDetails = false; }
        }

        private void DetailsMouse(MouseEventArgs e, bool doubleClick)
        {
            var item = _details.GetItemAt(e.X, e.Y)?.Tag as ListViewDataItem;
            var p = PointToClient(_details.PointToScreen(e.Location));
            var args = new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
            if (doubleClick)
            {
                if (item != null) ItemMouseDoubleClick?.Invoke(this, new ListViewItemMouseEventArgs(item, args));
                OnMouseDoubleClick(args);
            }
            else
            {
                if (item != null) ItemMouseDown?.Invoke(this, new ListViewItemMouseEventArgs(item, args));
                OnMouseDown(args);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_bindingList != null) _bindingList.ListChanged -= BindingListChanged;
                _tip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
