/*
 * Runs a multi-page update wizard for the main application. It reads the licence for a data folder
 * from that folder's database and checks the licence and the wizard's own version online. It then
 * works out which components are out of date, downloads and unpacks them, and can copy assemblies
 * to a local folder. After that it records force-update and version settings, runs the database
 * update through reflection, and logs the update online when the form closes. Each WizardPage has
 * a BeforePageDisplayed handler that sets localised texts and builds its grid, and a
 * NextButtonClick handler that does that page's work. Long work cancels the Next click, runs
 * asynchronously, and calls wizard.NavigateNext when it is done; done flags let that second Next
 * click pass straight through. Pages share state through static Globals, above all
 * Globals.dtVallavanVersions, whose rows carry per-component needed/completed/error/unzipped flags
 * and a num index that matches grid rows and download clients.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using System.IO;
using DevComponents.DotNetBar.Controls;
using DevComponents.DotNetBar.Rendering;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Data.SqlClient;
using Microsoft.Win32;
using DevComponents.DotNetBar.Validator;
using MercatorApi;

namespace RalmeTia
{
    /// <summary>
    /// Form holding the DotNetBar Wizard control; wizard_WizardPageChanging decides which pages are
    /// skipped, and the page handlers below pass control to each other through the shared flags
    /// declared next.
    /// </summary>
    public class WizardForm : Form
    {
        private IContainer components = null;
        /// <summary>
        /// Set once the certificate callback has been added in wizardPage01_NextButtonClick. Going
        /// Back to page 01 and pressing Next again then does not chain a second copy of the
        /// delegate onto the process-wide ServicePointManager callback.
        /// </summary>
        private bool allowSslCertifErrorForIntranetDone = false;
        /// <summary>
        /// Written by readVallavanVersion through its out argument. It is true when no row is left
        /// in Globals.dtVallavanVersions after unneeded rows are removed, and
        /// wizard_WizardPageChanging then skips the download and unzip pages.
        /// </summary>
        private bool nothingToDownload = false;
        /// <summary>
        /// appVersion, appPage and connectorVersion hold what readLatestVersions read from the
        /// server for the external accounting add-on: the app version, the download name that
        /// becomes the zip column of the added row, and the connector version. readVallavanVersion
        /// adds rows for them only when they are non-empty.
        /// </summary>
        private string appVersion = null;
        private string appPage = null;
        private string connectorVersion = null;
        /// <summary>
        /// Set only after the component version XML has been read successfully. The Next click
        /// raised by wizard.NavigateNext in webClient10_DownloadDataCompleted then passes through
        /// instead of starting the licence check again; the flag is cleared each time page 10 is
        /// shown.
        /// </summary>
        private bool done10 = false;
        /// <summary>
        /// Set once every needed row is downloaded without error, so the Next click from
        /// NavigateNext on page 20 does not start new downloads.
        /// </summary>
        private bool done20 = false;
        /// <summary>
        /// Grid row (equal to the row's num) of the component currently being unpacked.
        /// unzipProgress and the unzip helpers use it because the zipper's progress callback
        /// carries no row.
        /// </summary>
        private int currentRow = -1;
        /// <summary>
        /// Non-null only while page 20 downloads are running. FormClosing uses it to cancel them
        /// and defer closing, and webClient20_DownloadFileCompleted disposes the clients and sets
        /// it back to null once every row is completed.
        /// </summary>
        private List<HttpClient> webClients = null;
        /// <summary>
        /// Rows shown on page 40: the display name, the DLL name, and a copyaborted flag per
        /// assembly to copy into the local folder.
        /// </summary>
        private DataTable dtLocalRess = null;
        /// <summary>
        /// done_40 is set when every copy on page 40 has reported back, so a retry first clears the
        /// error flags and bars. done_40_ok is set only when every copy reported OK, and it lets
        /// the Next click raised by NavigateNext through.
        /// </summary>
        private bool done_40 = false;
        private bool done_40_ok = false;
        /// <summary>
        /// Created on the first invalid activation code on page 97 and reused afterwards to mark
        /// the code box red.
        /// </summary>
        private Highlighter highlighter = null;
        /// <summary>
        /// Set by showError. It stops the automatic jump to page 99 and lets the next Next click on
        /// page 98 pass without running the database update again.
        /// </summary>
        private bool errorWhenRunDbUpdate = false;
        /// <summary>
        /// Set when the final page is shown. FormClosing sends the update log only after this
        /// point.
        /// </summary>
        private bool page99Reached = false;
        /// <summary>
        /// Set by logUpdate after its web call. FormClosing cancels the first close to run
        /// logUpdate, which calls Close again, and this flag stops a second round.
        /// </summary>
        internal bool logUpdateDone = false;

        /// <summary>
        /// Registers this form in _Divers, stores the main directory, localises the button texts,
        /// and shows the intranet and no-log boxes only when the hosts file holds all three
        /// expected markers.
        /// </summary>
        public WizardForm(string mainDir, ResolveEventHandler resolveEventHandler)
        {
            _Divers.wizardForm = this;
            Globals.MainDir = mainDir;
            this.InitializeComponent();
            this.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("RalmeTia.update_orange.ico"));
            this.wizard.BackColor = Globals.backColor;
            // The designer size becomes the minimum size, so the window cannot shrink below its
            // initial layout.
            this.MinimumSize = base.Size;
            Globals.styleManager.ManagerStyle = DevComponents.DotNetBar.eStyle.Office2007Silver;
            wizard.NextButtonText = _Divers.Iif_langue("Suivant >");
            wizard.BackButtonText = _Divers.Iif_langue("< Précédent");
            wizard.FinishButtonText = _Divers.Iif_langue("Terminé");
            wizard.CancelButtonText = Api.Iif_langue(Globals.Langue, 1);
            this.wizard.HeaderDescriptionVisible = true;
            this.wizard.HeaderImageAlignment = eWizardTitleImageAlignment.Right;
            panelWarningFramework.Visible = false;
            string hosts = null;
            // A missing or unreadable hosts file is ignored; hosts stays null and
            // Globals.chez_nous keeps its previous value.
            try
            {
                hosts = Api.FileToStr(@"C:\Windows\System32\drivers\etc\hosts");
            }
            catch { }
            // All three markers must be present for Globals.chez_nous to be true. Besides showing
            // and pre-checking the two boxes below, this flag makes readTestLicence accept a
            // licence check that failed.
            if (!string.IsNullOrWhiteSpace(hosts))
                Globals.chez_nous = hosts.Contains("192.168.2.110") && hosts.Contains("localwebservice") && hosts.Contains("# A94A8FE5CCB19BA61C4C0873D391E987982FBBD3");
            checkBoxIntranet.Visible = Globals.chez_nous;
            checkBoxIntranet.Checked = Globals.chez_nous;
            checkBoxNoLog.Visible = Globals.chez_nous;
            checkBoxNoLog.Checked = Globals.chez_nous;
            Api.ApiLangue = Globals.Langue;
            // Messages raised by Api through StopEvent are shown by _Divers.Stop in Api_StopEvent
            // and marked as handled there.
            Api.StopEvent += new Api.StopEventHandler(Api_StopEvent);
        }

        private void Api_StopEvent(object sender, StopEventArgs e)
        {
            _Divers.Stop(e.Message);
            e.Handled = true;
        }
        
        /// <summary>
        /// Sets the header image, runs the page 01 setup once by hand, restyles the four private
        /// navigation buttons, and sets the progress-bar and text colours used on every page.
        /// </summary>
        private void WizardForm_Load(object sender, EventArgs e)
        {
            string conf = Assembly.GetExecutingAssembly().Location + ".config";
            if (!File.Exists(conf))
                File.Delete(conf);
            Stream iconstr = Assembly.GetExecutingAssembly().GetManifestResourceStream("RalmeTia.Resources.vallavan_header_core.png");
            wizard.HeaderImageSize = new Size(48, 48);
            wizard.HeaderImage = Image.FromStream(iconstr);
            // The null sender is the only case in which wizardPage01_BeforePageDisplayed reads the
            // default language from Mercator.vallavan, so every text set afterwards uses that
            // language.
            wizardPage01_BeforePageDisplayed(null, null);
            foreach (string a in new string[] { "buttonCancel", "buttonFinish", "buttonNext", "buttonBack" })
            {
                // The Wizard keeps its navigation buttons in non-public fields, so they are
                // fetched by field name through reflection. If a name were absent from the Wizard
                // type, GetField would return null and this line would throw.
                ButtonX b = (ButtonX)typeof(Wizard).GetField(a, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
                b.AccessibleRole = AccessibleRole.PushButton;
                b.BackColor = ColorTranslator.FromHtml("#33a8b8");
                b.ColorTable = DevComponents.DotNetBar.eButtonColor.Office2007WithBackground;
                b.ThemeAware = false;
                b.TextColor = ColorTranslator.FromHtml("#353535");
                ButtonItem c = b.ButtonItem;
                c.Flat = true;
                c.FlatBackColor = ColorTranslator.FromHtml("#33a8b8");
                c.FlatDisabledBackColor = Color.LightGray;
                c.FlatHoverForeColor = Color.OrangeRed;
            }
            // The cast expects the global renderer to be an Office2007Renderer. Changing its
            // colour table recolours the progress bars it draws, including the grid progress
            // columns on pages 20, 30 and 40.
            Office2007Renderer r = GlobalManager.Renderer as Office2007Renderer;
            r.ColorTable.ProgressBarItem.BackgroundColors = new DevComponents.DotNetBar.GradientColorTable(Color.White, Color.White);
            r.ColorTable.ProgressBarItem.Chunk = new DevComponents.DotNetBar.GradientColorTable(ColorTranslator.FromHtml("#33a8b8"), ColorTranslator.FromHtml("#33a8b8"));
            r.ColorTable.ProgressBarItem.ChunkShadow = new DevComponents.DotNetBar.GradientColorTable(ColorTranslator.FromHtml("#33a8b8"), ColorTranslator.FromHtml("#33a8b8"));
            r.ColorTable.ProgressBarItemError.BackgroundColors = new DevComponents.DotNetBar.GradientColorTable(Color.DarkGray, Color.DarkGray);
            wizard.ForeColor = ColorTranslator.FromHtml("#353535");
            checkBox32bits.ForeColor = wizard.ForeColor;
            checkBoxIntranet.ForeColor = wizard.ForeColor;
            label11.ForeColor = wizard.ForeColor;
            label12.ForeColor = wizard.ForeColor;
            label13.ForeColor = wizard.ForeColor;
            Label021.ForeColor = wizard.ForeColor;
            checkBoxLocal.ForeColor = wizard.ForeColor;
            label151.ForeColor = wizard.ForeColor;
            checkBoxNoLog.ForeColor = wizard.ForeColor;
            checkBoxForceUpdate.ForeColor = wizard.ForeColor;
            checkBoxUpdateVersion.ForeColor = wizard.ForeColor;
            label991.ForeColor = wizard.ForeColor;
        }

        private void WizardForm_Shown(object sender, EventArgs e)
        {
            MercatorWM.WMdll.SetForegroundWindow(this.Handle);
        }

        /// <summary>
        /// Closing from Cancel needs confirmation; answering no leaves the wizard on its current
        /// page.
        /// </summary>
        private void wizard_CancelButtonClick(object sender, CancelEventArgs e)
        {
            if (_Divers.AnswerYesNo(_Divers.Iif_langue("Fermer l'assistant ?")))
                Close();
        }

        private void wizard_FinishButtonClick(object sender, CancelEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing can be deferred in two cases. While downloads run, it cancels them, drops the
        /// list, cancels this close and relies on a one-shot timer to call Close again. After page
        /// 99 with logging enabled, a licence id and at least one needed component, it starts
        /// logUpdate and cancels, and logUpdate closes the form when its web call ends.
        /// </summary>
        private void WizardForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // stopper les downloads
            if (this.webClients != null)
            {
                foreach (HttpClient wc in this.webClients)
                {
                    // Only busy clients are cancelled; their completion handler sees Cancelled and
                    // returns without touching the table.
                    if (wc.IsBusy)
                        wc.CancelAsync();
                }
                this.webClients = null;
                e.Cancel = true;
                RalmeTia._BaseClasses.TimerOneShot timer_quit_after_cancelasync = new RalmeTia._BaseClasses.TimerOneShot(timer_quit_after_cancelasync_Tick);
                timer_quit_after_cancelasync.Tick += timer_quit_after_cancelasync_Tick;
            }
            if (page99Reached && !this.checkBoxNoLog.Checked && Globals.IdLicence != null && !this.logUpdateDone)
            {
                // Compute counts the rows whose needed flag is true; with a count of zero nothing
                // was updated and no log is sent.
                if (Globals.dtVallavanVersions != null && Api.ConvertToInt32(Globals.dtVallavanVersions.Compute("count(name)", "needed=1")) > 0)
                {
                    logUpdate();
                    e.Cancel = true;
                }
            }
        }

        private void timer_quit_after_cancelasync_Tick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Deletes each temporary zip named in the file column (empty for rows that were not
        /// needed), ignoring delete errors. It then stores the main directory under the current
        /// user's registry key, but only when that key already exists; a registry error is shown.
        /// </summary>
        private void WizardForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // puliture
            if (Globals.dtVallavanVersions != null)
            {
                foreach (DataRow dr in Globals.dtVallavanVersions.Rows)
                {
                    string file = dr["file"].ToString();
                    if (file != "" && File.Exists(file))
                        try { File.Delete(file); } catch { }
                }
            }
            try
            {
                RegistryKey r = Registry.CurrentUser.OpenSubKey(@"Software\Zallarel\Mercator",true);
                if (r != null)
                {
                    r.SetValue("InstallDirVallavan", Globals.MainDir);
                    r.Close();
                }
            }
            catch (Exception ex) { _Divers.Stop("Registry CurrentUser\\Software\\Zallarel\\Mercator : " + ex.Message + (ex.InnerException != null ? "\r\n" + ex.InnerException.Message : "")); }
        }

        /// <summary>
        /// Redirects Next and Back to skip pages, and later rules overwrite e.NewPage set by
        /// earlier ones. For example, with nothing to download, no local copy, no Mercator.path
        /// file and a target version not above the current one, Next goes 01 → 02 → 10 → 95 → 98,
        /// or to 99 instead of 98 when the 32-bit condition holds.
        /// </summary>
        private void wizard_WizardPageChanging(object sender, WizardCancelPageChangeEventArgs e)
        {
            // Nothing to download and no local copy: from the licence check go straight to page
            // 95, and back again.
            if (nothingToDownload && !Globals.needToCopyDllsToLocalDir)
            {
                if (e.OldPage == wizardPage10 && e.PageChangeSource == eWizardPageChangeSource.NextButton)
                    e.NewPage = wizardPage95;
                if (e.OldPage == wizardPage95 && e.PageChangeSource == eWizardPageChangeSource.BackButton)
                    e.NewPage = wizardPage10;
            }
            else if (nothingToDownload && Globals.needToCopyDllsToLocalDir)
            {
                if (e.OldPage == wizardPage10 && e.PageChangeSource == eWizardPageChangeSource.NextButton)
                    e.NewPage = wizardPage40;
                if (e.OldPage == wizardPage40 && e.PageChangeSource == eWizardPageChangeSource.BackButton)
                    e.NewPage = wizardPage10;
            }
            else
            {
                if (e.OldPage == wizardPage30 && e.PageChangeSource == eWizardPageChangeSource.NextButton && !Globals.needToCopyDllsToLocalDir)
                    e.NewPage = wizardPage95;
                if (e.OldPage == wizardPage95 && e.PageChangeSource == eWizardPageChangeSource.BackButton && !Globals.needToCopyDllsToLocalDir)
                    e.NewPage = wizardPage30;
            }
            // Without a Mercator.path file the local installation page 05 is skipped in both
            // directions.
            if (!File.Exists(Globals.MainDir + "mercator.path"))
            {
                if (e.OldPage == wizardPage02 && e.PageChangeSource == eWizardPageChangeSource.NextButton)
                    e.NewPage = wizardPage10;
                if (e.OldPage == wizardPage10 && e.PageChangeSource == eWizardPageChangeSource.BackButton)
                    e.NewPage = wizardPage02;
            }
            // When the licence's stored version is already at or above Globals.targetVersion, the
            // version page 97 is skipped. Next from 95 goes to 99 when the framework is not 40,
            // the 32-bit box is ticked and the system is 64-bit, and to 98 otherwise; Back from
            // that same page returns to 95.
            if (Globals.targetVersion.CompareTo(Globals.Version) <= 0)
            {
                if (e.OldPage == wizardPage95 && e.PageChangeSource == eWizardPageChangeSource.NextButton)
                    e.NewPage = (Globals.frameworkVersion != 40 && checkBox32bits.Checked && Globals.is64Bits) ? wizardPage99 : wizardPage98;
                if (e.OldPage == ((Globals.frameworkVersion != 40 && checkBox32bits.Checked && Globals.is64Bits) ? wizardPage99 : wizardPage98) && e.PageChangeSource == eWizardPageChangeSource.BackButton)
                    e.NewPage = wizardPage95;
            }
            else if (Globals.frameworkVersion != 40 && checkBox32bits.Checked && Globals.is64Bits)
            {
                if (e.OldPage == wizardPage97 && e.PageChangeSource == eWizardPageChangeSource.NextButton)
                    e.NewPage = wizardPage99;
                if (e.OldPage == wizardPage99 && e.PageChangeSource == eWizardPageChangeSource.BackButton)
                    e.NewPage = wizardPage97;
            }
        }

        private void buttonDownloadFramework_Click(object sender, EventArgs e)
        {
            Api.WebNavigate("https://dotnet.microsoft.com/download/dotnet-framework/net48");
        }

        /// <summary>
        /// Shared by grids 20, 30 and 40 so that they show status without a highlighted row.
        /// </summary>
        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            ((DataGridView)sender).ClearSelection();
        }
        #region vue
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the wizard, its eleven pages in display order and their controls, and wires the
        /// page handlers. Most texts set here are replaced at run time by the localised strings
        /// assigned in each BeforePageDisplayed handler.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle styleWizardPage02_grid021 = new DataGridViewCellStyle();
            DataGridViewCellStyle styleWizardPage10_grid20 = new DataGridViewCellStyle();
            DataGridViewCellStyle styleWizardPage30_grid30 = new DataGridViewCellStyle();
            DataGridViewCellStyle styleWizardPage40_grid =  new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardForm));
            this.wizard = new DevComponents.DotNetBar.Wizard();
            this.wizardPage01 = new DevComponents.DotNetBar.WizardPage();
            this.panelWarningFramework = new System.Windows.Forms.Panel();
            this.buttonDownloadFramework = new System.Windows.Forms.Button();
            this.labelWarningFramework = new System.Windows.Forms.Label();
            this.pictureBoxWarningFramework = new System.Windows.Forms.PictureBox();
            this.checkBox32bits = new System.Windows.Forms.CheckBox();
            this.checkBoxIntranet = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.wizardPage98 = new DevComponents.DotNetBar.WizardPage();
            this.Label981 = new System.Windows.Forms.Label();
            this.wizardPage02 = new DevComponents.DotNetBar.WizardPage();
            this.Label021 = new System.Windows.Forms.Label();
            this.grid021 = new System.Windows.Forms.DataGridView();
            this.wizardPage05 = new DevComponents.DotNetBar.WizardPage();
            this.linkLabelWarningLocalRess = new System.Windows.Forms.LinkLabel();
            this.checkBoxLocal = new System.Windows.Forms.CheckBox();
            this.label151 = new System.Windows.Forms.Label();
            this.textBoxLocalDir = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.wizardPage10 = new DevComponents.DotNetBar.WizardPage();
            this.checkBoxNoLog = new System.Windows.Forms.CheckBox();
            this.loadingCircle10 = new MRG.Controls.UI.LoadingCircle();
            this.wizardPage20 = new DevComponents.DotNetBar.WizardPage();
            this.grid20 = new DevComponents.DotNetBar.Controls.DataGridViewX();
            this.wizardPage30 = new DevComponents.DotNetBar.WizardPage();
            this.grid30 = new DevComponents.DotNetBar.Controls.DataGridViewX();
            this.wizardPage40 = new DevComponents.DotNetBar.WizardPage();
            this.grid40 = new DevComponents.DotNetBar.Controls.DataGridViewX();
            this.wizardPage95 = new DevComponents.DotNetBar.WizardPage();
            this.checkBoxForceUpdate = new System.Windows.Forms.CheckBox();
            this.wizardPage97 = new DevComponents.DotNetBar.WizardPage();
            this.maskedTextBoxCode = new DevComponents.DotNetBar.Controls.MaskedTextBoxAdv();
            this.checkBoxUpdateVersion = new System.Windows.Forms.CheckBox();
            this.wizardPage99 = new DevComponents.DotNetBar.WizardPage();
            this.pictureBoxFlag = new System.Windows.Forms.PictureBox();
            this.label991 = new System.Windows.Forms.Label();
            this.loadingCircle98 = new MRG.Controls.UI.LoadingCircle();
            this.loadingCircle99 = new MRG.Controls.UI.LoadingCircle();
            wizard.SuspendLayout();
            this.wizardPage01.SuspendLayout();
            this.panelWarningFramework.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBoxWarningFramework)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).BeginInit();
            this.wizardPage02.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.grid021)).BeginInit();
            this.wizardPage05.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBox2)).BeginInit();
            this.wizardPage10.SuspendLayout();
            this.wizardPage20.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.grid20)).BeginInit();
            this.wizardPage30.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.grid30)).BeginInit();
            this.wizardPage40.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.grid40)).BeginInit();
            this.wizardPage95.SuspendLayout();
            this.wizardPage97.SuspendLayout();
            this.wizardPage99.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBoxFlag)).BeginInit();
            this.SuspendLayout();
            // 
            // wizard
            // 
            this.wizard.BackColor = System.Drawing.Color.White;
            this.wizard.ButtonStyle = DevComponents.DotNetBar.eWizardStyle.Office2007;
            this.wizard.CancelButtonText = "Cancel";
            this.wizard.Cursor = System.Windows.Forms.Cursors.Default;
            this.wizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizard.FinishButtonTabIndex = 3;
            this.wizard.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // 
            // 
            this.wizard.FooterStyle.BackColor = System.Drawing.Color.Transparent;
            this.wizard.FooterStyle.Class = "";
            this.wizard.FooterStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizard.ForeColor = System.Drawing.Color.Black;
            this.wizard.HeaderCaptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.wizard.HeaderDescriptionFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.wizard.HeaderDescriptionIndent = 62;
            this.wizard.HeaderDescriptionVisible = false;
            this.wizard.HeaderHeight = 90;
            this.wizard.HeaderImageAlignment = DevComponents.DotNetBar.eWizardTitleImageAlignment.Left;
            // 
            // 
            // 
            this.wizard.HeaderStyle.BackColor = System.Drawing.Color.Transparent;
            this.wizard.HeaderStyle.BackColorGradientAngle = 90;
            this.wizard.HeaderStyle.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.wizard.HeaderStyle.BorderBottomColor = System.Drawing.Color.FromArgb(((int) (((byte) (121)))), ((int) (((byte) (157)))), ((int) (((byte) (182)))));
            this.wizard.HeaderStyle.BorderBottomWidth = 1;
            this.wizard.HeaderStyle.BorderColor = System.Drawing.SystemColors.Control;
            this.wizard.HeaderStyle.BorderLeftWidth = 1;
            this.wizard.HeaderStyle.BorderRightWidth = 1;
            this.wizard.HeaderStyle.BorderTopWidth = 1;
            this.wizard.HeaderStyle.Class = "";
            this.wizard.HeaderStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizard.HeaderStyle.TextAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Center;
            this.wizard.HeaderStyle.TextColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.wizard.HeaderTitleIndent = 62;
            this.wizard.HelpButtonVisible = false;
            this.wizard.LicenseKey = "YOUR-DOTNETBAR-LICENSE-KEY";
            this.wizard.Location = new System.Drawing.Point(0, 0);
            this.wizard.Name = "wizard";
            this.wizard.Size = new System.Drawing.Size(518, 410);
            this.wizard.TabIndex = 0;
            this.wizard.WizardPages.AddRange(new DevComponents.DotNetBar.WizardPage[] {
            this.wizardPage01,
            this.wizardPage02,
            this.wizardPage05,
            this.wizardPage10,
            this.wizardPage20,
            this.wizardPage30,
            this.wizardPage40,
            this.wizardPage95,
            this.wizardPage97,
            this.wizardPage98,
            this.wizardPage99});
            this.wizard.FinishButtonClick += new System.ComponentModel.CancelEventHandler(this.wizard_FinishButtonClick);
            this.wizard.CancelButtonClick += new System.ComponentModel.CancelEventHandler(this.wizard_CancelButtonClick);
            this.wizard.WizardPageChanging += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizard_WizardPageChanging);
            // 
            // wizardPage01
            // 
            this.wizardPage01.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage01.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage01.Controls.Add(this.panelWarningFramework);
            this.wizardPage01.Controls.Add(this.checkBox32bits);
            this.wizardPage01.Controls.Add(this.checkBoxIntranet);
            this.wizardPage01.Controls.Add(this.label11);
            this.wizardPage01.Controls.Add(this.label12);
            this.wizardPage01.Controls.Add(this.label13);
            this.wizardPage01.Controls.Add(this.pictureBox1);
            this.wizardPage01.InteriorPage = false;
            this.wizardPage01.Location = new System.Drawing.Point(0, 0);
            this.wizardPage01.Name = "wizardPage01";
            this.wizardPage01.Size = new System.Drawing.Size(518, 364);
            // 
            // 
            // 
            this.wizardPage01.Style.Class = "";
            this.wizardPage01.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage01.StyleMouseDown.Class = "";
            this.wizardPage01.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage01.StyleMouseOver.Class = "";
            this.wizardPage01.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage01.TabIndex = 7;
            this.wizardPage01.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage01_BeforePageDisplayed);
            this.wizardPage01.NextButtonClick += new CancelEventHandler(this.wizardPage01_NextButtonClick);
            // 
            // panelWarningFramework
            // 
            this.panelWarningFramework.BackColor = System.Drawing.Color.White;
            this.panelWarningFramework.Controls.Add(this.buttonDownloadFramework);
            this.panelWarningFramework.Controls.Add(this.labelWarningFramework);
            this.panelWarningFramework.Controls.Add(this.pictureBoxWarningFramework);
            this.panelWarningFramework.Location = new System.Drawing.Point(213, 256);
            this.panelWarningFramework.Name = "panelWarningFramework";
            this.panelWarningFramework.Size = new System.Drawing.Size(298, 72);
            this.panelWarningFramework.TabIndex = 122;
            // 
            // buttonDownloadFramework
            // 
            this.buttonDownloadFramework.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDownloadFramework.ForeColor = System.Drawing.Color.Red;
            this.buttonDownloadFramework.Location = new System.Drawing.Point(80, 45);
            this.buttonDownloadFramework.Name = "buttonDownloadFramework";
            this.buttonDownloadFramework.Size = new System.Drawing.Size(141, 23);
            this.buttonDownloadFramework.TabIndex = 125;
            this.buttonDownloadFramework.Text = "Télécharger";
            this.buttonDownloadFramework.UseVisualStyleBackColor = true;
            this.buttonDownloadFramework.Click += new EventHandler(this.buttonDownloadFramework_Click);
            // 
            // labelWarningFramework
            // 
            this.labelWarningFramework.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.labelWarningFramework.BackColor = System.Drawing.Color.Transparent;
            this.labelWarningFramework.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelWarningFramework.ForeColor = System.Drawing.Color.Red;
            this.labelWarningFramework.Location = new System.Drawing.Point(42, 4);
            this.labelWarningFramework.Name = "labelWarningFramework";
            this.labelWarningFramework.Size = new System.Drawing.Size(253, 38);
            this.labelWarningFramework.TabIndex = 124;
            this.labelWarningFramework.Text = "Le framework .net 4.8 devra bientôt être installé.";
            // 
            // pictureBoxWarningFramework
            // 
            this.pictureBoxWarningFramework.Image = global::RalmeTia.Properties.Resources.warningred;
            this.pictureBoxWarningFramework.Location = new System.Drawing.Point(5, 3);
            this.pictureBoxWarningFramework.Name = "pictureBoxWarningFramework";
            this.pictureBoxWarningFramework.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxWarningFramework.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxWarningFramework.TabIndex = 122;
            this.pictureBoxWarningFramework.TabStop = false;
            // 
            // checkBox32bits
            // 
            this.checkBox32bits.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.checkBox32bits.AutoSize = true;
            this.checkBox32bits.ForeColor = System.Drawing.Color.Black;
            this.checkBox32bits.Location = new System.Drawing.Point(213, 219);
            this.checkBox32bits.Name = "checkBox32bits";
            this.checkBox32bits.Size = new System.Drawing.Size(221, 17);
            this.checkBox32bits.TabIndex = 2;
            this.checkBox32bits.Text = "Version fonctionnant toujours en 32 bits ";
            this.checkBox32bits.UseVisualStyleBackColor = true;
            this.checkBox32bits.Visible = false;
            // 
            // checkBoxIntranet
            // 
            this.checkBoxIntranet.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.checkBoxIntranet.AutoSize = true;
            this.checkBoxIntranet.ForeColor = System.Drawing.Color.Black;
            this.checkBoxIntranet.Location = new System.Drawing.Point(19, 340);
            this.checkBoxIntranet.Name = "checkBoxIntranet";
            this.checkBoxIntranet.Size = new System.Drawing.Size(122, 17);
            this.checkBoxIntranet.TabIndex = 117;
            this.checkBoxIntranet.Text = "A partir de l\'intranet";
            this.checkBoxIntranet.UseVisualStyleBackColor = true;
            this.checkBoxIntranet.Visible = false;
            // 
            // label11
            // 
            this.label11.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.label11.BackColor = System.Drawing.Color.Transparent;
            this.label11.Font = new System.Drawing.Font("Tahoma", 16F);
            this.label11.ForeColor = System.Drawing.Color.Black;
            this.label11.Location = new System.Drawing.Point(210, 18);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(294, 82);
            this.label11.TabIndex = 0;
            this.label11.Text = "Bienvenue dans l\'assistant de mise à jour de Mercator";
            // 
            // label12
            // 
            this.label12.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.label12.BackColor = System.Drawing.Color.Transparent;
            this.label12.ForeColor = System.Drawing.Color.Black;
            this.label12.Location = new System.Drawing.Point(210, 114);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(293, 96);
            this.label12.TabIndex = 1;
            this.label12.Text = "Cet assistant va vous guider tout au long du processus de mise à jour de votre confi" +
                "guration Mercator.";
            // 
            // label13
            // 
            this.label13.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.label13.BackColor = System.Drawing.Color.Transparent;
            this.label13.ForeColor = System.Drawing.Color.Black;
            this.label13.Location = new System.Drawing.Point(210, 341);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(197, 13);
            this.label13.TabIndex = 3;
            this.label13.Text = "Pour continuer, cliquez sur Suivant.";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::RalmeTia.Properties.Resources.vallavan;
            this.pictureBox1.Location = new System.Drawing.Point(19, 17);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(149, 290);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // wizardPage98
            // 
            this.wizardPage98.AntiAlias = false;
            this.wizardPage98.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage98.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage98.Controls.Add(this.Label981);
            this.wizardPage98.Controls.Add(this.loadingCircle98);
            this.wizardPage98.Location = new System.Drawing.Point(7, 102);
            this.wizardPage98.Name = "wizardPage98";
            this.wizardPage98.PageDescription = "Cette étape va mettre à jour la base de données de Mercator.";
            this.wizardPage98.PageTitle = "DB Update";
            this.wizardPage98.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage98.Style.Class = "";
            this.wizardPage98.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage98.StyleMouseDown.Class = "";
            this.wizardPage98.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage98.StyleMouseOver.Class = "";
            this.wizardPage98.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage98.TabIndex = 8;
            this.wizardPage98.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage98_BeforePageDisplayed);
            this.wizardPage98.NextButtonClick += new CancelEventHandler(this.wizardPage98_NextButtonClick);
            // 
            // Label981
            // 
            this.Label981.ForeColor = System.Drawing.Color.Black;
            this.Label981.Location = new System.Drawing.Point(60, 30);
            this.Label981.Name = "Label981";
            this.Label981.Size = new System.Drawing.Size(401, 96);
            this.Label981.TabIndex = 2;
            this.Label981.Text = "Configuration mono-dossier : ";
            // 
            // wizardPage02
            // 
            this.wizardPage02.AntiAlias = false;
            this.wizardPage02.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage02.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage02.Controls.Add(this.Label021);
            this.wizardPage02.Controls.Add(this.grid021);
            this.wizardPage02.Location = new System.Drawing.Point(7, 102);
            this.wizardPage02.Name = "wizardPage02";
            this.wizardPage02.PageDescription = "Cette étape vous permet de sélectionner le dossier contenant la licence qui va ê" +
                "tre utilisée pour la mise à jour.";
            this.wizardPage02.PageTitle = "Sélection du dossier";
            this.wizardPage02.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage02.Style.Class = "";
            this.wizardPage02.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage02.StyleMouseDown.Class = "";
            this.wizardPage02.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage02.StyleMouseOver.Class = "";
            this.wizardPage02.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage02.TabIndex = 8;
            this.wizardPage02.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage02_BeforePageDisplayed);
            this.wizardPage02.NextButtonClick += new CancelEventHandler(this.wizardPage02_NextButtonClick);
            // 
            // Label021
            // 
            this.Label021.ForeColor = System.Drawing.Color.Black;
            this.Label021.Location = new System.Drawing.Point(60, 30);
            this.Label021.Name = "Label021";
            this.Label021.Size = new System.Drawing.Size(401, 96);
            this.Label021.TabIndex = 2;
            this.Label021.Text = "Configuration mono-dossier : ";
            // 
            // grid021
            // 
            this.grid021.AllowUserToAddRows = false;
            this.grid021.AllowUserToDeleteRows = false;
            this.grid021.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            this.grid021.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            styleWizardPage02_grid021.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            styleWizardPage02_grid021.BackColor = System.Drawing.SystemColors.Window;
            styleWizardPage02_grid021.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            styleWizardPage02_grid021.ForeColor = System.Drawing.Color.Black;
            styleWizardPage02_grid021.SelectionBackColor = System.Drawing.Color.DarkGray;
            styleWizardPage02_grid021.SelectionForeColor = System.Drawing.Color.Gray;
            styleWizardPage02_grid021.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.grid021.DefaultCellStyle = styleWizardPage02_grid021;
            this.grid021.GridColor = System.Drawing.Color.FromArgb(((int) (((byte) (208)))), ((int) (((byte) (215)))), ((int) (((byte) (229)))));
            this.grid021.Location = new System.Drawing.Point(59, 0);
            this.grid021.Name = "grid021";
            this.grid021.ReadOnly = true;
            this.grid021.RowHeadersVisible = false;
            this.grid021.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grid021.Size = new System.Drawing.Size(402, 218);
            this.grid021.TabIndex = 4;
            // 
            // wizardPage05
            // 
            this.wizardPage05.AntiAlias = false;
            this.wizardPage05.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage05.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage05.Controls.Add(this.linkLabelWarningLocalRess);
            this.wizardPage05.Controls.Add(this.checkBoxLocal);
            this.wizardPage05.Controls.Add(this.label151);
            this.wizardPage05.Controls.Add(this.textBoxLocalDir);
            this.wizardPage05.Controls.Add(this.pictureBox2);
            this.wizardPage05.Location = new System.Drawing.Point(7, 102);
            this.wizardPage05.Name = "wizardPage05";
            this.wizardPage05.PageDescription = "Lors de cette étape, l\'assistant va permettre de choisir un répertoire afin d\'éve" +
                "ntuellement installer les composants de Mercator sur un disque local.";
            this.wizardPage05.PageTitle = "Installation locale";
            this.wizardPage05.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage05.Style.Class = "";
            this.wizardPage05.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage05.StyleMouseDown.Class = "";
            this.wizardPage05.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage05.StyleMouseOver.Class = "";
            this.wizardPage05.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage05.TabIndex = 13;
            this.wizardPage05.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage05_BeforePageDisplayed);
            this.wizardPage05.NextButtonClick += new CancelEventHandler(this.wizardPage05_NextButtonClick);
            // 
            // linkLabelWarningLocalRess
            // 
            this.linkLabelWarningLocalRess.AutoSize = true;
            this.linkLabelWarningLocalRess.ForeColor = System.Drawing.Color.Black;
            this.linkLabelWarningLocalRess.LinkColor = System.Drawing.Color.Gray;
            this.linkLabelWarningLocalRess.Location = new System.Drawing.Point(60, 212);
            this.linkLabelWarningLocalRess.Name = "linkLabelWarningLocalRess";
            this.linkLabelWarningLocalRess.Size = new System.Drawing.Size(332, 18);
            this.linkLabelWarningLocalRess.TabIndex = 121;
            this.linkLabelWarningLocalRess.TabStop = true;
            this.linkLabelWarningLocalRess.Text = "Ce type d\'installation est obsolète. Plus d\'infos sur notre site web.";
            this.linkLabelWarningLocalRess.UseCompatibleTextRendering = true;
            // 
            // checkBoxLocal
            // 
            this.checkBoxLocal.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.checkBoxLocal.AutoSize = true;
            this.checkBoxLocal.ForeColor = System.Drawing.Color.Black;
            this.checkBoxLocal.Location = new System.Drawing.Point(60, 33);
            this.checkBoxLocal.Name = "checkBoxLocal";
            this.checkBoxLocal.Size = new System.Drawing.Size(166, 17);
            this.checkBoxLocal.TabIndex = 118;
            this.checkBoxLocal.Text = "Installer dans répertoire local";
            this.checkBoxLocal.UseVisualStyleBackColor = true;
            // 
            // label151
            // 
            this.label151.ForeColor = System.Drawing.Color.Black;
            this.label151.Location = new System.Drawing.Point(57, 89);
            this.label151.Name = "label151";
            this.label151.Size = new System.Drawing.Size(392, 20);
            this.label151.TabIndex = 4;
            this.label151.Text = "Répertoire local :";
            // 
            // textBoxLocalDir
            // 
            // 
            // 
            // 
            this.textBoxLocalDir.Border.Class = "TextBoxBorder";
            this.textBoxLocalDir.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.textBoxLocalDir.ButtonCustom.Visible = true;
            this.textBoxLocalDir.Location = new System.Drawing.Point(58, 117);
            this.textBoxLocalDir.Name = "textBoxLocalDir";
            this.textBoxLocalDir.Size = new System.Drawing.Size(389, 21);
            this.textBoxLocalDir.TabIndex = 0;
            this.textBoxLocalDir.ButtonCustomClick += new System.EventHandler(this.textBoxLocalDir_ButtonCustomClick);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::RalmeTia.Properties.Resources.warning;
            this.pictureBox2.Location = new System.Drawing.Point(58, 177);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(32, 32);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 119;
            this.pictureBox2.TabStop = false;
            // 
            // wizardPage10
            // 
            this.wizardPage10.AntiAlias = false;
            this.wizardPage10.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage10.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage10.Controls.Add(this.checkBoxNoLog);
            this.wizardPage10.Controls.Add(this.loadingCircle10);
            this.wizardPage10.Location = new System.Drawing.Point(7, 102);
            this.wizardPage10.Name = "wizardPage10";
            this.wizardPage10.PageDescription = "L\'assistant de mise à jour va vérifier la validité de la licence Mercator sélect" +
                "ionnée. Ceci requiert une connexion à Internet.";
            this.wizardPage10.PageTitle = "Vérification de la licence";
            this.wizardPage10.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage10.Style.Class = "";
            this.wizardPage10.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage10.StyleMouseDown.Class = "";
            this.wizardPage10.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage10.StyleMouseOver.Class = "";
            this.wizardPage10.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage10.TabIndex = 9;
            this.wizardPage10.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage10_BeforePageDisplayed);
            this.wizardPage10.NextButtonClick += new CancelEventHandler(this.wizardPage10_NextButtonClick);
            // 
            // checkBoxNoLog
            // 
            this.checkBoxNoLog.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.checkBoxNoLog.AutoSize = true;
            this.checkBoxNoLog.ForeColor = System.Drawing.Color.Black;
            this.checkBoxNoLog.Location = new System.Drawing.Point(185, 205);
            this.checkBoxNoLog.Name = "checkBoxNoLog";
            this.checkBoxNoLog.Size = new System.Drawing.Size(181, 17);
            this.checkBoxNoLog.TabIndex = 117;
            this.checkBoxNoLog.Text = "Ne pas enregistrer la mise à jour";
            this.checkBoxNoLog.UseVisualStyleBackColor = true;
            this.checkBoxNoLog.Visible = false;
            // 
            // loadingCircle10
            // 
            this.loadingCircle10.Active = false;
            this.loadingCircle10.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.loadingCircle10.Color = System.Drawing.Color.DarkGray;
            this.loadingCircle10.InnerCircleRadius = 8;
            this.loadingCircle10.Location = new System.Drawing.Point(211, 114);
            this.loadingCircle10.Name = "loadingCircle10";
            this.loadingCircle10.NumberSpoke = 24;
            this.loadingCircle10.OuterCircleRadius = 9;
            this.loadingCircle10.RotationSpeed = 100;
            this.loadingCircle10.Size = new System.Drawing.Size(75, 23);
            this.loadingCircle10.SpokeThickness = 4;
            this.loadingCircle10.StylePreset = MRG.Controls.UI.LoadingCircle.StylePresets.IE7;
            this.loadingCircle10.TabIndex = 0;
            this.loadingCircle10.Visible = false;
            // 
            // wizardPage20
            // 
            this.wizardPage20.AntiAlias = false;
            this.wizardPage20.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage20.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage20.Controls.Add(this.grid20);
            this.wizardPage20.Location = new System.Drawing.Point(7, 102);
            this.wizardPage20.Name = "wizardPage20";
            this.wizardPage20.PageDescription = "Lors de cette étape, l\'assistant va télécharger les différents composants de Me" +
                "rcator qui doivent être mis à jour.";
            this.wizardPage20.PageTitle = "Téléchargement des composants à mettre à jour";
            this.wizardPage20.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage20.Style.Class = "";
            this.wizardPage20.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage20.StyleMouseDown.Class = "";
            this.wizardPage20.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage20.StyleMouseOver.Class = "";
            this.wizardPage20.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage20.TabIndex = 11;
            this.wizardPage20.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage20_BeforePageDisplayed);
            this.wizardPage20.NextButtonClick += new CancelEventHandler(this.wizardPage20_NextButtonClick);
            // 
            // grid20
            // 
            this.grid20.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.grid20.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            styleWizardPage10_grid20.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            styleWizardPage10_grid20.BackColor = System.Drawing.SystemColors.Window;
            styleWizardPage10_grid20.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            styleWizardPage10_grid20.ForeColor = System.Drawing.Color.Black;
            styleWizardPage10_grid20.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            styleWizardPage10_grid20.SelectionForeColor = System.Drawing.Color.Black;
            styleWizardPage10_grid20.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.grid20.DefaultCellStyle = styleWizardPage10_grid20;
            this.grid20.GridColor = System.Drawing.Color.FromArgb(((int) (((byte) (208)))), ((int) (((byte) (215)))), ((int) (((byte) (229)))));
            this.grid20.Location = new System.Drawing.Point(5, 3);
            this.grid20.Name = "grid20";
            this.grid20.Size = new System.Drawing.Size(494, 250);
            this.grid20.TabIndex = 0;
            // 
            // wizardPage30
            // 
            this.wizardPage30.AntiAlias = false;
            this.wizardPage30.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage30.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage30.Controls.Add(this.grid30);
            this.wizardPage30.Location = new System.Drawing.Point(7, 102);
            this.wizardPage30.Name = "wizardPage30";
            this.wizardPage30.PageDescription = "Lors de cette étape, l\'assistant va décomprimer les différents composants de Me" +
                "rcator qui doivent être mis à jour.";
            this.wizardPage30.PageTitle = "Décompression des composants à mettre à jour";
            this.wizardPage30.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage30.Style.Class = "";
            this.wizardPage30.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage30.StyleMouseDown.Class = "";
            this.wizardPage30.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage30.StyleMouseOver.Class = "";
            this.wizardPage30.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage30.TabIndex = 12;
            this.wizardPage30.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage30_BeforePageDisplayed);
            this.wizardPage30.NextButtonClick += new CancelEventHandler(this.wizardPage30_NextButtonClick);
            // 
            // grid30
            // 
            this.grid30.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.grid30.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            styleWizardPage30_grid30.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            styleWizardPage30_grid30.BackColor = System.Drawing.SystemColors.Window;
            styleWizardPage30_grid30.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            styleWizardPage30_grid30.ForeColor = System.Drawing.Color.Black;
            styleWizardPage30_grid30.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            styleWizardPage30_grid30.SelectionForeColor = System.Drawing.Color.Black;
            styleWizardPage30_grid30.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.grid30.DefaultCellStyle = styleWizardPage30_grid30;
            this.grid30.GridColor = System.Drawing.Color.FromArgb(((int) (((byte) (208)))), ((int) (((byte) (215)))), ((int) (((byte) (229)))));
            this.grid30.Location = new System.Drawing.Point(5, 3);
            this.grid30.Name = "grid30";
            this.grid30.Size = new System.Drawing.Size(494, 250);
            this.grid30.TabIndex = 1;
            // 
            // wizardPage40
            // 
            this.wizardPage40.AntiAlias = false;
            this.wizardPage40.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage40.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage40.Controls.Add(this.grid40);
            this.wizardPage40.Location = new System.Drawing.Point(7, 102);
            this.wizardPage40.Name = "wizardPage40";
            this.wizardPage40.PageDescription = "Comme les ressources de Mercator sont installées localement, durant cette étape," +
                " l’assistant va copier les assemblies vers le répertoire local.";
            this.wizardPage40.PageTitle = "Copie des assemblies vers le répertoire local";
            this.wizardPage40.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage40.Style.Class = "";
            this.wizardPage40.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage40.StyleMouseDown.Class = "";
            this.wizardPage40.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage40.StyleMouseOver.Class = "";
            this.wizardPage40.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage40.TabIndex = 14;
            this.wizardPage40.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage40_BeforePageDisplayed);
            this.wizardPage40.NextButtonClick += new CancelEventHandler(this.wizardPage40_NextButtonClick);
            // 
            // grid40
            // 
            this.grid40.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.grid40.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            styleWizardPage40_grid.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            styleWizardPage40_grid.BackColor = System.Drawing.SystemColors.Window;
            styleWizardPage40_grid.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            styleWizardPage40_grid.ForeColor = System.Drawing.Color.Black;
            styleWizardPage40_grid.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            styleWizardPage40_grid.SelectionForeColor = System.Drawing.Color.Black;
            styleWizardPage40_grid.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.grid40.DefaultCellStyle = styleWizardPage40_grid;
            this.grid40.GridColor = System.Drawing.Color.FromArgb(((int) (((byte) (208)))), ((int) (((byte) (215)))), ((int) (((byte) (229)))));
            this.grid40.Location = new System.Drawing.Point(5, 0);
            this.grid40.Name = "grid40";
            this.grid40.Size = new System.Drawing.Size(494, 250);
            this.grid40.TabIndex = 2;
            // 
            // wizardPage95
            // 
            this.wizardPage95.AntiAlias = false;
            this.wizardPage95.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage95.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage95.Controls.Add(this.checkBoxForceUpdate);
            this.wizardPage95.Location = new System.Drawing.Point(7, 102);
            this.wizardPage95.Name = "wizardPage95";
            this.wizardPage95.PageDescription = "< Wizard step description >";
            this.wizardPage95.PageTitle = "Forcer mise à jour";
            this.wizardPage95.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage95.Style.Class = "";
            this.wizardPage95.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage95.StyleMouseDown.Class = "";
            this.wizardPage95.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage95.StyleMouseOver.Class = "";
            this.wizardPage95.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage95.TabIndex = 15;
            this.wizardPage95.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage95_BeforePageDisplayed);
            this.wizardPage95.NextButtonClick += new CancelEventHandler(this.wizardPage95_NextButtonClick);
            // 
            // checkBoxForceUpdate
            // 
            this.checkBoxForceUpdate.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.checkBoxForceUpdate.AutoSize = true;
            this.checkBoxForceUpdate.ForeColor = System.Drawing.Color.Black;
            this.checkBoxForceUpdate.Location = new System.Drawing.Point(151, 62);
            this.checkBoxForceUpdate.Name = "checkBoxForceUpdate";
            this.checkBoxForceUpdate.Size = new System.Drawing.Size(112, 17);
            this.checkBoxForceUpdate.TabIndex = 118;
            this.checkBoxForceUpdate.Text = "Forcer mise à jour";
            this.checkBoxForceUpdate.UseVisualStyleBackColor = true;
            // 
            // wizardPage97
            // 
            this.wizardPage97.AntiAlias = false;
            this.wizardPage97.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage97.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage97.Controls.Add(this.maskedTextBoxCode);
            this.wizardPage97.Controls.Add(this.checkBoxUpdateVersion);
            this.wizardPage97.Location = new System.Drawing.Point(7, 102);
            this.wizardPage97.Name = "wizardPage97";
            this.wizardPage97.PageDescription = "< Wizard step description >";
            this.wizardPage97.PageTitle = "Mise à jour version";
            this.wizardPage97.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage97.Style.Class = "";
            this.wizardPage97.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage97.StyleMouseDown.Class = "";
            this.wizardPage97.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage97.StyleMouseOver.Class = "";
            this.wizardPage97.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage97.TabIndex = 15;
            this.wizardPage97.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage97_BeforePageDisplayed);
            this.wizardPage97.NextButtonClick += new CancelEventHandler(this.wizardPage97_NextButtonClick);
            // 
            // maskedTextBoxCode
            // 
            // 
            // 
            // 
            this.maskedTextBoxCode.BackgroundStyle.Class = "TextBoxBorder";
            this.maskedTextBoxCode.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.maskedTextBoxCode.ButtonClear.Visible = true;
            this.maskedTextBoxCode.Enabled = false;
            this.maskedTextBoxCode.Location = new System.Drawing.Point(151, 85);
            this.maskedTextBoxCode.Mask = "AAAAAA-AAAAAA-AAAAAA-AAAAAA-AAAAAA";
            this.maskedTextBoxCode.Name = "maskedTextBoxCode";
            this.maskedTextBoxCode.Size = new System.Drawing.Size(263, 20);
            this.maskedTextBoxCode.Style = DevComponents.DotNetBar.eDotNetBarStyle.Metro;
            this.maskedTextBoxCode.TabIndex = 2;
            this.maskedTextBoxCode.Text = "";
            // 
            // checkBoxUpdateVersion
            // 
            this.checkBoxUpdateVersion.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.checkBoxUpdateVersion.AutoSize = true;
            this.checkBoxUpdateVersion.ForeColor = System.Drawing.Color.Black;
            this.checkBoxUpdateVersion.Location = new System.Drawing.Point(151, 62);
            this.checkBoxUpdateVersion.Name = "checkBoxUpdateVersion";
            this.checkBoxUpdateVersion.Size = new System.Drawing.Size(140, 17);
            this.checkBoxUpdateVersion.TabIndex = 1;
            this.checkBoxUpdateVersion.Text = "Activer la version 99.99";
            this.checkBoxUpdateVersion.UseVisualStyleBackColor = true;
            // 
            // wizardPage99
            // 
            this.wizardPage99.AntiAlias = false;
            this.wizardPage99.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            this.wizardPage99.BackColor = System.Drawing.Color.Transparent;
            this.wizardPage99.Controls.Add(this.pictureBoxFlag);
            this.wizardPage99.Controls.Add(this.label991);
            this.wizardPage99.Controls.Add(this.loadingCircle99);
            this.wizardPage99.Location = new System.Drawing.Point(7, 102);
            this.wizardPage99.Name = "wizardPage99";
            this.wizardPage99.Size = new System.Drawing.Size(504, 250);
            // 
            // 
            // 
            this.wizardPage99.Style.Class = "";
            this.wizardPage99.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage99.StyleMouseDown.Class = "";
            this.wizardPage99.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // 
            // 
            this.wizardPage99.StyleMouseOver.Class = "";
            this.wizardPage99.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.wizardPage99.TabIndex = 10;
            this.wizardPage99.BeforePageDisplayed += new DevComponents.DotNetBar.WizardCancelPageChangeEventHandler(this.wizardPage99_BeforePageDisplayed);
            this.wizardPage99.BackButtonClick += new CancelEventHandler(this.wizardPage99_BackButtonClick);
            // 
            // pictureBoxFlag
            // 
            this.pictureBoxFlag.Image = global::RalmeTia.Properties.Resources.flag;
            this.pictureBoxFlag.Location = new System.Drawing.Point(192, 78);
            this.pictureBoxFlag.Name = "pictureBoxFlag";
            this.pictureBoxFlag.Size = new System.Drawing.Size(119, 118);
            this.pictureBoxFlag.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxFlag.TabIndex = 5;
            this.pictureBoxFlag.TabStop = false;
            // 
            // label991
            // 
            this.label991.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label991.ForeColor = System.Drawing.Color.Black;
            this.label991.Location = new System.Drawing.Point(-7, 21);
            this.label991.Name = "label991";
            this.label991.Size = new System.Drawing.Size(518, 32);
            this.label991.TabIndex = 3;
            this.label991.Text = "La mise à jour est terminée !";
            this.label991.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // loadingCircle98
            // 
            this.loadingCircle98.Active = false;
            this.loadingCircle98.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.loadingCircle98.Color = System.Drawing.Color.DarkGray;
            this.loadingCircle98.InnerCircleRadius = 8;
            this.loadingCircle98.Location = new System.Drawing.Point(214, 174);
            this.loadingCircle98.Name = "loadingCircle98";
            this.loadingCircle98.NumberSpoke = 24;
            this.loadingCircle98.OuterCircleRadius = 9;
            this.loadingCircle98.RotationSpeed = 100;
            this.loadingCircle98.Size = new System.Drawing.Size(75, 23);
            this.loadingCircle98.SpokeThickness = 4;
            this.loadingCircle98.StylePreset = MRG.Controls.UI.LoadingCircle.StylePresets.IE7;
            this.loadingCircle98.TabIndex = 4;
            this.loadingCircle98.Visible = false;
            // 
            // loadingCircle99
            // 
            this.loadingCircle99.Active = false;
            this.loadingCircle99.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.loadingCircle99.Color = System.Drawing.Color.DarkGray;
            this.loadingCircle99.InnerCircleRadius = 8;
            this.loadingCircle99.Location = new System.Drawing.Point(214, 224);
            this.loadingCircle99.Name = "loadingCircle99";
            this.loadingCircle99.NumberSpoke = 24;
            this.loadingCircle99.OuterCircleRadius = 9;
            this.loadingCircle99.RotationSpeed = 100;
            this.loadingCircle99.Size = new System.Drawing.Size(75, 23);
            this.loadingCircle99.SpokeThickness = 4;
            this.loadingCircle99.StylePreset = MRG.Controls.UI.LoadingCircle.StylePresets.IE7;
            this.loadingCircle99.TabIndex = 4;
            this.loadingCircle99.Visible = false;
            // 
            // WizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(518, 410);
            this.Controls.Add(this.wizard);
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(534, 404);
            this.Name = "WizardForm";
            this.Text = "Mercator Updater";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WizardForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.WizardForm_FormClosed);
            this.Load += new System.EventHandler(this.WizardForm_Load);
            this.Shown += new System.EventHandler(this.WizardForm_Shown);
            wizard.ResumeLayout(false);
            this.wizardPage01.ResumeLayout(false);
            this.wizardPage01.PerformLayout();
            this.panelWarningFramework.ResumeLayout(false);
            this.panelWarningFramework.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarningFramework)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.wizardPage02.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid021)).EndInit();
            this.wizardPage05.ResumeLayout(false);
            this.wizardPage05.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.wizardPage10.ResumeLayout(false);
            this.wizardPage10.PerformLayout();
            this.wizardPage20.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid20)).EndInit();
            this.wizardPage30.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid30)).EndInit();
            this.wizardPage40.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid40)).EndInit();
            this.wizardPage95.ResumeLayout(false);
            this.wizardPage95.PerformLayout();
            this.wizardPage97.ResumeLayout(false);
            this.wizardPage97.PerformLayout();
            this.wizardPage99.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFlag)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Controls created in InitializeComponent. Those declared internal can be reached from
        /// other classes in this assembly.
        /// </summary>
        private DevComponents.DotNetBar.Wizard wizard;
        private WizardPage wizardPage01;
        private Label label11;
        private Label label12;
        private Label label13;
        private PictureBox pictureBox1;
        private WizardPage wizardPage02;
        internal Label Label021;
        internal WizardPage wizardPage98;
        internal Label Label981;
        private WizardPage wizardPage10;
        private WizardPage wizardPage99;
        internal Label label991;
        private MRG.Controls.UI.LoadingCircle loadingCircle10;
        private WizardPage wizardPage20;
        private DataGridViewX grid20;
        private WizardPage wizardPage30;
        private DataGridViewX grid30;
        private MRG.Controls.UI.LoadingCircle loadingCircle98;
        private MRG.Controls.UI.LoadingCircle loadingCircle99;
        internal CheckBox checkBoxNoLog;
        private PictureBox pictureBoxFlag;
        private DataGridView grid021;
        private WizardPage wizardPage05;
        internal Label label151;
        private DevComponents.DotNetBar.Controls.TextBoxX textBoxLocalDir;
        private System.Windows.Forms.CheckBox checkBoxLocal;
        private WizardPage wizardPage40;
        internal System.Windows.Forms.CheckBox checkBox32bits;
        private DataGridViewX grid40;
        internal CheckBox checkBoxIntranet;
        private System.Windows.Forms.PictureBox pictureBox2;
        private LinkLabel linkLabelWarningLocalRess;
        private WizardPage wizardPage95;
        private WizardPage wizardPage97;
        internal System.Windows.Forms.CheckBox checkBoxForceUpdate;
        /// <summary>
        /// The mask has five groups of six characters and four dashes, 5 × 6 + 4 = 34, which is the
        /// length wizardPage97_NextButtonClick requires.
        /// </summary>
        internal DevComponents.DotNetBar.Controls.MaskedTextBoxAdv maskedTextBoxCode;
        private System.Windows.Forms.CheckBox checkBoxUpdateVersion;
        private System.Windows.Forms.Panel panelWarningFramework;
        private System.Windows.Forms.Button buttonDownloadFramework;
        private System.Windows.Forms.Label labelWarningFramework;
        private System.Windows.Forms.PictureBox pictureBoxWarningFramework;
        #endregion
        /// <summary>
        /// Re-localises the welcome page. Only with a null sender (the call from WizardForm_Load)
        /// and an existing Mercator.vallavan file is the default language first read from its
        /// Mercator section and passed on to Api.
        /// </summary>
        internal void wizardPage01_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            if (sender == null && File.Exists(Globals.MainDir + "Mercator.vallavan"))
            {
                IniFile ini = new IniFile(Globals.MainDir + "Mercator.vallavan");
                Globals.Langue = Api.ApiLangueFromString(ini.IniReadValue("Mercator", "langue_def").Trim());
                Api.ApiLangue = Globals.Langue;
            }
            wizard.NextButtonText = _Divers.Iif_langue("Suivant >");
            wizard.BackButtonText = _Divers.Iif_langue("< Précédent");
            wizard.FinishButtonText = _Divers.Iif_langue("Terminé");
            wizard.CancelButtonText = Api.Iif_langue(Globals.Langue, 1);
            labelWarningFramework.Text = _Divers.Iif_langue("Le framework .net 4.8 devra bientôt être installé.");
            buttonDownloadFramework.Text = _Divers.Iif_langue("Télécharger");
            label11.Text = _Divers.Iif_langue("Bienvenue dans l'assistant de mise à jour de Mercator");
            label12.Text = _Divers.Iif_langue("Cet assistant va vous guider tout au long du processus de mise à jour de votre configuration Mercator.");
            label13.Text = _Divers.Iif_langue("Pour continuer, cliquez sur Suivant.");
            checkBox32bits.Text = _Divers.Iif_langue("Version fonctionnant toujours en mode 32 bits");
            // On a 64-bit system the 32-bit box is shown and pre-checked from the current
            // executable, so leaving it unchanged keeps its current bitness; readVallavanVersion
            // compares the two to decide whether the executable must be replaced.
            if (Globals.is64Bits)
            {
                checkBox32bits.Visible = true;
                checkBox32bits.Checked = _Divers.isLimitedTo32Bits(Globals.MainDir + "Mercator.exe");
            }
        }

        /// <summary>
        /// Prepares the run. It can accept intranet certificate errors, deletes leftover updater
        /// files, and reads Mercator.vallavan to choose between a folder list on page 02
        /// (multi-folder) and a single folder loaded at once through update_globals. Any failure
        /// cancels the move to page 02.
        /// </summary>
        internal void wizardPage01_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (checkBoxIntranet.Checked && !allowSslCertifErrorForIntranetDone)
            {
                // Appends to the process-wide validation callback: a certificate passes when there
                // are no policy errors, or when the request is an HttpWebRequest to the intranet
                // host.
                ServicePointManager.ServerCertificateValidationCallback += delegate(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None || (s is HttpWebRequest request && request.RequestUri.Host == "192.168.2.110"); };
                allowSslCertifErrorForIntranetDone = true;
            }
            // Every RalmeTia.* file except executables is removed from the main directory, and
            // delete errors are ignored. This also removes a timestamped copy left by a
            // self-update when the running executable is named RalmeTia.
            foreach (string file in Directory.GetFiles(Globals.MainDir, "RalmeTia.*"))
            {
                if (!file.ToLower().EndsWith(".exe"))
                {
                    try { File.Delete(file); }
                    catch { }
                }
            }
            // For MercatorUpdater.* only .exe, .config and .json files are kept. A leftover
            // MercatorUpdater.new, or a copy renamed with a 14-digit yyyyMMddHHmmss extension by
            // webClientExe_DownloadDataCompleted, is deleted.
            foreach (string file in Directory.GetFiles(Globals.MainDir, "MercatorUpdater.*"))
            {
                if (!file.ToLower().EndsWith(".exe") && !file.ToLower().EndsWith(".config") && !file.ToLower().EndsWith(".json"))
                {
                    try { File.Delete(file); }
                    catch { }
                }
            }
            if (!File.Exists(Globals.MainDir + "Mercator.vallavan"))
            {
                _Divers.Stop(string.Format(_Divers.Iif_langue("Fichier non trouvé : {0} !"), Globals.MainDir + "Mercator.vallavan"));
                e.Cancel = true;
                return;
            }
            IniFile ini = new IniFile(Globals.MainDir + "Mercator.vallavan");
            // The enable_multi value "1" selects the multi-folder mode, and any other value
            // selects the single folder named by rep_data.
            if (ini.IniReadValue("Mercator", "enable_multi").Trim() == "1")
            {
                // Lists the non-new folders by id. A null DataSet from Api.Zselect cancels the
                // page change.
                string sqlCode = "select id,nom,vallavan_rep_data from dossiers where isnew=0 order by id";
                DataSet ds = Api.Zselect(Globals.MainDir, sqlCode);
                if (ds == null)
                {
                    e.Cancel = true;
                    return;
                }
                Globals.dtDossiers = ds.Tables[0];
                Api.TrimEndDataTable(Globals.dtDossiers);
                Label021.Visible = false;
                // Columns are built only on the first pass, because this handler runs again each
                // time the user comes back to page 01 and presses Next.
                if (grid021.Columns.Count == 0)
                {
                    grid021.AutoGenerateColumns = false;
                    grid021.AllowUserToOrderColumns = false;
                    grid021.Columns.Add("id", "ID");
                    grid021.Columns["id"].Width = 90;
                    grid021.Columns["id"].DataPropertyName = "id";
                    grid021.Columns.Add("nom", _Divers.Iif_langue("Nom"));
                    grid021.Columns["nom"].Width = 292;
                    grid021.Columns["nom"].DataPropertyName = "nom";
                }
                grid021.DataSource = ds.Tables[0];
                grid021.BackgroundColor = Color.Black;
                grid021.Visible = true;
            }
            else
            {
                Label021.Visible = true;
                grid021.Visible = false;
                Globals.dtDossiers = null;
                // Single-folder mode loads the licence immediately from rep_data with a trailing
                // backslash added; on failure the wizard stays on page 01.
                if (!update_globals(Api.AddBS(ini.IniReadValue("Mercator", "rep_data").Trim())))
                {
                    e.Cancel = true;
                    return;
                }
                Label021.Text = _Divers.Iif_langue("Configuration mono-dossier :") + " " + Globals.NomUtil;
            }
        }
        
        /// <summary>
        /// Loads the connection and licence details of one data folder into Globals. It returns
        /// false, after showing a message, when Mercator.path exists, Mercator.connection is
        /// missing, the query fails, no voucher row exists, or the user, site or application name
        /// is empty. The order matters: RepData and SqlServer are set before Api.Zselect runs
        /// against the folder.
        /// </summary>
        internal bool update_globals(string rep_data)
        {
            Api.PathOnC = "";
            if (File.Exists(Globals.MainDir + "Mercator.path"))
            {
                _Divers.Stop(_Divers.Iif_langue("Ce type d'installation est obsolète. Plus d'infos sur notre site web."));
                return false;
            }
            if (!File.Exists(rep_data + "Mercator.connection"))
            {
                _Divers.Stop(string.Format(_Divers.Iif_langue("Fichier non trouvé : {0} !"), rep_data + "Mercator.connection"));
                return false;
            }
            IniFile iniconx = new IniFile(rep_data + "Mercator.connection");
            Globals.SqlServer = iniconx.IniReadValue("Mercator", "SqlServer").Trim();
            string update = null;
            // Looked up by reflection with the exact (string, string) signature, so it is called
            // only when the loaded MercatorSqlConnection provides it. An exception or a non-string
            // result keeps the server name read from the file.
            MethodInfo mi = typeof(MercatorSqlConnection).GetMethod("GetDynamicSqlServer", BindingFlags.Static | BindingFlags.Public , null, new Type[] { typeof(string), typeof(string) }, null);
            if (mi != null)
            {
                object obj = null;
                try { obj = mi.Invoke(null, new object[] { Globals.SqlServer, rep_data }); }
                catch { }
                if (obj != null  && obj is string)
                    update = obj.ToString();
            }
            if (update != null)
                if (Globals.SqlServer != update)
                    Globals.SqlServer = update;
            Globals.RepData = rep_data;
            // One batch returns two result sets: Tables[0] holds the three option values next to
            // the voucher's appl, options and version, and Tables[1] holds the IDENTIF memo. When
            // no X_COMPTA row exists, @x_compta stays NULL, and ToString later turns it into an
            // empty string.
            string z = "declare @nom_util varchar(250) , @nom_site varchar(250) , @x_compta varchar(250) \r\n"
                + "select @nom_util=valeur from OPTIONS where type='NOM_UTIL' \r\n"
                + "select @nom_site=valeur from OPTIONS where type='NOM_SITE' \r\n"
                + "select @x_compta=isnull(valeur,'') from OPTIONS where type='X_COMPTA' \r\n"
                + "select @nom_util as nom_util,@nom_site as nom_site,@x_compta as x_compta,appl,options,version from voucher \r\n"
                + "select valeur from PARAMSMEMO where type='IDENTIF'";
            DataSet ds = Api.Zselect(rep_data, z);
            if (ds == null)
                return false;
            if (ds.Tables[0].Rows.Count == 0)
            {
                _Divers.Stop("Impossible to read the licence !");
                return false;
            }
            Globals.NomUtil = ds.Tables[0].Rows[0]["nom_util"].ToString().TrimEnd();
            Globals.NomSite = ds.Tables[0].Rows[0]["nom_site"].ToString().TrimEnd();
            Globals.Appl = ds.Tables[0].Rows[0]["appl"].ToString().TrimEnd();
            Globals.Options = ds.Tables[0].Rows[0]["options"].ToString().TrimEnd();
            // The version defaults to 1.0 when the stored text does not parse, for example when it
            // is empty; wizard_WizardPageChanging compares it with Globals.targetVersion.
            Globals.Version = new Version("1.0");
            Version ver;
            if (Version.TryParse(ds.Tables[0].Rows[0]["version"].ToString().TrimEnd(), out ver))
                Globals.Version = ver;
            // Only with the LINK option is the external accounting code mapped to the enum; any
            // other code leaves Globals.xCompta as it was.
            if (Globals.Options.Contains("LINK"))
            {
                string xComptaCode = ds.Tables[0].Rows[0]["x_compta"].ToString().TrimEnd();
                if (xComptaCode == "POPSYW")
                    Globals.xCompta = ExtComptaEnum.Popsy;
                else if (xComptaCode == "WINBOOKS")
                    Globals.xCompta = ExtComptaEnum.Winbooks;
                else if (xComptaCode == "BOB")
                    Globals.xCompta = ExtComptaEnum.Bob;
                if (Globals.xCompta != ExtComptaEnum._none)
                {
                    try
                    {
                        // The connector's COM class is looked up in the 32-bit view of
                        // HKEY_CLASSES_ROOT. The default value of LocalServer32 gives the
                        // executable path, and its folder becomes mercatorLegacyAccConnectorDir.
                        // The link is dropped (xCompta set to _none) when the key is absent, the
                        // connector executable is not in that folder, or any registry error
                        // occurs.
                        using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32))
                        {
                            using (RegistryKey rk2 = rk.OpenSubKey(@"CLSID\{455D17A6-3DEA-407F-A930-FB9E8B06D690}\LocalServer32"))
                            {
                                if (rk2 != null)
                                {
                                    Globals.mercatorLegacyAccConnectorDir = Api.AddBS(Api.JustPath(rk2.GetValue("").ToString()));
                                    rk.Dispose();
                                    if (!File.Exists(Globals.mercatorLegacyAccConnectorDir + "MercatorLegacyAccConnector.exe"))
                                    {
                                        Globals.xCompta = ExtComptaEnum._none;
                                        Globals.mercatorLegacyAccConnectorDir = null;
                                    }
                                }
                                else
                                    Globals.xCompta = ExtComptaEnum._none;
                            }
                        }
                    }
                    catch 
                    {
                        Globals.xCompta = ExtComptaEnum._none;
                        Globals.mercatorLegacyAccConnectorDir = null;
                    }
                }
            }
            // Checked after the LINK handling, so a licence with an empty user, site or
            // application name fails even when the connector was found.
            if (Globals.NomUtil == "" || Globals.NomSite == "" || Globals.Appl == "")
            {
                _Divers.Stop("Empty value in the licence !");
                return false;
            }
            // The identification memo is XML. Its fields are copied into Globals only when the
            // text is non-empty and parses into a first table with at least one row, otherwise
            // they keep their previous values; logUpdate joins them with '#'.
            if (ds.Tables[1].Rows.Count > 0)
            {
                string data = ds.Tables[1].Rows[0]["valeur"].ToString().TrimEnd();
                if (data != "")
                {
                    DataSet ds2 = Api.DataSetFromXmlString(data);
                    if (ds2 != null && ds2.Tables[0].Rows.Count > 0)
                    {
                        Globals.idt_nom = ds2.Tables[0].Rows[0]["idt_nom"].ToString();
                        Globals.idt_ad1 = ds2.Tables[0].Rows[0]["idt_ad1"].ToString();
                        Globals.idt_ad2 = ds2.Tables[0].Rows[0]["idt_ad2"].ToString();
                        Globals.idt_cp = ds2.Tables[0].Rows[0]["idt_cp"].ToString();
                        Globals.idt_ville = ds2.Tables[0].Rows[0]["idt_ville"].ToString();
                        Globals.idt_tva = ds2.Tables[0].Rows[0]["idt_tva"].ToString();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Re-localises the folder-selection page and recolours grid021 to the shared background
        /// colour.
        /// </summary>
        internal void wizardPage02_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            wizardPage02.PageTitle = _Divers.Iif_langue("Sélection du dossier");
            wizardPage02.PageDescription = _Divers.Iif_langue("Cette étape vous permet de sélectionner le dossier contenant la licence qui va être utilisée pour la mise à jour.");
            grid021.BackgroundColor = Globals.backColor;
            grid021.DefaultCellStyle.BackColor = Globals.backColor;
            grid021.DefaultCellStyle.ForeColor = ColorTranslator.FromHtml("#353535");
        }

        /// <summary>
        /// In multi-folder mode a selected row is required. The grid's current row is mapped back
        /// to a DataTable row index through Api.DataGridViewCurrentRowToDataTableRowIndex rather
        /// than used directly, then that folder is loaded and its id becomes Globals.Dossier. In
        /// single-folder mode Globals.Dossier is empty.
        /// </summary>
        private void wizardPage02_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (Globals.dtDossiers != null)
            {
                if (grid021.SelectedRows == null || grid021.SelectedRows.Count == 0)
                {
                    e.Cancel = true;
                    return;
                }
                DataRow dr = Globals.dtDossiers.Rows[Api.DataGridViewCurrentRowToDataTableRowIndex(grid021)];
                if (!update_globals(Api.AddBS(dr["vallavan_rep_data"].ToString().TrimEnd())))
                {
                    e.Cancel = true;
                    return;
                }
                Globals.Dossier = dr["id"].ToString();
            }
            else
                Globals.Dossier = "";
        }

        /// <summary>
        /// Re-localises the local-installation page and decides whether the folder box can be
        /// edited. CheckedChanged is detached first and re-attached only when no Mercator.path file
        /// exists, so setting Checked = true below for an existing local install does not toggle
        /// the box, and the handler is attached at most once here.
        /// </summary>
        internal void wizardPage05_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            wizardPage05.PageTitle = _Divers.Iif_langue("Installation locale");
            wizardPage05.PageDescription = _Divers.Iif_langue("Lors de cette étape, l'assistant va permettre de choisir un répertoire afin d'éventuellement installer les composants de Mercator sur un disque local.");
            label151.Text = _Divers.Iif_langue("Répertoire local :");
            checkBoxLocal.Text = _Divers.Iif_langue("Installer dans répertoire local");
            checkBoxLocal.CheckedChanged -= this.checkBoxLocal_CheckedChanged;
            linkLabelWarningLocalRess.Text = _Divers.Iif_langue("Ce type d'installation est obsolète. Plus d'infos sur notre site web.");
            string txtLink = _Divers.Iif_langue("sur notre site web");
            // The link covers only the localised phrase inside the localised sentence; both come
            // from Iif_langue, and IndexOf must find the phrase in the sentence to place the link.
            linkLabelWarningLocalRess.LinkArea = new LinkArea(linkLabelWarningLocalRess.Text.IndexOf(txtLink), txtLink.Length);
            linkLabelWarningLocalRess.Click -= LinkLabelWarningLocalRess_Click;
            linkLabelWarningLocalRess.Click += LinkLabelWarningLocalRess_Click;
            // An existing Mercator.path locks local installation on, and the folder recorded for
            // this machine name is shown and frozen when it is non-empty.
            if (File.Exists(Globals.MainDir + "mercator.path"))
            {
                checkBoxLocal.Checked = true;
                checkBoxLocal.Enabled = false;
                IniFile ini = new IniFile(Globals.MainDir + "Mercator.path");
                string value = ini.IniReadValue("Mercator", Environment.MachineName).Trim();
                if (value != "")
                {
                    textBoxLocalDir.Text = value;
                    textBoxLocalDir.Enabled = false;
                }
            }
            else
            {
                textBoxLocalDir.Enabled = false;
                checkBoxLocal.CheckedChanged += this.checkBoxLocal_CheckedChanged;
            }
            // With no folder set, a default under Program Files is derived from the main
            // directory: the trailing character is dropped, Api.CleanRep is applied, double
            // underscores are collapsed twice, and one trailing underscore is removed.
            if (textBoxLocalDir.Text == "")
            {
                string StrPro = Api.CleanRep(Globals.MainDir.Substring(0, Globals.MainDir.Length - 1)).Replace("__", "_").Replace("__", "_");
                if (StrPro.EndsWith("_"))
                    StrPro = StrPro.Substring(0, StrPro.Length - 1);
                textBoxLocalDir.Text = @"C:\Program Files\Mercator\" + StrPro + @"\";
            }
        }

        private void LinkLabelWarningLocalRess_Click(object sender, EventArgs e)
        {
            Api.WebNavigate("https://www.vendor.example/mercator/std/info_comm/Installation-optimale-de-Mercator.html&nokbwarning=1");
        }

        private void checkBoxLocal_CheckedChanged(object sender, EventArgs e)
        {
            textBoxLocalDir.Enabled = checkBoxLocal.Checked;
        }

        /// <summary>
        /// Opens the folder dialog on the typed folder only when it exists; an empty selection
        /// leaves the text unchanged.
        /// </summary>
        private void textBoxLocalDir_ButtonCustomClick(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = _Divers.Iif_langue("Sélection du répertoire local de Mercator :");
                dlg.ShowNewFolderButton = true;
                if (textBoxLocalDir.Text.Trim() != "" && Directory.Exists(textBoxLocalDir.Text.Trim()))
                    dlg.SelectedPath = textBoxLocalDir.Text.Trim();
                if (dlg.ShowDialog() == DialogResult.OK && dlg.SelectedPath != "")
                {
                    textBoxLocalDir.Text = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Validates the local folder only when local install is ticked and the box is still
        /// editable, so a folder already recorded in Mercator.path passes unchanged. The folder
        /// must be non-empty text, differ from the main directory, not be on a network drive, and
        /// be empty or newly created after confirmation; it is then written to Mercator.path under
        /// this machine's name.
        /// </summary>
        internal void wizardPage05_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (!checkBoxLocal.Checked)
                return;
            if (checkBoxLocal.Checked && !textBoxLocalDir.Enabled)
                return;
            textBoxLocalDir.Text = textBoxLocalDir.Text.Trim();
            if (textBoxLocalDir.Text == "")
            {
                textBoxLocalDir.Focus();
                e.Cancel = true;
                return;
            }
            textBoxLocalDir.Text = Api.AddBS(textBoxLocalDir.Text);
            // The comparison ignores case, so "d:\app\" against a main directory "D:\App\" is
            // rejected.
            if (textBoxLocalDir.Text.ToUpper() == Globals.MainDir.ToUpper())
            {
                _Divers.Stop(_Divers.Iif_langue("Ce répertoire ne peut pas être indentique au répertoire principal de Mercator !"));
                e.Cancel = true;
                return;
            }
            if (isNetworkPath(textBoxLocalDir.Text))
            {
                _Divers.Stop(_Divers.Iif_langue("Ce répertoire doit être sur un disque local !"));
                e.Cancel = true;
                return;
            }
            // Only files count as content: a folder that holds nothing but subfolders is accepted.
            if (Directory.Exists(textBoxLocalDir.Text) && Directory.GetFiles(textBoxLocalDir.Text).Length > 0)
            {
                _Divers.Stop(_Divers.Iif_langue("Ce répertoire doit être vide !"));
                e.Cancel = true;
                return;
            }
            if (!Directory.Exists(textBoxLocalDir.Text))
            {
                if (!_Divers.AnswerYesNo("Réellement créer le nouveau répertoire ?"))
                {
                    e.Cancel = true;
                    return;
                }
                try
                {
                    Directory.CreateDirectory(textBoxLocalDir.Text);
                }
                catch (Exception ex)
                {
                    _Divers.Stop(_Divers.Iif_langue("Impossible de créer le nouveau répertoire : ") + ex.Message);
                    e.Cancel = true;
                    return;
                }
            }
            IniFile ini = new IniFile(Globals.MainDir + "Mercator.path");
            ini.IniWriteValue("Mercator", Environment.MachineName, textBoxLocalDir.Text);
        }

        /// <summary>
        /// A path counts as network when it starts with \\ or when its root matches a drive of type
        /// Network. A root that matches no listed drive counts as local.
        /// </summary>
        private bool isNetworkPath(string path)
        {
            if (path.StartsWith(@"\\"))    // Must be a UNC path
                return true;
            // Test DriveInfo for other network paths (i.e. mapped drive)
            DirectoryInfo dir = new DirectoryInfo(path);
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (string.Compare(dir.Root.FullName, drive.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    return (drive.DriveType == DriveType.Network);
            }
            return false;
        }

        /// <summary>
        /// Clearing done10 makes every visit to this page run the licence and version checks again.
        /// </summary>
        internal void wizardPage10_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            wizardPage10.PageTitle = _Divers.Iif_langue("Vérification de la licence");
            wizardPage10.PageDescription = _Divers.Iif_langue("L'assistant de mise à jour va vérifier la validité de la licence Mercator sélectionnée. Ceci requiert une connexion à Internet.");
            done10 = false;
        }

        /// <summary>
        /// Handles the first Next click on page 10. e.Cancel is set before the first await, the
        /// only point at which the wizard can still read it. It downloads RalmeTia.xml to compare
        /// the published updater version with this executable and offers a self-update, then tests
        /// the licence through the REST API. On success the version-list download starts; its
        /// completion sets done10 and calls NavigateNext, which re-enters here and returns at once.
        /// </summary>
        internal async void wizardPage10_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (done10)
                return;

            // lister les ressources à mettre à jour
            HttpClient wc = new HttpClient();
            wc.Timeout = new TimeSpan(0, 0, 30);
            string url;
            if (checkBoxIntranet.Checked)
                url = "https://192.168.2.110:8080/mercator/updates/RalmeTia.xml";
            else
                url = "https://www.vendor.example/mercator/updates/RalmeTia.xml";
            loadingCircle10.Visible = true;
            loadingCircle10.Active = true;
            wizardPage10.NextButtonEnabled = eWizardButtonState.False;
            wizardPage10.BackButtonEnabled = eWizardButtonState.False;
            e.Cancel = true;
            string data, ver;
            try
            {
                var response = await wc.GetAsync(url);
                response.EnsureSuccessStatusCode();
                data = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                _Divers.Stop("DownloadData RalmeTia.xml : " + ex.Message);
                resetButtons10();
                e.Cancel = true;
                return;
            }
            resetButtons10();
            // The published version must contain a dot; otherwise the reply is treated as
            // unreadable and the wizard stays on page 10.
            ver = Api.StrExtract(data, "<version>", "</version>");
            if (!ver.Contains("."))
            {
                _Divers.Stop("Impossible to read RalmeTia.xml !");
                return;
            }
            Version verNew = new Version(ver + "." + Globals.frameworkVersion);
            if (new Version(FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion) < verNew)
            {
                // Cancel stops here with the buttons already re-enabled. Yes downloads the new
                // updater. Any other answer continues with the licence test.
                int res = _Divers.Answer3Buttons(string.Format(_Divers.Iif_langue("La version {0} de cet assistant est disponible. Voulez-vous la télécharger ?"), verNew));
                if (res == (int)eMbbConst.cancelBtn)
                    return;
                if (res == (int)eMbbConst.yesBtn)
                {
                    // Framework 40 uses the plain file name; other frameworks append their number,
                    // e.g. 48 downloads MercatorUpdater48.exe.
                    string z = Globals.frameworkVersion == 40 ? "" : Globals.frameworkVersion.ToString();
                    HttpClient wcExe = new HttpClient();
                    wcExe.Timeout = new TimeSpan(0, 3, 0);
                    wcExe.DownloadDataCompleted += new HttpClient.DownloadDataCompletedEventHandler(webClientExe_DownloadDataCompleted);
                    if (checkBoxIntranet.Checked)
                        wcExe.DownloadDataAsync("https://192.168.2.110:8080/mercator/updates/MercatorUpdater" + z + ".exe");
                    else
                        wcExe.DownloadDataAsync("https://www.vendor.example/mercator/updates/MercatorUpdater" + z + ".exe");
                    loadingCircle10.Visible = true;
                    loadingCircle10.Active = true;
                    wizardPage10.NextButtonEnabled = eWizardButtonState.False;
                    wizardPage10.BackButtonEnabled = eWizardButtonState.False;
                    return;
                }
            }
            // test Licence
            RestApiClient.TestLicenceDescriptor tld = new RestApiClient.TestLicenceDescriptor();
            tld.Util = Globals.NomUtil;
            tld.Site = Globals.NomSite;
            tld.Appl = Globals.Appl;
            tld.Sha1 = Api.Xsha1("@" + Globals.NomUtil + "|" + Globals.NomSite + "&");
            // A null reply becomes the text "Response is null!". readTestLicence then treats it as
            // a message, because it starts with neither ID nor NO: it shows it and accepts it only
            // when Globals.chez_nous is set.
            string response2 = await RestApiClient.xCallWebService<string>("https://restapi.vendor.example/api/TestLicence", tld, false)
                ?? "Response is null!";
            if (!string.IsNullOrEmpty(RestApiClient.xCallWebServiceLastError))
            {
                _Divers.Stop("TestLicence : " + RestApiClient.xCallWebServiceLastError);
                return;
            }
            if (!serviceMercator_TestLicenceCompleted(response2))
                return;
            // Must run before the version XML arrives, because readVallavanVersion uses
            // connectorVersion and appVersion to add the add-on rows. The spinner is then shown
            // again while the asynchronous download runs.
            readLatestVersions();
            loadingCircle10.Visible = true;
            loadingCircle10.Active = true;
            wizardPage10.NextButtonEnabled = eWizardButtonState.False;
            wizardPage10.BackButtonEnabled = eWizardButtonState.False;
        }

        // lire les dernières versions du connecteur et de l'app de la compta externe
        internal void readLatestVersions()
        {
            appPage = null;
            appVersion = null;
            if (Globals.xCompta != ExtComptaEnum._none)
            {
                string data2 = Api.XgetUrl(string.Format("https://{0}/LatestVersions.aspx?extcompta={1}&tag={2}",
                    checkBoxIntranet.Checked ? "192.168.2.110:8080" : "www.vendor.example",
                    _Divers.suffixExtCompta(Globals.xCompta),
                    Api.Ident()));
                if (data2 != "")
                {
                    appVersion = Api.StrExtract(data2, "<version>", "</version>");
                    appPage = Api.StrExtract(data2, "<page>", "</page>");
                    connectorVersion = Api.StrExtract(data2, "<versionConnector>", "</versionConnector>");
                }
            }
        }

        /// <summary>
        /// Saves the downloaded updater next to the running executable as MercatorUpdater.new and
        /// tells the user a restart is needed. It then renames the running executable with an
        /// invariant yyyyMMddHHmmss extension, renames the new file to .exe, and exits the
        /// application. A failure deleting an old .new file stops before anything is written.
        /// </summary>
        private void webClientExe_DownloadDataCompleted(object sender, HttpClient.DownloadDataCompletedEventArgs e)
        {
            resetButtons10();
            string z = Globals.frameworkVersion == 40 ? "exe" : "zip";
            string updater = Application.ExecutablePath;
            if (e.Error != null)
            {
                _Divers.Stop("Download MercatorUpdater." + z + " : " + e.Error.Message);
            }
            else
            {
                string updaterUpd = Api.AddBS(Api.JustPath(updater)) + "MercatorUpdater.new";
                try
                {
                    if (File.Exists(updaterUpd))
                        File.Delete(updaterUpd);
                }
                catch (Exception ex) { _Divers.Stop(ex.Message); return; }
                File.WriteAllBytes(updaterUpd, e.Result);
                _Divers.Stop(_Divers.Iif_langue("Il faut redémarrer l'assistant !"));
                try
                {
                    File.Move(updater, Api.ForceExt(updater, DateTime.Now.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo)));
                    File.Move(updaterUpd, Api.ForceExt(updaterUpd, "exe"));
                }
                catch (Exception ex) { _Divers.Stop(ex.Message); }
                Application.Exit();
            }
            ((HttpClient)sender).Dispose();
        }

        /// <summary>
        /// Returns false, with page 10's buttons re-enabled, when readTestLicence rejects the
        /// reply. Otherwise it starts the asynchronous download of the component version list with
        /// a 30-second timeout; the result arrives in webClient10_DownloadDataCompleted.
        /// </summary>
        private bool serviceMercator_TestLicenceCompleted(string restApiResponse)
        {
            bool res = readTestLicence(restApiResponse);
            if (!res)
            {
                resetButtons10();
                return false;
            }
            // chercher la version Vallavan
            HttpClient wc = new HttpClient();
            wc.Timeout = new TimeSpan(0, 0, 30);
            wc.DownloadDataCompleted += new HttpClient.DownloadDataCompletedEventHandler(webClient10_DownloadDataCompleted);
            if (checkBoxIntranet.Checked)
                wc.DownloadDataAsync("https://192.168.2.110:8080/MercatorCoreVersions.ashx");
            else
                wc.DownloadDataAsync("https://www.vendor.example/MercatorCoreVersions.ashx");
            return true;
        }

        /// <summary>
        /// Interprets the licence service reply. A reply shorter than two characters, "NOT FOUND",
        /// or text starting with neither ID nor NO is reported and accepted only when
        /// Globals.chez_nous is set. "ID=" followed by at least two characters sets
        /// Globals.IdLicence with any &lt;SUPPORT&gt; marker removed. Any other reply starting with
        /// ID or NO gives false without a message.
        /// </summary>
        internal bool readTestLicence(string restApiResponse)
        {
            bool res = false;
            if (restApiResponse.Length < 2)
            {
                res = Globals.chez_nous;
                if (Globals.chez_nous)
                    _Divers.Stop(Api.Iif_langue(Globals.Langue, "Unable to check the licence !", "Onmogelijk de licentie te controleren !", "Impossible de vérifier la licence !"));
            }
            else if (restApiResponse == "NOT FOUND")
            {
                _Divers.Stop(_Divers.Iif_langue("Licence non enregistrée !"));
                res = Globals.chez_nous;
            }
            else if (restApiResponse.Substring(0, 2) != "ID" && restApiResponse.Substring(0, 2) != "NO")
            {
                res = Globals.chez_nous;
                _Divers.Stop(restApiResponse);
            }
            else if (restApiResponse.StartsWith("ID=") && restApiResponse.Length > 4)
            {
                res = true;
                Globals.IdLicence = restApiResponse.Substring(3).Replace("<SUPPORT>", "");
            }
            // Runs whatever the outcome above, so the ID_TICKETG parameter follows the latest
            // reply. For example, "ID=12345<SUPPORT>" yields IdLicence "12345" and stores it,
            // while a reply without the marker deletes the parameter.
            using (SqlCommand SqlCommand1 = new SqlCommand())
            {
                if (restApiResponse.Contains("<SUPPORT>"))
                {
                    SqlCommand1.CommandText = "if exists(select * from PARAMS where type='ID_TICKETG') \r\n"
                        + "    update PARAMS set valeur=@id where type='ID_TICKETG' \r\n"
                        + "else \r\n"
                        + "    insert into PARAMS (type,valeur) values ('ID_TICKETG',@id)";
                    SqlCommand1.Parameters.AddWithValue("@id", Globals.IdLicence).SqlDbType = SqlDbType.Char;
                }
                else
                    SqlCommand1.CommandText = "delete from PARAMS where type='ID_TICKETG'";
                Api.SqlExec(Globals.RepData, SqlCommand1);
            }
            return res;
        }

        /// <summary>
        /// Unhooks itself, re-enables page 10, and accepts the reply only if it starts with an XML
        /// declaration. nothingToDownload is written through the out argument before NavigateNext,
        /// so wizard_WizardPageChanging already sees it when choosing the next page.
        /// </summary>
        private void webClient10_DownloadDataCompleted(object sender, HttpClient.DownloadDataCompletedEventArgs e)
        {
            ((HttpClient)sender).DownloadDataCompleted -= new HttpClient.DownloadDataCompletedEventHandler(this.webClient10_DownloadDataCompleted);
            resetButtons10();
            if (e.Error != null)
            {
                _Divers.Stop("DownloadData MercatorCoreVersions.ashx : " + e.Error.Message);
                return;
            }
            string data = Api.BytesToString(e.Result);
            if (!data.StartsWith("<?xml"))
            {
                _Divers.Stop("Error in DownloadData MercatorCoreVersions.ashx");
                return;
            }
            if (readVallavanVersion(data, out nothingToDownload))
            {
                done10 = true;
                wizard.NavigateNext();
            }
        }

        /// <summary>
        /// Builds the work list from the server XML. The first table becomes
        /// Globals.dtVallavanVersions and is given status columns. Each row is marked needed or
        /// not, and zip and version are rewritten for the framework build. Unneeded rows are
        /// removed, and rows are added for the accounting connector and app when they are older.
        /// Finally rows are numbered 0..n-1 in num so download clients, grid rows and table rows
        /// share one index. It returns false when the XML has no VallavanVersions table.
        /// </summary>
        internal bool readVallavanVersion(string xml, out bool nothingToDownload)
        {
            nothingToDownload = false;
            DataSet ds = Api.DataSetFromXmlString(xml);
            if (ds != null && ds.Tables.Contains("VallavanVersions"))
            {
                bool needToCopyDllsToLocalDir = false;                
                Globals.dtVallavanVersions = ds.Tables[0];
                // Copied before any row is rewritten or removed, so the force-update table keeps
                // every server row. Page 95 later replaces its versions with the installed ones.
                Globals.dtVallavanVersionsForceUpdate = ds.Tables[0].Copy();
                Globals.dtVallavanVersionsForceUpdate.Columns.Remove("zip");
                Globals.dtVallavanVersionsForceUpdate.Columns.Remove("optional");
                int i;
                if (needToCopyDllsToLocalDir)
                {
                    Globals.DllsToCopyToLocalDir = new List<string>();
                    // renommer tous les dll en .dl~ et il sera plus facile de les copier en local
                    foreach (DataRow dr in Globals.dtVallavanVersions.Rows)
                    {
                        string file = dr["name"].ToString().TrimEnd();
                        if (file.EndsWith(".dll"))
                            Globals.DllsToCopyToLocalDir.Add(file);
                        if (file.EndsWith(".dll") && File.Exists(Globals.MainDir + file) && !File.Exists(Globals.MainDir + Api.JustStem(file) + ".dl~"))
                            try { File.Move(Globals.MainDir + file, Globals.MainDir + Api.JustStem(file) + ".dl~"); }
                            catch (Exception ex)
                            {
                                _Divers.Stop(string.Format("Rename {0} to {1} : " + ex.Message, Globals.MainDir + file, Globals.MainDir + Api.JustStem(file) + ".dl~"));
                            }
                    }
                }
                // Status columns used by pages 20 and 30: version0 holds the installed version,
                // file the temporary zip, and the booleans track download and unzip progress per
                // row.
                Globals.dtVallavanVersions.Columns.Add("version0", typeof(string));
                Globals.dtVallavanVersions.Columns.Add("needed", typeof(bool));
                Globals.dtVallavanVersions.Columns.Add("file", typeof(string));
                Globals.dtVallavanVersions.Columns.Add("num", typeof(int));
                Globals.dtVallavanVersions.Columns.Add("error", typeof(string));
                Globals.dtVallavanVersions.Columns.Add("completed", typeof(bool));
                Globals.dtVallavanVersions.Columns.Add("unzipaborted", typeof(bool));
                Globals.dtVallavanVersions.Columns.Add("unzipped", typeof(bool));
                foreach (DataRow dr in Globals.dtVallavanVersions.Rows)
                {
                    bool needed = false;
                    string dfile = change_name(dr["name"].ToString(), needToCopyDllsToLocalDir);
                    // Decides whether a row is needed. With the RESS option a missing
                    // MercatorGantt.dll is always needed. Any other missing file is needed unless
                    // the row is optional. An existing file is compared with the server version.
                    if (Globals.Options.Contains("RESS") && dr["name"].ToString() == "MercatorGantt.dll" && !File.Exists(dfile))
                        needed = true;
                    else if (!File.Exists(dfile))
                        needed = !Convert.ToBoolean(dr["optional"]);  //non obligatoire
                    else
                    {
                        FileVersionInfo hisFile = FileVersionInfo.GetVersionInfo(dfile);
                        Version srvVersion = new Version(dr["version"].ToString());
                        Version hisVersion = new Version(hisFile.FileVersion);
                        if (dr["zip"].ToString().StartsWith("Nuget_")) //nuget packages à 4 chiffres
                            needed = hisVersion.CompareTo(srvVersion) < 0;
                        else
                            needed = hisVersion.CompareTo(srvVersion) < 0 || (hisVersion.MinorRevision != Globals.frameworkVersion && dr["name"].ToString() != "MercatorDatabase.dll");
                        // An up-to-date main executable is still replaced when its 32-bit state
                        // differs from the checkbox, in either direction.
                        if (Globals.is64Bits && dr["name"].ToString() == "Mercator.exe" && !needed)
                            if (checkBox32bits.Checked && !_Divers.isLimitedTo32Bits(Globals.MainDir + "Mercator.exe"))
                                needed = true;
                            else if (!checkBox32bits.Checked && _Divers.isLimitedTo32Bits(Globals.MainDir + "Mercator.exe"))
                                needed = true;
                        dr["version0"] = hisFile.FileVersion;
                    }
                    // The 32-bit build of the main executable is fetched by appending _32 to its
                    // zip name.
                    if (Globals.is64Bits && dr["name"].ToString() == "Mercator.exe" && needed && checkBox32bits.Checked)
                        dr["zip"] = dr["zip"].ToString() + "_32";
                    if (!dr["zip"].ToString().StartsWith("Nuget_"))
                    {
                        dr["zip"] = dr["zip"].ToString() + "_v" + Globals.frameworkVersion.ToString();
                        string zzz = dr["version"].ToString();
                        dr["version"] = zzz.Substring(0, zzz.Length - 1) + Globals.frameworkVersion.ToString();
                    }
                    // Needed rows get a fresh temporary zip path and start as not completed and
                    // not unzipped; unneeded rows are marked done and are removed just below.
                    dr["needed"] = needed;
                    if (needed)
                        dr["file"] = Api.TmpFilename("zip");
                    else
                        dr["file"] = "";
                    dr["completed"] = !needed;
                    dr["unzipped"] = !needed;
                    dr["error"] = "";
                    dr["unzipaborted"] = false;
                }
                // Select returns an array, so rows can be removed from the table while iterating
                // over it.
                foreach (DataRow dr in Globals.dtVallavanVersions.Select("needed=0"))
                    Globals.dtVallavanVersions.Rows.Remove(dr);
                // The connector row is added only when its installed executable is older than
                // connectorVersion. It carries a fixed download name, which page 20 uses with a
                // different server folder and page 30 recognises by prefix.
                if (!string.IsNullOrEmpty(connectorVersion))
                {
#pragma warning disable CA1416
                    FileVersionInfo hisFile = FileVersionInfo.GetVersionInfo(Globals.mercatorLegacyAccConnectorDir + "MercatorLegacyAccConnector.exe");
                    Version srvVersion = new Version(connectorVersion);
                    Version hisVersion = new Version(hisFile.FileVersion);
                    if (hisVersion.CompareTo(srvVersion) < 0)
                    {
                        DataRow dr2 = Globals.dtVallavanVersions.NewRow();
                        dr2["version"] = connectorVersion;
                        dr2["version0"] = hisVersion.ToString();
                        dr2["name"] = "MercatorLegacyAccConnector.exe";
                        dr2["zip"] = "0000002234";
                        dr2["optional"] = false;
                        dr2["needed"] = true;
                        dr2["file"] = Api.TmpFilename("zip");
                        dr2["completed"] = false;
                        dr2["unzipped"] = false;
                        dr2["error"] = "";
                        dr2["unzipaborted"] = false;
                        Globals.dtVallavanVersions.Rows.Add(dr2);
                    }
                }
                // The add-on app row needs appVersion, appPage and an existing .app file for the
                // current accounting suffix in the connector folder.
                if (!string.IsNullOrEmpty(appVersion) && !string.IsNullOrEmpty(appPage) && File.Exists(Globals.mercatorLegacyAccConnectorDir + "Mercator" + _Divers.suffixExtCompta(Globals.xCompta) + ".app"))
                {
                    string version = "";
                    string fileContent = Api.FileToStr(Globals.mercatorLegacyAccConnectorDir + "Mercator" + _Divers.suffixExtCompta(Globals.xCompta) + ".app");
                    int iii = 1;
                    // Successive "version = " values, with iii counting up from 1, are read until
                    // one of seven characters with a dot at index 3 is found or StrExtract returns
                    // empty.
                    string vv = Api.StrExtract(fileContent, "version = ", "\r", iii).Trim();
                    while (vv != "")
                    {
                        if (vv.Length == 7 && vv[3] == '.')
                        {
                            version = vv;
                            break;
                        }
                        iii++;
                        vv = Api.StrExtract(fileContent, "version = ", "\r", iii).Trim();
                    }
                    // Versions are compared as integers with the dots removed. For example,
                    // installed "120.005" gives 120005 and server "120.010" gives 120010, so the
                    // app row is added.
                    if (!string.IsNullOrEmpty(version) && Api.ValSafeInt(version.Replace(".", "")) < Api.ValSafeInt(appVersion.Replace(".", "")))
                    {
                        DataRow dr = Globals.dtVallavanVersions.NewRow();
                        dr["version"] = appVersion;
                        dr["version0"] = version;
                        dr["name"] = "Mercator" + _Divers.suffixExtCompta(Globals.xCompta) + ".app";
                        dr["zip"] = appPage;
                        dr["optional"] = false;
                        dr["needed"] = true;
                        dr["file"] = Api.TmpFilename("zip");
                        dr["completed"] = false;
                        dr["unzipped"] = false;
                        dr["error"] = "";
                        dr["unzipaborted"] = false;
                        Globals.dtVallavanVersions.Rows.Add(dr);
                    }
#pragma warning restore CA1416
                }
                // Numbered after all removals and additions, so num equals the row's position in
                // the table and in the bound grids.
                i = 0;
                foreach (DataRow dr in Globals.dtVallavanVersions.Rows)
                {
                    dr["num"] = i;
                    i++;
                }
                nothingToDownload = Globals.dtVallavanVersions.Rows.Count == 0;
                return true;
            }
            return false;
        }

        private void resetButtons10()
        {
            loadingCircle10.Visible = false;
            loadingCircle10.Active = false;
            wizardPage10.NextButtonEnabled = eWizardButtonState.True;
            wizardPage10.BackButtonEnabled = eWizardButtonState.True;
        }

        private string change_name(string file, bool localResources)
        {
            if (!localResources || file.EndsWith(".exe"))
                return Globals.MainDir + file;
            else
                return Globals.MainDir + file.Substring(0, file.Length - 1) + "~";
        }

        /// <summary>
        /// Coming Back from page 30 keeps the grid and its progress values. Otherwise the columns
        /// are rebuilt over Globals.dtVallavanVersions and done20 is cleared, so the next Next
        /// click starts downloads for every row still pending.
        /// </summary>
        internal void wizardPage20_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            if (e != null && e.OldPage == wizardPage30)
                return;
            wizardPage20.PageTitle = _Divers.Iif_langue("Téléchargement des composants à mettre à jour");
            wizardPage20.PageDescription = _Divers.Iif_langue("Lors de cette étape, l'assistant va télécharger les différents composants de Mercator qui doivent être mis à jour.");
            grid20.Columns.Clear();
            grid20.AutoGenerateColumns = false;
            grid20.DataSource = Globals.dtVallavanVersions;
            grid20.ReadOnly = true;
            grid20.ColumnHeadersVisible = false;
            grid20.AllowDrop = false;
            grid20.AllowUserToAddRows = false;
            grid20.AllowUserToDeleteRows = false;
            grid20.AllowUserToOrderColumns = false;
            grid20.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid20.BackgroundColor = Globals.backColor;
            grid20.RowHeadersVisible = false;
            grid20.DefaultCellStyle.BackColor = Globals.backColor;
            grid20.DefaultCellStyle.ForeColor = ColorTranslator.FromHtml("#353535");
            grid20.SelectionChanged -= Grid_SelectionChanged;
            grid20.SelectionChanged += Grid_SelectionChanged;
            grid20.Columns.Add("name", "Name");
            grid20.Columns["name"].Width = 140;
            grid20.Columns["name"].DataPropertyName = "name";
            grid20.Columns["name"].SortMode = DataGridViewColumnSortMode.NotSortable;
            grid20.Columns.Add("version0", "version0");
            grid20.Columns["version0"].Width = 70;
            grid20.Columns["version0"].DataPropertyName = "version0";
            grid20.Columns["version0"].SortMode = DataGridViewColumnSortMode.NotSortable;
            grid20.Columns.Add("version", "version");
            grid20.Columns["version"].Width = 70;
            grid20.Columns["version"].DataPropertyName = "version";
            grid20.Columns["version"].SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewProgressBarXColumn col = new DataGridViewProgressBarXColumn();
            col.ColorTable = eProgressBarItemColor.Normal;
            col.Width = 192;
            col.Text = "";
            col.Minimum = 0;
            col.Maximum = 100;
            col.Name = "progressBarXColumn";
            if (!Globals.isConsoleMode)
            {
                col.BeforeCellPaint -= progressBarXColumn20_BeforeCellPaint;
                col.BeforeCellPaint += progressBarXColumn20_BeforeCellPaint;
            }
            grid20.Columns.Add(col);
            if (!Globals.isConsoleMode)
            {
                new RalmeTia._BaseClasses.TimerOneShot(timer20_Tick);
            }
            done20 = false;
        }

        /// <summary>
        /// Clears the current cell and the selection that grid20 gets after binding.
        /// </summary>
        private void timer20_Tick(object sender, EventArgs e)
        {
            grid20.CurrentCell = null;
            grid20.ClearSelection();
        }

        /// <summary>
        /// Colours each row's bar: paused and full for rows not needed, error when the row has an
        /// error text, normal otherwise.
        /// </summary>
        private void progressBarXColumn20_BeforeCellPaint(object sender, BeforeCellPaintEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                bool needed = Convert.ToBoolean(Globals.dtVallavanVersions.Rows[e.RowIndex]["needed"]);
                DataGridViewProgressBarXColumn col = (DataGridViewProgressBarXColumn)grid20.Columns[e.ColumnIndex];
                if (!needed)
                {
                    col.ColorTable = eProgressBarItemColor.Paused;
                    ((DataGridViewProgressBarXCell)grid20.Rows[e.RowIndex].Cells[e.ColumnIndex]).Value = 100;
                }
                else if (Globals.dtVallavanVersions.Rows[e.RowIndex]["error"].ToString() != "")
                {
                    col.ColorTable = eProgressBarItemColor.Error;
                }
                else
                {
                    col.ColorTable = eProgressBarItemColor.Normal;
                }
            }
        }

        /// <summary>
        /// Starts one download per needed row that is incomplete or in error, disables both buttons
        /// and cancels the click. webClient20_DownloadFileCompleted re-raises Next once every row
        /// has succeeded. In console mode, or when no row is pending, the click passes.
        /// </summary>
        internal void wizardPage20_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (done20)
                return;
            DataRow[] drs = Globals.dtVallavanVersions.Select("(needed=1) and ((completed=0) or (error<>''))");
            if (drs.Length == 0 || Globals.isConsoleMode)
                return;
            try
            {
                ProgressBarWin7.Windows7Taskbar.SetProgressState(this.Handle, ProgressBarWin7.ThumbnailProgressState.Normal);
                // The taskbar total is 100 per pending row, e.g. 300 for three downloads.
                ProgressBarWin7.Windows7Taskbar.SetProgressValue(this.Handle, 0, (ulong)(drs.Length * 100));
            }
            catch { }
            webClients = new System.Collections.Generic.List<HttpClient>();
            foreach (DataRow dr in drs)
            {
                dr["error"] = "";
                // The row's num is handed to the client; the progress and completion handlers read
                // it back through wc.num to find their grid and table row.
                HttpClient wc = new HttpClient(Convert.ToInt32(dr["num"]));
                wc.Timeout = new TimeSpan(0, 2, 0);
                wc.DownloadFileCompleted += webClient20_DownloadFileCompleted;
                wc.DownloadProgressChanged += webClient20_DownloadProgressChanged;
                string url;
                // Every component except the connector is fetched from the updates folder as
                // <zip>.zip; the connector comes from a different server folder.
                if (dr["name"].ToString() != "MercatorLegacyAccConnector.exe")
                    url = string.Format("https://{0}/mercator/updates/{1}.zip", checkBoxIntranet.Checked ? "192.168.2.110:8080" : "www.vendor.example", dr["zip"]);
                else
                    url = string.Format("https://{0}/mercator/std/info_aruba/{1}.zip", checkBoxIntranet.Checked ? "192.168.2.110:8080" : "www.vendor.example", dr["zip"]);
                wc.DownloadFileAsync(url, dr["file"].ToString());
                webClients.Add(wc);
            }
            wizardPage20.NextButtonEnabled = eWizardButtonState.False;
            wizardPage20.BackButtonEnabled = eWizardButtonState.False;
            e.Cancel = true;
        }

        /// <summary>
        /// Sets this row's bar and shows the sum of all bars on the taskbar. For example, two rows
        /// at 50 and 100 show 150 of 200.
        /// </summary>
        private void webClient20_DownloadProgressChanged(object sender, HttpClient.DownloadProgressChangedEventArgs e)
        {
            HttpClient wc = (HttpClient)sender;
            ((DataGridViewProgressBarXCell)grid20.Rows[wc.num].Cells["progressBarXColumn"]).Value = e.ProgressPercentage;
            int t = 0;
            foreach (DataGridViewRow row in grid20.Rows)
            {
                DataGridViewProgressBarXCell prog = (DataGridViewProgressBarXCell)row.Cells["progressBarXColumn"];
                t += Convert.ToInt32(prog.Value);
            }
            try
            {
                ProgressBarWin7.Windows7Taskbar.SetProgressValue(this.Handle, (ulong)t, (ulong)(grid20.Rows.Count * 100));
            }
            catch { }
        }

        /// <summary>
        /// Cancelled downloads come from FormClosing and are ignored. Otherwise the row is marked
        /// completed, with its error text if any, and a failed bar is raised to at least 10 so the
        /// error colour is visible.
        /// </summary>
        private void webClient20_DownloadFileCompleted(object sender, HttpClient.DownloadFileCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;
            HttpClient wc = (HttpClient)sender;
            Globals.dtVallavanVersions.Rows[wc.num]["completed"] = true;
            DataGridViewProgressBarXCell prog = (DataGridViewProgressBarXCell)grid20.Rows[wc.num].Cells["progressBarXColumn"];
            if (e.Error != null)
            {
                Globals.dtVallavanVersions.Rows[wc.num]["error"] = e.Error.Message;
                prog.ToolTipText = e.Error.Message;
                if (Convert.ToInt32(prog.Value) < 10)
                    prog.Value = 10;
                grid20.InvalidateCell(grid20.Rows[wc.num].Cells["progressBarXColumn"]);
            }
            else
            {
                Globals.dtVallavanVersions.Rows[wc.num]["error"] = "";
                prog.ToolTipText = "OK";
            }
            // Once no row is incomplete, the taskbar progress is cleared, the buttons return and
            // the clients are disposed, even if some rows failed.
            if (Api.ConvertToInt32(Globals.dtVallavanVersions.Compute("count(name)", "(completed=0)")) == 0)
            {
                try
                {
                    ProgressBarWin7.Windows7Taskbar.SetProgressState(this.Handle, ProgressBarWin7.ThumbnailProgressState.NoProgress);
                }
                catch { }
                resetButtons20();
                foreach (HttpClient wc2 in webClients)
                    wc2.Dispose();
                webClients = null;
            }

            // It advances only when every needed row has completed without error. After a failure,
            // the next Next click retries only the rows in error.
            if (Api.ConvertToInt32(Globals.dtVallavanVersions.Compute("count(name)", "(needed=1) and ((completed=0) or (error<>''))")) == 0)
            {
                done20 = true;
                wizard.NavigateNext();
            }
        }

        private void resetButtons20()
        {
            wizardPage20.NextButtonEnabled = eWizardButtonState.True;
            wizardPage20.BackButtonEnabled = eWizardButtonState.True;
        }

        /// <summary>
        /// The grid is rebuilt only when arriving from page 20, or on a direct call with null args;
        /// coming back from a later page keeps the unzip results.
        /// </summary>
        internal void wizardPage30_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            if (e != null && e.OldPage != wizardPage20)
                return;
            wizardPage30.PageTitle = _Divers.Iif_langue("Décompression des composants à mettre à jour");
            wizardPage30.PageDescription = _Divers.Iif_langue("Lors de cette étape, l'assistant va décomprimer les différents composants de Mercator qui doivent être mis à jour.");
            grid30.Columns.Clear();
            grid30.AutoGenerateColumns = false;
            grid30.DataSource = Globals.dtVallavanVersions;
            grid30.ReadOnly = true;
            grid30.ColumnHeadersVisible = false;
            grid30.AllowDrop = false;
            grid30.AllowUserToAddRows = false;
            grid30.AllowUserToDeleteRows = false;
            grid30.AllowUserToOrderColumns = false;
            grid30.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid30.BackgroundColor = Globals.backColor;
            grid30.RowHeadersVisible = false;
            grid30.DefaultCellStyle.BackColor = Globals.backColor;
            grid30.DefaultCellStyle.ForeColor = ColorTranslator.FromHtml("#353535");
            grid30.SelectionChanged -= Grid_SelectionChanged;
            grid30.SelectionChanged += Grid_SelectionChanged;
            grid30.Columns.Add("name", "Name");
            grid30.Columns["name"].Width = 140;
            grid30.Columns["name"].DataPropertyName = "name";
            grid30.Columns["name"].SortMode = DataGridViewColumnSortMode.NotSortable;
            grid30.Columns.Add("version0", "version0");
            grid30.Columns["version0"].Width = 70;
            grid30.Columns["version0"].DataPropertyName = "version0";
            grid30.Columns["version0"].SortMode = DataGridViewColumnSortMode.NotSortable;
            grid30.Columns.Add("version", "version");
            grid30.Columns["version"].Width = 70;
            grid30.Columns["version"].DataPropertyName = "version";
            grid30.Columns["version"].SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewProgressBarXColumn col = new DataGridViewProgressBarXColumn();
            col.ColorTable = eProgressBarItemColor.Normal;
            col.Width = 192;
            col.Text = "";
            col.Minimum = 0;
            col.Maximum = 100;
            col.Name = "progressBarXColumn";
            if (!Globals.isConsoleMode)
            {
                col.BeforeCellPaint -= progressBarXColumn30_BeforeCellPaint;
                col.BeforeCellPaint += progressBarXColumn30_BeforeCellPaint;
            }
            grid30.Columns.Add(col);
            new RalmeTia._BaseClasses.TimerOneShot(timer30_Tick);
            done20 = false;
        }

        private void timer30_Tick(object sender, EventArgs e)
        {
            grid30.CurrentCell = null;
            grid30.ClearSelection();
        }

        /// <summary>
        /// Unpacks on the UI thread every needed row that is not unzipped or was aborted;
        /// unzipProgress pumps messages so the bars repaint. A file unpacked under a temporary name
        /// then replaces the current one, which is kept as .previous. The click is cancelled while
        /// any row is still pending, and a later click retries only those rows.
        /// </summary>
        internal void wizardPage30_NextButtonClick(object sender, CancelEventArgs e)
        {
            DataRow[] drs = Globals.dtVallavanVersions.Select("(needed=1) and ((unzipped=0) or (unzipaborted=1))");
            if (drs.Length == 0)
                return;
            wizardPage30.NextButtonEnabled = eWizardButtonState.False;
            wizardPage30.BackButtonEnabled = eWizardButtonState.False;
            // A Mercator.path file means resources are installed locally, so DLLs are unpacked to
            // their .dl~ names.
            bool localResources = File.Exists(Globals.MainDir + "Mercator.path");
            foreach (DataRow dr in drs)
            {
                // Three fixed zip-name prefixes select a dedicated unpack routine instead of the
                // single-file unzip.
                bool ralmeTiaExe = dr["zip"].ToString().StartsWith("0000002367");
                bool mercatorLegacyAccConnector = dr["zip"].ToString().StartsWith("0000002234");
                bool mercatorBobApp = dr["zip"].ToString().StartsWith("0000000220");
                currentRow = Convert.ToInt32(dr["num"]);
                dr["unzipaborted"] = false;
                string file = dr["name"].ToString();
                if (Globals.isConsoleMode)
                    _Divers.ConsoleWriteLine(file);
                string fileinzip;
                // Target of the unpack. The main executable goes to Mercator.update, add-on files
                // go to the connector folder, local resources go to X.dl~, the RalmeTia package
                // goes to its own name, and everything else goes to X.update.
                if (file == "Mercator.exe")
                    fileinzip = Globals.MainDir + "Mercator.update";
                else if (file.EndsWith(".app"))
                    fileinzip = Globals.mercatorLegacyAccConnectorDir + file;
                else if (file == "MercatorLegacyAccConnector.exe")
                    fileinzip = Globals.mercatorLegacyAccConnectorDir + file;
                else if (localResources)
                    fileinzip = Globals.MainDir + Api.ForceExt(file, "dl~");
                else if (ralmeTiaExe)
                    fileinzip = Globals.MainDir + file;
                else
                    fileinzip = Globals.MainDir + Api.ForceExt(file, "update");
                // The branch order matters: the add-on app, then the connector, then the RalmeTia
                // package, then the main executable (unpacked into the MercatorUpdater subfolder),
                // then the generic single-file unzip into fileinzip.
                if ((mercatorBobApp) ?
                    unzipMercatorBobApp(dr) :
                    mercatorLegacyAccConnector ?
                        unzipMercatorLegacyAccConnector(dr) :
                        ralmeTiaExe ?
                            unzipMercatorOle(dr) :
                            (file == "Mercator.exe") ?
                                unzipMercatorExeCore(dr) :
                                MercatorZipper.Unzipper.UnzipToOneFile(dr["file"].ToString(), fileinzip, unzipProgress)
                    )
                {
                    // Replacement runs only for .update targets or for the RalmeTia package with
                    // local resources. In the generic case X.update is moved to X after X is
                    // renamed to X.previous. With local resources, the unpacked .dll is renamed to
                    // the .dl~ name. Any failed step marks the row aborted.
                    bool aborted = false;
                    // remplacer fichier existant par le nouveau
                    if (fileinzip.EndsWith(".update") || (ralmeTiaExe && localResources))
                    {
                        // fileprev swaps the extension, e.g. MainDir\X.update becomes
                        // MainDir\X.previous.
                        string fileprev = Api.ForceExt(fileinzip, "previous");
                        string dllfile = null;
                        string sharpfile = null;
                        if (file == "Mercator.exe")
                        {
                            dllfile = Globals.MainDir + @"Mercator.dll.previous";
                            sharpfile = Globals.MainDir + @"sni.dll.previous";
                        }
                        // _Divers.deleteAllPrevious gets the backup names by ref before any
                        // rename; for other files the two extra names stay null.
                        _Divers.deleteAllPrevious(ref fileprev, ref dllfile, ref sharpfile);
                        // The current file is moved aside first; without this the move of the new
                        // file onto the same name would fail.
                        if (!aborted && !(ralmeTiaExe && localResources))
                            try { if (File.Exists(Globals.MainDir + file)) File.Move(Globals.MainDir + file, fileprev); }
                            catch (Exception ex)
                            {
                                _Divers.Stop("Rename " + Globals.MainDir + file + " to " + fileprev + " : " + ex.Message);
                                aborted = true;
                            }
                        // The main executable also has Mercator.dll and sni.dll backed up as
                        // .previous, each step only if the previous one succeeded.
                        if (file == "Mercator.exe" && !aborted)
                        {
                            try { if (File.Exists(Globals.MainDir + @"Mercator.dll")) File.Move(Globals.MainDir + @"Mercator.dll", dllfile); }
                            catch (Exception ex)
                            {
                                _Divers.Stop("Rename " + Globals.MainDir + @"Mercator.dll to " + dllfile + " : " + ex.Message);
                                aborted = true;
                            }
                            if (!aborted)
                            {
                                try { if (File.Exists(Globals.MainDir + @"sni.dll")) File.Move(Globals.MainDir + @"sni.dll", sharpfile); }
                                catch (Exception ex)
                                {
                                    _Divers.Stop("Rename " + Globals.MainDir + @"sni.dll to " + sharpfile + " : " + ex.Message);
                                    aborted = true;
                                }
                            }
                        }
                        if (!aborted && ralmeTiaExe && localResources)
                            try { if (File.Exists(Globals.MainDir + Api.ForceExt(file, "dl~"))) File.Move(Globals.MainDir + Api.ForceExt(file, "dl~"), fileprev); }
                            catch (Exception ex)
                            {
                                _Divers.Stop("Rename " + Globals.MainDir + file + " to " + fileprev + " : " + ex.Message);
                                aborted = true;
                            }
                        // Moves the four unpacked files from the MercatorUpdater subfolder into
                        // the main directory. Mercator.deps.json is copied with overwrite and then
                        // deleted rather than moved.
                        if (!aborted && file == "Mercator.exe")
                        {
                            string updir = Globals.MainDir + "MercatorUpdater\\";
                            try { File.Move(updir + "Mercator.exe", Globals.MainDir + "Mercator.exe"); }
                            catch (Exception ex)
                            {
                                _Divers.Stop(updir + "Mercator.exe to " + Globals.MainDir + "Mercator.exe : " + ex.Message);
                                aborted = true;
                            }
                            if (!aborted)
                                try { File.Move(updir + "Mercator.dll", Globals.MainDir + "Mercator.dll"); }
                                catch (Exception ex)
                                {
                                    _Divers.Stop(updir + "Mercator.dll to " + Globals.MainDir + "Mercator.dll : " + ex.Message);
                                    aborted = true;
                                }
                            if (!aborted)
                                try { File.Move(updir + "sni.dll", Globals.MainDir + "sni.dll"); }
                                catch (Exception ex)
                                {
                                    _Divers.Stop(updir + "sni.dll to " + Globals.MainDir + "sni.dll : " + ex.Message);
                                    aborted = true;
                                }
                            if (!aborted)
                            {
                                try { File.Copy(updir + "Mercator.deps.json", Globals.MainDir + "Mercator.deps.json", true); File.Delete(updir + "Mercator.deps.json"); }
                                catch (Exception ex)
                                {
                                    _Divers.Stop(updir + "Mercator.deps.json to " + Globals.MainDir + "Mercator.deps.json : " + ex.Message);
                                    aborted = true;
                                }
                            }
                            // Mercator.runtimeconfig.json is written from the embedded resource
                            // rather than taken from the zip.
                            if (!aborted)
                            {
                                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RalmeTia.Resources.Mercator.runtimeconfig.json"))
                                {
                                    using (StreamReader reader = new StreamReader(stream))
                                    {
                                        using (StreamWriter writer = new StreamWriter(Globals.MainDir + @"Mercator.runtimeconfig.json"))
                                        {
                                            try
                                            {
                                                writer.Write(reader.ReadToEnd());
                                            }
                                            catch (Exception ex)
                                            {
                                                _Divers.Stop(Globals.MainDir + @"Mercator.runtimeconfig.json" + " : " + ex.Message + " !");
                                                aborted = true;
                                            }
                                        }
                                    }
                                }
                            }
                            // The non-recursive delete fails, silently, when the subfolder is not
                            // empty.
                            if (!aborted)
                                try { Directory.Delete(updir); }
                                catch { }
                        }
                        else if (!aborted && fileinzip != Globals.MainDir + file && !(ralmeTiaExe && localResources))
                            try { File.Move(fileinzip, Globals.MainDir + file); }
                            catch (Exception ex)
                            {
                                _Divers.Stop("Rename " + fileinzip + " to " + Globals.MainDir + file + " : " + ex.Message);
                                aborted = true;
                            }
                        else if (!aborted && fileinzip != Globals.MainDir + file && ralmeTiaExe && localResources)
                            try { File.Move(Api.ForceExt(fileinzip, "dll"), Api.ForceExt(Globals.MainDir + file, "dl~")); }
                            catch (Exception ex)
                            {
                                _Divers.Stop("Rename " + Api.ForceExt(fileinzip, "dll") + " to " + Api.ForceExt(Globals.MainDir + file, "dl~") + " : " + ex.Message);
                                aborted = true;
                            }
                    }
                    // Aborted rows keep unzipped false and get at least 10 on their bar so the
                    // error colour is drawn.
                    if (!aborted)
                        dr["unzipped"] = true;
                    else
                    {
                        dr["unzipaborted"] = true;
                        DataGridViewProgressBarXCell prog = (DataGridViewProgressBarXCell)grid30.Rows[currentRow].Cells["progressBarXColumn"];
                        if (Convert.ToInt32(prog.Value) < 10)
                            prog.Value = 10;
                    }
                }
                else
                {
                    dr["unzipaborted"] = true;
                    DataGridViewProgressBarXCell prog = (DataGridViewProgressBarXCell)grid30.Rows[currentRow].Cells["progressBarXColumn"];
                    if (Convert.ToInt32(prog.Value) < 10)
                        prog.Value = 10;
                }
            }
            wizardPage30.NextButtonEnabled = eWizardButtonState.True;
            wizardPage30.BackButtonEnabled = eWizardButtonState.True;
            // Any row still pending keeps the wizard on page 30, with the buttons re-enabled for a
            // retry.
            if (Api.ConvertToInt32(Globals.dtVallavanVersions.Compute("count(name)", "(needed=1) and ((unzipped=0) or (unzipaborted=1))")) > 0)
                e.Cancel = true;
        }

        /// <summary>
        /// Unpacks the main executable's package into a fresh MercatorUpdater subfolder. Success
        /// means all four files page 30 moves into place exist; a folder that cannot be cleared or
        /// created gives false.
        /// </summary>
        private bool unzipMercatorExeCore(DataRow dr)
        {
            string destDir = Globals.MainDir + @"MercatorUpdater";
            if (Directory.Exists(destDir))
                try { Directory.Delete(destDir, true); }
                catch { return false; }
            try
            {
                Directory.CreateDirectory(destDir);
            }
            catch
            {
                return false;
            }
            MercatorZipper.Unzipper.UnzipToDirectory(destDir, dr["file"].ToString(), unzipProgress);
            return File.Exists(destDir + "\\Mercator.exe") && File.Exists(destDir + "\\Mercator.dll") && File.Exists(destDir + "\\sni.dll") && File.Exists(destDir + "\\Mercator.deps.json");
        }

        /// <summary>
        /// Deletes Register32.cmd first, so finding it afterwards proves the archive was unpacked
        /// into the main directory. It prefers the UnzipToDirectory overload that takes a progress
        /// delegate; when the loaded MercatorZipper lacks it, the two-argument overload is used and
        /// the bar is set to 100 here.
        /// </summary>
        private bool unzipMercatorOle(DataRow dr)
        {
            if (File.Exists(Globals.MainDir + "Register32.cmd"))
                try { File.Delete(Globals.MainDir + "Register32.cmd"); }
                catch { return false; }
            MethodInfo mi = typeof(MercatorZipper.Unzipper).GetMethod("UnzipToDirectory", BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreReturn, null, new Type[] {typeof(string), typeof(string), typeof(MercatorZipper.ZipProgressDelegate)}, null);
            if (mi != null)
                mi.Invoke(null, new object[] { Globals.MainDir, dr["file"].ToString(), new MercatorZipper.ZipProgressDelegate(unzipProgress) });
            else
            {
                mi = typeof(MercatorZipper.Unzipper).GetMethod("UnzipToDirectory", BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreReturn, null, new Type[] { typeof(string), typeof(string)}, null);
                mi.Invoke(null, new object[] { Globals.MainDir, dr["file"].ToString() });
                if (File.Exists(Globals.MainDir + "Register32.cmd"))
                    ((DataGridViewProgressBarXCell)grid30.Rows[currentRow].Cells["progressBarXColumn"]).Value = 100;
            }
            return File.Exists(Globals.MainDir + "Register32.cmd");
        }

        /// <summary>
        /// Same pattern as unzipMercatorOle, unpacking into the connector folder with Register.cmd
        /// as the proof file.
        /// </summary>
        private bool unzipMercatorLegacyAccConnector(DataRow dr)
        {
            if (File.Exists(Globals.mercatorLegacyAccConnectorDir + "Register.cmd"))
                try { File.Delete(Globals.mercatorLegacyAccConnectorDir + "Register.cmd"); }
                catch { return false; }
            MethodInfo mi = typeof(MercatorZipper.Unzipper).GetMethod("UnzipToDirectory", BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreReturn, null, new Type[] { typeof(string), typeof(string), typeof(MercatorZipper.ZipProgressDelegate) }, null);
            if (mi != null)
                mi.Invoke(null, new object[] { Globals.mercatorLegacyAccConnectorDir, dr["file"].ToString(), new MercatorZipper.ZipProgressDelegate(unzipProgress) });
            else
            {
                mi = typeof(MercatorZipper.Unzipper).GetMethod("UnzipToDirectory", BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreReturn, null, new Type[] {typeof(string), typeof(string)}, null);
                mi.Invoke(null, new object[] { Globals.mercatorLegacyAccConnectorDir, dr["file"].ToString() });
                if (File.Exists(Globals.mercatorLegacyAccConnectorDir + "Register.cmd"))
                    ((DataGridViewProgressBarXCell)grid30.Rows[currentRow].Cells["progressBarXColumn"]).Value = 100;
            }
            return File.Exists(Globals.mercatorLegacyAccConnectorDir + "Register.cmd");
        }

        /// <summary>
        /// Same pattern as unzipMercatorOle, unpacking into the connector folder with
        /// MercatorDb.dll as the proof file.
        /// </summary>
        private bool unzipMercatorBobApp(DataRow dr)
        {
            if (File.Exists(Globals.mercatorLegacyAccConnectorDir + "MercatorDb.dll"))
                try { File.Delete(Globals.mercatorLegacyAccConnectorDir + "MercatorDb.dll"); }
                catch { return false; }
            MethodInfo mi = typeof(MercatorZipper.Unzipper).GetMethod("UnzipToDirectory", BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreReturn, null, new Type[] {typeof(string), typeof(string), typeof(MercatorZipper.ZipProgressDelegate) }, null);
            if (mi != null)
                mi.Invoke(null, new object[] { Globals.mercatorLegacyAccConnectorDir, dr["file"].ToString(), new MercatorZipper.ZipProgressDelegate(unzipProgress) });
            else
            {
                mi = typeof(MercatorZipper.Unzipper).GetMethod("UnzipToDirectory", BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreReturn, null, new Type[] { typeof(string), typeof(string) }, null);
                mi.Invoke(null, new object[] { Globals.mercatorLegacyAccConnectorDir, dr["file"].ToString() });
                if (File.Exists(Globals.mercatorLegacyAccConnectorDir + "MercatorDb.dll"))
                    ((DataGridViewProgressBarXCell)grid30.Rows[currentRow].Cells["progressBarXColumn"]).Value = 100;
            }
            return File.Exists(Globals.mercatorLegacyAccConnectorDir + "MercatorDb.dll");
        }

        /// <summary>
        /// current becomes the bar value of currentRow directly (bar range 0–100); max is not used.
        /// DoEvents lets the grid repaint during the synchronous unzip.
        /// </summary>
        private void unzipProgress(int current, int max)
        {
            if (!Globals.isConsoleMode)
            {
                ((DataGridViewProgressBarXCell)grid30.Rows[currentRow].Cells["progressBarXColumn"]).Value = current;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Same colouring as page 20, except that the error state comes from unzipaborted.
        /// </summary>
        private void progressBarXColumn30_BeforeCellPaint(object sender, BeforeCellPaintEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                bool needed = Convert.ToBoolean(Globals.dtVallavanVersions.Rows[e.RowIndex]["needed"]);
                DataGridViewProgressBarXColumn col = (DataGridViewProgressBarXColumn)grid30.Columns[e.ColumnIndex];
                if (!needed)
                {
                    col.ColorTable = eProgressBarItemColor.Paused;
                    ((DataGridViewProgressBarXCell)grid30.Rows[e.RowIndex].Cells[e.ColumnIndex]).Value = 100;
                }
                else if (Convert.ToBoolean(Globals.dtVallavanVersions.Rows[e.RowIndex]["unzipaborted"]))
                {
                    col.ColorTable = eProgressBarItemColor.Error;
                }
                else
                {
                    col.ColorTable = eProgressBarItemColor.Normal;
                }
            }
        }

        /// <summary>
        /// Resets done_40_ok on every display. Coming Back from page 99 keeps the existing table.
        /// Otherwise one row is listed per DLL in Globals.DllsToCopyToLocalDir whose .dl~ file
        /// exists in the main directory, plus an unbound "nihil" spacer column.
        /// </summary>
        internal void wizardPage40_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            done_40_ok = false;
            if (e != null && e.OldPage == wizardPage99)
                return;
            wizardPage40.PageTitle = _Divers.Iif_langue("Copie des assemblies vers le répertoire local");
            wizardPage40.PageDescription = _Divers.Iif_langue("Comme les ressources de Mercator sont installées localement, durant cette étape, l’assistant va copier les assemblies vers le répertoire local.");
            dtLocalRess = new DataTable();
            dtLocalRess.Columns.Add("name", typeof(string));
            dtLocalRess.Columns.Add("dll", typeof(string));
            dtLocalRess.Columns.Add("copyaborted", typeof(bool));
            foreach (string dll in Globals.DllsToCopyToLocalDir)
                if (File.Exists(Globals.MainDir + Api.JustStem(dll) + ".dl~"))
                    dtLocalRess.Rows.Add(new object[] { Api.JustFName(dll), dll, false });
            grid40.Columns.Clear();
            grid40.AutoGenerateColumns = false;
            grid40.DataSource = dtLocalRess;
            grid40.ReadOnly = true;
            grid40.ColumnHeadersVisible = false;
            grid40.AllowDrop = false;
            grid40.AllowUserToAddRows = false;
            grid40.AllowUserToDeleteRows = false;
            grid40.AllowUserToOrderColumns = false;
            grid40.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid40.BackgroundColor = Color.White;
            grid40.RowHeadersVisible = false;
            grid40.DefaultCellStyle.BackColor = Color.White;
            grid40.DefaultCellStyle.ForeColor = Color.Gray;
            grid40.SelectionChanged -= new EventHandler(Grid_SelectionChanged);
            grid40.SelectionChanged += new EventHandler(Grid_SelectionChanged);
            grid40.Columns.Add("name", "Name");
            grid40.Columns["name"].Width = 140;
            grid40.Columns["name"].DataPropertyName = "name";
            grid40.Columns["name"].SortMode = DataGridViewColumnSortMode.NotSortable;
            grid40.Columns.Add("nihil", "nihil");
            grid40.Columns["nihil"].Width = 141;
            grid40.Columns["nihil"].SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewProgressBarXColumn col = new DataGridViewProgressBarXColumn();
            col.ColorTable = eProgressBarItemColor.Normal;
            col.Width = 192;
            col.Text = "";
            col.Minimum = 0;
            col.Maximum = 100;
            col.Name = "progressBarXColumn";
            if (!Globals.isConsoleMode)
            {
                col.BeforeCellPaint -= new EventHandler<BeforeCellPaintEventArgs>(progressBarXColumn40_BeforeCellPaint);
                col.BeforeCellPaint += new EventHandler<BeforeCellPaintEventArgs>(progressBarXColumn40_BeforeCellPaint);
            }
            grid40.Columns.Add(col);
        }

        private void progressBarXColumn40_BeforeCellPaint(object sender, BeforeCellPaintEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                DataGridViewProgressBarXColumn col = (DataGridViewProgressBarXColumn)grid40.Columns[e.ColumnIndex];
                if (Convert.ToBoolean(dtLocalRess.Rows[e.RowIndex]["copyaborted"]))
                {
                    col.ColorTable = eProgressBarItemColor.Error;
                }
                else
                {
                    col.ColorTable = eProgressBarItemColor.Normal;
                }
            }
        }

        /// <summary>
        /// Copies each .dl~ file to the local folder under its .dll name, moving any existing local
        /// DLL to a .previous backup first. Outside console mode each copy runs on a
        /// FileDownloaderPro worker and the click is cancelled; fileDownloader_RunWorkerCompleted
        /// advances once all succeed. Console mode copies synchronously and stops at the first
        /// error.
        /// </summary>
        internal void wizardPage40_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (dtLocalRess.Rows.Count == 0 || done_40_ok == true)
                return;
            if (!Globals.isConsoleMode)
                e.Cancel = true;
            wizardPage40.NextButtonEnabled = eWizardButtonState.False;
            wizardPage40.BackButtonEnabled = eWizardButtonState.False;
            // On a retry after a finished run, every error flag and bar is reset and all rows are
            // copied again, not only the failed ones.
            if (done_40)
            {
                foreach (DataRow dr in dtLocalRess.Rows)
                    dr["copyaborted"] = false;
                foreach (DataGridViewRow row in grid40.Rows)
                    ((DataGridViewProgressBarXCell)row.Cells["progressBarXColumn"]).Value = 0;
                Application.DoEvents();
            }
            done_40 = false;
            int row_num = 0;
            foreach (DataRow dr in dtLocalRess.Rows)
            {
                string dll = dr["dll"].ToString();
                FileDownloaderPro fileDownloader = null;
                if (!Globals.isConsoleMode)
                {
                    fileDownloader = new FileDownloaderPro(Globals.MainDir + Api.JustStem(dll) + ".dl~", textBoxLocalDir.Text + dll);
                    fileDownloader.dr = dr;
                    fileDownloader.progressBarXCell = (DataGridViewProgressBarXCell)grid40.Rows[row_num].Cells["progressBarXColumn"];
                    fileDownloader.ProgressChanged += fileDownloader_ProgressChanged;
                    fileDownloader.RunWorkerCompleted += fileDownloader_RunWorkerCompleted;
                }
                try
                {
                    string backupName = textBoxLocalDir.Text + Api.JustStem(dll) + ".previous";
                    string dllfilexxx = null;
                    string sharpfilexxx = null;
                    _Divers.deleteAllPrevious(ref backupName, ref dllfilexxx, ref sharpfilexxx);
                    if (File.Exists(textBoxLocalDir.Text + dll))
                        File.Move(textBoxLocalDir.Text + dll, backupName);
                    if (!Globals.isConsoleMode)
                    {
                        if (File.Exists(Globals.MainDir + Api.JustStem(dll) + ".dl~"))
                            fileDownloader.RunWorkerAsync();
                        else
                        {
                            // A missing source counts as done: the bar is filled and the
                            // completion handler is called directly with null event args, which it
                            // accepts.
                            fileDownloader.progressBarXCell.Value = 100;
                            fileDownloader_RunWorkerCompleted(fileDownloader, null);
                        }
                    }
                    else
                    {
                        _Divers.ConsoleWriteLine(dll);
                        File.Copy(Globals.MainDir + Api.JustStem(dll) + ".dl~", textBoxLocalDir.Text + dll);
                    }
                }
                catch (Exception ex)
                {
                    // A backup or start failure marks the row aborted with the exception text and
                    // a bar of 20, and the loop continues with the next row.
                    if (!Globals.isConsoleMode)
                    {
                        dr["copyaborted"] = true;
                        fileDownloader.progressBarXCell.ToolTipText = ex.Message;
                        fileDownloader.progressBarXCell.Value = 20;
                    }
                    else
                    {
                        _Divers.ConsoleWriteLine(ex.Message);
                        e.Cancel = true;
                        return;
                    }
                }
                row_num++;
            }
        }

        private void fileDownloader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            FileDownloaderPro fd = (FileDownloaderPro)sender;
            fd.progressBarXCell.Value = e.ProgressPercentage;
            grid40.InvalidateCell(fd.progressBarXCell);
        }

        /// <summary>
        /// Marks the row OK or aborted (bar raised to at least 20) and then scans all bars. An
        /// empty tooltip means a row has not reported yet. When all have reported, the buttons
        /// return; when all are OK, done_40_ok is set and the wizard advances. For example, with
        /// two OK rows and one failed, the buttons return but the wizard stays.
        /// </summary>
        private void fileDownloader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            FileDownloaderPro fd = (FileDownloaderPro)sender;
            if (fd.lastError != "")
            {
                fd.dr["copyaborted"] = true;
                fd.progressBarXCell.ToolTipText = fd.lastError;
                if (Convert.ToInt32(fd.progressBarXCell.Value) < 20)
                    fd.progressBarXCell.Value = 20;
            }
            else if (e != null && e.Error != null)
            {
                fd.dr["copyaborted"] = true;
                fd.progressBarXCell.ToolTipText = e.Error.Message;
                if (Convert.ToInt32(fd.progressBarXCell.Value) < 20)
                    fd.progressBarXCell.Value = 20;
            }
            else
            {
                fd.progressBarXCell.ToolTipText = "OK";
                fd.progressBarXCell.Value = 100;
            }
            bool reussiteTotale = true;
            bool tousFini = true;
            foreach (DataGridViewRow row in grid40.Rows)
            {
                DataGridViewProgressBarXCell prog = (DataGridViewProgressBarXCell)row.Cells["progressBarXColumn"];
                reussiteTotale &= prog.ToolTipText == "OK";
                tousFini &= prog.ToolTipText != "";
            }
            if (tousFini)
            {
                wizardPage40.NextButtonEnabled = eWizardButtonState.True;
                wizardPage40.BackButtonEnabled = eWizardButtonState.True;
                done_40 = true;
            }
            if (reussiteTotale)
            {
                done_40_ok = true;
                wizard.NavigateNext();
            }
        }

        /// <summary>
        /// The force-update option is available only after the component list was read, when
        /// Globals.dtVallavanVersionsForceUpdate exists.
        /// </summary>
        private void wizardPage95_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            wizardPage95.PageTitle = _Divers.Iif_langue("Forcer mise à jour");
            wizardPage95.PageDescription = _Divers.Iif_langue("L'assistant permet de suggérer aux autres utilisateurs de Mercator d'effectuer une mise à jour.");
            checkBoxForceUpdate.Text = _Divers.Iif_langue("Forcer mise à jour");
            checkBoxForceUpdate.Enabled = (Globals.dtVallavanVersionsForceUpdate != null);
        }
        /// <summary>
        /// When ticked, fills the force-update copy with the versions now installed, from the local
        /// folder recorded for this machine in Mercator.path or else from the main directory.
        /// Components not found are dropped, and the rest is stored as XML in PARAMSMEMO under
        /// FORCE_UPD. A failed write shows Api.LastError and keeps the page; with no installed
        /// component nothing is written.
        /// </summary>
        internal void wizardPage95_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (checkBoxForceUpdate.Enabled)
                if (checkBoxForceUpdate.Checked)
                {
                    DataTable dt = Globals.dtVallavanVersionsForceUpdate.Copy();
                    string dir;
                    if (File.Exists(Globals.MainDir + "Mercator.path"))
                    {
                        MercatorIni.IniFile ini = new MercatorIni.IniFile(Globals.MainDir + "Mercator.path");
                        dir = Api.AddBS(ini.IniReadValue("Mercator", Environment.MachineName).Trim());
                    }
                    else
                        dir = Globals.MainDir;
                    foreach (DataRow dr in dt.Rows)
                    {

                        if (File.Exists(dir + dr["name"].ToString()))
                        {
                            FileVersionInfo hisFile = FileVersionInfo.GetVersionInfo(dir + dr["name"].ToString());
                            dr["version"] = hisFile.FileVersion;
                        }
                        else
                            dr["version"] = "";
                    }
                    foreach (DataRow dr in dt.Select("version=''"))
                        dt.Rows.Remove(dr);
                    if (dt.Rows.Count > 0)
                        using (SqlCommand SqlCommand1 = new SqlCommand())
                        {
                            SqlCommand1.CommandText = "if exists(select * from PARAMSMEMO where type='FORCE_UPD') \r\n"
                                + "    update PARAMSMEMO set valeur=@valeur where type='FORCE_UPD' \r\n"
                                + "else \r\n"
                                + "    insert into PARAMSMEMO (type,valeur) values ('FORCE_UPD',@valeur)";
                            SqlCommand1.Parameters.AddWithValue("@valeur", Api.DataTableToXmlString(dt)).SqlDbType = SqlDbType.VarChar;
                            if (!Api.SqlExec(Globals.RepData, SqlCommand1))
                            {
                                _Divers.Stop(Api.LastError);
                                e.Cancel = true;
                            }
                        }
                }
        }

        /// <summary>
        /// Shows the target version in the checkbox text. The code box stays disabled until the box
        /// is ticked; the handler is detached before attaching so repeated visits add it once.
        /// </summary>
        private void wizardPage97_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            wizardPage97.PageTitle = _Divers.Iif_langue("Mise à jour version");
            wizardPage97.PageDescription = _Divers.Iif_langue("L'assistant permet d'activer les nouvelles fonctionnalités de Mercator.");
            checkBoxUpdateVersion.Text = string.Format(_Divers.Iif_langue("Activer la version {0}"), Globals.targetVersion);
            checkBoxUpdateVersion.Enabled = (Globals.dtVallavanVersionsForceUpdate != null);
            checkBoxUpdateVersion.CheckedChanged -= this.checkBoxUpdateVersion_CheckedChanged;
            checkBoxUpdateVersion.CheckedChanged += this.checkBoxUpdateVersion_CheckedChanged;
            maskedTextBoxCode.ForeColor = System.Drawing.Color.Black;
        }
        private void checkBoxUpdateVersion_CheckedChanged(object sender, EventArgs e)
        {
            maskedTextBoxCode.Enabled = checkBoxUpdateVersion.Checked;
            if (checkBoxUpdateVersion.Checked)
                maskedTextBoxCode.Focus();
        }

        /// <summary>
        /// Both handlers are detached when the box is disposed, so they do not outlive the control.
        /// </summary>
        private void MaskedTextBoxCode_Disposed(object sender, EventArgs e)
        {
            maskedTextBoxCode.Leave -= MaskedTextBoxCode_Leave;
            maskedTextBoxCode.Disposed -= MaskedTextBoxCode_Disposed;
        }

        /// <summary>
        /// Clears the red mark the first time the code box loses focus after a failed check, and
        /// detaches itself so the next failure attaches it again.
        /// </summary>
        private void MaskedTextBoxCode_Leave(object sender, EventArgs e)
        {
            highlighter.SetHighlightColor(maskedTextBoxCode, eHighlightColor.None);
            maskedTextBoxCode.Leave -= MaskedTextBoxCode_Leave;
            maskedTextBoxCode.Disposed -= MaskedTextBoxCode_Disposed;
        }

        /// <summary>
        /// When ticked, requires a code of exactly 34 characters after trimming with no space, the
        /// filled mask being 5 × 6 characters plus 4 dashes. A valid code writes
        /// Globals.targetVersion into VOUCHER and the code into the INSTALL option; a failed write
        /// shows Api.LastError and keeps the page.
        /// </summary>
        private void wizardPage97_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (checkBoxUpdateVersion.Enabled)
                if (checkBoxUpdateVersion.Checked)
                {
                    if (maskedTextBoxCode.Text.Trim().Length != 34 || maskedTextBoxCode.Text.Contains(" "))
                    {
                        if (highlighter == null)
                        {
                            highlighter = new Highlighter();
                            highlighter.ContainerControl = maskedTextBoxCode.Parent;
                        }
                        highlighter.SetHighlightColor(maskedTextBoxCode, DevComponents.DotNetBar.Validator.eHighlightColor.Red);
                        maskedTextBoxCode.Leave -= MaskedTextBoxCode_Leave;
                        maskedTextBoxCode.Leave += MaskedTextBoxCode_Leave;
                        maskedTextBoxCode.Disposed -= MaskedTextBoxCode_Disposed;
                        maskedTextBoxCode.Disposed += MaskedTextBoxCode_Disposed;
                        maskedTextBoxCode.Focus();
                        e.Cancel = true;
                        return;
                    }
                    using (SqlCommand SqlCommand1 = new SqlCommand())
                    {
                        SqlCommand1.CommandText = "update VOUCHER set version=@version \r\n"
                            + "update OPTIONS set valeur=@install where type='INSTALL'";
                        SqlCommand1.Parameters.AddWithValue("@version", Globals.targetVersion.ToString()).SqlDbType = SqlDbType.VarChar;
                        SqlCommand1.Parameters.AddWithValue("@install", maskedTextBoxCode.Text).SqlDbType = SqlDbType.VarChar;
                        if (!Api.SqlExec(Globals.RepData, SqlCommand1))
                        {
                            _Divers.Stop(Api.LastError);
                            e.Cancel = true;
                        }
                    }
                }
        }

        /// <summary>
        /// Clears the message label and the error flag, so the database update runs again on every
        /// visit to this page.
        /// </summary>
        internal void wizardPage98_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            wizardPage98.PageTitle = _Divers.Iif_langue("Mise à jour base de données");
            wizardPage98.PageDescription = _Divers.Iif_langue("Cette étape va mettre à jour la base de données de Mercator.");
            Label981.Text = "";
            errorWhenRunDbUpdate = false;
            Label981.Height = 1000;
        }

        /// <summary>
        /// Runs the database update in this process. It loads the three assemblies from the main
        /// directory, creates MercatorUi.Main, then calls Mercator.UpdaterEntry.Do with the
        /// language and an UpdaterCaller wrapping this form. Outside console mode this runs on a
        /// BackgroundWorker and the click is cancelled; completion moves to page 99 unless
        /// showError was called. After an error, the next Next click passes on.
        /// </summary>
        internal void wizardPage98_NextButtonClick(object sender, CancelEventArgs e)
        {
            if (errorWhenRunDbUpdate)
                return;
            if (!Globals.isConsoleMode)
                e.Cancel = true;
            wizardPage98.NextButtonEnabled = eWizardButtonState.False;
            wizardPage98.BackButtonEnabled = eWizardButtonState.False;
            if (!Globals.isConsoleMode)
            {
                loadingCircle98.Visible = true;
                loadingCircle98.Active = true;
            }
            Label981.Text = _Divers.Iif_langue("Démarrage d'une instance de Mercator...");
            Api.LastError = "";
            Api.IsWeb = true;
            try
            {
                superLoadAssembly(Globals.MainDir + "MercatorTunnel.dll");
                Assembly aMercatorUi = superLoadAssembly(Globals.MainDir + "MercatorUi.dll");
                Assembly aMercator = superLoadAssembly(Globals.MainDir + "Mercator.dll");
                Type type = aMercatorUi.GetType("MercatorUi.Main");
                if (type == null)
                    throw new ApplicationException("MercatorUi.Main type not found in MercatorUi.dll !");
                Type updaterEntryType = aMercator.GetType("Mercator.UpdaterEntry");
                if (updaterEntryType == null)
                    throw new ApplicationException("Mercator.UpdaterEntry type not found in Mercator.exe !");
                // Takes the constructor at index 2 of the public instance constructors; it must
                // accept the five arguments passed below.
                ConstructorInfo ci = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)[2];
                string pseudoLogin = Api.Ident();
                // The pseudo password is Api.Xsha1 of the Api.Ident login wrapped in fixed
                // characters.
                string pseudoPwd = Api.Xsha1("*" + pseudoLogin + "!&|");
                DoWorkEventHandler doWorkEventHandler = null;
                // The delegate detaches itself from its worker. ss is null only in console mode,
                // where it is called directly.
                doWorkEventHandler = delegate (object ss, DoWorkEventArgs ee)
                {
                    if (ss != null)
                        ((BackgroundWorker)ss).DoWork -= doWorkEventHandler;
                    try
                    {
                        object o = ci.Invoke(new object[] { Globals.MainDir, Globals.Dossier, pseudoLogin, pseudoPwd, null });
                        if (o == null)
                        {
                            showError("MercatorUi.Main not instanciated !");
                            return;
                        }
                        object updaterEntry = Activator.CreateInstance(updaterEntryType);
                        MethodInfo mi = updaterEntryType.GetMethod("Do");
                        if (mi == null)
                        {
                            showError("Method \"Do\" not found in Mercator.UpdaterEntry !");
                            return;
                        }
                        mi.Invoke(updaterEntry, new object[] { Globals.Langue.ToString(), new UpdaterCaller(this) });
                    }
                    catch (Exception ex)
                    {
                        showError(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                    }
                };
                if (!Globals.isConsoleMode)
                {
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += doWorkEventHandler;
                    bw.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
                    bw.RunWorkerAsync();
                }
                else
                {
                    _Divers.ConsoleWriteLine(_Divers.Iif_langue("Mise à jour base de données"));
                    // Console mode runs the update synchronously and then calls the completion
                    // handler directly with null arguments.
                    doWorkEventHandler(null, new DoWorkEventArgs(null));
                    BackgroundWorker_RunWorkerCompleted(null, null);
                }
            }
            catch (Exception ex)
            {
                // An assembly-load or type-lookup failure is shown as a non-blocking error, and
                // completion still runs so the buttons and spinner are reset.
                showError(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                BackgroundWorker_RunWorkerCompleted(null, null);
            }
        }

        /// <summary>
        /// Tries Assembly.LoadFile first and Assembly.UnsafeLoadFrom second. When both fail, it
        /// throws an ApplicationException that carries both messages, numbered 1 and 2.
        /// </summary>
        private Assembly superLoadAssembly(string assemblyFileName)
        {
            string msg;
            try
            {
                return Assembly.LoadFile(assemblyFileName);
            }
            catch (Exception ex)
            {
                msg = "1: " + ex.Message;
                try
                {
                    return Assembly.UnsafeLoadFrom(assemblyFileName);
                }
                catch (Exception ex2)
                {
                    msg += "\r\n2: " + ex2.Message;
                }
            }
            throw new ApplicationException(msg);
        }

        /// <summary>
        /// Resets Api.IsWeb and the spinner, shows any Api.LastError, and sets the buttons to Auto.
        /// It jumps to page 99 only when no error was recorded.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Api.IsWeb = false;
            loadingCircle98.Visible = false;
            loadingCircle98.Active = false;
            if (!string.IsNullOrEmpty(Api.LastError))
                showError(Api.LastError);
            wizardPage98.NextButtonEnabled = eWizardButtonState.Auto;
            wizardPage98.BackButtonEnabled = eWizardButtonState.Auto;
            if (!errorWhenRunDbUpdate)
                wizard.SelectedPage = wizardPage99;
        }

        /// <summary>
        /// Sets the error flag first, so completion stays on page 98. In console mode only the raw
        /// message is written; otherwise the label gets the message between two localised
        /// explanations, marshalled with BeginInvoke when called from the worker thread.
        /// </summary>
        private void showError(string message)
        {
            errorWhenRunDbUpdate = true;
            string compl1 = _Divers.Iif_langue("Une erreur non bloquante est survenue durant cette étape :") + " ";
            string compl2 = "\r\n\r\n" + _Divers.Iif_langue("Il est recommandé de démarrer manuellement ce Mercator après la mise à jour.") + " " + _Divers.Iif_langue("Vous pouvez cliquer sur \"Suivant\" pour continuer.");
            if (Globals.isConsoleMode)
            {
                _Divers.ConsoleWriteLine(message);
                return;
            }
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(() => { Label981.Text = compl1 + message + compl2; }));
            else
                Label981.Text = compl1 + message + compl2;
        }

        /// <summary>
        /// Disables Cancel and sets page99Reached, which enables the update log when the form
        /// closes. It also deletes Mercator.exe.config from the main directory if present.
        /// </summary>
        private void wizardPage99_BeforePageDisplayed(object sender, WizardCancelPageChangeEventArgs e)
        {
            label991.Text = _Divers.Iif_langue("La mise à jour est terminée !");
            wizardPage99.CancelButtonEnabled = eWizardButtonState.False;
            page99Reached = true;
            if (File.Exists(Globals.MainDir + "Mercator.exe.config"))
                File.Delete(Globals.MainDir + "Mercator.exe.config");
        }

        /// <summary>
        /// Going Back re-enables Cancel, which was disabled on arrival at page 99.
        /// </summary>
        private void wizardPage99_BackButtonClick(object sender, CancelEventArgs e)
        {
            wizardPage99.CancelButtonEnabled = eWizardButtonState.True;
        }

        /// <summary>
        /// Sends the update record: the old and new versions from the Mercator.exe row (empty when
        /// that row is absent), the '#'-joined names and zips of the needed rows, the
        /// identification fields, the folder and the server, with a hash over the licence id. For
        /// example, rows A.dll (zip z1) and B.dll (zip z2) give Mod "A.dll#B.dll" and Zips "z1#z2".
        /// Any exception is swallowed, leaving logUpdateDone false, so a later close attempt tries
        /// again.
        /// </summary>
        internal async void logUpdate()
        {
            try
            {
                string o1 = "";
                string o2 = "";
                DataRow[] drs = Globals.dtVallavanVersions.Select("name='Mercator.exe'");
                if (drs.Length > 0)
                {
                    o1 = drs[0]["version0"].ToString();
                    o2 = drs[0]["version"].ToString();
                }
                string mod = "";
                string zips = "";
                drs = Globals.dtVallavanVersions.Select("needed=1");
                foreach (DataRow dr in drs)
                {
                    mod += (mod != "" ? "#" : "") + dr["name"].ToString();
                    zips += (zips != "" ? "#" : "") + dr["zip"].ToString();
                }
                string idt = Globals.idt_nom + "#" + Globals.idt_ad1 + "#" + Globals.idt_ad2 + "#" + Globals.idt_cp + "#" + Globals.idt_ville + "#" + Globals.idt_tva;

                if (!Globals.isConsoleMode)
                {
                    loadingCircle99.Visible = true;
                    loadingCircle99.Active = true;
                }
                var descriptor = new RestApiClient.LogUpdateDescriptor()
                {
                    Id = Globals.IdLicence,
                    V1 = "Vallavan " + o1,
                    V2 = "Vallavan " + o2,
                    Mod = mod,
                    Zips = zips,
                    Dir = Globals.MainDir,
                    Server = Globals.SqlServer,
                    Idt = idt,
                    Sha1 = Api.Xsha1("@" + Globals.IdLicence + "|$")
                };
                await RestApiClient.xCallWebService<string>("https://restapi.vendor.example/api/LogUpdate", descriptor, false);
                loadingCircle99.Visible = false;
                loadingCircle99.Active = false;
                logUpdateDone = true;
                // Re-enters WizardForm_FormClosing; logUpdateDone is now true, so this close goes
                // through.
                Close();
            }
            catch { }
        }
    }

}
