// Stand-in for DevComponents.DotNetBar's Wizard and WizardPage: one page shown at a time under
// a header (page title, description, header image; none on a page whose InteriorPage is false),
// above Back/Next/Finish/Cancel buttons, raising the page and wizard events in DotNetBar's order.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public delegate void WizardCancelPageChangeEventHandler(object sender, WizardCancelPageChangeEventArgs e);

    public class WizardCancelPageChangeEventArgs : CancelEventArgs
    {
        public WizardCancelPageChangeEventArgs(WizardPage newPage, WizardPage oldPage, eWizardPageChangeSource source)
        {
            NewPage = newPage; OldPage = oldPage; PageChangeSource = source;
        }
        public WizardPage OldPage { get; }
        public WizardPage NewPage { get; set; }
        public eWizardPageChangeSource PageChangeSource { get; }
    }

    public class WizardPageCollection : Collection<WizardPage>
    {
        readonly Wizard owner;
        internal WizardPageCollection(Wizard owner) { this.owner = owner; }
        public void AddRange(WizardPage[] pages) { foreach (WizardPage p in pages) Add(p); }
        protected override void InsertItem(int index, WizardPage item) { base.InsertItem(index, item); owner.PageAdded(item); }
    }

    public class WizardPage : Panel
    {
        string title = "", description = "";
        bool interior = true;
        eWizardButtonState next, back, cancel;

        public bool AntiAlias { get; set; }
        public ElementStyle Style { get; } = new ElementStyle();
        public ElementStyle StyleMouseDown { get; } = new ElementStyle();
        public ElementStyle StyleMouseOver { get; } = new ElementStyle();
        public bool InteriorPage { get => interior; set { interior = value; Changed(); } }
        public string PageTitle { get => title; set { title = value ?? ""; Changed(); } }
        public string PageDescription { get => description; set { description = value ?? ""; Changed(); } }
        public eWizardButtonState NextButtonEnabled { get => next; set { next = value; Changed(); } }
        public eWizardButtonState BackButtonEnabled { get => back; set { back = value; Changed(); } }
        public eWizardButtonState CancelButtonEnabled { get => cancel; set { cancel = value; Changed(); } }

        public event WizardCancelPageChangeEventHandler BeforePageDisplayed;
        public event CancelEventHandler NextButtonClick;
        public event CancelEventHandler BackButtonClick;

        void Changed() => (Parent as Wizard)?.UpdateView();
        internal void OnBeforePageDisplayed(WizardCancelPageChangeEventArgs e) => BeforePageDisplayed?.Invoke(this, e);
        internal void OnNextButtonClick(CancelEventArgs e) => NextButtonClick?.Invoke(this, e);
        internal void OnBackButtonClick(CancelEventArgs e) => BackButtonClick?.Invoke(this, e);
    }

    public class Wizard : Control
    {
        const int FooterHeight = 46;
        // Read by WizardForm_Load through reflection: keep these names, types and private instance fields.
        private ButtonX buttonBack, buttonNext, buttonFinish, buttonCancel;
        WizardPage selected;
        SizeF scale = new SizeF(1f, 1f); // the form's auto-scaling, applied to the header, footer and margins

        public Wizard()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            WizardPages = new WizardPageCollection(this);
            buttonBack = AddButton("< Back", 0, (s, e) => Navigate(false));
            buttonNext = AddButton("Next >", 1, (s, e) => Navigate(true));
            buttonFinish = AddButton("Finish", 2, (s, e) => FinishButtonClick?.Invoke(this, new CancelEventArgs()));
            buttonCancel = AddButton("Cancel", 3, (s, e) => CancelButtonClick?.Invoke(this, new CancelEventArgs()));
            SuspendLayout();
            Controls.AddRange(new Control[] { buttonBack, buttonNext, buttonFinish, buttonCancel });
            ResumeLayout(false);
            UpdateButtons();
        }

        static ButtonX AddButton(string text, int tabIndex, EventHandler click)
        {
            var b = new ButtonX { Text = text, Size = new Size(75, 23), TabIndex = tabIndex };
            b.Click += click;
            return b;
        }

        public WizardPageCollection WizardPages { get; }
        public string LicenseKey { get; set; }
        public eWizardStyle ButtonStyle { get; set; }
        public ElementStyle HeaderStyle { get; } = new ElementStyle();
        public ElementStyle FooterStyle { get; } = new ElementStyle();
        public Font HeaderCaptionFont { get; set; }
        public Font HeaderDescriptionFont { get; set; }
        public int HeaderTitleIndent { get; set; } = 62;
        public int HeaderDescriptionIndent { get; set; } = 62;
        public bool HeaderDescriptionVisible { get; set; } = true;
        /// <summary>
        /// There is no Help button in this stub, so HelpButtonVisible changes nothing, unlike
        /// DotNetBar's Wizard, which shows a Help button when it is true.
        /// </summary>
        public bool HelpButtonVisible { get; set; }
        public Image HeaderImage { get; set; }
        public Size HeaderImageSize { get; set; }
        public eWizardTitleImageAlignment HeaderImageAlignment { get; set; }
        public int HeaderHeight { get; set; } = 90;
        public string BackButtonText { get => buttonBack.Text; set => SetText(buttonBack, value); }
        public string NextButtonText { get => buttonNext.Text; set => SetText(buttonNext, value); }
        public string FinishButtonText { get => buttonFinish.Text; set => SetText(buttonFinish, value); }
        public string CancelButtonText { get => buttonCancel.Text; set => SetText(buttonCancel, value); }
        void SetText(ButtonX b, string text) { b.Text = text; PerformLayout(); }
        public int FinishButtonTabIndex { get => buttonFinish.TabIndex; set => buttonFinish.TabIndex = value; }

        public event CancelEventHandler FinishButtonClick;
        public event CancelEventHandler CancelButtonClick;
        public event WizardCancelPageChangeEventHandler WizardPageChanging;

        /// <summary>Shows the page after raising its BeforePageDisplayed (unless that cancels).</summary>
        public WizardPage SelectedPage
        {
            get => selected;
            set { if (value != null && value != selected) ShowPage(new WizardCancelPageChangeEventArgs(value, selected, eWizardPageChangeSource.Code)); }
        }

        public void NavigateNext() => Navigate(true);

        void Navigate(bool next)
        {
            WizardPage old = selected;
            if (old == null) return;
            var ce = new CancelEventArgs();
            if (next) old.OnNextButtonClick(ce); else old.OnBackButtonClick(ce);
            // Cancel is read right after the handler returns (async handlers set it before their first await);
            // a handler that already moved the wizard itself ends this navigation too.
            if (ce.Cancel || selected != old) return;
            int i = WizardPages.IndexOf(old) + (next ? 1 : -1);
            if (i < 0 || i >= WizardPages.Count) return;
            var e = new WizardCancelPageChangeEventArgs(WizardPages[i], old,
                next ? eWizardPageChangeSource.NextButton : eWizardPageChangeSource.BackButton);
            WizardPageChanging?.Invoke(this, e);
            if (!e.Cancel && e.NewPage != null) ShowPage(e);
        }

        void ShowPage(WizardCancelPageChangeEventArgs e)
        {
            e.NewPage.OnBeforePageDisplayed(e);
            if (e.Cancel) return;
            selected = e.NewPage;
            selected.Visible = true;
            foreach (WizardPage p in WizardPages) if (p != selected) p.Visible = false;
            UpdateView();
        }

        internal void PageAdded(WizardPage page)
        {
            if (selected == null) selected = page;
            page.Visible = page == selected;
            Controls.Add(page);
            UpdateView();
        }

        internal void UpdateView()
        {
            PerformLayout();
            UpdateButtons();
            Invalidate();
        }

        void UpdateButtons()
        {
            int i = selected == null ? -1 : WizardPages.IndexOf(selected), n = WizardPages.Count;
            buttonBack.Enabled = State(selected?.BackButtonEnabled, i > 0);
            buttonNext.Enabled = State(selected?.NextButtonEnabled, i >= 0 && i < n - 1);
            buttonCancel.Enabled = State(selected?.CancelButtonEnabled, true);
            buttonFinish.Enabled = i >= 0 && i == n - 1;
        }

        static bool State(eWizardButtonState? s, bool auto) => s == null || s == eWizardButtonState.Auto ? auto : s == eWizardButtonState.True;

        int X(int v) => (int)Math.Round(v * scale.Width);
        int Y(int v) => (int)Math.Round(v * scale.Height);

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            scale = new SizeF(scale.Width * factor.Width, scale.Height * factor.Height);
        }

        Rectangle PageBounds(WizardPage p)
        {
            Size c = ClientSize;
            return p.InteriorPage
                ? new Rectangle(X(7), Y(HeaderHeight + 12), c.Width - X(14), c.Height - Y(FooterHeight + HeaderHeight + 24))
                : new Rectangle(0, 0, c.Width, c.Height - Y(FooterHeight));
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            Size c = ClientSize;
            int x = c.Width - X(8);
            foreach (ButtonX b in new[] { buttonCancel, buttonFinish, buttonNext, buttonBack })
            {
                b.Width = Math.Max(X(75), TextRenderer.MeasureText(b.Text, b.Font).Width + 12);
                x -= b.Width;
                b.Location = new Point(x, c.Height - Y(FooterHeight) + (Y(FooterHeight) - b.Height) / 2);
                x -= X(b == buttonFinish ? 12 : b == buttonNext ? 2 : 6);
            }
            foreach (WizardPage p in WizardPages) p.Bounds = PageBounds(p);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int w = ClientSize.Width, fy = ClientSize.Height - Y(FooterHeight);
            Color line = HeaderStyle.BorderBottomColor.IsEmpty ? SystemColors.ControlDark : HeaderStyle.BorderBottomColor;
            if (FooterStyle.BackColor.A == 255)
                using (var b = new SolidBrush(FooterStyle.BackColor)) g.FillRectangle(b, 0, fy, w, Y(FooterHeight));
            using (var pen = new Pen(line)) g.DrawLine(pen, 0, fy, w, fy);
            if (selected == null || !selected.InteriorPage) return;

            int h = Y(HeaderHeight);
            if (HeaderStyle.BackColor.A == 255)
                using (var b = new SolidBrush(HeaderStyle.BackColor)) g.FillRectangle(b, 0, 0, w, h);
            if (HeaderStyle.BorderBottom != eStyleBorderType.None)
                using (var pen = new Pen(line, Math.Max(1, HeaderStyle.BorderBottomWidth))) g.DrawLine(pen, 0, h - 1, w, h - 1);
            bool imageLeft = HeaderImageAlignment == eWizardTitleImageAlignment.Left;
            int right = w - X(12);
            if (HeaderImage != null)
            {
                Size s = HeaderImageSize.IsEmpty ? HeaderImage.Size : HeaderImageSize;
                int ix = imageLeft ? X(12) : right - s.Width;
                g.DrawImage(HeaderImage, ix, (h - s.Height) / 2, s.Width, s.Height);
                if (!imageLeft) right = ix - X(8);
            }
            Font tf = HeaderCaptionFont ?? Font, df = HeaderDescriptionFont ?? Font;
            int tx = X(imageLeft ? HeaderTitleIndent : 12), dx = X(imageLeft ? HeaderDescriptionIndent : 12), th = tf.Height + 4, ty = Y(12);
            const TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis;
            TextRenderer.DrawText(g, selected.PageTitle, tf, new Rectangle(tx, ty, right - tx, th), ForeColor, flags | TextFormatFlags.SingleLine);
            if (HeaderDescriptionVisible)
                TextRenderer.DrawText(g, selected.PageDescription, df, new Rectangle(dx, ty + th + 4, right - dx, h - th - 2 * ty),
                    ForeColor, flags | TextFormatFlags.WordBreak);
        }
    }
}
