// Stand-in for Telerik UI for WinForms (not served by any registry): text boxes (a control holding a
// TextBox, with a grey null text, a clear button and buttons on the right) and the drop-down list.
using System.ComponentModel;

namespace Telerik.WinControls.UI
{
    /// <summary>The common part of RadTextBox, RadTextBoxControl and RadButtonTextBox.</summary>
    public class RadTextBoxBase : RadControl
    {
        private readonly TextBox _box = new TextBox { BorderStyle = BorderStyle.None, Dock = DockStyle.Fill };
        private readonly Label _nullLabel = new Label { ForeColor = SystemColors.GrayText, AutoSize = false, Location = new Point(1, 0) };
        private readonly Button _clear = new Button { Text = "×", Dock = DockStyle.Right, Width = 20, Visible = false, TabStop = false, FlatStyle = FlatStyle.Flat };
        private readonly Dictionary<RadButtonElement, Button> _rightButtons = new Dictionary<RadButtonElement, Button>();
        private bool _showClear;

        public RadTextBoxBase()
        {
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
            BackColor = SystemColors.Window;
            Padding = new Padding(2);
            _clear.FlatAppearance.BorderSize = 0;
            _clear.Click += (s, e) => { _box.Clear(); _box.Focus(); };
            Controls.Add(_box);
            Controls.Add(_clear);
            _box.Controls.Add(_nullLabel);
            _nullLabel.Click += (s, e) => _box.Focus();
            _box.TextChanged += (s, e) => { UpdateDecorations(); OnTextChanged(e); };
            _box.GotFocus += (s, e) => { UpdateDecorations(); Invalidate(); };
            _box.LostFocus += (s, e) => { UpdateDecorations(); Invalidate(); };
            _box.Validating += (s, e) => OnValidating(e);
            _box.Validated += (s, e) => OnValidated(e);
            _box.KeyDown += (s, e) => OnKeyDown(e);
            _box.KeyPress += (s, e) => OnKeyPress(e);
            _box.KeyUp += (s, e) => OnKeyUp(e);
            _box.Click += (s, e) => OnClick(e);
            _box.SizeChanged += (s, e) => _nullLabel.Size = _box.ClientSize;
            TextBoxElement = new RadTextBoxElement(_box);
            RootElement.Children.Add(TextBoxElement);
            RightButtonItems.Changed += (s, e) => RebuildRightButtons();
        }

        public RadTextBoxElement TextBoxElement { get; }
        public RadItemCollection RightButtonItems { get; } = new RadItemCollection();

        [Browsable(true)]
        public override string Text { get => _box.Text; set => _box.Text = value ?? ""; }

        public string NullText { get => _nullLabel.Text; set { _nullLabel.Text = value; UpdateDecorations(); } }
        public bool ShowClearButton { get => _showClear; set { _showClear = value; UpdateDecorations(); } }
        public bool UseSystemPasswordChar { get => _box.UseSystemPasswordChar; set => _box.UseSystemPasswordChar = value; }
        public char PasswordChar { get => _box.PasswordChar; set => _box.PasswordChar = value; }
        public bool Multiline { get => _box.Multiline; set => _box.Multiline = value; }
        public bool AcceptsReturn { get => _box.AcceptsReturn; set => _box.AcceptsReturn = value; }
        public bool ReadOnly { get => _box.ReadOnly; set => _box.ReadOnly = value; }
        public override bool Focused => _box.Focused;

        public new bool Focus() => _box.Focus();

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            _box.BackColor = BackColor;
            _nullLabel.BackColor = BackColor;
        }

        private void UpdateDecorations()
        {
            bool empty = _box.TextLength == 0;
            _nullLabel.Visible = empty && !_box.Focused && !string.IsNullOrEmpty(_nullLabel.Text);
            _clear.Visible = _showClear && !empty && Enabled && !_box.ReadOnly;
        }

        private void RebuildRightButtons()
        {
            foreach (var b in _rightButtons.Values) { Controls.Remove(b); b.Dispose(); }
            _rightButtons.Clear();
            foreach (var el in RightButtonItems.OfType<RadButtonElement>())
            {
                var b = new Button { Dock = DockStyle.Right, Width = Math.Max(20, Height - 4), TabStop = false };
                ButtonMapping.Init(b);
                b.FlatAppearance.BorderSize = 0;
                b.MouseDown += (s, e) => el.RaiseMouseDown(e);
                b.MouseUp += (s, e) => el.RaiseMouseUp(e);
                b.Click += (s, e) => el.RaiseClick(e);
                el.Host = this;
                _rightButtons[el] = b;
                foreach (var p in new[] { "Text", "Image", "ToolTipText", "BackColor", "ForeColor" }) ButtonMapping.Apply(b, el, el, p);
                Controls.Add(b);
                b.BringToFront();
            }
            _box.BringToFront();
        }

        internal override void OnElementChanged(RadElement element, string property)
        {
            foreach (var kv in _rightButtons)
                if (element == kv.Key || element.Parent == kv.Key || element.Parent?.Parent == kv.Key)
                {
                    ButtonMapping.Apply(kv.Value, kv.Key, element, property);
                    return;
                }
            base.OnElementChanged(element, property);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var color = _box.Focused ? SystemColors.Highlight : Color.FromArgb(171, 171, 171);
            using var pen = new Pen(color);
            e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }

        protected override Size DefaultSize => new Size(125, 20);
    }

    public class RadTextBox : RadTextBoxBase
    {
    }

    public class RadTextBoxControl : RadTextBoxBase
    {
    }

    public class RadButtonTextBox : RadTextBoxBase
    {
    }

    public enum RadDropDownStyle { DropDown, DropDownList }

    public class RadListDataItem
    {
        internal RadListDataItem(object dataBoundItem, object value)
        {
            DataBoundItem = dataBoundItem;
            Value = value;
        }

        public object DataBoundItem { get; }
        public object Value { get; }
    }

    /// <summary>A ComboBox whose selected entry is seen as a RadListDataItem.</summary>
    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        public RadDropDownList() { base.DropDownStyle = ComboBoxStyle.DropDown; }

        public new RadDropDownStyle DropDownStyle
        {
            get => base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown;
            set => base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
        }

        /// <summary>
        /// Each read wraps the combo box's selected object in a new RadListDataItem, so two reads
        /// never give the same instance. In Telerik, SelectedItem is one of the items held in the
        /// list's Items collection.
        /// </summary>
        public new RadListDataItem SelectedItem
        {
            get
            {
                var item = base.SelectedItem;
                if (item == null) return null;
                object value = string.IsNullOrEmpty(ValueMember) ? item : SelectedValue;
                return new RadListDataItem(item, value);
            }
        }

        public new event Data.PositionChangedEventHandler SelectedIndexChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedIndexChanged?.Invoke(this, new Data.PositionChangedEventArgs());
        }

        /// <summary>
        /// BeginInit and EndInit do nothing here.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace Telerik.WinControls.UI.Data
{
    public class PositionChangedEventArgs : EventArgs
    {
        internal PositionChangedEventArgs() { }
    }

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}
