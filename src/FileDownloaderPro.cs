/*
 * Copies one file to another on a background thread, reporting the progress in percent, for the
 * copy of the assemblies to the local folder (page 40). lastError is "" after a good copy and
 * holds the message after a failed one.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using DevComponents.DotNetBar.Controls;

namespace RalmeTia
{
    internal class FileDownloaderPro : BackgroundWorker
    {
        internal DataRow dr;
        internal DataGridViewProgressBarXCell progressBarXCell;
        internal string lastError = "";
        private string source;
        private string destination;

        internal FileDownloaderPro(string source, string destination)
        {
            this.source = source;
            this.destination = destination;
            WorkerReportsProgress = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            lastError = "";
            try
            {
                using (FileStream input = File.OpenRead(source))
                using (FileStream output = File.Create(destination))
                {
                    byte[] buffer = new byte[65536];
                    long copied = 0;
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, n);
                        copied += n;
                        ReportProgress((int)(copied * 100 / input.Length));
                    }
                }
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
            }
        }
    }
}
