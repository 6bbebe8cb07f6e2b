// Stand-in for Mercator.exe, the host program the updater updates: it only says what it is.
using System;
using System.Diagnostics;
using System.Reflection;

namespace Mercator
{
    internal static class Program
    {
        private static void Main()
        {
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            Console.WriteLine("Mercator stand-in " + version + ": the host program is not part of this project.");
        }
    }
}
