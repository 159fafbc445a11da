// Stand-in for the maker's NotifyIconMsg library (outside code that can't be had): only what this program calls.
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using ControlLibrary;

namespace NotifyIconMsg {
    /// <summary>
    /// Task tray icon with a WPF menu
    /// </summary>
    public class NotifyIconEx : IDisposable {
        private readonly System.Windows.Forms.NotifyIcon _icon = new();

        /// <summary>
        /// Menu opened by a right click
        /// </summary>
        public ContextMenu ContextMenu { get; set; }

        /// <summary>
        /// Shows the icon read from the application resource at iconUri, with tip
        /// </summary>
        public NotifyIconEx(Uri iconUri, string tip, ContextMenu contextMenu) {
            ContextMenu = contextMenu;
            using (var s = Application.GetResourceStream(iconUri).Stream) {
                _icon.Icon = new Icon(s, System.Windows.Forms.SystemInformation.SmallIconSize);
            }
            _icon.Text = tip;
            _icon.MouseUp += (s, e) => {
                if (e.Button != System.Windows.Forms.MouseButtons.Right) {
                    return;
                }
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
                // The menu's window takes the foreground so that a click elsewhere closes it.
                if (PresentationSource.FromVisual(ContextMenu) is HwndSource src) {
                    Win32API.SetForceForegroundWindow(src.Handle);
                }
            };
            _icon.Visible = true;
        }

        /// <summary>
        /// Removes the icon
        /// </summary>
        public void Dispose() {
            _icon.Dispose();
        }
    }
}
