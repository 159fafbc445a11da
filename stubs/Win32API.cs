// Stand-in for the maker's ControlLibrary (outside code that can't be had): only what this program calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ControlLibrary {
    /// <summary>
    /// Windows API calls
    /// </summary>
    public static class Win32API {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern nint ShellExecute(nint hwnd, string verb, string file, string? args, string? dir, int show);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(nint hwnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(nint hwnd, int cmd);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(nint hwnd);

        /// <summary>
        /// ShellExecute with the window's handle; throws Win32Exception when Windows refuses
        /// </summary>
        public static void Execute(Window window, string verb, string file, string? args, string? dir) {
            nint hwnd = window == null ? 0 : new WindowInteropHelper(window).Handle;
            // ShellExecute reports success with a value above 32.
            if (ShellExecute(hwnd, verb, file, args, dir, 1) <= 32) {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Restores the window and brings it to the front
        /// </summary>
        public static void SetForceForegroundWindow(nint hwnd) {
            if (IsIconic(hwnd)) {
                ShowWindow(hwnd, 9);
            }
            SetForegroundWindow(hwnd);
        }
    }

    /// <summary>
    /// Native menus follow the system's dark or light mode
    /// </summary>
    public static class ColorTheme {
        [DllImport("kernel32.dll")]
        private static extern nint GetProcAddress(nint module, nint ordinal);
        private delegate int PreferredAppMode(int mode);
        private static nint _uxtheme;

        /// <summary>
        /// Loads uxtheme.dll and lets the program's app mode follow the system
        /// </summary>
        public static void DllHook() {
            if (!NativeLibrary.TryLoad("uxtheme.dll", out _uxtheme)) {
                return;
            }
            // Export 135 is SetPreferredAppMode; mode 1 allows dark mode when the system uses it.
            nint proc = GetProcAddress(_uxtheme, 135);
            if (proc != 0) {
                Marshal.GetDelegateForFunctionPointer<PreferredAppMode>(proc)(1);
            }
        }

        /// <summary>
        /// Frees uxtheme.dll
        /// </summary>
        public static void DllFree() {
            if (_uxtheme != 0) {
                NativeLibrary.Free(_uxtheme);
                _uxtheme = 0;
            }
        }
    }

    /// <summary>
    /// Icon conversion
    /// </summary>
    public static class InteropHelper {
        /// <summary>
        /// A WPF ImageSource of the icon
        /// </summary>
        public static ImageSource ToImageSource(Icon icon) {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// The icon at index in the file
        /// </summary>
        public static Icon? GetIconImage(string file, int index) {
            return Icon.ExtractIcon(file, index);
        }
    }

    /// <summary>
    /// Shortcut file
    /// </summary>
    public static class ShortCut {
        /// <summary>
        /// Shortcut settings
        /// </summary>
        public class Param {
            /// <summary>Description</summary>
            public string description = string.Empty;
            /// <summary>Target</summary>
            public string targetPath = string.Empty;
            /// <summary>Arguments</summary>
            public string arguments = string.Empty;
            /// <summary>Icon location, none when empty</summary>
            public string iconpath = string.Empty;
            /// <summary>Window style, none when 0</summary>
            public int style;
        }

        /// <summary>
        /// Writes the shortcut through the shell's WScript.Shell object
        /// </summary>
        public static void Create(string lnkPath, Param param) {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell")!)!;
            dynamic lnk = shell.CreateShortcut(lnkPath);
            lnk.TargetPath = param.targetPath;
            lnk.Arguments = param.arguments;
            lnk.Description = param.description;
            if (!string.IsNullOrEmpty(param.iconpath)) {
                lnk.IconLocation = param.iconpath;
            }
            if (param.style != 0) {
                lnk.WindowStyle = param.style;
            }
            lnk.Save();
        }
    }
}
