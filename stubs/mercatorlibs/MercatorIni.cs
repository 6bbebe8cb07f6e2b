/*
 * Stands in for the maker's MercatorIni library: reads one key of an INI file with a small managed
 * reader.
 */
using System;
using System.IO;

namespace MercatorIni
{
    public class IniFile
    {
        private readonly string path;

        public IniFile(string iniPath)
        {
            path = iniPath;
        }

        // Section and key names are matched without regard to case; "" when the file, the section
        // or the key is missing.
        public string IniReadValue(string section, string key)
        {
            string file = MercatorApi.Api.NativePath(path);
            if (!File.Exists(file))
                return "";
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    inSection = line.Substring(1, line.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
                else if (inSection && !line.StartsWith(";"))
                {
                    int i = line.IndexOf('=');
                    if (i > 0 && line.Substring(0, i).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(i + 1).Trim();
                }
            }
            return "";
        }
    }
}
