// Stand-in for the maker's ControlLibrary (outside code that can't be had): only what this program calls.
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Windows;

namespace ControlLibrary {
    /// <summary>
    /// Single instance check
    /// </summary>
    public class CurrentApp {
        private Mutex? _mutex;

        /// <summary>
        /// True for the first instance; a later one shows message, brings the first instance's
        /// window to the front and gets false
        /// </summary>
        public bool CheckCurrent(string key, string message) {
            var mutex = new Mutex(true, key, out bool created);
            if (created) {
                _mutex = mutex;
                return true;
            }
            mutex.Dispose();
            MessageBox.Show(message);
            nint hwnd = MMFData.GetMMFData(key);
            if (hwnd != 0) {
                Win32API.SetForceForegroundWindow(hwnd);
            }
            return false;
        }

        /// <summary>
        /// Releases the mutex
        /// </summary>
        public void Close() {
            _mutex?.ReleaseMutex();
            _mutex?.Dispose();
            _mutex = null;
        }
    }

    /// <summary>
    /// Window handle shared with other processes
    /// </summary>
    public class MMFData {
        private MemoryMappedFile? _mmf;

        // Mutexes and file mappings share one namespace, so the mapping gets a name of its own.
        private static string MapName(string key) => key + ".Handle";

        /// <summary>
        /// Keeps the window handle in a named memory-mapped file
        /// </summary>
        public void SetMMFData(string key, nint handle) {
            _mmf = MemoryMappedFile.CreateOrOpen(MapName(key), sizeof(long));
            using var view = _mmf.CreateViewAccessor();
            view.Write(0, (long)handle);
        }

        /// <summary>
        /// The handle that another process keeps under key, or 0
        /// </summary>
        internal static nint GetMMFData(string key) {
            try {
                using var mmf = MemoryMappedFile.OpenExisting(MapName(key));
                using var view = mmf.CreateViewAccessor();
                return (nint)view.ReadInt64(0);
            } catch (IOException) {
                return 0;
            }
        }

        /// <summary>
        /// Disposes the mapping
        /// </summary>
        public void Close() {
            _mmf?.Dispose();
        }
    }
}
