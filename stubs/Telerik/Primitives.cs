// Stand-in for Telerik UI for WinForms (not served by any registry): the primitives inside elements
// (fill, border, text, image) and the HTML-like text markup ("<html>...<br>...<a href=..>") that
// labels, list items and grid cells accept.
using System.Text.RegularExpressions;
using Telerik.WinControls.TextPrimitiveUtils;

namespace Telerik.WinControls.Primitives
{
    /// <summary>Paints the background of its parent element.</summary>
    public class FillPrimitive : VisualElement
    {
        public Color BackColor2 { get => Get("BackColor2", Color.Empty); set => Set("BackColor2", value); }
        public Color BackColor3 { get => Get("BackColor3", Color.Empty); set => Set("BackColor3", value); }
        public Color BackColor4 { get => Get("BackColor4", Color.Empty); set => Set("BackColor4", value); }
        public int NumberOfColors { get => Get("NumberOfColors", 1); set => Set("NumberOfColors", value); }
        public GradientStyles GradientStyle { get => Get("GradientStyle", GradientStyles.Solid); set => Set("GradientStyle", value); }
    }

    /// <summary>Draws the border of its parent element; ForeColor is the border colour.</summary>
    public class BorderPrimitive : VisualElement
    {
        public float Width { get => Get("Width", 1f); set => Set("Width", value); }
        public BorderBoxStyle BoxStyle { get => Get("BoxStyle", BorderBoxStyle.SingleBorder); set => Set("BoxStyle", value); }
    }

    /// <summary>
    /// Empty in this stub, whereas Telerik's ImagePrimitive carries the Image itself together with
    /// its layout and scaling properties.
    /// </summary>
    public class ImagePrimitive : VisualElement
    {
    }

    /// <summary>
    /// Holds the text of its parent element. When the text is markup the parsed form sits in the
    /// private field textPrimitiveImpl (callers read it by reflection to find the links).
    /// </summary>
    public class TextPrimitive : VisualElement
    {
        private object textPrimitiveImpl;

        public string Text
        {
            get => Get("Text", "");
            set
            {
                textPrimitiveImpl = TextPrimitiveHtmlImpl.IsHtml(value) ? new TextPrimitiveHtmlImpl(value) : null;
                Set("Text", value ?? "");
            }
        }

        internal TextPrimitiveHtmlImpl Html => textPrimitiveImpl as TextPrimitiveHtmlImpl;
    }

    /// <summary>The parsed form of a markup text.</summary>
    public class TextPrimitiveHtmlImpl
    {
        public TextPrimitiveHtmlImpl(string markup) { TextBlock = HtmlText.Parse(markup); }

        public FormattedTextBlock TextBlock { get; }

        public static bool IsHtml(string text)
            => text != null && text.TrimStart().StartsWith("<html>", StringComparison.OrdinalIgnoreCase);
    }
}

namespace Telerik.WinControls.TextPrimitiveUtils
{
    public class FormattedText
    {
        public string Link { get; internal set; }
        /// <summary>Where the run was last drawn, in the drawing control's coordinates.</summary>
        public RectangleF DrawingRectangle { get; internal set; }
        internal string Text { get; set; } = "";
        internal FontStyle FontStyle { get; set; }
        internal float FontSize { get; set; }
        internal Color FontColor { get; set; } = Color.Empty;
    }

    public class TextLine
    {
        public List<FormattedText> List { get; } = new List<FormattedText>();
    }

    public class FormattedTextBlock
    {
        public List<TextLine> Lines { get; } = new List<TextLine>();

        /// <summary>The text without markup, one line per TextLine.</summary>
        internal string PlainText => string.Join("\n", Lines.Select(l => string.Concat(l.List.Select(t => t.Text))));
    }

    /// <summary>Parser and painter of the markup: html, br, b/strong, i, u, size=, color=, span style, a href.</summary>
    internal static class HtmlText
    {
        private static readonly Regex Token = new Regex(@"<[^<>]+>|[^<]+|<", RegexOptions.Compiled);

        public static FormattedTextBlock Parse(string markup)
        {
            var block = new FormattedTextBlock();
            var line = new TextLine();
            block.Lines.Add(line);
            FontStyle style = FontStyle.Regular;
            float size = 0;
            Color color = Color.Empty;
            string link = null;
            var spans = new Stack<(float, Color)>();

            foreach (Match m in Token.Matches(markup ?? ""))
            {
                string t = m.Value;
                if (t.Length > 1 && t[0] == '<')
                {
                    string tag = t.Substring(1, t.Length - 2).Trim();
                    string lower = tag.ToLowerInvariant();
                    string name = lower.TrimStart('/').Split(' ', '=')[0].TrimEnd('/');
                    bool close = lower.StartsWith("/");
                    // Only the tags in this switch change the runs, and any other tag is dropped
                    // without effect. Telerik's markup also accepts tags this stub lacks, such as
                    // font for the typeface.
                    switch (name)
                    {
                        case "br": line = new TextLine(); block.Lines.Add(line); break;
                        case "b": case "strong": style = close ? style & ~FontStyle.Bold : style | FontStyle.Bold; break;
                        case "i": case "em": style = close ? style & ~FontStyle.Italic : style | FontStyle.Italic; break;
                        case "u": style = close ? style & ~FontStyle.Underline : style | FontStyle.Underline; break;
                        case "size":
                            if (close) size = 0;
                            else float.TryParse(Value(tag), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size);
                            break;
                        case "color": color = close ? Color.Empty : ParseColor(Value(tag)); break;
                        case "a":
                            link = close ? null : Attribute(tag, "href") ?? "";
                            break;
                        case "span":
                            if (close) { if (spans.Count > 0) (size, color) = spans.Pop(); }
                            else
                            {
                                spans.Push((size, color));
                                string css = Attribute(tag, "style") ?? "";
                                var c = Regex.Match(css, @"color\s*:\s*([^;]+)");
                                if (c.Success) color = ParseColor(c.Groups[1].Value.Trim());
                                var f = Regex.Match(css, @"font-size\s*:\s*([\d.]+)");
                                if (f.Success) float.TryParse(f.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size);
                            }
                            break;
                    }
                    continue;
                }
                string text = System.Net.WebUtility.HtmlDecode(t).Replace("\r", "");
                string[] parts = text.Split('\n');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i > 0) { line = new TextLine(); block.Lines.Add(line); }
                    if (parts[i].Length > 0)
                        line.List.Add(new FormattedText { Text = parts[i], Link = link, FontStyle = link != null ? style | FontStyle.Underline : style, FontSize = size, FontColor = link != null && color.IsEmpty ? Color.Blue : color });
                }
            }
            return block;
        }

        private static string Value(string tag) { int i = tag.IndexOf('='); return i < 0 ? "" : tag.Substring(i + 1).Trim().Trim('"', '\''); }

        private static string Attribute(string tag, string name)
        {
            var m = Regex.Match(tag, name + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|(\S+))", RegexOptions.IgnoreCase);
            return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
        }

        private static Color ParseColor(string s)
        {
            try { return ColorTranslator.FromHtml(s.Trim()); } catch { return Color.Empty; }
        }

        /// <summary>The plain text of a markup string, or the string itself when it is not markup.</summary>
        public static string ToPlain(string text)
            => Primitives.TextPrimitiveHtmlImpl.IsHtml(text) ? Parse(text).PlainText.Trim('\n') : text;

        private static Font FontFor(Font baseFont, FormattedText t)
            => new Font(baseFont.FontFamily, t.FontSize > 0 ? t.FontSize : baseFont.Size, t.FontStyle | baseFont.Style);

        public static Size Measure(FormattedTextBlock block, Font font)
        {
            int w = 0, h = 0;
            foreach (var line in block.Lines)
            {
                int lw = 0, lh = TextRenderer.MeasureText("Ag", font).Height;
                foreach (var t in line.List)
                {
                    using var f = FontFor(font, t);
                    var s = TextRenderer.MeasureText(t.Text, f, Size.Empty, TextFormatFlags.NoPadding);
                    lw += s.Width;
                    lh = Math.Max(lh, s.Height);
                }
                w = Math.Max(w, lw);
                h += lh;
            }
            return new Size(w + 4, h + 2);
        }

        /// <summary>Draws the runs line by line inside bounds, aligned as asked.</summary>
        public static void Draw(Graphics g, FormattedTextBlock block, Font font, Color foreColor, Rectangle bounds, ContentAlignment align)
        {
            var total = Measure(block, font);
            int y = bounds.Y;
            if (align is ContentAlignment.MiddleLeft or ContentAlignment.MiddleCenter or ContentAlignment.MiddleRight) y += Math.Max(0, (bounds.Height - total.Height) / 2);
            else if (align is ContentAlignment.BottomLeft or ContentAlignment.BottomCenter or ContentAlignment.BottomRight) y += Math.Max(0, bounds.Height - total.Height);
            foreach (var line in block.Lines)
            {
                var runs = line.List.Select(t => (t, f: FontFor(font, t))).ToList();
                var sizes = runs.Select(r => TextRenderer.MeasureText(g, r.t.Text, r.f, Size.Empty, TextFormatFlags.NoPadding)).ToList();
                int lw = sizes.Sum(s => s.Width);
                int lh = Math.Max(TextRenderer.MeasureText("Ag", font).Height, sizes.Count > 0 ? sizes.Max(s => s.Height) : 0);
                int x = bounds.X;
                if (align is ContentAlignment.TopCenter or ContentAlignment.MiddleCenter or ContentAlignment.BottomCenter) x += Math.Max(0, (bounds.Width - lw) / 2);
                else if (align is ContentAlignment.TopRight or ContentAlignment.MiddleRight or ContentAlignment.BottomRight) x += Math.Max(0, bounds.Width - lw);
                for (int i = 0; i < runs.Count; i++)
                {
                    var c = runs[i].t.FontColor.IsEmpty ? foreColor : runs[i].t.FontColor;
                    TextRenderer.DrawText(g, runs[i].t.Text, runs[i].f, new Point(x, y + lh - sizes[i].Height), c, TextFormatFlags.NoPadding);
                    runs[i].t.DrawingRectangle = new RectangleF(x, y + lh - sizes[i].Height, sizes[i].Width, sizes[i].Height);
                    x += sizes[i].Width;
                    runs[i].f.Dispose();
                }
                y += lh;
            }
        }
    }
}
