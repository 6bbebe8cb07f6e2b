/*
 * Console mode: runs the wizard's update without showing its window, step by step, taking each
 * page's default choice. Each step is printed with a time stamp (the wizard's own messages come
 * through _Divers.Stop), and the run stops at the first step that fails.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MercatorApi;

namespace RalmeTia
{
    internal class Console
    {
        /// <summary>
        /// Set only after WizardForm was built without an exception. start uses wizardForm without
        /// a null check, so start must not be called while this is false.
        /// </summary>
        internal bool isOkInstanciated = false;
        private WizardForm wizardForm = null;

        internal Console(string[] args, string mainDir, ResolveEventHandler resolveEventHandler)
        {
            // Console mode is switched on and consoleSb starts empty before WizardForm is built.
            Globals.isConsoleMode = true;
            Globals.consoleSb = new StringBuilder();
            _Divers.ConsoleWriteLine(_Divers.Iif_langue("MercatorUpdater démarre en mode console."));
            try
            {
                wizardForm = new WizardForm(mainDir, resolveEventHandler);
                isOkInstanciated = true;
            }
            catch (Exception ex)
            {
                _Divers.ConsoleWriteLine(ex.Message);
            }
        }

        internal static void WriteLine(string s)
        {
            System.Console.WriteLine(s);
        }

        internal void start()
        {
            // The update runs only when the licence check returned true. finalise runs either way,
            // so the hidden form is always disposed.
            if (checkLicence())
                update();
            finalise();
        }

        internal void finalise()
        {
            // wizardForm stays null when its constructor threw in the Console constructor.
            if (wizardForm != null)
                wizardForm.Dispose();
        }

        // Page 01, the dossier of page 02 and the licence test of page 10.
        private bool checkLicence()
        {
            CancelEventArgs e = new CancelEventArgs();
            // The page handlers are called with null sender and arguments, in the order the wizard
            // would raise them. A Cancel set by the Next handler ends the run here.
            wizardForm.wizardPage01_BeforePageDisplayed(null, null);
            wizardForm.wizardPage01_NextButtonClick(null, e);
            if (e.Cancel)
                return false;
            if (Globals.dtDossiers != null)
            {
                // Console mode takes the first dossier row and offers no choice.
                DataRow dr = Globals.dtDossiers.Rows[0];
                // The folder is trimmed and given a trailing backslash, so " D:\Data " becomes
                // "D:\Data\". A false result from update_globals stops the run.
                if (!wizardForm.update_globals(Api.AddBS(dr["vallavan_rep_data"].ToString().TrimEnd())))
                    return false;
                Globals.Dossier = dr["id"].ToString();
                _Divers.ConsoleWriteLine(_Divers.Iif_langue("Configuration multi-dossier :") + " " + dr["nom"].ToString());
            }
            else
            {
                // Without a dossier table, Dossier is empty and the text of Label021 is printed
                // instead of a dossier name.
                Globals.Dossier = "";
                _Divers.ConsoleWriteLine(wizardForm.Label021.Text);
            }
            _Divers.ConsoleWriteLine(_Divers.Iif_langue("Vérification de la licence"));
            RestApiClient.TestLicenceDescriptor tld = new RestApiClient.TestLicenceDescriptor();
            tld.Util = Globals.NomUtil;
            tld.Site = Globals.NomSite;
            tld.Appl = Globals.Appl;
            // The hash covers the user and site names in the form "@user|site&". For user A and
            // site B, the hashed text is "@A|B&".
            tld.Sha1 = Api.Xsha1("@" + Globals.NomUtil + "|" + Globals.NomSite + "&");
            System.Threading.Tasks.Task<string> task = RestApiClient.xCallWebService<string>("https://restapi.vendor.example/api/TestLicence", tld, true);
            // This waits up to 60 s while pumping messages. If the task is still running after
            // that, task.Result blocks until it ends.
            wait(() => task.IsCompleted, 60);
            string response = task.Result ?? "Response is null!";
            // Failure is read from the client's static last error, not from the response text.
            if (!string.IsNullOrEmpty(RestApiClient.xCallWebServiceLastError))
            {
                _Divers.Stop("TestLicence : " + RestApiClient.xCallWebServiceLastError);
                return false;
            }
            return wizardForm.readTestLicence(response);
        }

        // Behind the licence: pages 10 to 30, 98 and the log of the update.
        internal bool update()
        {
            wizardForm.readLatestVersions();
            string data = Api.XgetUrl("https://www.vendor.example/MercatorCoreVersions.ashx");
            bool nothingToDownload;
            // A reply that does not start with "<?xml", such as an empty one, fails before
            // readVallavanVersion is called. That is why nothingToDownload is only read after this
            // test.
            if (!data.StartsWith("<?xml") || !wizardForm.readVallavanVersion(data, out nothingToDownload))
            {
                _Divers.Stop("Error in DownloadData MercatorCoreVersions.ashx");
                return false;
            }
            if (nothingToDownload)
                _Divers.ConsoleWriteLine(_Divers.Iif_langue("Aucun composant à télécharger."));
            // Components download one after another, and the first failure ends the whole update
            // with false.
            foreach (DataRow dr in Globals.dtVallavanVersions.Rows)
            {
                _Divers.ConsoleWriteLine(dr["name"].ToString());
                // Every component comes from the updates folder, except
                // MercatorLegacyAccConnector.exe, which comes from std/info_aruba. A zip value of
                // abc gives updates/abc.zip.
                string url = string.Format("https://www.vendor.example/mercator/{0}/{1}.zip", dr["name"].ToString() != "MercatorLegacyAccConnector.exe" ? "updates" : "std/info_aruba", dr["zip"]);
                Exception error = null;
                bool done = false;
                using (HttpClient wc = new HttpClient())
                {
                    // The client's 2-minute timeout is shorter than the 150 s wait below. It
                    // therefore normally fires first and reports a TimeoutException naming the
                    // URL.
                    wc.Timeout = new TimeSpan(0, 2, 0);
                    // The handler only sets the captured locals. It runs during the message
                    // pumping inside wait.
                    wc.DownloadFileCompleted += (sender, e) => { error = e.Error; done = true; };
                    wc.DownloadFileAsync(url, dr["file"].ToString());
                    wait(() => done, 150);
                }
                // done still false means wait ran out before the completion event came.
                if (!done || error != null)
                {
                    _Divers.ConsoleWriteLine(error != null ? error.Message : "Timeout " + url);
                    return false;
                }
                // This marks the row as downloaded.
                dr["completed"] = true;
            }
            CancelEventArgs e30 = new CancelEventArgs();
            wizardForm.wizardPage30_BeforePageDisplayed(null, null);
            wizardForm.wizardPage30_NextButtonClick(null, e30);
            if (e30.Cancel)
                return false;
            // Page 98 is skipped only when all three hold: the framework is not 40, the 32-bit box
            // is checked and the OS is 64-bit. With frameworkVersion at 48, this means the 32-bit
            // box is checked on a 64-bit OS.
            if (!(Globals.frameworkVersion != 40 && wizardForm.checkBox32bits.Checked && Globals.is64Bits))
            {
                wizardForm.wizardPage98_BeforePageDisplayed(null, null);
                // Any Cancel set by page 98's Next handler is ignored.
                wizardForm.wizardPage98_NextButtonClick(null, new CancelEventArgs());
            }
            // The log is sent unless the user opted out or the component list is empty. The wait
            // for it is capped at 30 s.
            if (!wizardForm.checkBoxNoLog.Checked && Globals.dtVallavanVersions.Rows.Count > 0)
            {
                wizardForm.logUpdate();
                wait(() => wizardForm.logUpdateDone, 30);
            }
            _Divers.ConsoleWriteLine(_Divers.Iif_langue("La mise à jour est terminée !"));
            return true;
        }

        // Lets the hidden form run what the awaited calls post back to it, for a bounded time.
        private static void wait(Func<bool> done, int seconds)
        {
            DateTime limit = DateTime.Now.AddSeconds(seconds);
            // done is tested before any pumping, so a condition that is already true returns at
            // once. Otherwise it is polled about every 10 ms against the local clock.
            while (!done() && DateTime.Now < limit)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
