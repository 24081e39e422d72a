// Stand-in for Telerik UI for WinForms (not served by any registry): the page view, a TabControl
// whose tabs are drawn with the colours set on the pages' items.
using System.ComponentModel;

namespace Telerik.WinControls.UI
{
    [Flags]
    public enum StripViewButtons { None = 0, LeftScroll = 1, RightScroll = 2 }

    public class RadPageViewElement : UIItemBase
    {
        /// <summary>
        /// This value is only stored here and no close buttons are drawn on the tabs, while in
        /// Telerik setting it to true shows a close button on each tab.
        /// </summary>
        public bool ShowItemCloseButton { get => Get("ShowItemCloseButton", false); set => Set("ShowItemCloseButton", value); }
    }

    public class StripViewItemLayout : UIItemBase { }
    public class StripViewButtonsPanel : UIItemBase { }
    public class StripViewItemContainer : UIItemBase { }
    public class RadPageViewStripButtonElement : UIItemBase { }

    /// <summary>Children: the item container (item layout, buttons panel with two scroll buttons).</summary>
    public class RadPageViewStripElement : RadPageViewElement
    {
        protected override void CreateChildElements()
        {
            var container = new StripViewItemContainer();
            var buttons = new StripViewButtonsPanel();
            buttons.Children.Add(new RadPageViewStripButtonElement());
            buttons.Children.Add(new RadPageViewStripButtonElement());
            container.Children.Add(new StripViewItemLayout());
            container.Children.Add(buttons);
            Children.Add(container);
        }

        /// <summary>
        /// This value is only stored here, and the TabControl shows its own scroll arrows, whereas
        /// in Telerik this setting picks which strip buttons appear.
        /// </summary>
        public StripViewButtons StripButtons { get => Get("StripButtons", StripViewButtons.None); set => Set("StripButtons", value); }
    }

    /// <summary>The tab of a page.</summary>
    public class RadPageViewItem : LightVisualElement
    {
        private readonly RadPageViewPage _page;
        internal RadPageViewItem(RadPageViewPage page) { _page = page; }
        protected override void OnPropertyChanged(string name) => _page.Parent?.Invalidate();
    }

    public class RadPageViewPage : TabPage
    {
        public RadPageViewPage() { Item = new RadPageViewItem(this); UseVisualStyleBackColor = false; }

        public RadPageViewItem Item { get; }
    }

    /// <summary>The pages of a page view (added like any TabPage, through Controls).</summary>
    public class RadPageViewPageCollection : IEnumerable<RadPageViewPage>
    {
        private readonly RadPageView _owner;
        internal RadPageViewPageCollection(RadPageView owner) { _owner = owner; }

        /// <summary>
        /// This collection only enumerates the TabPages that are RadPageViewPage, whereas Telerik's
        /// collection also adds, removes, counts and indexes pages.
        /// </summary>
        public IEnumerator<RadPageViewPage> GetEnumerator() => _owner.TabPages.OfType<RadPageViewPage>().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RadPageView : TabControl, ISupportInitialize, IElementHost
    {
        private Color _pageBackColor = Color.Empty;
        private int _raisedIndex = -1;

        public RadPageView()
        {
            RootElement = new RootRadElement { Host = this };
            ViewElement = new RadPageViewStripElement();
            RootElement.Children.Add(ViewElement);
            Pages = new RadPageViewPageCollection(this);
            DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        public RootRadElement RootElement { get; }
        public RadPageViewElement ViewElement { get; }
        public RadPageViewPageCollection Pages { get; }

        public RadPageViewPage SelectedPage
        {
            get => SelectedTab as RadPageViewPage;
            set
            {
                if (value == null) return;
                SelectedTab = value;
                if (SelectedIndex != _raisedIndex) OnSelectedIndexChanged(EventArgs.Empty);
            }
        }

        /// <summary>The background of every page.</summary>
        public Color PageBackColor
        {
            get => _pageBackColor;
            set
            {
                _pageBackColor = value;
                foreach (TabPage p in TabPages) p.BackColor = value;
            }
        }

        public event EventHandler SelectedPageChanged;

        public void BeginInit() { }
        public void EndInit() { }

        void IElementHost.ElementChanged(RadElement element, string property) => Invalidate();

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (!_pageBackColor.IsEmpty) e.Control.BackColor = _pageBackColor;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            _raisedIndex = SelectedIndex;
            base.OnSelectedIndexChanged(e);
            SelectedPageChanged?.Invoke(this, e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0 || e.Index >= TabPages.Count) return;
            var page = TabPages[e.Index];
            var item = (page as RadPageViewPage)?.Item;
            var back = item != null && !item.BackColor.IsEmpty ? item.BackColor
                : !ViewElement.BackColor.IsEmpty ? ViewElement.BackColor : SystemColors.Control;
            using (var b = new SolidBrush(back)) e.Graphics.FillRectangle(b, e.Bounds);
            var fore = item != null && !item.ForeColor.IsEmpty ? item.ForeColor : ForeColor;
            var font = e.Index == SelectedIndex ? new Font(Font, FontStyle.Bold) : Font;
            TextRenderer.DrawText(e.Graphics, page.Text, font, e.Bounds, fore, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            if (font != Font) font.Dispose();
        }
    }
}
