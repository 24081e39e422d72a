// Stand-in for Telerik UI for WinForms (not served by any registry): menu items and the context
// menu, each RadMenuItem backed by a ToolStripMenuItem of a ContextMenuStrip.
using System.ComponentModel;

namespace Telerik.WinControls.UI
{
    internal static class MenuItems
    {
        /// <summary>Rebuilds a strip collection from RadItems.</summary>
        public static void Fill(ToolStripItemCollection target, RadItemOwnerCollection items)
        {
            target.Clear();
            foreach (var item in items)
            {
                switch (item)
                {
                    case RadMenuItem m: target.Add(m.Strip); break;
                    case RadMenuSeparatorItem s: target.Add(s.Strip); break;
                    case null: break;
                    // Any other item becomes a plain text entry that relays only Click, whereas
                    // Telerik menus host other item types, such as combo or header items, with
                    // their own look and behaviour.
                    default:
                        var other = new ToolStripMenuItem(item.Text);
                        other.Click += (o, e) => item.RaiseClick(e);
                        target.Add(other);
                        break;
                }
            }
        }
    }

    public class RadMenuItem : LightVisualElement
    {
        internal readonly ToolStripMenuItem Strip = new ToolStripMenuItem();
        private RadSvgImage _svg;

        public RadMenuItem()
        {
            Strip.Click += (s, e) => RaiseClick(e);
            Strip.MouseDown += (s, e) => RaiseMouseDown(e);
            Strip.MouseUp += (s, e) => RaiseMouseUp(e);
            Items.Changed += (s, e) => MenuItems.Fill(Strip.DropDownItems, Items);
        }

        public RadMenuItem(string text) : this() { Text = text; }

        public RadItemCollection Items { get; } = new RadItemCollection();

        public override string Text { get => Strip.Text ?? ""; set { base.Text = value; Strip.Text = value; } }
        public new Font Font { get => Strip.Font; set => Strip.Font = value; }
        public new Color ForeColor { get => Strip.ForeColor; set => Strip.ForeColor = value; }
        public new bool Enabled { get => Strip.Enabled; set => Strip.Enabled = value; }
        public new string ToolTipText { get => Strip.ToolTipText; set => Strip.ToolTipText = value; }
        public bool IsChecked { get => Strip.Checked; set => Strip.Checked = value; }
        public bool CheckOnClick { get => Strip.CheckOnClick; set => Strip.CheckOnClick = value; }

        /// <summary>The icon; shown as its bitmap.</summary>
        public RadSvgImage SvgImage
        {
            get => _svg;
            set { _svg = value; Strip.Image = value?.Image; }
        }

    }

    public class RadMenuSeparatorItem : LightVisualElement
    {
        internal readonly ToolStripSeparator Strip = new ToolStripSeparator();
    }

    /// <summary>A context menu shown through a ContextMenuStrip.</summary>
    public class RadContextMenu : Component
    {
        private readonly ContextMenuStrip _strip = new ContextMenuStrip();

        public RadContextMenu()
        {
            Items.Changed += (s, e) => MenuItems.Fill(_strip.Items, Items);
        }

        public RadItemCollection Items { get; } = new RadItemCollection();

        public void Show(Control control, Point location) => _strip.Show(control, location);
        public void Show(Control control, int x, int y) => _strip.Show(control, new Point(x, y));

        protected override void Dispose(bool disposing)
        {
            if (disposing) _strip.Dispose();
            base.Dispose(disposing);
        }
    }
}
