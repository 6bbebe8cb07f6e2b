/*
 * Wraps the Windows private profile functions so callers can read and write single key values in
 * one INI file, whose path is fixed when the object is built.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace RalmeTia
{
    internal class IniFile
    {
        internal string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        internal void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        internal string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(255);
            // A missing key yields the empty default, and a value longer than the 255-character
            // buffer comes back cut to fit it.
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }
    }
}
