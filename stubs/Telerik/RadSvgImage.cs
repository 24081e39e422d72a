// Stand-in for Telerik UI for WinForms (not served by any registry): an icon held as a bitmap.
// FromFile loads any image GDI+ can read; an SVG file (which it cannot) gives a blank bitmap of the
// size written in the file's width/height or viewBox.
using System.Text.RegularExpressions;

namespace Telerik.WinControls
{
    public class RadSvgImage : ICloneable, IDisposable
    {
        private Bitmap _source;
        private Bitmap _rendered;
        private int _width, _height;

        internal RadSvgImage(Bitmap bitmap)
        {
            _source = bitmap ?? new Bitmap(32, 32);
            _width = _source.Width;
            _height = _source.Height;
        }

        public static RadSvgImage FromFile(string path)
        {
            try
            {
                using var img = Image.FromFile(path);
                return new RadSvgImage(new Bitmap(img));
            }
            catch (Exception)
            {
                var size = SvgSize(path);
                return new RadSvgImage(new Bitmap(size.Width, size.Height));
            }
        }

        private static Size SvgSize(string path)
        {
            try
            {
                string head = File.ReadAllText(path);
                var svg = Regex.Match(head, @"<svg\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Value;
                int w = Number(Regex.Match(svg, @"\bwidth\s*=\s*[""']([\d.]+)").Groups[1].Value);
                int h = Number(Regex.Match(svg, @"\bheight\s*=\s*[""']([\d.]+)").Groups[1].Value);
                var vb = Regex.Match(svg, @"viewBox\s*=\s*[""'][\d.\-]+[\s,]+[\d.\-]+[\s,]+([\d.]+)[\s,]+([\d.]+)");
                if ((w <= 0 || h <= 0) && vb.Success) { w = Number(vb.Groups[1].Value); h = Number(vb.Groups[2].Value); }
                if (w > 0 && h > 0 && w <= 4096 && h <= 4096) return new Size(w, h);
            }
            catch (Exception) { }
            return new Size(32, 32);
        }

        private static int Number(string s)
            => double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (int)Math.Round(d) : 0;

        public int Width { get => _width; set { _width = Math.Max(1, value); DropRendered(); } }
        public int Height { get => _height; set { _height = Math.Max(1, value); DropRendered(); } }

        /// <summary>The picture drawn at Width x Height.</summary>
        internal Image Image
        {
            get
            {
                if (_source == null) return null;
                if (_width == _source.Width && _height == _source.Height) return _source;
                if (_rendered == null)
                {
                    // This rescales the decoded bitmap, so an enlarged icon blurs. Telerik's
                    // RadSvgImage instead redraws the vector shapes at the new Width and Height.
                    _rendered = new Bitmap(_width, _height);
                    using var g = Graphics.FromImage(_rendered);
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(_source, new Rectangle(0, 0, _width, _height));
                }
                return _rendered;
            }
        }

        public object Clone() => new RadSvgImage(new Bitmap(_source)) { Width = _width, Height = _height };

        private void DropRendered()
        {
            _rendered?.Dispose();
            _rendered = null;
        }

        public void Dispose()
        {
            DropRendered();
            _source?.Dispose();
            _source = null;
        }
    }
}
