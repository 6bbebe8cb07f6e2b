// Stand-in for MRG.Controls.UI.LoadingCircle: while Active, a circle of NumberSpoke spokes
// (from InnerCircleRadius to OuterCircleRadius, SpokeThickness wide, in Color fading behind the
// leading spoke) turns one spoke every RotationSpeed milliseconds.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MRG.Controls.UI
{
    public class LoadingCircle : Control
    {
        public enum StylePresets { MacOSX, Firefox, IE7, Custom }

        readonly Timer timer = new Timer();
        int spokes = 10, position;
        StylePresets preset = StylePresets.Custom;

        public LoadingCircle()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            timer.Interval = 100;
            timer.Tick += (s, e) => { position = (position + 1) % spokes; Invalidate(); };
        }

        public bool Active { get => timer.Enabled; set { timer.Enabled = value; Invalidate(); } }
        public Color Color { get; set; } = Color.DarkGray;
        public int InnerCircleRadius { get; set; } = 8;
        public int OuterCircleRadius { get; set; } = 10;
        public int SpokeThickness { get; set; } = 4;
        public int NumberSpoke { get => spokes; set { spokes = Math.Max(1, value); position %= spokes; Invalidate(); } }
        public int RotationSpeed { get => timer.Interval; set => timer.Interval = Math.Max(1, value); }

        /// <summary>Setting a preset sets the spoke geometry of that look (Custom keeps the current values).</summary>
        public StylePresets StylePreset
        {
            get => preset;
            set
            {
                preset = value;
                if (value == StylePresets.MacOSX) Geometry(12, 2, 5, 11);
                else if (value == StylePresets.Firefox) Geometry(9, 4, 6, 7);
                else if (value == StylePresets.IE7) Geometry(24, 4, 8, 9);
            }
        }

        void Geometry(int number, int thickness, int inner, int outer)
        {
            NumberSpoke = number; SpokeThickness = thickness; InnerCircleRadius = inner; OuterCircleRadius = outer; RotationSpeed = 100;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!Active) return;
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float cx = Width / 2f, cy = Height / 2f;
            for (int i = 0; i < spokes; i++)
            {
                // spoke `position` is the leading (darkest) one; those behind it fade out
                int age = (position - i + spokes) % spokes;
                int alpha = Math.Max(30, 255 - age * 225 / spokes);
                double a = Math.PI * 2 * i / spokes - Math.PI / 2;
                using (var pen = new Pen(Color.FromArgb(alpha * Color.A / 255, Color), SpokeThickness) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    g.DrawLine(pen, cx + (float)(Math.Cos(a) * InnerCircleRadius), cy + (float)(Math.Sin(a) * InnerCircleRadius),
                        cx + (float)(Math.Cos(a) * OuterCircleRadius), cy + (float)(Math.Sin(a) * OuterCircleRadius));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
