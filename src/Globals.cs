/*
 * Holds the values the wizard pages and console mode share: the installation and dossier being
 * updated, the licence read from it, the component list from the server and the display settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Text;
using DevComponents.DotNetBar;

namespace RalmeTia
{
    internal static class Globals
    {
        internal static MercatorApi.ApiLangues Langue = MercatorApi.ApiLangues.Francais;
        internal static Color backColor = Color.White;
        internal static StyleManager styleManager = new StyleManager();
        // 48 for this .NET Framework 4.8 build; 40 is the code's other case.
        internal static int frameworkVersion = 48;
        internal static bool is64Bits = Environment.Is64BitOperatingSystem;
        // The Mercator version this updater brings: Major.Minor of its own assembly version.
        internal static Version targetVersion = new Version(Assembly.GetExecutingAssembly().GetName().Version.ToString(2));
        internal static ExtComptaEnum xCompta = ExtComptaEnum._none;
        internal static bool chez_nous;
        internal static bool isConsoleMode;
        internal static StringBuilder consoleSb;
        internal static string MainDir;
        internal static string RepData;
        internal static string SqlServer;
        internal static string Dossier;
        internal static DataTable dtDossiers;
        internal static string NomUtil;
        internal static string NomSite;
        internal static string Appl;
        internal static string Options;
        internal static Version Version;
        internal static string IdLicence;
        internal static string idt_nom;
        internal static string idt_ad1;
        internal static string idt_ad2;
        internal static string idt_cp;
        internal static string idt_ville;
        internal static string idt_tva;
        internal static string mercatorLegacyAccConnectorDir;
        internal static DataTable dtVallavanVersions;
        internal static DataTable dtVallavanVersionsForceUpdate;
        internal static bool needToCopyDllsToLocalDir;
        internal static List<string> DllsToCopyToLocalDir;
    }

    internal enum ExtComptaEnum
    {
        _none,
        Bob,
        Popsy,
        Winbooks
    }
}
