// Stand-in for DevComponents.DotNetBar.Controls (TextBoxX, MaskedTextBoxAdv, DataGridViewX and the
// progress bar column/cell) and DevComponents.DotNetBar.Validator (Highlighter).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar.Rendering;

namespace DevComponents.DotNetBar.Controls
{
    /// <summary>A small button docked at the right edge of its text box, created when first made Visible.</summary>
    public class InputButtonSettings
    {
        readonly Control host;
        readonly string glyph;
        readonly EventHandler click;
        ButtonX button;
        bool visible;

        internal InputButtonSettings(Control host, string glyph, EventHandler click)
        {
            this.host = host; this.glyph = glyph; this.click = click;
        }

        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                if (value && button == null)
                {
                    button = new ButtonX { Text = glyph, Dock = DockStyle.Right, Width = 20, TabStop = false, Cursor = Cursors.Default,
                        TextColor = SystemColors.ControlText };
                    button.ButtonItem.Flat = true; // drawn by ButtonX: Mono's Button clips its text away at this height
                    button.ButtonItem.FlatBackColor = SystemColors.ControlLight;
                    button.ButtonItem.FlatHoverForeColor = SystemColors.Highlight;
                    button.Click += click;
                    host.Controls.Add(button);
                }
                if (button != null) button.Visible = value;
            }
        }
    }

    public class TextBoxX : TextBox
    {
        public TextBoxX() { ButtonCustom = new InputButtonSettings(this, "...", (s, e) => ButtonCustomClick?.Invoke(this, e)); }
        /// <summary>
        /// The Border style is only held here and is never drawn, unlike DotNetBar's TextBoxX,
        /// which paints its border from it.
        /// </summary>
        public ElementStyle Border { get; } = new ElementStyle();
        public InputButtonSettings ButtonCustom { get; }
        public event EventHandler ButtonCustomClick;
    }

    public class MaskedTextBoxAdv : MaskedTextBox
    {
        public MaskedTextBoxAdv() { ButtonClear = new InputButtonSettings(this, "×", (s, e) => { Clear(); Focus(); }); }
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
        public InputButtonSettings ButtonClear { get; }
        public eDotNetBarStyle Style { get; set; }
    }

    /// <summary>
    /// Adds nothing to DataGridView in this stub, unlike DotNetBar's DataGridViewX, which paints
    /// the grid in its own Office style.
    /// </summary>
    public class DataGridViewX : DataGridView { }

    public class BeforeCellPaintEventArgs : EventArgs
    {
        public BeforeCellPaintEventArgs(int rowIndex, int columnIndex) { RowIndex = rowIndex; ColumnIndex = columnIndex; }
        public int RowIndex { get; }
        public int ColumnIndex { get; }
    }

    public class DataGridViewProgressBarXColumn : DataGridViewColumn
    {
        public DataGridViewProgressBarXColumn() : base(new DataGridViewProgressBarXCell()) { }
        /// <summary>Which renderer colours the cells use; read for each cell after its BeforeCellPaint.</summary>
        public eProgressBarItemColor ColorTable { get; set; }
        /// <summary>Text drawn over the bars.</summary>
        public string Text { get; set; } = "";
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;
        public event EventHandler<BeforeCellPaintEventArgs> BeforeCellPaint;
        internal void OnBeforeCellPaint(BeforeCellPaintEventArgs e) => BeforeCellPaint?.Invoke(this, e);
    }

    /// <summary>Paints its Value (an int) as a progress bar between the column's Minimum and Maximum.</summary>
    public class DataGridViewProgressBarXCell : DataGridViewCell
    {
        public override Type ValueType { get => typeof(int); set { } }
        public override Type FormattedValueType => typeof(string);

        // Setting the value it already has does not repaint: BeforeCellPaint handlers set Value while painting.
        protected override bool SetValue(int rowIndex, object value)
            => Equals(GetValue(rowIndex), value) || base.SetValue(rowIndex, value);

        protected override void Paint(Graphics g, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            var col = OwningColumn as DataGridViewProgressBarXColumn;
            col?.OnBeforeCellPaint(new BeforeCellPaintEventArgs(rowIndex, ColumnIndex));
            value = GetValue(rowIndex); // the handler may have changed it
            bool selected = (cellState & DataGridViewElementStates.Selected) != 0;
            using (var b = new SolidBrush(selected ? cellStyle.SelectionBackColor : cellStyle.BackColor))
                g.FillRectangle(b, cellBounds);
            if ((paintParts & DataGridViewPaintParts.Border) != 0)
                PaintBorder(g, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            if (col == null) return;

            Rectangle r = new Rectangle(cellBounds.X + 3, cellBounds.Y + 3, cellBounds.Width - 7, cellBounds.Height - 7);
            if (r.Width <= 2 || r.Height <= 2) return;
            Office2007ColorTable ct = ((Office2007Renderer)GlobalManager.Renderer).ColorTable;
            Office2007ProgressBarColorTable t = col.ColorTable == eProgressBarItemColor.Error ? ct.ProgressBarItemError
                : col.ColorTable == eProgressBarItemColor.Paused ? ct.ProgressBarItemPaused : ct.ProgressBarItem;
            int range = col.Maximum - col.Minimum;
            int v = value == null || value is DBNull ? col.Minimum : Convert.ToInt32(value);
            v = Math.Max(col.Minimum, Math.Min(col.Maximum, v));
            int cw = range <= 0 ? 0 : (int)((long)r.Width * (v - col.Minimum) / range);
            t.BackgroundColors.Fill(g, r);
            t.Chunk.Fill(g, new Rectangle(r.X, r.Y, cw, r.Height));
            if (cw > 0 && cw < r.Width) t.ChunkShadow.Fill(g, new Rectangle(r.X + cw, r.Y, Math.Min(2, r.Width - cw), r.Height));
            g.DrawRectangle(Pens.DarkGray, r);
            if (!string.IsNullOrEmpty(col.Text))
                TextRenderer.DrawText(g, col.Text, cellStyle.Font, r, cellStyle.ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }
}

namespace DevComponents.DotNetBar.Validator
{
    public enum eHighlightColor { None, Red, Blue, Green, Orange }

    /// <summary>Draws a coloured border around highlighted child controls of ContainerControl.</summary>
    public class Highlighter : Component
    {
        readonly Dictionary<Control, eHighlightColor> colors = new Dictionary<Control, eHighlightColor>();
        Control container;

        public Control ContainerControl
        {
            get => container;
            set
            {
                if (container != null) { container.Paint -= PaintBorders; container.Invalidate(); }
                container = value;
                if (value != null) { value.Paint += PaintBorders; value.Invalidate(); }
            }
        }

        public void SetHighlightColor(Control c, eHighlightColor color)
        {
            if (color == eHighlightColor.None) colors.Remove(c); else colors[c] = color;
            if (container != null && c.Parent == container) container.Invalidate(Rectangle.Inflate(c.Bounds, 4, 4));
        }

        void PaintBorders(object sender, PaintEventArgs e)
        {
            foreach (KeyValuePair<Control, eHighlightColor> kv in colors)
            {
                Control c = kv.Key;
                if (c.IsDisposed || !c.Visible || c.Parent != container) continue;
                Color color = kv.Value == eHighlightColor.Red ? Color.Red : kv.Value == eHighlightColor.Blue ? Color.DodgerBlue
                    : kv.Value == eHighlightColor.Green ? Color.LimeGreen : Color.Orange;
                using (var pen = new Pen(color, 2)) e.Graphics.DrawRectangle(pen, Rectangle.Inflate(c.Bounds, 2, 2));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) ContainerControl = null;
            base.Dispose(disposing);
        }
    }
}
