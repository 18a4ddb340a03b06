/*
 * Shared ISBN patterns and file paths. Helper executables sit beside the application, while data
 * and plugin files live under the user's roaming ApplicationData folder; the paths are computed
 * once when the class is first used.
 */
using System;
using System.IO;

namespace SoltaRia.AEM.Domain
{
    public static class Constants
    {
        /// <summary>
        /// Matches '978' followed by ten digits, each optionally followed by one hyphen or space,
        /// all in a single capture group.
        /// </summary>
        public const string REGEX_ISBN13 = @"(978[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?)";
        /// <summary>
        /// Nine digits and a final digit or X-like check character, each in its own capture group,
        /// with an optional single hyphen or space between them.
        /// </summary>
        public const string REGEX_ISBN10 = @"(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?([0-9xXХ])";
   
        public static string APDF_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apdf.exe");
        public static string APDFINFO_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apdfinfo.exe");
        public static string ADJVU_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adjvu.exe");
        public static string AEMDATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ExampleSoft", "Ebooks Manager");
        public static string PLUGINS_PATH = Path.Combine(AEMDATA_PATH, "Plugins.dll");
        public static string PLUGINS_PATH_UPD = Path.Combine(AEMDATA_PATH, "Plugins.dll.upd");
        public static string PLUGINS_PATH_BCK = Path.Combine(AEMDATA_PATH, "Plugins.dll.bck");
    
    }
}
