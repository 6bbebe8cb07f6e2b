/*
 * Lets worker code report progress on the wizard through a status label and one progress bar on a
 * wizard page. Each method acts directly when called on the UI thread. Otherwise it queues itself
 * there with BeginInvoke and returns at once, so background calls take effect later, in the order
 * they were queued. ProgressCreate must come before ProgressIncrement and ProgressDestroy, which
 * do nothing while no bar exists.
 */
using System.Reflection;
using System.Windows.Forms;

namespace RalmeTia
{
    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    public class UpdaterCaller
    {
        private WizardForm wizardForm;
        private ProgressBar progressBar;
        internal UpdaterCaller(WizardForm wizardForm)
        {
            this.wizardForm = wizardForm;
        }
        public void WaitWindow(string message)
        {
            // From another thread the update is queued and this method returns before the label
            // changes.
            if (!this.wizardForm.InvokeRequired)
                this.wizardForm.Label981.Text = message;
            else
                this.wizardForm.BeginInvoke(new MethodInvoker(() =>
                {
                    this.wizardForm.Label981.Text = message;
                }));
        }

        public void WaitClear()
        {
            if (!this.wizardForm.InvokeRequired)
                this.wizardForm.Label981.Text = "";
            else
                this.wizardForm.BeginInvoke(new MethodInvoker(() =>
                {
                    this.wizardForm.Label981.Text = "";
                }));
        }

        public void ProgressCreate(int i)
        {
            if (!this.wizardForm.InvokeRequired)
            {
                ProgressBar progressBar = new ProgressBar();
                progressBar.Value = 0;
                // The bar counts from 0 up to the given total and is docked at the top of the
                // page.
                progressBar.Maximum = i;
                progressBar.Dock = DockStyle.Top;
                this.progressBar = progressBar;
                this.wizardForm.wizardPage98.Controls.Add(this.progressBar);
                this.progressBar.BringToFront();
            }
            else
                this.wizardForm.BeginInvoke(new MethodInvoker(() =>
                {
                    // The queued call re-enters this method on the UI thread, where InvokeRequired
                    // is false and the bar is built.
                    this.ProgressCreate(i);
                }));
        }

        public void ProgressIncrement(int i)
        {
            if (!this.wizardForm.InvokeRequired)
            {
                if (this.progressBar == null)
                    return;
                // Value must stay within 0 to Maximum, and a step past Maximum makes the
                // ProgressBar setter throw.
                this.progressBar.Value += i;
            }
            else
                this.wizardForm.BeginInvoke(new MethodInvoker(() =>
                {
                    this.ProgressIncrement(i);
                }));
        }

        public void ProgressDestroy()
        {
            if (!this.wizardForm.InvokeRequired)
            {
                if (this.progressBar == null)
                    return;
                this.wizardForm.wizardPage98.Controls.Remove(this.progressBar);
                this.progressBar.Dispose();
            }
            else
                this.wizardForm.BeginInvoke(new MethodInvoker(() =>
                {
                    this.ProgressDestroy();
                }));
        }
    }
}
