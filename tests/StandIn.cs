/*
 * Test helpers: lays out a stand-in installation for one test (stubs/layout.py), opens the wizard on
 * it as Program.RunMain does, clicks its buttons, answers its message boxes and pumps its messages.
 * The update server is the vendor stand-in started by tests/run.sh on $MERCATOR_STANDIN/server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalmeTia.Tests
{
    internal class StandIn : IDisposable
    {
        internal static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        internal static readonly string Served = Path.Combine(Environment.GetEnvironmentVariable("MERCATOR_STANDIN"), "server");
        internal readonly string Root = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        internal readonly string Install;
        // What the message boxes said, and how the next ones are answered.
        internal readonly List<string> Messages = new List<string>();
        internal DialogResult Answer = DialogResult.OK;
        internal WizardForm Form;
        private readonly System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 50 };
        private readonly SynchronizationContext previousContext = SynchronizationContext.Current;

        internal StandIn(params string[] layoutOptions)
        {
            Process layout = Process.Start(new ProcessStartInfo("python3", "stubs/layout.py " + Root + " " + string.Join(" ", layoutOptions)) { WorkingDirectory = Repo, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = layout.StandardOutput.ReadToEnd() + layout.StandardError.ReadToEnd();
            layout.WaitForExit();
            Assert.True(layout.ExitCode == 0, Repo + ": " + output);
            Install = Path.Combine(Root, "install") + "\\";
            // Static state of earlier tests goes: Globals as at start, no StopEvent handler of an old form.
            foreach (FieldInfo f in typeof(Globals).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            typeof(Globals).TypeInitializer.Invoke(null, null);
            typeof(MercatorApi.Api).GetField("StopEvent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            dialogs.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    Messages.Add(text != null ? (string)text.GetValue(f) : f.Text);
                    f.DialogResult = Answer;
                }
            };
            dialogs.Start();
            Application.ThreadException += (sender, e) => Messages.Add(e.Exception.ToString());
        }

        // The wizard on the installation, shown as Program.RunMain shows it.
        internal WizardForm Open()
        {
            Form = new WizardForm(Install, null);
            Form.Show();
            Pump(() => Form.Visible);
            return Form;
        }

        internal Wizard Wizard => Get<Wizard>(Form, "wizard");

        internal WizardPage Page(string name) => Get<WizardPage>(Form, name);

        internal static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        internal static object Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);

        internal void Click(string button)
        {
            Get<Control>(Wizard, button).Select();
            Get<Button>(Wizard, button).PerformClick();
            Pump(() => false, 0.2);
        }

        // Clicks Next until the page is shown, for the pages before the licence check.
        internal void NextTo(string page)
        {
            for (int i = 0; i < 5 && Wizard.SelectedPage != Page(page); i++)
                Click("buttonNext");
            Assert.Equal(page, Wizard.SelectedPage.Name);
        }

        // Page 10 with the answer a registered licence gets, where page 10 receives it; the 32-bit
        // option of page 01 ticked or not.
        internal void BehindLicence(bool only32Bits = false)
        {
            Open();
            Form.checkBox32bits.Checked = only32Bits;
            NextTo("wizardPage10");
            Assert.True((bool)Call(Form, "serviceMercator_TestLicenceCompleted", "ID=42"));
            Assert.True(Pump(() => Wizard.SelectedPage.Name != "wizardPage10"));
        }

        internal DataTable Select(string sql) => MercatorApi.Api.Zselect(Globals.RepData, sql).Tables[0];

        internal static bool Pump(Func<bool> until, double seconds = 30)
        {
            DateTime limit = DateTime.Now.AddSeconds(seconds);
            while (!until() && DateTime.Now < limit)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        public void Dispose()
        {
            dialogs.Dispose();
            if (Form != null && !Form.IsDisposed)
                Form.Dispose();
            Pump(() => false, 0.2);
            SynchronizationContext.SetSynchronizationContext(previousContext);
            try { Directory.Delete(Root, true); }
            catch { }
        }
    }
}
