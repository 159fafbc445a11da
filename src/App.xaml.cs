/*
 * A WPF tray application that launches user-defined commands when their spoken phrase is
 * recognized, and can answer aloud. OnStartup works out the working folder and store mode, stops a
 * second instance, and picks the culture from the arguments. It then loads settings and the
 * command list, sets up speech output and recognition in that culture's language, builds the tray
 * menu, and shows the main window. Recognition results go through VListen_EventRecognition, which
 * either hands the text to an EventListen subscriber or runs the matching command and speaks its
 * reply through MessageTalk. Static members share the command list, speech modules and pause flag
 * with other windows, and OnExit writes the speech states back into settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Reflection;
using System.Collections.ObjectModel;
using ControlLibrary;
using NotifyIconMsg;

namespace COEdeKIDOU {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {

        /// <summary>
        /// Checks for a running instance under MxKey in OnStartup and is released in OnExit.
        /// </summary>
        CurrentApp _currentApp = new();
        /// <summary>
        /// Stores the main window handle under MxKey once the window is shown, and is closed in
        /// OnExit.
        /// </summary>
        MMFData _winHandle = new();

        /// <summary>
        /// Work Forder
        /// </summary>
        public static string WorkPath { get; private set; } = string.Empty;

        /// <summary>
        /// Command List Data
        /// </summary>
        public static ObservableCollection<CommandData> ComdList { get; private set; } = [];

        /// <summary>
        /// Speech Recognition Process
        /// </summary>
        public static VoiceManager VListen { get; private set; } = new VoiceManager();

        /// <summary>
        /// Response Utterance
        /// </summary>
        public static SapiTalk VTalk { get; private set; } = new SapiTalk();

        /// <summary>
        /// Store Application Flag
        /// </summary>
        public static bool StoreApp { get; private set; } = false;

        /// <summary>
        /// Module Icon File 16px - 256px
        /// </summary>
        public const string ModuleIconUri = "pack://application:,,,/Resources/COEdeKIDOU.ico";

        /// <summary>
        /// Shortcut Keys Activation URL
        /// </summary>
        public const string ArgsURL = "coedekidou-args:";

        /// <summary>
        /// Recognition Result Notification
        /// </summary>
        public static event EventListenHandler? EventListen;

        /// <summary>
        /// Recognition Result Notification Handler
        /// </summary>
        /// <param name="sender">Voice Recognition Module</param>
        /// <param name="text">Recognition Result</param>
        public delegate void EventListenHandler(object sender, string text);

        /// <summary>
        /// Set once in OnStartup from the icon Windows associates with an HTML file; UpdateIcon
        /// gives it to every command whose text starts with "http".
        /// </summary>
        private static ImageSource? _webImage = null;
        /// <summary>
        /// WebPage Icon
        /// </summary>
        public static ImageSource? WebImage => _webImage;

        /// <summary>
        /// Listening is paused for a spoken reply and MessageTalk is to resume it
        /// </summary>
        public static bool ListenPause { get; set; } = false;

        private static MainWindow? _win = null;
        /// <summary>
        /// The same key serves both the single-instance check and the published window handle.
        /// </summary>
        private const string MxKey = "MELVOLIA.COEdeKIDOU";
        // アプリケーションのバージョン data 
        /// <summary>
        /// Version Info 
        /// </summary>
        public static VersionInfo VerInfo { get; private set; } = new VersionInfo(Assembly.GetExecutingAssembly());
        /// <summary>
        /// Task Tray
        /// </summary>
        private NotifyIconEx? _notify;
        /// <summary>
        /// TalkList
        /// </summary>
        public static Dictionary<int, SapiTalk.TalkInfo> TalkList { get; private set; } = null!;

        /// <summary>
        /// Automatic startup registration file
        /// </summary>
        public static string StartupFile {
            // Shortcut in the user's Startup folder; StartupShortcut creates or deletes it.
            get {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "COEdeKIDOU.lnk");
            }
        }

        /// <summary>
        /// Module Icon File Path
        /// </summary>
        public static string ModuleIcon { get => Path.Combine(WorkPath, "COEdeKIDOU.ico"); }

        ///  <summary>
        /// Initialization Process
        ///  </summary>
        ///  <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            // The out value pfam is passed on so the working folder can be resolved differently
            // for a store install.
            StoreApp = Libs.GetStoreLocal(Environment.GetCommandLineArgs()[0], "YOUR_STORE_PACKAGE_ID", out string pfam);
            Assembly assembly = Assembly.GetExecutingAssembly();
            WorkPath = AssemblyData.GetFilePath(assembly, pfam);

            // A second instance shuts down here before settings, speech modules or the tray exist;
            // OnExit still runs, but _notify is null, so nothing is saved.
            if (!_currentApp.CheckCurrent(MxKey, COEdeKIDOU.Properties.Resources.W_Running)) {
                Shutdown();
                return;
            }

            // Paired with ColorTheme.DllFree in OnExit.
            ColorTheme.DllHook();
            // Culture info
            string language = String.Empty;
            // Only "/ja" and "/en" are recognized, case-insensitively, and the last one wins, so
            // "/EN /ja" gives ja-JP.
            foreach (string s in Libs.ArgumentSplit(e.Args, ArgsURL, out string url)) {
                switch (s.ToLower()) {
                    case "/ja": language = "ja-JP"; break;
                    case "/en": language = "en-US"; break;
                }
            }
            COEdeKIDOU.Properties.Resources.Culture = language.SetCultureInfo();

            // Task Tray Icon Data Make
            if (StoreApp) {
                // Store installs copy the packed icon to a real file, because the startup shortcut
                // built in StartupShortcut points its icon at ModuleIcon.
                Libs.CopyModuleIcon(ModuleIcon, ModuleIconUri);
            }
            // Web page icon
            string dummyHtml = Path.Combine(WorkPath, "Dummy.html");
            // A .html file on disk is needed so the shell returns the browser's icon; it is
            // written once from the embedded resource, and write failures are ignored.
            if (!File.Exists(dummyHtml)) {
                try {
                    using var stream = assembly.GetManifestResourceStream("COEdeKIDOU.Resources.Dummy.html");
                    if (stream != null) {
                        using var reader = new StreamReader(stream, Encoding.UTF8);
                        using var writer = new StreamWriter(dummyHtml, false, Encoding.UTF8);
                        writer.WriteLine(reader.ReadToEnd());
                    }
                } catch {
                    // ignored
                }
            }
            _webImage = InteropHelper.ToImageSource(System.Drawing.Icon.ExtractAssociatedIcon(dummyHtml));
            // Settings load before the list, because Talk, Talker and Listen are read from them
            // below.
            COEdeKIDOU.Properties.Settings.Default.LoadSetting();
            COEdeKIDOU.Properties.Settings.Default.LoadDataList(ComdList);
            int id = COEdeKIDOU.Properties.Resources.Culture.LCID;
            // The culture's LCID in hex is the language code for both speech modules, for example
            // ja-JP 0x0411 gives "411" and en-US 0x0409 gives "409".
            language = $"{id:X}";
            // Speech module data initialization
            if (VTalk.Enable) {
                if (0x0411 != id) VTalk.Tag = "Voice";
                VTalk.Talk = COEdeKIDOU.Properties.Settings.Default.Talk;
                // TalkList is assigned only when speech output is available, so it stays null
                // after the error branch.
                TalkList = VTalk.Talkers(language, COEdeKIDOU.Properties.Settings.Default.Talker);
            }else {
                MessageBox.Show(COEdeKIDOU.Properties.Resources.E_Talk, COEdeKIDOU.Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The recognizer gets separate VoiceTable entries holding only each command's phrase
            // and Active flag, filled before Initialize.
            foreach (var cmd in ComdList) {
                VListen.Commands.Add(new VoiceTable() { Voice = cmd.Voice, Active = cmd.Active });
            }
            // The saved Listen flag is the starting state; if initialization fails, no handler is
            // attached and recognized speech never runs a command, but the app keeps running.
            if (VListen.Initialize(language, COEdeKIDOU.Properties.Settings.Default.Listen)) {
                VListen.EventRecognition += VListen_EventRecognition;
            } else {
                MessageBox.Show(COEdeKIDOU.Properties.Resources.E_Listen, COEdeKIDOU.Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Application Startup
            _notify = new NotifyIconEx(new Uri(ModuleIconUri), COEdeKIDOU.Properties.Resources.Title, TrayMenu());

            // Creating the main window
            _win = new MainWindow();
            _win.Show();
            // The handle is read after Show, since WindowInteropHelper has no window handle before
            // the window's source is created.
            _winHandle.SetMMFData(MxKey, new WindowInteropHelper(_win).Handle);
        }

        /// <summary>
        /// Update Command Icon
        /// </summary>
        /// <param name="cmd">Command Dat</param>
        public static void UpdateIcon(CommandData cmd) {
            // Cleared first, so a command matching none of the branches below ends with no image.
            cmd.image = null!;
            if (cmd.Command.StartsWith("http")) {
                cmd.image = _webImage!;
            } else if (File.Exists(cmd.IconPath)) {
                // A non-negative iconno picks that icon index from IconPath; a negative one falls
                // back to the file's associated icon.
                using var icon = 0 <= cmd.iconno ? InteropHelper.GetIconImage(cmd.IconPath, cmd.iconno) : System.Drawing.Icon.ExtractAssociatedIcon(cmd.IconPath);
                cmd.image = InteropHelper.ToImageSource(icon!);
            }else if (File.Exists(cmd.Command)) {
                using System.Drawing.Icon? icon = System.Drawing.Icon.ExtractAssociatedIcon(cmd.Command);
                cmd.image = InteropHelper.ToImageSource(icon!);
            }
            // Null until OnStartup creates the main window, in which case only the data is
            // updated.
            _win?.UpdateAppIcon(cmd);
        }

        private void Tray_MenuOpening(object sender, RoutedEventArgs e) {
            // Runs on every opening, so the microphone and voice icons match the states at that
            // moment, including changes made from the main window.
            if (sender is not ContextMenu menu) return;
            foreach (var item in menu.Items) {
                if (item is MenuItem mi) {
                    // Matches the Name values given to the items in TrayMenu.
                    switch (mi.Name) {
                        case "Listen":
                            mi.Icon = new Image
                            {
                                Source = (FindResource(VListen.Active ? "MicOn" : "MicOff") as System.Windows.Media.Imaging.BitmapImage),
                                Width = 16,
                                Height = 16
                            };
                            break;
                        case "Talk":
                            mi.Icon = new Image
                            {
                                Source = (FindResource(VTalk.Talk ? "VicOn" : "VicOff") as System.Windows.Media.Imaging.BitmapImage),
                                Width = 16,
                                Height = 16
                            };
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Tasktop Menu
        /// </summary>
        private ContextMenu TrayMenu() {
            // Rebuilt by ChangeTheme so that FindResource picks up images from the current theme.
            ContextMenu menu = new();
            menu.Opened += Tray_MenuOpening;

            var mi = new MenuItem
            {
                Header = COEdeKIDOU.Properties.Resources.M_Mic,
                Name = "Listen"
            };
            mi.Click += (s, e) => {
                // Toggles recognition, ending a pause for a reply; the main window buttons are
                // refreshed to match.
                ListenPause = false;
                VListen.SetState(!VListen.Active);
                _win?.UpdateButton();
            };
            menu.Items.Add(mi);

            mi = new MenuItem {
                Header = COEdeKIDOU.Properties.Resources.M_Voi,
                Name = "Talk"
            };
            mi.Click += (s, e) => {

                // The flag is written to the Talk setting in OnExit.
                VTalk.Talk = !VTalk.Talk;
                _win?.UpdateButton();
            };
            menu.Items.Add(mi);

            mi = new MenuItem {
                Header = ControlLibrary.Properties.Resources.M_Config,
                Name = "Setup",
                Icon = new  Image {
                        Source = (FindResource("Confg") as System.Windows.Media.Imaging.BitmapImage),
                        Width = 16,
                        Height = 16
                    }
            };
            mi.Click += (s, e) => {
                ShowMainWindow();
            };
            menu.Items.Add(mi);
            menu.Items.Add(new Separator());
            mi = new MenuItem {
                Header = COEdeKIDOU.Properties.Resources.M_Exit,
                Name = "Exit",
                Icon = new Image {
                    Source = (FindResource("Close") as System.Windows.Media.Imaging.BitmapImage),
                    Width = 16,
                    Height = 16
                }
            };
            mi.Click += (s, e) => {
                // Shutdown leads to OnExit, which saves the speech states.
                Shutdown();
            };
            menu.Items.Add(mi);
            return menu;
        }

        private void ShowMainWindow() {
            // Creates the window again if none exists, then forces it to the foreground.
            _win ??= new MainWindow();
            _win.Show();
            Win32API.SetForceForegroundWindow(new WindowInteropHelper(_win).Handle);
        }

        ///  <summary>
        /// Exit Processing
        ///  </summary>
        ///  <param name="e"></param>
        protected override void OnExit(ExitEventArgs e) {
            // _notify is set only once OnStartup gets past its instance check, so settings are
            // saved only by a fully started instance.
            if (_notify != null) {
                COEdeKIDOU.Properties.Settings.Default.Talk = VTalk.Talk;
                COEdeKIDOU.Properties.Settings.Default.Talker = VTalk.AvatorNo;
                // Listening counts as on while it is paused for a spoken reply, so quitting during
                // a reply does not turn listening off for the next run.
                COEdeKIDOU.Properties.Settings.Default.Listen = VListen.Active || ListenPause;
                COEdeKIDOU.Properties.Settings.Default.SaveSetting();
                _notify.Dispose();
            }
            _currentApp.Close();
            _winHandle.Close();
            ColorTheme.DllFree();
            base.OnExit(e);
        }

        /// <summary>
        /// Speech Recognition Result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VListen_EventRecognition(object sender, ListenArgs e) {
            // Any exception from dispatch or launching is shown as a warning with the recognized
            // text, rather than escaping the recognition callback.
            try {
                // Option screen event notification
                if (EventListen != null) {
                    // While the main window is visible and a listener is subscribed, the text goes
                    // only to that listener and no command runs.
                    if (Visibility.Visible == _win?.Visibility) {
                        EventListen(sender, e.Text);
                        return;
                    }
                }
                // An exact, case-sensitive match against the trimmed phrase; with duplicate
                // phrases the first in list order wins, and a missing or inactive command is
                // ignored.
                var act = ComdList.FirstOrDefault(s => s.Voice == e.Text);
                if (act == null || !act.Active) return;
                var msg = Command(_win!, act);
                // The reply is spoken only when launching succeeded and speech output is on; an
                // error shows the phrase and message instead.
                if (!string.IsNullOrEmpty(msg)) {
                    MessageBox.Show($"{e.Text}\n{msg}", COEdeKIDOU.Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                } else if (VTalk.Talk) {
                    MessageTalk(act.Answer);
                }
            } catch (Exception ex) {
                MessageBox.Show($"{e.Text}\n{ex.Message}", COEdeKIDOU.Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// ChangeTheme
        /// </summary>
        public void ChangeTheme() {
            if (_notify != null) {
                // Replacing the menu makes TrayMenu look its images up again under the new theme.
                _notify.ContextMenu = TrayMenu();
            }
        }

        /// <summary>
        /// Execute Command
        /// </summary>
        /// <param name="cmd">Command Data</param>
        public static string? Command(Window win, CommandData cmd){
            // Returns null on success, the E_Comd message for an empty command, or the exception
            // message when launching throws.
            if (string.IsNullOrEmpty(cmd.Command)) {
                return COEdeKIDOU.Properties.Resources.E_Comd;
            }
            try {
                // Web addresses, and any command without IconPath, are opened through the shell
                // without Argment; for example "notepad.exe" with an empty IconPath opens with no
                // arguments. Otherwise the command is started with Argment.
                if(cmd.Command.StartsWith("http") || string.IsNullOrEmpty(cmd.IconPath)) {
                    Win32API.Execute(win, "open", cmd.Command, null, null);
                }else {
                    _ = Process.Start(cmd.Command, cmd.Argment);
                }
            } catch(Exception ex) {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// MessageTalk
        /// </summary>
        /// <param name="msg">Board Message</param>
        public static void MessageTalk(string msg) {
            if (string.IsNullOrEmpty(msg)) {
                return;
            }
            // Cancels any reply still being spoken, so a new one does not queue behind it.
            VTalk.SpeakAsyncCancelAll();
            // Recognition is paused while speaking and resumed after a fixed 3 seconds, unless the
            // user switched it in the meantime, so the reply is not heard as a new command; longer
            // replies can still overlap.
            if (VListen.Active) {
                VListen.SetState(false);
                ListenPause = true;
                _ = Current.Dispatcher.InvokeAsync(async () => {
                    await Task.Delay(3 * 1000);
                    if (ListenPause) VListen.SetState(true);
                    ListenPause = false;
                });
            }
            VTalk.Readaloud(msg, true);
        }

        /// <summary>
        /// StartupShortcut
        /// </summary>
        public static void StartupShortcut(bool fDel) {
            // Delete mode removes the shortcut if it exists, ignoring errors, and never recreates
            // it.
            if (fDel) {
                if (File.Exists(StartupFile)) {
                    try {
                        File.Delete(StartupFile);
                    } catch (Exception) {
                        // ignored
                    }
                }
                return;
            }
            // The shortcut passes the current culture back as an argument, so the next startup
            // picks the same language in OnStartup.
            string args = 0x0411 == COEdeKIDOU.Properties.Resources.Culture.LCID ? "/ja" : "/en";
            var option = new ShortCut.Param { description = COEdeKIDOU.Properties.Resources.Title };
            if (StoreApp) {
                option.targetPath = "cmd.exe";
                // Store installs start through cmd with the activation URL, for example
                // "coedekidou-args:/ja", and take their icon from the copy made in OnStartup.
                option.arguments = $"/c start {ArgsURL}{args}";
                option.iconpath = ModuleIcon;
                option.style = 7;
            } else {
                // Other installs point the shortcut straight at the running executable with the
                // culture argument.
                option.targetPath = Environment.ProcessPath!;
                option.arguments = args;
            }
            ShortCut.Create(StartupFile, option);
        }

        public static void AboutDlg(nint hwnd) {
            // The link in the About box depends on whether the app runs as a store install.
            string url = StoreApp ? "https://blog.example/article/COEdeKIDOU.html" : "https://download.example/soft/winnt/util/se525104.html";
            // The title is rebuilt on each call from the localized title and version string.
            VerInfo.Title = $"{COEdeKIDOU.Properties.Resources.Title} Version {VerInfo.VersionStr}";
            VerInfo.VectorUrl = url;
            VerInfo.Copyright = "Copyright 2023-2025.";
            VerInfo.IconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(ModuleIconUri));
            new AboutDialog(VerInfo).Show3(hwnd);
        }
    }
}
