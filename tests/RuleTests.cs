/*
 * The rules, branches and error paths that the jobs rest on. The wizard is built on a stand-in
 * installation without being shown, and its messages are kept in Globals.consoleSb.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DevComponents.DotNetBar;
using MercatorApi;
using Microsoft.Win32;
using Xunit;

namespace RalmeTia.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Builds a WizardForm that is never shown, in console mode and with a fresh StringBuilder.
        /// The test's text checks therefore see only its own messages. The form is stored in s.Form
        /// and page 01's BeforePageDisplayed handler is run, as displaying the page would, before
        /// the form is handed back.
        /// </summary>
        private static WizardForm Quiet(StandIn s)
        {
            Globals.isConsoleMode = true;
            Globals.consoleSb = new StringBuilder();
            s.Form = new WizardForm(s.Install, null);
            s.Form.wizardPage01_BeforePageDisplayed(null, null);
            return s.Form;
        }

        /// <summary>
        /// Reads rep_data from the [Mercator] section of the install's .vallavan file, trims it and
        /// passes it through Api.AddBS. The result is the data folder that update_globals and
        /// Api.SqlExec are given.
        /// </summary>
        internal static string DataDir(StandIn s) => Api.AddBS(new IniFile(s.Install + "Mercator.vallavan").IniReadValue("Mercator", "rep_data").Trim());

        internal static void Exec(string dir, string sql, params string[] values)
        {
            using (SqlCommand command = new SqlCommand(sql))
            {
                // With no values, the SQL runs without parameters.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@v" + i, values[i]);
                Assert.True(Api.SqlExec(dir, command), Api.LastError);
            }
        }

        /// <summary>
        /// The French text is the key. Under each of the four languages, "Suivant &gt;" must give
        /// that language's text. "Suivant&gt;", without the space, is no known key and must come
        /// back unchanged.
        /// </summary>
        [Fact]
        public void IifLangueTranslatesEachLanguageAndKeepsUnknownTexts()
        {
            string[] next = { "Suivant >", "Volgende >", "Next >", "Weiter >" };
            ApiLangues[] langues = { ApiLangues.Francais, ApiLangues.Nederlandais, ApiLangues.English, ApiLangues.Deutsch };
            try
            {
                for (int i = 0; i < langues.Length; i++)
                {
                    Globals.Langue = langues[i];
                    Assert.Equal(next[i], _Divers.Iif_langue("Suivant >"));
                    Assert.Equal("Suivant>", _Divers.Iif_langue("Suivant>"));
                }
            }
            finally
            {
                // Globals.Langue is static and shared, so it is set back to French even if an
                // assertion fails.
                Globals.Langue = ApiLangues.Francais;
            }
        }

        /// <summary>
        /// A folder without a .connection file must make update_globals return false with a
        /// not-found message naming that file. With NOM_SITE emptied, a folder that does exist must
        /// also return false, with the empty licence value message.
        /// </summary>
        [Fact]
        public void UpdateGlobalsRefusesAMissingConnectionAndEmptyLicenceValues()
        {
            using (StandIn s = new StandIn())
            {
                WizardForm form = Quiet(s);
                string data = DataDir(s);
                Assert.False(form.update_globals(s.Install + "nowhere\\"));
                Assert.Contains("Fichier non trouvé : " + s.Install + "nowhere\\Mercator.connection !", Globals.consoleSb.ToString());
                Exec(data, "update OPTIONS set valeur=@v0 where type=@v1", "", "NOM_SITE");
                Assert.False(form.update_globals(data));
                Assert.Contains("Empty value in the licence !", Globals.consoleSb.ToString());
            }
        }

        /// <summary>
        /// External accounting is switched on through VOUCHER options LINK and X_COMPTA. As long as
        /// the connector's LocalServer32 key is missing, xCompta must stay _none. Once the key
        /// points at an existing file, the accounting type is taken and the connector's folder is
        /// kept in Globals.
        /// </summary>
        [Fact]
        public void UpdateGlobalsTakesTheExternalAccountingOnlyWithItsConnectorInstalled()
        {
            using (StandIn s = new StandIn())
            {
                WizardForm form = Quiet(s);
                string data = DataDir(s);
                Exec(data, "update VOUCHER set options=@v0", "LINK");
                Exec(data, "update OPTIONS set valeur=@v0 where type=@v1", "BOB", "X_COMPTA");
                string clsid = @"CLSID\{455D17A6-3DEA-407F-A930-FB9E8B06D690}\LocalServer32";
                // Passing false lets the deletion pass quietly when the key is absent, so an
                // earlier run cannot make the test fail.
                Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
                Assert.True(form.update_globals(data));
                Assert.Equal(ExtComptaEnum._none, Globals.xCompta);
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(clsid))
                    key.SetValue("", s.Install + "MercatorLegacyAccConnector.exe");
                File.WriteAllText(s.Install + "MercatorLegacyAccConnector.exe", "");
                try
                {
                    Assert.True(form.update_globals(data));
                    Assert.Equal(ExtComptaEnum.Bob, Globals.xCompta);
                    Assert.Equal(s.Install, Globals.mercatorLegacyAccConnectorDir);
                }
                finally
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
                }
            }
        }

        [Fact]
        public void ReadVallavanVersionSelectsWhatIsNeeded()
        {
            using (StandIn s = new StandIn())
            {
                WizardForm form = Quiet(s);
                Assert.True(form.update_globals(DataDir(s)));
                DataTable dt = new DataTable("VallavanVersions");
                foreach (string column in new[] { "name", "version", "zip", "optional" })
                    dt.Columns.Add(column);
                dt.Rows.Add("Mercator.exe", "10.0.0.0", "0000001001", "false");
                dt.Rows.Add("MercatorUi.dll", "10.1.0.0", "0000001002", "false");
                dt.Rows.Add("MercatorTunnel.dll", "10.0.0.0", "0000001003", "false");
                dt.Rows.Add("Missing.dll", "10.0.0.0", "0000001004", "false");
                dt.Rows.Add("Optional.dll", "10.0.0.0", "0000001005", "true");
                dt.Rows.Add("Newtonsoft.Json.dll", "1.0.0.0", "0000001006", "false");
                dt.Rows.Add("Mercator.dll", "10.0.0.48", "Nuget_mercator", "false");
                dt.Rows.Add("MercatorTunnel.dll", "10.0.0.49", "Nuget_tunnel", "false");
                DataSet ds = new DataSet();
                ds.Tables.Add(dt);
                bool nothingToDownload;
                Globals.is64Bits = true;
                form.checkBox32bits.Checked = true;
                // DataSet.GetXml leaves out the XML declaration, so it is added in front.
                Assert.True(form.readVallavanVersion("<?xml version=\"1.0\"?>" + ds.GetXml(), out nothingToDownload));
                Assert.False(nothingToDownload);
                Assert.Equal(new[] { "Mercator.exe|0000001001_32_v48|10.0.0.48", "MercatorUi.dll|0000001002_v48|10.1.0.48", "Missing.dll|0000001004_v48|10.0.0.48",
                    "Newtonsoft.Json.dll|0000001006_v48|1.0.0.48", "MercatorTunnel.dll|Nuget_tunnel|10.0.0.49" },
                    Array.ConvertAll(Globals.dtVallavanVersions.Select(), r => r["name"] + "|" + r["zip"] + "|" + r["version"]));
                // Text without a version table makes readVallavanVersion return false.
                Assert.False(form.readVallavanVersion("<nothing/>", out nothingToDownload));
            }
        }

        [Fact]
        public void ExternalAccountingRowsAreAddedWhenOlderAndConsoleModeUnpacksThemInTheConnectorFolder()
        {
            using (StandIn s = new StandIn())
            {
                WizardForm form = Quiet(s);
                string data = DataDir(s);
                string connectorDir = s.Install + "connector\\";
                Directory.CreateDirectory(connectorDir);
                Exec(data, "update VOUCHER set options=@v0", "LINK");
                Exec(data, "update OPTIONS set valeur=@v0 where type=@v1", "BOB", "X_COMPTA");
                // The installed connector is of file version 1.0.0.0 (this assembly), its app of version 001.001.
                File.Copy(typeof(RuleTests).Assembly.Location, connectorDir + "MercatorLegacyAccConnector.exe");
                File.WriteAllText(connectorDir + "MercatorBob.app", "[app]\r\nversion = 1.0\r\nversion = 001.001\r\n");
                string clsid = @"CLSID\{455D17A6-3DEA-407F-A930-FB9E8B06D690}\LocalServer32";
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(clsid))
                    key.SetValue("", connectorDir + "MercatorLegacyAccConnector.exe");
                string[] served = Array.ConvertAll(new[] { "LatestVersions_Bob.xml", "mercator/std/info_aruba/0000002234.zip", "mercator/updates/0000000220.zip" }, f => Path.Combine(StandIn.Served, f));
                try
                {
                    Assert.True(form.update_globals(data));
                    string xml = "<?xml version=\"1.0\"?><NewDataSet><VallavanVersions><name>RalmeTia.exe</name><version>10.1.0.0</version>"
                        + "<zip>0000002367</zip><optional>false</optional></VallavanVersions></NewDataSet>";
                    // What page 10 reads from LatestVersions.aspx after the licence, then the rows page 20 lists.
                    Func<string, string, string[]> rows = (connector, app) =>
                    {
                        // Writes the three private fields that the licence page would fill, so
                        // that readVallavanVersion can be run without the service.
                        foreach (string[] field in new[] { new[] { "connectorVersion", connector }, new[] { "appVersion", app }, new[] { "appPage", "0000000220" } })
                            typeof(WizardForm).GetField(field[0], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, field[1]);
                        bool nothingToDownload;
                        Assert.True(form.readVallavanVersion(xml, out nothingToDownload));
                        return Array.ConvertAll(Globals.dtVallavanVersions.Select(), r => r["name"] + "|" + r["zip"] + "|" + r["version0"]);
                    };
                    Assert.Equal(new[] { "RalmeTia.exe|0000002367_v48|" }, rows("1.0.0.0", "001.000"));
                    Assert.Equal(new[] { "RalmeTia.exe|0000002367_v48|", "MercatorLegacyAccConnector.exe|0000002234|1.0.0.0", "MercatorBob.app|0000000220|001.001" },
                        rows("2.0.0.0", "001.002"));
                    // Console mode reads them from LatestVersions.aspx as page 10 does, downloads both zips and page 30 unpacks them.
                    File.WriteAllText(served[0], "<version>001.002</version><page>0000000220</page><versionConnector>2.0.0.0</versionConnector>");
                    Directory.CreateDirectory(Path.GetDirectoryName(served[1]));
                    string[][] zips = { new[] { "Register.cmd", "MercatorLegacyAccConnector.exe" }, new[] { "MercatorDb.dll", "MercatorBob.app" } };
                    // zips[i] is written to served[i + 1]: the connector's files go into its zip,
                    // and the app's files into the page's zip. Each entry holds "new " plus its
                    // own name, so each unpacked file can be matched to its source.
                    for (int i = 0; i < zips.Length; i++)
                        using (ZipArchive zip = new ZipArchive(File.Create(served[i + 1]), ZipArchiveMode.Create))
                            foreach (string name in zips[i])
                                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                                    writer.Write("new " + name);
                    Console console = new Console(new[] { "DIR=" + s.Install }, s.Install, null);
                    StandIn.Get<WizardForm>(console, "wizardForm").wizardPage01_BeforePageDisplayed(null, null);
                    StandIn.Get<WizardForm>(console, "wizardForm").wizardPage01_NextButtonClick(null, new System.ComponentModel.CancelEventArgs());
                    Assert.True(console.update());
                    console.finalise();
                    foreach (string file in new[] { "Register.cmd", "MercatorLegacyAccConnector.exe", "MercatorDb.dll", "MercatorBob.app" })
                        Assert.Equal("new " + file, File.ReadAllText(connectorDir + file));
                }
                finally
                {
                    // Removes the registry key and the served files even on failure, so later
                    // tests do not pick them up.
                    Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
                    Array.ForEach(served, File.Delete);
                }
            }
        }

        /// <summary>
        /// Feeds the private page-changing handler one old page, one new page and one source at a
        /// time, then reads back the page it settles on. Globals.Version, nothingToDownload,
        /// is64Bits and the 32-bit checkbox carry over from case to case.
        /// </summary>
        [Fact]
        public void PageChangingSkipsWhatIsNotNeeded()
        {
            using (StandIn s = new StandIn())
            {
                WizardForm form = Quiet(s);
                Func<string, string, eWizardPageChangeSource, string> change = (oldPage, newPage, source) =>
                {
                    WizardCancelPageChangeEventArgs e = new WizardCancelPageChangeEventArgs(s.Page(newPage), s.Page(oldPage), source);
                    StandIn.Call(form, "wizard_WizardPageChanging", null, e);
                    return e.NewPage.Name;
                };
                Globals.Version = new Version(10, 0);
                // From page 02, Next lands on 10. From 30 it lands on 95 instead of 40. At version
                // 10.0, page 97 is kept.
                Assert.Equal("wizardPage10", change("wizardPage02", "wizardPage05", eWizardPageChangeSource.NextButton));
                Assert.Equal("wizardPage95", change("wizardPage30", "wizardPage40", eWizardPageChangeSource.NextButton));
                Assert.Equal("wizardPage97", change("wizardPage95", "wizardPage97", eWizardPageChangeSource.NextButton));
                typeof(WizardForm).GetField("nothingToDownload", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, true);
                // With nothing to download, Next from 10 jumps to 95, and Back from 95 returns to
                // 10.
                Assert.Equal("wizardPage95", change("wizardPage10", "wizardPage20", eWizardPageChangeSource.NextButton));
                Assert.Equal("wizardPage10", change("wizardPage95", "wizardPage30", eWizardPageChangeSource.BackButton));
                // At the target version, page 97 is skipped for 98. With 32 bits also chosen on a
                // 64-bit system, the wizard goes on to 99.
                Globals.Version = Globals.targetVersion;
                Assert.Equal("wizardPage98", change("wizardPage95", "wizardPage97", eWizardPageChangeSource.NextButton));
                Globals.is64Bits = true;
                form.checkBox32bits.Checked = true;
                Assert.Equal("wizardPage99", change("wizardPage95", "wizardPage97", eWizardPageChangeSource.NextButton));
                Globals.Version = new Version(10, 0);
                // The 32-bit choice is still set here. At version 10.0, Next from 97 to 98
                // therefore also lands on 99.
                Assert.Equal("wizardPage99", change("wizardPage97", "wizardPage98", eWizardPageChangeSource.NextButton));
            }
        }

        [Fact]
        public void TestLicenceAnswersAreTakenAsPageTenTakesThem()
        {
            using (StandIn s = new StandIn())
            {
                WizardForm form = Quiet(s);
                string data = DataDir(s);
                Assert.True(form.update_globals(data));
                // Calls the private completion handler with a raw service answer and returns its
                // bool.
                Func<string, bool> answer = response => (bool)StandIn.Call(form, "serviceMercator_TestLicenceCompleted", response);
                // "X" and "NO" are refused without any message. "NOT FOUND" gives the refusal
                // message, and any other text is written out as it comes.
                Assert.False(answer("X"));
                Assert.False(answer("NO"));
                Assert.Equal("", Globals.consoleSb.ToString());
                Assert.False(answer("NOT FOUND"));
                Assert.False(answer("Blocked licence"));
                Assert.Contains(" : Licence non enregistrée !", Globals.consoleSb.ToString());
                Assert.EndsWith(" : Blocked licence", Globals.consoleSb.ToString().TrimEnd());
                // "ID=77<SUPPORT>" gives id 77 and stores it as the ID_TICKETG row. "ID=78"
                // without the tag gives id 78 and removes that row.
                Assert.True(answer("ID=77<SUPPORT>"));
                Assert.Equal("77", Globals.IdLicence);
                Assert.Equal("77", Api.Zselect(data, "select valeur from PARAMS where type='ID_TICKETG'").Tables[0].Rows[0][0].ToString().Trim());
                Assert.True(answer("ID=78"));
                Assert.Equal("78", Globals.IdLicence);
                Assert.Equal(0, Api.Zselect(data, "select valeur from PARAMS where type='ID_TICKETG'").Tables[0].Rows.Count);
            }
        }

        /// <summary>
        /// Sent as the request body in each call, and read back as the answer type for /error,
        /// whose Error text the client is expected to report.
        /// </summary>
        public class Reply
        {
            public string Error { get; set; }
        }

        [Fact]
        public void RestApiClientTurnsEveryFailureIntoLastError()
        {
            // A local listener answers by path. /message gives a JSON Message, /error a JSON
            // Error, and /status gives status 500 with "Broken". /silent waits 7 s before
            // answering "Broken".
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8765/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed in the finally block, which
                    // ends the loop.
                    try { context = listener.GetContext(); }
                    catch { return; }
                    string path = context.Request.Url.AbsolutePath;
                    if (path == "/silent")
                        Thread.Sleep(7000);
                    byte[] body = Encoding.UTF8.GetBytes(path == "/message" ? "{\"Message\":\"Refused\"}" : path == "/error" ? "{\"Error\":\"Blocked\"}" : "Broken");
                    context.Response.StatusCode = path == "/status" ? 500 : 200;
                    // The write may throw once the client has stopped waiting, as with /silent,
                    // and that must not end the loop.
                    try { context.Response.OutputStream.Write(body, 0, body.Length); context.Response.Close(); }
                    catch { }
                }
            });
            try
            {
                // Every failing call must give a null result and put its reason in
                // xCallWebServiceLastError. That reason is the Message or Error text, or the
                // status name and body joined by CRLF. For the silent server, any non-empty text
                // counts.
                Assert.Null(RestApiClient.xCallWebService<string>("http://127.0.0.1:8765/message", new Reply(), true).Result);
                Assert.Equal("Refused", RestApiClient.xCallWebServiceLastError);
                Assert.Null(RestApiClient.xCallWebService<Reply>("http://127.0.0.1:8765/error", new Reply(), true).Result);
                Assert.Equal("Blocked", RestApiClient.xCallWebServiceLastError);
                Assert.Null(RestApiClient.xCallWebService<string>("http://127.0.0.1:8765/status", new Reply(), true).Result);
                Assert.Equal("HttpStatusCode=InternalServerError\r\nBroken", RestApiClient.xCallWebServiceLastError);
                Assert.Null(RestApiClient.xCallWebService<string>("http://127.0.0.1:8765/silent", new Reply(), true).Result);
                Assert.False(string.IsNullOrEmpty(RestApiClient.xCallWebServiceLastError));
            }
            finally
            {
                listener.Close();
            }
        }

        /// <summary>
        /// Works in a fresh temporary folder. Each given name is a prefix: "A.previous" also
        /// removes "A.previous0001". Other.previous is left alone. Each non-null name comes back as
        /// a new name that starts with the old one, and a null stays null.
        /// </summary>
        [Fact]
        public void DeleteAllPreviousDeletesEachGivenPrefixAndGivesNewNames()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "A.previous", "A.previous0001", "B.previous", "Other.previous" })
                File.WriteAllText(Path.Combine(dir, file), "");
            // The paths are joined with a backslash because deleteAllPrevious is given them that
            // way.
            string a = dir + "\\A.previous", b = dir + "\\B.previous", c = null;
            _Divers.deleteAllPrevious(ref a, ref b, ref c);
            Assert.Equal(new[] { Path.Combine(dir, "Other.previous") }, Directory.GetFiles(dir));
            Assert.StartsWith(dir + "\\A.previous", a);
            Assert.StartsWith(dir + "\\B.previous", b);
            Assert.NotEqual(dir + "\\A.previous", a);
            Assert.Null(c);
            Directory.Delete(dir, true);
        }
    }
}
