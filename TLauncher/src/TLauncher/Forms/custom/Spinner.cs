/*
 * A WinForms control that animates itself on a timer. Each tick advances a step counter and
 * invalidates the control, and OnPaint uses that step to pick which dot leads. Every other dot
 * gets a smaller size and a lower opacity according to how far behind the leader it is. The timer
 * runs only while the control is visible and has a handle, and each property setter clamps its
 * value and repaints at once.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace TLauncher.forms
{
    /// <summary>
    /// Busy indicator: NodeCount dots on a circle, turning while the control is visible. The leading dot is drawn in
    /// NodeFillColor, the ones behind it fade out, and shrink down to NodeResizeRatio of NodeRadius (1: all the same
    /// size). The circle's diameter is SpinnerRadius, reduced to what the control's size allows.
    /// </summary>
    [DesignerCategory("Code")]
    public class Spinner : Control
    {
        /// <summary>
        /// Ten ticks per second, and the leading dot goes through every position in NodeCount ticks
        /// (0.8 s with the default 8).
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>
        /// Index of the leading dot, kept in 0..NodeCount-1 by the tick handler and by the
        /// NodeCount setter.
        /// </summary>
        private int _passo;
        private int _nodeCount = 8;
        private int _nodeRadius = 4;
        private int _nodeBorderSize = 2;
        private float _nodeResizeRatio = 1F;
        private int _spinnerRadius = 60;
        private Color _nodeFillColor = Color.SteelBlue;
        private Color _nodeBorderColor = Color.White;

        public Spinner()
        {
            // Double buffering with all painting in WM_PAINT avoids flicker on the 100 ms
            // repaints. ResizeRedraw repaints after a size change, and
            // SupportsTransparentBackColor allows a transparent BackColor.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            _timer.Tick += (s, e) =>
            {
                // Math.Max guards against a zero divisor, and the modulo wraps the step back to 0
                // after the last dot.
                _passo = (_passo + 1) % Math.Max(1, _nodeCount);
                Invalidate();
            };
        }

        public Color NodeFillColor { get => _nodeFillColor; set { _nodeFillColor = value; Invalidate(); } }
        public Color NodeBorderColor { get => _nodeBorderColor; set { _nodeBorderColor = value; Invalidate(); } }
        public int NodeBorderSize { get => _nodeBorderSize; set { _nodeBorderSize = Math.Max(0, value); Invalidate(); } }
        /// <summary>
        /// Reducing _passo keeps the leading index valid when the count shrinks: with _passo at 6
        /// and a new count of 4, it becomes 2.
        /// </summary>
        public int NodeCount { get => _nodeCount; set { _nodeCount = Math.Max(1, value); _passo %= _nodeCount; Invalidate(); } }
        public int NodeRadius { get => _nodeRadius; set { _nodeRadius = Math.Max(1, value); Invalidate(); } }
        public float NodeResizeRatio { get => _nodeResizeRatio; set { _nodeResizeRatio = Math.Max(0.1F, Math.Min(1F, value)); Invalidate(); } }
        public int SpinnerRadius { get => _spinnerRadius; set { _spinnerRadius = Math.Max(1, value); Invalidate(); } }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            AggiornaTimer();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            AggiornaTimer();
        }

        private void AggiornaTimer()
        {
            // Turns only while it can be seen.
            _timer.Enabled = Visible && IsHandleCreated && !IsDisposed;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            int ingombroNodo = _nodeRadius + _nodeBorderSize;
            // Room left for the circle is the smaller side, minus a dot's full extent at both
            // ends, minus a 2-pixel margin. For example, a 50x40 control with radius 4 and border
            // 2 gives 40 - 12 - 2 = 26.
            float diametroMassimo = Math.Min(ClientSize.Width, ClientSize.Height) - 2 * ingombroNodo - 2;
            // SpinnerRadius is used as a diameter and halved here, so 60 against 26 gives 13. The
            // result never drops below 1, even on a control too small for it.
            float raggio = Math.Max(1, Math.Min(_spinnerRadius, diametroMassimo) / 2F);
            var centro = new PointF(ClientSize.Width / 2F, ClientSize.Height / 2F);

            for (int i = 0; i < _nodeCount; i++)
            {
                // 0 is the leading dot; the others trail behind it, clockwise.
                int distanza = (_passo - i + _nodeCount) % _nodeCount;
                // frazione runs from 0 for the leading dot to 1 for the last one behind it: with 8
                // dots, distance 7 gives 7/7 = 1.
                float frazione = _nodeCount == 1 ? 0F : distanza / (float)(_nodeCount - 1);
                // With a ratio of 0.5 and a radius of 4, the last dot is 4 * (1 - 0.5) = 2 pixels.
                // Its alpha falls to 255 * 0.15 = 38 (truncated), against 255 for the leader.
                float raggioNodo = _nodeRadius * (1F - (1F - _nodeResizeRatio) * frazione);
                int alfa = (int)(255 * (1F - 0.85F * frazione));

                // A quarter turn back puts dot 0 at the top, and since y grows downward,
                // increasing i moves clockwise.
                double angolo = 2 * Math.PI * i / _nodeCount - Math.PI / 2;
                float x = centro.X + raggio * (float)Math.Cos(angolo);
                float y = centro.Y + raggio * (float)Math.Sin(angolo);
                var rettangolo = new RectangleF(x - raggioNodo, y - raggioNodo, 2 * raggioNodo, 2 * raggioNodo);

                using (var pennello = new SolidBrush(Color.FromArgb(alfa, _nodeFillColor)))
                {
                    g.FillEllipse(pennello, rettangolo);
                }
                if (_nodeBorderSize > 0)
                {
                    using var penna = new Pen(Color.FromArgb(alfa, _nodeBorderColor), _nodeBorderSize);
                    g.DrawEllipse(penna, rettangolo);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
