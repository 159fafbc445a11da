// Stand-in for the maker's ControlLibrary (outside code that can't be had): only what this program calls.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;

namespace ControlLibrary {
    /// <summary>
    /// What the About dialog shows
    /// </summary>
    public class VersionInfo(Assembly assembly) {
        /// <summary>Version of the assembly</summary>
        public string VersionStr { get; } = assembly.GetName().Version?.ToString(3) ?? string.Empty;
        /// <summary>Title</summary>
        public string Title { get; set; } = string.Empty;
        /// <summary>Web page of the program</summary>
        public string VectorUrl { get; set; } = string.Empty;
        /// <summary>Copyright</summary>
        public string Copyright { get; set; } = string.Empty;
        /// <summary>Icon</summary>
        public ImageSource? IconImage { get; set; }
    }

    /// <summary>
    /// About dialog
    /// </summary>
    public class AboutDialog(VersionInfo info) {
        /// <summary>
        /// Shows the dialog, owned by hwnd, until it is closed
        /// </summary>
        public void Show3(nint hwnd) {
            var link = new Hyperlink(new Run(info.VectorUrl)) { NavigateUri = new Uri(info.VectorUrl) };
            link.RequestNavigate += (s, e) => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            var close = new Button { Content = "OK", IsCancel = true, IsDefault = true, Width = 80, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new Image { Source = info.IconImage, Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Left });
            panel.Children.Add(new TextBlock { Text = info.Title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 0) });
            panel.Children.Add(new TextBlock { Text = info.Copyright });
            panel.Children.Add(new TextBlock(link));
            panel.Children.Add(close);
            var win = new Window {
                Title = info.Title, Content = panel, SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false
            };
            new WindowInteropHelper(win).Owner = hwnd;
            win.ShowDialog();
        }
    }
}
