// Stand-in for DevComponents.DotNetBar (the parts src/ uses outside the wizard and the
// .Controls/.Validator types): the enums and style objects that designer code sets and that
// only hold values, ButtonX/ButtonItem, MessageBoxEx, PanelEx, StyleManager, GlobalManager and
// the Office 2007 renderer colour table (DevComponents.DotNetBar.Rendering).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar.Rendering;

namespace DevComponents.DotNetBar
{
    public enum eCornerType { Inherit, Square, Rounded }
    public enum eStyleBorderType { None, Solid }
    public enum eStyleTextAlignment { Near, Center, Far }
    public enum eColorSchemePart { None, ItemText, WindowText }
    public enum eWizardStyle { Default, Office2007 }
    public enum eWizardTitleImageAlignment { Left, Right }
    public enum eWizardButtonState { Auto, True, False }
    public enum eWizardPageChangeSource { BackButton, NextButton, Code }
    public enum eButtonColor { Flat, Office2007WithBackground }
    public enum eDotNetBarStyle { StyleManagerControlled, Office2007, Metro }
    public enum eStyle { Office2007Blue, Office2007Silver, Office2007Black }
    public enum eProgressBarItemColor { Normal, Paused, Error }

    /// <summary>Style values set by designer code; they are only held.</summary>
    public class ElementStyle
    {
        public Color BackColor { get; set; }
        public int BackColorGradientAngle { get; set; }
        public eStyleBorderType BorderBottom { get; set; }
        public Color BorderBottomColor { get; set; }
        public int BorderBottomWidth { get; set; }
        public Color BorderColor { get; set; }
        public int BorderLeftWidth { get; set; }
        public int BorderRightWidth { get; set; }
        public int BorderTopWidth { get; set; }
        public string Class { get; set; } = "";
        public eCornerType CornerType { get; set; }
        public eStyleTextAlignment TextAlignment { get; set; }
        public eColorSchemePart TextColorSchemePart { get; set; }
    }

    public class ColorEx
    {
        public eColorSchemePart ColorSchemePart { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>PanelEx.Style.</summary>
    public class ItemStyle
    {
        public bool UseMnemonic { get; set; } = true;
        public ColorEx ForeColor { get; } = new ColorEx();
    }

    public class GradientColorTable
    {
        public GradientColorTable() { }
        public GradientColorTable(Color start, Color end) { Start = start; End = end; }
        public Color Start { get; set; }
        public Color End { get; set; }

        internal void Fill(Graphics g, Rectangle r)
        {
            if (r.Width <= 0 || r.Height <= 0) return;
            using (var b = new System.Drawing.Drawing2D.LinearGradientBrush(r, Start, End, 90f))
                g.FillRectangle(b, r);
        }
    }

    /// <summary>The flat colours a ButtonX paints with.</summary>
    public class ButtonItem
    {
        public bool Flat { get; set; }
        public Color FlatBackColor { get; set; }
        public Color FlatDisabledBackColor { get; set; }
        public Color FlatHoverForeColor { get; set; }
    }

    /// <summary>A Button that, once its ButtonItem is Flat, paints with the ButtonItem's flat colours and TextColor.</summary>
    public class ButtonX : Button
    {
        public ButtonItem ButtonItem { get; } = new ButtonItem();
        /// <summary>
        /// ColorTable and ThemeAware are only held in this stub, unlike DotNetBar's ButtonX, whose
        /// ColorTable picks the colour scheme the button is drawn in.
        /// </summary>
        public eButtonColor ColorTable { get; set; }
        public bool ThemeAware { get; set; }
        public Color TextColor { get; set; }

        protected override void OnMouseEnter(EventArgs e) { Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            ButtonItem bi = ButtonItem;
            if (!bi.Flat) { base.OnPaint(e); return; }
            // asked at paint time: no MouseLeave comes when a modal box opens under the mouse
            bool hover = ClientRectangle.Contains(PointToClient(MousePosition));
            Color back = Enabled ? Or(bi.FlatBackColor, BackColor) : Or(bi.FlatDisabledBackColor, SystemColors.Control);
            Color fore = !Enabled ? SystemColors.GrayText : hover ? Or(bi.FlatHoverForeColor, Or(TextColor, ForeColor)) : Or(TextColor, ForeColor);
            using (var b = new SolidBrush(back)) e.Graphics.FillRectangle(b, ClientRectangle);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            if (Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(ClientRectangle, -3, -3));
        }

        static Color Or(Color c, Color fallback) => c.IsEmpty ? fallback : c;
    }

    public static class MessageBoxEx
    {
        public static bool ButtonsDividerVisible { get; set; } = true;

        /// <summary>
        /// Shows the plain Windows Forms MessageBox, so ButtonsDividerVisible and DotNetBar's look
        /// have no effect here, unlike DotNetBar's MessageBoxEx, which draws its own styled box
        /// with an optional divider line above its buttons.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => MessageBox.Show(owner, text, caption, buttons, icon);
    }

    /// <summary>A Panel that draws its Text with Style.ForeColor, '&' shown literally unless Style.UseMnemonic.</summary>
    public class PanelEx : Panel
    {
        public ItemStyle Style { get; } = new ItemStyle();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color c = Style.ForeColor.Color.IsEmpty ? ForeColor : Style.ForeColor.Color;
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, c, TextFormatFlags.HorizontalCenter
                | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | (Style.UseMnemonic ? 0 : TextFormatFlags.NoPrefix));
        }
    }

    public class StyleManager : Component
    {
        /// <summary>
        /// Only held here: nothing reads ManagerStyle, unlike DotNetBar's StyleManager, where
        /// setting it restyles the DotNetBar controls of the application.
        /// </summary>
        public eStyle ManagerStyle { get; set; } = eStyle.Office2007Blue;
    }

    public static class GlobalManager
    {
        public static BaseRenderer Renderer { get; } = new Office2007Renderer();
    }
}

namespace DevComponents.DotNetBar.Rendering
{
    public abstract class BaseRenderer { }

    public class Office2007Renderer : BaseRenderer
    {
        public Office2007ColorTable ColorTable { get; set; } = new Office2007ColorTable();
    }

    public class Office2007ColorTable
    {
        public Office2007FormColorTable Form { get; } = new Office2007FormColorTable();
        public Office2007ProgressBarColorTable ProgressBarItem { get; set; } = new Office2007ProgressBarColorTable(Color.FromArgb(0, 211, 40), Color.FromArgb(0, 150, 28));
        public Office2007ProgressBarColorTable ProgressBarItemPaused { get; set; } = new Office2007ProgressBarColorTable(Color.FromArgb(255, 214, 60), Color.FromArgb(214, 165, 0));
        public Office2007ProgressBarColorTable ProgressBarItemError { get; set; } = new Office2007ProgressBarColorTable(Color.FromArgb(235, 60, 60), Color.FromArgb(190, 20, 20));
    }

    public class Office2007FormColorTable
    {
        public Color TextColor { get; set; } = Color.FromArgb(53, 53, 53);
    }

    /// <summary>Colours of a progress bar: background, chunk (the done part) and the chunk's shadow at its end.</summary>
    public class Office2007ProgressBarColorTable
    {
        public Office2007ProgressBarColorTable(Color chunkStart, Color chunkEnd)
        {
            Chunk = new GradientColorTable(chunkStart, chunkEnd);
            ChunkShadow = new GradientColorTable(chunkEnd, chunkEnd);
        }
        public GradientColorTable BackgroundColors { get; set; } = new GradientColorTable(Color.FromArgb(250, 250, 250), Color.FromArgb(221, 221, 221));
        public GradientColorTable Chunk { get; set; }
        public GradientColorTable ChunkShadow { get; set; }
    }
}
