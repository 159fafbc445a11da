/*
 * Shows App.ComdList in a grid for editing, with the voice list and the listen, talk and startup
 * switches, and stays alive by hiding instead of closing. The constructor fills captions from
 * resources, binds the grid, raises both CommandData flags when rows are added or removed,
 * highlights rows whose phrase was just heard and follows system theme changes. Showing the window
 * clears the flags and enters edit mode. Hiding saves the list if Update is set, rebuilds the
 * recognizer's phrases if KeyUpdate is set, then leaves edit mode.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;

namespace COEdeKIDOU {
    /// <summary>
    /// Option screen: edits App.ComdList
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MainWindow() {
            InitializeComponent();
            Title = Properties.Resources.Title;
            listen.Content = Properties.Resources.M_Mic;
            talk.Content = Properties.Resources.M_Voi;
            startup.Content = Properties.Resources.M_Startup;
            about.Content = Properties.Resources.M_About;
            colActive.Header = Properties.Resources.H_Active;
            colVoice.Header = Properties.Resources.H_Voice;
            colAnswer.Header = Properties.Resources.H_Answer;
            colCommand.Header = Properties.Resources.H_Command;
            colArgment.Header = Properties.Resources.H_Argment;
            voices.ItemsSource = App.TalkList?.Values;
            // If the index is not a key of the voice list, the AvatorNo setter ignores it and the
            // current voice stays.
            voices.SelectedIndex = App.VTalk.AvatorNo;
            grid.ItemsSource = App.ComdList;
            // An added or deleted row changes the list and the phrases, as an edited one does.
            App.ComdList.CollectionChanged += (s, e) => CommandData.Update = CommandData.KeyUpdate = true;
            App.EventListen += (s, text) => {
                foreach (var cmd in App.ComdList) {
                    // The match is exact and case-sensitive, so every row with that phrase turns
                    // green and all others are cleared.
                    cmd.Judge = cmd.Voice == text ? Brushes.LightGreen : Brushes.Transparent;
                }
            };
            SystemEvents.UserPreferenceChanged += (s, e) => {
                if (e.Category is UserPreferenceCategory.Color or UserPreferenceCategory.General or UserPreferenceCategory.VisualStyle) {
                    ((App)Application.Current).ChangeTheme();
                }
            };
            IsVisibleChanged += MainWindow_IsVisibleChanged;
        }

        /// <summary>
        /// Closing only hides the window: the program stays in the tray
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            // Pending cell edits are committed first so the hide handler below sees them and the
            // flags they raise.
            grid.CommitEdit(DataGridEditingUnit.Row, true);
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }

        /// <summary>
        /// Edit mode while shown; on hiding, the file and the recognizer catch up with the list
        /// </summary>
        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (IsVisible) {
                UpdateButton();
                startup.IsChecked = File.Exists(App.StartupFile);
                // Edit() clears Update and KeyUpdate, so only changes made while shown count.
                CommandData.Edit();
                return;
            }
            if (CommandData.Update) {
                Properties.Settings.Default.SaveDataList(App.ComdList);
            }
            if (CommandData.KeyUpdate) {
                // Phrases are copied into the recognizer's own list, which has no link to the grid
                // rows.
                App.VListen.Commands.Clear();
                foreach (var cmd in App.ComdList) {
                    App.VListen.Commands.Add(new VoiceTable() { Voice = cmd.Voice, Active = cmd.Active });
                }
                // The LCID is passed in hex, for example 1041 becomes "411", which Initialize
                // parses back. Initialize stops and replaces the old recognizer, keeping the
                // current listening state.
                App.VListen.Initialize($"{Properties.Resources.Culture.LCID:X}", App.VListen.Active);
            }
            // Outside edit mode a change of Command keeps the row's icon.
            CommandData.Edit(false);
        }

        /// <summary>
        /// Brings the row of cmd into view
        /// </summary>
        public void UpdateAppIcon(CommandData cmd) {
            grid.ScrollIntoView(cmd);
        }

        /// <summary>
        /// Shows the listening and speaking state
        /// </summary>
        public void UpdateButton() {
            listen.IsChecked = App.VListen.Active;
            talk.IsChecked = App.VTalk.Talk;
        }

        private void Listen_Click(object sender, RoutedEventArgs e) {
            App.ListenPause = false;
            // With no recognizer Active stays false, so UpdateButton shows the state actually
            // reached.
            App.VListen.SetState(!App.VListen.Active);
            UpdateButton();
        }

        private void Talk_Click(object sender, RoutedEventArgs e) {
            App.VTalk.Talk = !App.VTalk.Talk;
            UpdateButton();
        }

        private void Voices_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            App.VTalk.AvatorNo = voices.SelectedIndex;
        }

        private void Startup_Click(object sender, RoutedEventArgs e) {
            // IsChecked has already flipped when Click runs, so true is passed when the box was
            // just cleared.
            App.StartupShortcut(startup.IsChecked != true);
        }

        private void About_Click(object sender, RoutedEventArgs e) {
            App.AboutDlg(new WindowInteropHelper(this).Handle);
        }
    }
}
