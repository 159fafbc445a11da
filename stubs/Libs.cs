// Stand-in for the maker's ControlLibrary (outside code that can't be had): only what this program calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace ControlLibrary {
    /// <summary>
    /// Helpers for start-up
    /// </summary>
    public static class Libs {
        /// <summary>
        /// The arguments, with the one that starts with the URL scheme handed back in url and its
        /// URL-decoded part after the colon split on spaces in its place
        /// </summary>
        public static string[] ArgumentSplit(string[] args, string scheme, out string url) {
            string found = string.Empty;
            var list = args.SelectMany(a => {
                if (!a.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) {
                    return [a];
                }
                found = a;
                return Uri.UnescapeDataString(a[(a.IndexOf(':') + 1)..]).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            }).ToArray();
            url = found;
            return list;
        }

        /// <summary>
        /// True when path lies in the install folder of the Windows package named packageId;
        /// pfam is then its family name
        /// </summary>
        public static bool GetStoreLocal(string path, string packageId, out string pfam) {
            var m = Regex.Match(path, @"\\WindowsApps\\([^\\_]+)_[^\\_]*_[^\\_]*_[^\\_]*_([^\\_]+)\\", RegexOptions.IgnoreCase);
            bool store = m.Success && string.Equals(m.Groups[1].Value, packageId, StringComparison.OrdinalIgnoreCase);
            pfam = store ? $"{m.Groups[1].Value}_{m.Groups[2].Value}" : string.Empty;
            return store;
        }

        /// <summary>
        /// Writes the application resource at packUri to file, unless the file is there
        /// </summary>
        public static void CopyModuleIcon(string file, string packUri) {
            if (File.Exists(file)) {
                return;
            }
            using var s = Application.GetResourceStream(new Uri(packUri)).Stream;
            using var f = File.Create(file);
            s.CopyTo(f);
        }

        /// <summary>
        /// Makes the named culture (an empty name: the current UI culture) the UI culture of the
        /// thread and the default one
        /// </summary>
        public static CultureInfo SetCultureInfo(this string name) {
            var ci = name.Length == 0 ? CultureInfo.CurrentUICulture : new CultureInfo(name);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
            return ci;
        }
    }

    /// <summary>
    /// Assembly Data
    /// </summary>
    public static class AssemblyData {
        /// <summary>
        /// The work folder, created when missing: %LOCALAPPDATA%\assembly name, or the package's
        /// LocalState for a package family name
        /// </summary>
        public static string GetFilePath(Assembly assembly, string pfam) {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string path = string.IsNullOrEmpty(pfam) ? Path.Combine(local, assembly.GetName().Name!) : Path.Combine(local, "Packages", pfam, "LocalState");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
