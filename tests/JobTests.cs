/*
 * One test a job of the wizard and of console mode, each on a stand-in
 * installation of its own, through the wizard's own handlers as its buttons start them.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevComponents.DotNetBar.Controls;
using MercatorApi;
using Microsoft.Win32;
using Xunit;

namespace RalmeTia.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Runs the program's private static RunMain through reflection, as a real launch would,
        /// after setting its private mercatorExePath field to the main executable inside the
        /// install folder. A timer closes every visible WizardForm every 100 ms, so RunMain returns
        /// instead of waiting for a user. The test then expects Globals.MainDir and the registry
        /// value InstallDirVallavan both to hold that folder.
        /// </summary>
        [Fact]
        public void WizardOpensOnTheFolderOfMercatorExeAndRemembersItOnClose()
        {
            using (StandIn s = new StandIn())
            {
                // Creates the key before the run, so that OpenSubKey at the end finds a key to
                // read the value from rather than returning null.
                Registry.CurrentUser.CreateSubKey(@"Software\Zallarel\Mercator").Close();
                // The value is a file path. The folder part, s.Install, is what the assertions
                // expect back; so the folder is derived from the path, not taken from it as it
                // stands.
                typeof(Program).GetField("mercatorExePath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, s.Install + "Mercator.exe");
                // With System.Windows.Forms in scope this is the Forms timer. Its Tick runs on the
                // thread that pumps RunMain's message loop, so the forms are closed from their own
                // thread.
                Timer close = new Timer { Interval = 100 };
                // ToList copies the open forms first, because closing a form removes it from
                // Application.OpenForms, and changing that collection while enumerating it would
                // throw.
                close.Tick += delegate { foreach (WizardForm f in Application.OpenForms.OfType<WizardForm>().Where(f => f.Visible).ToList()) f.Close(); };
                close.Start();
                // RunMain takes one parameter, hence the one-element array holding null. A missing
                // or extra element would make Invoke throw a parameter count error.
                typeof(Program).GetMethod("RunMain", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null });
                // Stops the timer so that it cannot close forms opened by later tests.
                close.Dispose();
                Assert.Equal(s.Install, Globals.MainDir);
                Assert.Equal(s.Install, Registry.CurrentUser.OpenSubKey(@"Software\Zallarel\Mercator").GetValue("InstallDirVallavan"));
            }
        }

        /// <summary>
        /// The test expects the welcome label and the Next button text in English. It also expects
        /// the 32-bit checkbox to be visible exactly when the operating system is 64-bit.
        /// </summary>
        [Fact]
        public void WelcomePageSpeaksTheInstallationsLanguage()
        {
            using (StandIn s = new StandIn("--langue", "E"))
            {
                s.Open();
                Assert.Equal("Welcome to the update wizard of Mercator", StandIn.Get<Label>(s.Form, "label11").Text);
                Assert.Equal("Next >", s.Wizard.NextButtonText);
                Assert.Equal(Environment.Is64BitOperatingSystem, s.Form.checkBox32bits.Visible);
            }
        }

        /// <summary>
        /// The test expects page 02 to show the single-dossier line with the user's name. It also
        /// expects version 10.0 and the company name in Globals, and no message box on the way.
        /// </summary>
        [Fact]
        public void PageOneReadsTheLicenceOfTheOnlyDossier()
        {
            using (StandIn s = new StandIn())
            {
                s.Open();
                s.NextTo("wizardPage02");
                Assert.Equal("Configuration mono-dossier : STAND-IN USER", s.Form.Label021.Text);
                Assert.Equal(new Version(10, 0), Globals.Version);
                Assert.Equal("Stand-in company", Globals.idt_nom);
                Assert.Empty(s.Messages);
            }
        }

        /// <summary>
        /// With two dossiers the grid on page 02 lists two rows. The second row is chosen both as
        /// CurrentCell and as Selected, so whichever of the two the page reads, dossier "02" and
        /// its user's name end up in Globals once page 10 is reached.
        /// </summary>
        [Fact]
        public void SeveralDossiersAreListedAndTheChosenOneGivesTheLicence()
        {
            using (StandIn s = new StandIn("--multi"))
            {
                s.Open();
                s.NextTo("wizardPage02");
                DataGridView grid = StandIn.Get<DataGridView>(s.Form, "grid021");
                Assert.Equal(2, grid.Rows.Count);
                grid.CurrentCell = grid.Rows[1].Cells[0];
                grid.Rows[1].Selected = true;
                s.NextTo("wizardPage10");
                Assert.Equal("02", Globals.Dossier);
                Assert.Equal("STAND-IN USER 2", Globals.NomUtil);
            }
        }

        /// <summary>
        /// Runs the real updater under mono and drives its window with xdotool keys and clicks.
        /// Meanwhile the served updates XML advertises version 10.2.0. The test then expects the
        /// updater file to be present in the install folder, next to one renamed copy of the old
        /// one.
        /// </summary>
        [Fact]
        public void NewerUpdaterIsDownloadedAndSwappedInThenTheWizardEnds()
        {
            using (StandIn s = new StandIn())
            {
                // Keeps the served text so that the finally block can put it back for the other
                // tests, whatever happens in between.
                string xml = Path.Combine(StandIn.Served, "mercator/updates/RalmeTia.xml");
                string served = File.ReadAllText(xml);
                File.WriteAllText(xml, "<RalmeTia><version>10.2.0</version></RalmeTia>");
                // Lists the windows already carrying this title before starting, so that the
                // updater's own window can be found below as the one absent from this list.
                string[] windows = Xdotool("search --onlyvisible --name \"Mercator Updater\"").Split('\n');
                Process updater = Process.Start(new ProcessStartInfo("mono", "MercatorUpdater.exe") { WorkingDirectory = s.Root + "/install", UseShellExecute = false });
                try
                {
                    // As a user does: the mouse on Next, then Enter, which goes on to the next page, answers
                    // yes to the download and closes the box that asks for a restart.
                    string window = null;
                    // Polls until a visible window with the title appears that was not in the
                    // earlier list. Splitting an empty output yields one empty entry, which the
                    // filter skips.
                    Assert.True(StandIn.Pump(() => (window = Xdotool("search --onlyvisible --name \"Mercator Updater\"").Split('\n').Except(windows).FirstOrDefault(w => w != "")) != null));
                    // Focusing the window after the click makes the later Return keys go to it.
                    Xdotool("mousemove --window " + window + " 400 419 click 1 windowfocus " + window);
                    // Each round waits up to 2 s for the process to exit and presses Return only
                    // if it has not. That gives at most 20 presses and about 40 s before the
                    // assertion below fails.
                    for (int i = 0; i < 20 && !updater.WaitForExit(2000); i++)
                        Xdotool("key Return");
                    Assert.True(updater.HasExited);
                }
                finally
                {
                    File.WriteAllText(xml, served);
                    // Kills a still-running updater so that it cannot keep the files or its window
                    // past this test.
                    if (!updater.HasExited)
                        updater.Kill();
                }
                Assert.True(File.Exists(s.Install + "MercatorUpdater.exe"));
                // Exactly one file must match: the old updater renamed with a suffix of "20"
                // followed by fourteen more characters.
                Assert.Single(Directory.GetFiles(s.Root + "/install", "MercatorUpdater.20??????????????"));
            }
        }

        /// <summary>
        /// Runs xdotool and waits for it. Standard output is read to the end before WaitForExit, so
        /// a full pipe cannot stall the child. The output is trimmed and then holds one window id
        /// per line for searches.
        /// </summary>
        private static string Xdotool(string arguments)
        {
            Process p = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Trim();
        }

        /// <summary>
        /// Next on page 10 asks for the licence. The test waits for the first message box, then
        /// expects exactly one, the refusal. The wizard must stay on page 10 with Globals.IdLicence
        /// still null.
        /// </summary>
        [Fact]
        public void LicenceCheckStopsAtTheStandInsRefusal()
        {
            using (StandIn s = new StandIn())
            {
                s.Open();
                s.NextTo("wizardPage10");
                s.Click("buttonNext");
                Assert.True(StandIn.Pump(() => s.Messages.Count > 0));
                Assert.Equal(new[] { "Licence non enregistrée !" }, s.Messages);
                Assert.Equal("wizardPage10", s.Wizard.SelectedPage.Name);
                Assert.Null(Globals.IdLicence);
            }
        }

        [Fact]
        public void BehindTheLicenceTheOutdatedComponentsAreListed()
        {
            using (StandIn s = new StandIn())
            {
                s.BehindLicence();
                Assert.Equal("wizardPage20", s.Wizard.SelectedPage.Name);
                Assert.Equal("42", Globals.IdLicence);
                Assert.Equal(new[] { "Mercator.exe", "MercatorUi.dll", "MercatorTunnel.dll" }, Globals.dtVallavanVersions.Rows.Cast<DataRow>().Select(r => r["name"].ToString()));
                Assert.Equal("10.0.0.48", Globals.dtVallavanVersions.Rows[0]["version0"]);
                Assert.Equal(3, StandIn.Get<DataGridViewX>(s.Form, "grid20").Rows.Count);
            }
        }

        /// <summary>
        /// The third row's zip is first pointed at a name that the test expects to fail with a 404.
        /// Pump waits until no row has completed=0, so failed rows count as finished too.
        /// </summary>
        [Fact]
        public void DownloadsShowProgressAndErrorsPerRowAndAreRetried()
        {
            using (StandIn s = new StandIn())
            {
                s.BehindLicence();
                DataGridViewX grid = StandIn.Get<DataGridViewX>(s.Form, "grid20");
                DataRow tunnel = Globals.dtVallavanVersions.Rows[2];
                tunnel["zip"] = "0000009999_v48";
                s.Click("buttonNext");
                Assert.True(StandIn.Pump(() => Globals.dtVallavanVersions.Select("completed=0").Length == 0));
                Assert.Contains("404", tunnel["error"].ToString());
                // The rows that succeed show 100 in their progress column. The failed row is
                // expected at 10, and the wizard stays on page 20 so that the user can retry.
                Assert.Equal(100, Convert.ToInt32(grid.Rows[0].Cells["progressBarXColumn"].Value));
                Assert.Equal(10, Convert.ToInt32(grid.Rows[2].Cells["progressBarXColumn"].Value));
                Assert.Equal("wizardPage20", s.Wizard.SelectedPage.Name);
                // Points the row back at a zip that exists. A second Next must then download it
                // and move on to page 30, with the row's file present on disk.
                tunnel["zip"] = "0000001003_v48";
                s.Click("buttonNext");
                Assert.True(StandIn.Pump(() => s.Wizard.SelectedPage.Name == "wizardPage30"));
                Assert.True(File.Exists(tunnel["file"].ToString()));
            }
        }

        [Fact]
        public void UnpackingSwapsTheNewFilesInWithThe32BitCoreWhenChosen()
        {
            using (StandIn s = new StandIn())
            {
                s.BehindLicence(true);
                // Leaves an old "previous" file in place. Unpacking is expected to move it aside:
                // no plain Mercator.previous remains, and exactly one name of "Mercator.previous"
                // plus at least one more character exists.
                File.WriteAllText(s.Install + "Mercator.previous", "stale");
                s.Click("buttonNext");
                Assert.True(StandIn.Pump(() => s.Wizard.SelectedPage.Name == "wizardPage30"));
                s.Click("buttonNext");
                Assert.True(StandIn.Pump(() => s.Wizard.SelectedPage.Name == "wizardPage95"));
                foreach (string file in new[] { "Mercator.exe", "Mercator.dll", "MercatorUi.dll", "MercatorTunnel.dll" })
                    Assert.Equal("10.1.0.48", FileVersionInfo.GetVersionInfo(s.Install + file).FileVersion);
                Assert.True(File.Exists(s.Install + "Mercator.runtimeconfig.json") && File.Exists(s.Install + "sni.dll"));
                Assert.False(File.Exists(s.Install + "Mercator.previous") || Directory.Exists(s.Install + "MercatorUpdater"));
                Assert.Single(Directory.GetFiles(s.Root + "/install", "Mercator.previous?*"));
                Assert.True(_Divers.isLimitedTo32Bits(s.Install + "Mercator.exe"));
                // Two Next clicks lead from page 95 to page 99, with no message box along the way.
                s.Click("buttonNext");
                s.Click("buttonNext");
                Assert.Equal("wizardPage99", s.Wizard.SelectedPage.Name);
                Assert.Empty(s.Messages);
                // Disposing the form and opening a fresh one checks that the 32-bit choice is kept
                // between runs: the checkbox comes back checked.
                s.Form.Dispose();
                Assert.True(s.Open().checkBox32bits.Checked);
            }
        }

        /// <summary>
        /// Jumps straight to page 95 and ticks the forced update. Next must then write a PARAMSMEMO
        /// row of type FORCE_UPD, whose value is a DataSet serialised as XML. In its first table,
        /// the MercatorUi.dll row carries version 10.0.0.48.
        /// </summary>
        [Fact]
        public void ForcedUpdateIsWrittenForTheOtherUsers()
        {
            using (StandIn s = new StandIn())
            {
                s.BehindLicence();
                s.Wizard.SelectedPage = s.Page("wizardPage95");
                s.Form.checkBoxForceUpdate.Checked = true;
                s.Click("buttonNext");
                DataSet force = MercatorApi.Api.DataSetFromXmlString(s.Select("select valeur from PARAMSMEMO where type='FORCE_UPD'").Rows[0][0].ToString());
                Assert.Equal("10.0.0.48", force.Tables[0].Select("name='MercatorUi.dll'")[0]["version"]);
            }
        }

        /// <summary>
        /// A short code such as "ABC" must be refused. The wizard stays on page 97, and the
        /// highlighter's private colors map marks the text box Red. A full code of five groups of
        /// six letters must then be accepted: version 10.1 in VOUCHER and the code in the OPTIONS
        /// row of type INSTALL.
        /// </summary>
        [Fact]
        public void NewVersionIsActivatedWithAnInstallCode()
        {
            using (StandIn s = new StandIn())
            {
                s.BehindLicence();
                s.Wizard.SelectedPage = s.Page("wizardPage97");
                StandIn.Get<CheckBox>(s.Form, "checkBoxUpdateVersion").Checked = true;
                s.Form.maskedTextBoxCode.Text = "ABC";
                s.Click("buttonNext");
                Assert.Equal("wizardPage97", s.Wizard.SelectedPage.Name);
                DevComponents.DotNetBar.Validator.Highlighter highlighter = StandIn.Get<DevComponents.DotNetBar.Validator.Highlighter>(s.Form, "highlighter");
                Assert.Equal(DevComponents.DotNetBar.Validator.eHighlightColor.Red, StandIn.Get<System.Collections.Generic.Dictionary<Control, DevComponents.DotNetBar.Validator.eHighlightColor>>(highlighter, "colors")[s.Form.maskedTextBoxCode]);
                s.Form.maskedTextBoxCode.Text = "AAAAAA-BBBBBB-CCCCCC-DDDDDD-EEEEEE";
                s.Click("buttonNext");
                Assert.Equal("10.1", s.Select("select version from VOUCHER").Rows[0][0]);
                Assert.Equal("AAAAAA-BBBBBB-CCCCCC-DDDDDD-EEEEEE", s.Select("select valeur from OPTIONS where type='INSTALL'").Rows[0][0]);
            }
        }

        [Fact]
        public void DatabaseIsUpdatedThroughMercatorWithItsProgress()
        {
            using (StandIn s = new StandIn())
            {
                s.BehindLicence();
                s.Wizard.SelectedPage = s.Page("wizardPage98");
                s.Click("buttonNext");
                bool progressShown = false;
                // The |= keeps progressShown true once a progress bar has been seen on page 98,
                // even if the bar is gone by the time the wizard reaches page 99. Pump only
                // succeeds once both hold.
                Assert.True(StandIn.Pump(() => (progressShown |= s.Form.wizardPage98.Controls.OfType<ProgressBar>().Any()) && s.Wizard.SelectedPage.Name == "wizardPage99"));
                Assert.True(progressShown);
                // After the update the status label on page 98 is expected to be empty.
                Assert.Equal("", s.Form.Label981.Text);
            }
        }

        [Fact]
        public void FinishLogsTheUpdateAndCancelAsksFirstAndStopsDownloads()
        {
            using (StandIn s = new StandIn())
            {
                s.BehindLicence();
                s.Click("buttonNext");
                Assert.True(StandIn.Pump(() => s.Wizard.SelectedPage.Name == "wizardPage30"));
                // Keeps the paths of the downloaded zips, so the test can check below that Finish
                // deletes them.
                string[] zips = Globals.dtVallavanVersions.Rows.Cast<DataRow>().Select(r => r["file"].ToString()).ToArray();
                s.Wizard.SelectedPage = s.Page("wizardPage99");
                string log = Path.Combine(StandIn.Served, "LogUpdate.log");
                // Counts the log lines already there, so that Skip plus Single checks that Finish
                // adds exactly one line.
                int logged = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
                s.Click("buttonFinish");
                Assert.True(StandIn.Pump(() => s.Form.IsDisposed));
                string line = File.ReadAllLines(log).Skip(logged).Single();
                // The logged line must carry the licence id in JSON form and the component names
                // joined with '#'.
                Assert.Contains("\"Id\":\"42\"", line);
                Assert.Contains("Mercator.exe#MercatorUi.dll#MercatorTunnel.dll", line);
                Assert.DoesNotContain(zips, File.Exists);
            }
            using (StandIn s = new StandIn())
            {
                s.BehindLicence();
                // Answering No to the closing question must leave the wizard open, with that
                // question as the only message.
                s.Answer = DialogResult.No;
                s.Click("buttonCancel");
                Assert.Equal(new[] { "Fermer l'assistant ?" }, s.Messages);
                Assert.False(s.Form.IsDisposed);
                // Clicks the wizard's own Next to start the downloads, then closes the form. No
                // row may be marked completed afterwards.
                StandIn.Get<Button>(s.Wizard, "buttonNext").PerformClick();
                s.Form.Close();
                Assert.True(StandIn.Pump(() => s.Form.IsDisposed));
                Assert.Equal(0, Globals.dtVallavanVersions.Select("completed=1").Length);
            }
        }

        [Fact]
        public void LocalInstallationIsRefusedAsObsolete()
        {
            using (StandIn s = new StandIn())
            {
                // A .path file of this form in the install folder marks a local installation. Page
                // 01 must refuse it with the obsolete message and stay on page 01.
                File.WriteAllText(s.Install + "Mercator.path", "[Mercator]\n");
                s.Open();
                s.Click("buttonNext");
                Assert.Equal(new[] { "Ce type d'installation est obsolète. Plus d'infos sur notre site web." }, s.Messages);
                Assert.Equal("wizardPage01", s.Wizard.SelectedPage.Name);
            }
        }

        /// <summary>
        /// Runs the updater as a separate console process. Before it runs, an ID_TICKETG row with
        /// "77" is added. Each line of output is preceded by " : ". The test expects the output to
        /// end at the licence refusal, and the refusal to remove the ID_TICKETG row. Without the
        /// .vallavan file the output must end with a not-found message naming it.
        /// </summary>
        [Fact]
        public void ConsolePrintsTheOwnerAndStopsAtTheRefusalOrAtAMissingInstallation()
        {
            using (StandIn s = new StandIn())
            {
                RuleTests.Exec(RuleTests.DataDir(s), "insert into PARAMS (type,valeur) values ('ID_TICKETG',@v0)", "77");
                string output = RunConsole(s.Root + "/install");
                Assert.Contains(" : MercatorUpdater démarre en mode console.", output);
                Assert.Contains(" : Configuration mono-dossier : STAND-IN USER", output);
                Assert.EndsWith(" : Licence non enregistrée !", output.Trim());
                Assert.Equal(0, Api.Zselect(RuleTests.DataDir(s), "select valeur from PARAMS where type='ID_TICKETG'").Tables[0].Rows.Count);
                File.Delete(s.Install + "Mercator.vallavan");
                Assert.EndsWith(" : Fichier non trouvé : " + s.Install + "Mercator.vallavan !", RunConsole(s.Root + "/install").Trim());
            }
        }

        [Fact]
        public void ConsoleBehindTheLicenceDownloadsUnpacksUpdatesAndLogs()
        {
            using (StandIn s = new StandIn())
            {
                // Builds console mode in process with a DIR= argument. It then calls page 01's two
                // handlers directly on the console's private wizardForm, as showing the page and
                // pressing Next would.
                Console console = new Console(new[] { "DIR=" + s.Install }, s.Install, null);
                StandIn.Get<WizardForm>(console, "wizardForm").wizardPage01_BeforePageDisplayed(null, null);
                StandIn.Get<WizardForm>(console, "wizardForm").wizardPage01_NextButtonClick(null, new System.ComponentModel.CancelEventArgs());
                // Setting the licence id by hand skips the licence request. update then downloads,
                // unpacks and updates the database, and finalise writes the log line.
                Globals.IdLicence = "42";
                string log = Path.Combine(StandIn.Served, "LogUpdate.log");
                int logged = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
                Assert.True(console.update());
                console.finalise();
                Assert.Equal("10.1.0.48", FileVersionInfo.GetVersionInfo(s.Install + "Mercator.exe").FileVersion);
                Assert.Contains("Mise à jour base de données", Globals.consoleSb.ToString());
                // The console text must mention the database step and end with the message that
                // the update is done.
                Assert.EndsWith(" : La mise à jour est terminée !", Globals.consoleSb.ToString().Trim());
                Assert.Contains("\"Id\":\"42\"", File.ReadAllLines(log).Skip(logged).Single());
            }
        }

        /// <summary>
        /// Runs the updater under mono in console mode, in the given folder, and returns all it
        /// printed. Standard output is read to the end before WaitForExit, so the child cannot
        /// stall on a full pipe.
        /// </summary>
        private static string RunConsole(string folder)
        {
            Process p = Process.Start(new ProcessStartInfo("mono", "MercatorUpdater.exe DIR=" + folder) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }
}
