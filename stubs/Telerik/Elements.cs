// Stand-in for Telerik UI for WinForms (not served by any registry): the elements inside the
// controls (button, label, panel, picture box, progress bar, screen tip, text box, split button).
using Telerik.WinControls.Primitives;

namespace Telerik.WinControls.UI
{
    public class UIItemBase : RadItem
    {
        public bool DrawBorder { get => Get("DrawBorder", true); set => Set("DrawBorder", value); }
    }

    /// <summary>An element that draws its own fill, border, image and text.</summary>
    public class LightVisualElement : UIItemBase
    {
        public static readonly RadProperty TextAlignmentProperty = new RadProperty("TextAlignment");

        public ContentAlignment TextAlignment { get => Get("TextAlignment", ContentAlignment.MiddleLeft); set => Set("TextAlignment", value); }
        public Image Image { get => Get<Image>("Image"); set => Set("Image", value); }
        public bool TextWrap { get => Get("TextWrap", false); set => Set("TextWrap", value); }
        public bool DisableHTMLRendering { get => Get("DisableHTMLRendering", true); set => Set("DisableHTMLRendering", value); }
    }

    public class ImageAndTextLayoutPanel : RadElement
    {
    }

    /// <summary>Children: fill, border, then a layout panel holding the image and the text.</summary>
    public class RadButtonElement : LightVisualElement
    {
        protected override void CreateChildElements()
        {
            ButtonFillElement = new FillPrimitive();
            BorderElement = new BorderPrimitive();
            TextElement = new TextPrimitive();
            var layout = new ImageAndTextLayoutPanel();
            layout.Children.Add(new ImagePrimitive());
            layout.Children.Add(TextElement);
            Children.Add(ButtonFillElement);
            Children.Add(BorderElement);
            Children.Add(layout);
        }

        public FillPrimitive ButtonFillElement { get; private set; }
        public BorderPrimitive BorderElement { get; private set; }
        public TextPrimitive TextElement { get; private set; }
        public bool EnableBorderHighlight { get => Get("EnableBorderHighlight", true); set => Set("EnableBorderHighlight", value); }
        public DisplayStyle DisplayStyle { get => Get("DisplayStyle", DisplayStyle.ImageAndText); set => Set("DisplayStyle", value); }
        public override string Text { get => base.Text; set { base.Text = value; TextElement.Text = value; } }
    }

    public class RadLabelElement : LightVisualElement
    {
        protected override void CreateChildElements()
        {
            LabelFill = new FillPrimitive();
            LabelBorder = new BorderPrimitive { Visibility = ElementVisibility.Collapsed };
            TextPrimitive = new TextPrimitive();
            var layout = new ImageAndTextLayoutPanel();
            layout.Children.Add(new ImagePrimitive());
            layout.Children.Add(TextPrimitive);
            Children.Add(LabelFill);
            Children.Add(LabelBorder);
            Children.Add(layout);
        }

        public FillPrimitive LabelFill { get; private set; }
        internal BorderPrimitive LabelBorder { get; private set; }
        internal TextPrimitive TextPrimitive { get; private set; }
    }

    /// <summary>Children: fill, border, text.</summary>
    public class RadPanelElement : LightVisualElement
    {
        protected override void CreateChildElements()
        {
            PanelFill = new FillPrimitive();
            PanelBorder = new BorderPrimitive();
            Children.Add(PanelFill);
            Children.Add(PanelBorder);
            Children.Add(new TextPrimitive());
        }

        internal FillPrimitive PanelFill { get; private set; }
        public BorderPrimitive PanelBorder { get; private set; }
        public Padding BorderThickness { get => Get("BorderThickness", new Padding(1)); set => Set("BorderThickness", value); }
    }

    public class RadPictureBoxElement : LightVisualElement
    {
    }

    /// <summary>A progress bar drawn by its owner (a control or a grid cell).</summary>
    public class RadProgressBarElement : LightVisualElement
    {
        public int Minimum { get => Get("Minimum", 0); set => Set("Minimum", value); }
        public int Maximum { get => Get("Maximum", 100); set => Set("Maximum", value); }
        public int Value1 { get => Get("Value1", 0); set => Set("Value1", Math.Max(Minimum, Math.Min(Maximum, value))); }

        /// <summary>Paints track, bar (ForeColor, or green) and the text.</summary>
        internal void Paint(Graphics g, Rectangle r, Font font)
        {
            using (var back = new SolidBrush(BackColor.IsEmpty ? Color.White : BackColor)) g.FillRectangle(back, r);
            int span = Math.Max(1, Maximum - Minimum);
            int w = (int)((long)(Value1 - Minimum) * r.Width / span);
            using (var bar = new SolidBrush(ForeColor.IsEmpty ? Color.FromArgb(76, 175, 80) : ForeColor)) g.FillRectangle(bar, r.X, r.Y, w, r.Height);
            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width - 1, r.Height - 1);
            if (!string.IsNullOrEmpty(Text) && font != null)
                TextRenderer.DrawText(g, Text, font, r, Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    /// <summary>A tooltip with a caption and a main text (markup allowed).</summary>
    public class RadOffice2007ScreenTipElement : RadItem
    {
        public RadLabelElement CaptionLabel { get; } = new RadLabelElement();
        public RadLabelElement MainTextLabel { get; } = new RadLabelElement();

        internal string PlainText
        {
            get
            {
                string cap = TextPrimitiveUtils.HtmlText.ToPlain(CaptionLabel.Text);
                string main = TextPrimitiveUtils.HtmlText.ToPlain(MainTextLabel.Text);
                return string.IsNullOrEmpty(cap) ? main : cap + "\n" + main;
            }
        }
    }

    public class RadTextBoxItem : RadItem
    {
        internal RadTextBoxItem(TextBox box) { HostedControl = box; }
        public Control HostedControl { get; }
    }

    public class RadTextBoxElement : LightVisualElement
    {
        internal RadTextBoxElement(TextBox box)
        {
            TextBoxItem = new RadTextBoxItem(box);
            Children.Add(TextBoxItem);
        }

        public RadTextBoxItem TextBoxItem { get; }
    }

    public class ActionButtonElement : RadButtonElement
    {
    }

    public class RadArrowButtonElement : RadButtonElement
    {
        public FillPrimitive Fill => ButtonFillElement;
    }

    public class RadDropDownButtonElement : LightVisualElement
    {
        protected override void CreateChildElements()
        {
            ActionButton = new ActionButtonElement();
            ArrowButton = new RadArrowButtonElement();
            Children.Add(ActionButton);
            Children.Add(ArrowButton);
        }

        public ActionButtonElement ActionButton { get; private set; }
        public RadArrowButtonElement ArrowButton { get; private set; }
        internal RadItemCollection Items { get; } = new RadItemCollection();
    }
}
