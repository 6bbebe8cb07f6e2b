/*
 * Picks wizard mode when no command-line arguments are given and console mode otherwise. Wizard
 * mode uses the main executable beside the updater, or asks through a file dialog until a
 * correctly named file is chosen or the dialog is cancelled, then opens the wizard on that file's
 * folder. Console mode opens a console window, takes the working folder from a DIR= argument or
 * the startup folder, and hands control to the Console class.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RalmeTia
{
    internal static class Program
    {
        private static string mercatorExePath;
        private static string mainDir;

        [STAThread]
        private static void Main(string[] args)
        {
            ResolveEventHandler resolveEventHandler = null;
            if (args.Length == 0)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
#if NET6_0_OR_GREATER
                Application.SetDefaultFont(new System.Drawing.Font(new System.Drawing.FontFamily("Microsoft Sans Serif"), 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0));
#endif
            }
            else
            {
                Program.AllocConsole();
                Program.mainDir = AddBS(Application.StartupPath);
                foreach (string arg in args)
                {
                    // The prefix is matched case-insensitively and only the first match counts, so
                    // "dir=C:\App" gives mainDir "C:\App\"; the length check skips a bare "DIR="
                    // and keeps the startup folder.
                    if (arg.ToUpper().StartsWith("DIR=") && arg.Length > 4)
                    {
                        Program.mainDir = AddBS(arg.Substring(4));
                        break;
                    }
                }
            }
            ServicePointManager.Expect100Continue = false;
            Program.mercatorExePath = null;
            if (args.Length == 0 && File.Exists(Application.StartupPath + "\\Mercator.exe"))
                Program.mercatorExePath = Application.StartupPath + "\\Mercator.exe";
            // The loop runs again when the chosen file has the wrong name; cancelling leaves the
            // path null, so RunMain returns without showing the wizard.
            while (args.Length == 0 && Program.mercatorExePath == null)
            {
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Filter = "Applications (*.exe)|*.exe|All files (*.*)|*.*";
                    RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Zallarel\\Mercator");
                    object obj = registryKey?.GetValue("InstallDirVallavan");
                    registryKey?.Close();
                    // The dialog opens in the folder stored in the registry when that value exists
                    // and is not blank, and at a fixed shell location otherwise.
                    openFileDialog.InitialDirectory = obj == null || obj.ToString().Trim() == "" ? "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}" : obj.ToString().Trim();
                    openFileDialog.Title = "Mercator.exe ?";
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        Program.mercatorExePath = openFileDialog.FileName;
                        if (!Program.mercatorExePath.ToUpper().EndsWith("\\MERCATOR.EXE"))
                            Program.mercatorExePath = null;
                        continue;
                    }
                    Program.mercatorExePath = null;
                    break;
                }
            }
            if (args.Length == 0)
                Program.RunMain(resolveEventHandler);
            else
            {
                Console console = new Console(args, Program.mainDir, resolveEventHandler);
                // When the console could not be set up it is only finalised, never started.
                if (!console.isOkInstanciated)
                    console.finalise();
                else
                    console.start();
            }
        }

        private static void RunMain(ResolveEventHandler resolveEventHandler)
        {
            if (Program.mercatorExePath == null)
                return;
            // For example "C:\App\Mercator.exe" gives mainDir "C:\App\".
            Program.mainDir = Program.JustPath(Program.mercatorExePath) + "\\";
            Application.Run(new WizardForm(Program.mainDir, resolveEventHandler));
        }

        private static bool AnswerYesNo(string Message, string style, string langue)
        {
            return MessageBox.Show(Message, "", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        private static string MercatorDefaultLangue()
        {
            return new IniFile("Mercator.vallavan").IniReadValue("Mercator", "langue_def").Trim();
        }

        private static string JustPath(string cPath)
        {
            string str = cPath.Trim();
            // Keeps everything before the last backslash, so "C:\A\b.exe" gives "C:\A", and a path
            // with no backslash gives "".
            return str.IndexOf('\\') != -1 ? str.Substring(0, str.LastIndexOf('\\')) : "";
        }

        private static string TmpFilename(string TmpExt)
        {
            // Builds a unique name in the user's temp folder with the given extension, such as
            // "<temp>\<guid>.tmp".
            return Program.AddBS(Path.GetTempPath()) + Program.GetGuid() + "." + TmpExt;
        }

        private static string GetGuid()
        {
            Guid guid;
            do
            {
                guid = Guid.NewGuid();
            }
            while (guid == Guid.Empty);
            return guid.ToString();
        }

        private static string AddBS(string cPath)
        {
            // Trims the path and adds a trailing backslash only when it is missing, so "C:\App"
            // and "C:\App\" both give "C:\App\".
            return cPath.Trim().EndsWith("\\") ? cPath.Trim() : cPath.Trim() + "\\";
        }

        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();
    }
}
