/*
 * Stands in for the maker's MercatorApi library: path, text, hash, JSON and DataSet helpers, the
 * StopEvent, and Zselect/SqlExec, which run the dossier's T-SQL on a SQLite file named by
 * Database= in the [Mercator] section of the folder's Mercator.connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

namespace MercatorApi
{
    public enum ApiLangues
    {
        Francais,
        Nederlandais,
        English,
        Deutsch
    }

    public enum eMbbConst
    {
        yesBtn = 1,
        noBtn = 2,
        cancelBtn = 3
    }

    public class MercatorSqlConnection
    {
    }

    public class StopEventArgs : EventArgs
    {
        public string Message { get; set; }
        public bool Handled { get; set; }
    }

    public static class Api
    {
        public delegate void StopEventHandler(object sender, StopEventArgs e);
        public static event StopEventHandler StopEvent;

        public static ApiLangues ApiLangue = ApiLangues.Francais;
        public static bool IsWeb;
        public static string LastError = "";
        public static string PathOnC = "";

        private static long lastIdent;
        private static readonly object identLock = new object();

        // While IsWeb is set, a failure is only kept in LastError, which the caller reads afterwards.
        private static void Stop(string message)
        {
            LastError = message;
            StopEventHandler handler = StopEvent;
            if (!IsWeb && handler != null)
                handler(null, new StopEventArgs { Message = message });
        }

        internal static string NativePath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        private static int LastSeparator(string path)
        {
            return path.LastIndexOfAny(new char[] { '\\', '/' });
        }

        public static string AddBS(string path)
        {
            path = path.Trim();
            return path.EndsWith("\\") ? path : path + "\\";
        }

        public static string JustPath(string path)
        {
            int i = LastSeparator(path.Trim());
            return i < 0 ? "" : path.Trim().Substring(0, i);
        }

        public static string JustFName(string path)
        {
            return path.Substring(LastSeparator(path) + 1);
        }

        public static string JustStem(string path)
        {
            string name = JustFName(path);
            int i = name.LastIndexOf('.');
            return i < 0 ? name : name.Substring(0, i);
        }

        public static string ForceExt(string path, string ext)
        {
            int i = path.LastIndexOf('.');
            if (i > LastSeparator(path))
                path = path.Substring(0, i);
            return path + "." + ext.TrimStart('.');
        }

        public static string CleanRep(string path)
        {
            StringBuilder sb = new StringBuilder(path.Length);
            foreach (char c in path)
                sb.Append((c < 128 && char.IsLetterOrDigit(c)) ? c : '_');
            return sb.ToString();
        }

        public static string StrExtract(string text, string begin, string end)
        {
            return StrExtract(text, begin, end, 1);
        }

        public static string StrExtract(string text, string begin, string end, int occurrence)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(begin) || occurrence < 1)
                return "";
            int i = -begin.Length;
            for (int n = 0; n < occurrence; n++)
            {
                i = text.IndexOf(begin, i + begin.Length, StringComparison.Ordinal);
                if (i < 0)
                    return "";
            }
            i += begin.Length;
            int j = text.IndexOf(end, i, StringComparison.Ordinal);
            return j < 0 ? "" : text.Substring(i, j - i);
        }

        public static string FileToStr(string path)
        {
            return File.ReadAllText(NativePath(path));
        }

        public static string BytesToString(byte[] bytes)
        {
            using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        public static string TmpFilename(string ext)
        {
            return Path.Combine(Path.GetTempPath(), GetGuid() + "." + ext);
        }

        public static string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }

        // Base 36 of the clock's ticks, made strictly increasing within the process.
        public static string Ident()
        {
            long t = DateTime.UtcNow.Ticks;
            lock (identLock)
            {
                if (t <= lastIdent)
                    t = lastIdent + 1;
                lastIdent = t;
            }
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            StringBuilder sb = new StringBuilder();
            for (; t > 0; t /= 36)
                sb.Insert(0, digits[(int)(t % 36)]);
            return sb.ToString();
        }

        public static int ValSafeInt(string text)
        {
            int i;
            return int.TryParse((text ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        public static int ConvertToInt32(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0;
            try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        public static string Xsha1(string text)
        {
            using (SHA1 sha = SHA1.Create())
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        public static string Xsha256(string text, Encoding encoding)
        {
            using (SHA256 sha = SHA256.Create())
                return Hex(sha.ComputeHash(encoding.GetBytes(text)));
        }

        private static string Hex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public static string JsonConvertSerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T JsonConvertDeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static DataSet DataSetFromXmlString(string xml)
        {
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(new StringReader(xml));
                return ds.Tables.Count > 0 ? ds : null;
            }
            catch
            {
                return null;
            }
        }

        public static string DataTableToXmlString(DataTable dt)
        {
            StringWriter sw = new StringWriter();
            dt.WriteXml(sw);
            return sw.ToString();
        }

        public static void TrimEndDataTable(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
                foreach (DataColumn col in dt.Columns)
                    if (col.DataType == typeof(string) && !col.ReadOnly && dr[col] is string)
                        dr[col] = ((string)dr[col]).TrimEnd();
            dt.AcceptChanges();
        }

        public static int DataGridViewCurrentRowToDataTableRowIndex(DataGridView grid)
        {
            if (grid.CurrentRow == null)
                return -1;
            DataRowView drv = grid.CurrentRow.DataBoundItem as DataRowView;
            return drv != null ? drv.Row.Table.Rows.IndexOf(drv.Row) : grid.CurrentRow.Index;
        }

        public static string XgetUrl(string url)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    return wc.DownloadString(url) ?? "";
                }
            }
            catch
            {
                return "";
            }
        }

        public static void WebNavigate(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Stop(ex.Message);
            }
        }

        public static ApiLangues ApiLangueFromString(string langue)
        {
            switch (string.IsNullOrEmpty(langue) ? 'F' : char.ToUpperInvariant(langue[0]))
            {
                case 'N':
                    return ApiLangues.Nederlandais;
                case 'E':
                    return ApiLangues.English;
                case 'D':
                    return ApiLangues.Deutsch;
                default:
                    return ApiLangues.Francais;
            }
        }

        public static string Iif_langue(ApiLangues langue, int what)
        {
            if (what != 1)
                return "";
            switch (langue)
            {
                case ApiLangues.Nederlandais:
                    return "Annuleren";
                case ApiLangues.English:
                    return "Cancel";
                case ApiLangues.Deutsch:
                    return "Abbrechen";
                default:
                    return "Annuler";
            }
        }

        public static string Iif_langue(ApiLangues langue, string english, string dutch, string french)
        {
            if (langue == ApiLangues.Francais)
                return french;
            return langue == ApiLangues.Nederlandais ? dutch : english;
        }

        public static DataSet Zselect(string dir, string sql)
        {
            try
            {
                return RunBatch(dir, sql, null);
            }
            catch (Exception ex)
            {
                Stop(ex.Message);
                return null;
            }
        }

        public static bool SqlExec(string dir, SqlCommand command)
        {
            try
            {
                RunBatch(dir, command.CommandText, command.Parameters);
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        private static SqliteConnection OpenDatabase(string dir)
        {
            string conf = dir + "Mercator.connection";
            if (!File.Exists(NativePath(conf)))
                throw new FileNotFoundException("File not found : " + conf);
            string db = new MercatorIni.IniFile(conf).IniReadValue("Mercator", "Database").Trim();
            if (db == "")
                throw new InvalidOperationException("No Database in the [Mercator] section of " + conf);
            SqliteConnectionStringBuilder csb = new SqliteConnectionStringBuilder();
            csb.DataSource = Path.Combine(NativePath(dir), NativePath(db));
            csb.FailIfMissing = true;
            SqliteConnection cnx = new SqliteConnection(csb.ConnectionString);
            cnx.Open();
            return cnx;
        }

        // Carries the batch's few T-SQL forms over to SQLite, one line at a time.
        private static DataSet RunBatch(string dir, string sql, SqlParameterCollection parameters)
        {
            Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (parameters != null)
                foreach (SqlParameter p in parameters)
                    vars[p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName] = p.Value ?? DBNull.Value;
            List<string> lines = new List<string>();
            foreach (string line in sql.Split(new string[] { "\r\n" }, StringSplitOptions.None))
                if (line.Trim() != "")
                    lines.Add(line.Trim());
            DataSet ds = new DataSet();
            using (SqliteConnection cnx = OpenDatabase(dir))
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    Match m = Regex.Match(lines[i], @"^declare\s+(.*)$", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        foreach (string decl in m.Groups[1].Value.Split(','))
                        {
                            string name = decl.Trim().Split(' ', '\t')[0];
                            if (name.StartsWith("@"))
                                vars[name] = DBNull.Value;
                        }
                        continue;
                    }
                    m = Regex.Match(lines[i], @"^if\s+exists\s*\((.*)\)$", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        bool exists;
                        using (SqliteCommand cmd = MakeCommand(cnx, m.Groups[1].Value, vars))
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                            exists = reader.Read();
                        bool hasElse = i + 2 < lines.Count && lines[i + 2].Equals("else", StringComparison.OrdinalIgnoreCase);
                        if (exists)
                            RunStatement(cnx, lines[i + 1], vars, ds);
                        else if (hasElse)
                            RunStatement(cnx, lines[i + 3], vars, ds);
                        i += hasElse ? 3 : 1;
                        continue;
                    }
                    RunStatement(cnx, lines[i], vars, ds);
                }
            }
            return ds;
        }

        private static void RunStatement(SqliteConnection cnx, string sql, Dictionary<string, object> vars, DataSet ds)
        {
            Match m = Regex.Match(sql, @"^select\s+(@\w+)\s*=\s*(.*)$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                if (!vars.ContainsKey(m.Groups[1].Value))
                    throw new InvalidOperationException("Must declare the scalar variable \"" + m.Groups[1].Value + "\".");
                using (SqliteCommand cmd = MakeCommand(cnx, "select " + m.Groups[2].Value, vars))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                    if (reader.Read())
                        vars[m.Groups[1].Value] = reader.GetValue(0);
            }
            else if (Regex.IsMatch(sql, @"^select\s", RegexOptions.IgnoreCase))
            {
                using (SqliteCommand cmd = MakeCommand(cnx, sql, vars))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                    ds.Tables.Add(ReadTable(reader, ds.Tables.Count == 0 ? "Table" : "Table" + ds.Tables.Count));
            }
            else
            {
                using (SqliteCommand cmd = MakeCommand(cnx, sql, vars))
                    cmd.ExecuteNonQuery();
            }
        }

        private static SqliteCommand MakeCommand(SqliteConnection cnx, string sql, Dictionary<string, object> vars)
        {
            SqliteCommand cmd = cnx.CreateCommand();
            cmd.CommandText = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            foreach (Match m in Regex.Matches(sql, @"@\w+"))
            {
                if (cmd.Parameters.Contains(m.Value))
                    continue;
                object value;
                if (!vars.TryGetValue(m.Value, out value))
                    throw new InvalidOperationException("Must declare the scalar variable \"" + m.Value + "\".");
                cmd.Parameters.Add(new SqliteParameter(m.Value, value));
            }
            return cmd;
        }

        // A column takes the type its values share, string when all are null, object when they differ.
        private static DataTable ReadTable(SqliteDataReader reader, string name)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            DataTable dt = new DataTable(name);
            for (int c = 0; c < reader.FieldCount; c++)
            {
                Type type = null;
                foreach (object[] row in rows)
                    if (row[c] != null && row[c] != DBNull.Value)
                        type = type == null || type == row[c].GetType() ? row[c].GetType() : typeof(object);
                dt.Columns.Add(reader.GetName(c), type ?? typeof(string));
            }
            foreach (object[] row in rows)
                dt.Rows.Add(row);
            dt.AcceptChanges();
            return dt;
        }
    }
}
