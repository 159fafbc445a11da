using System.Windows.Media;

namespace COEdeKIDOU {
    /// <summary>
    /// COEdeKIDOU command data
    /// </summary>
    public class CommandData : ControlLibrary.ViewModelBase {
        /// <summary>
        /// The path of the command icon
        /// </summary>
        public string IconPath { get; set; } = string.Empty;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CommandData() {
            // A freshly constructed item marks the shared list as changed, so adding a row counts
            // as an edit.
            Update = true;
        }

        /// <summary>
        /// CommandData Constructor
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <param name="arg">Arguents</param>
        /// <param name="img">Image Icon</param>
        public CommandData(string cmd, string arg, System.Windows.Media.ImageSource img) : this() {
            // Fields are set directly so this constructor raises no change notifications and skips
            // the icon reset in Command.
            _command = cmd;
            _argment = arg;
            _image = img;
        }

        private string _voice = string.Empty;
        /// <summary>
        /// Voice Data
        /// </summary>
        public string Voice {
            get => _voice;
            set {
                // Stored trimmed, so a phrase typed with surrounding spaces still equals the
                // recognized text compared in App; setting " hi " after "hi" counts as no change.
                if (SetProperty(ref _voice, value.Trim())) {
                    // A changed phrase also sets KeyUpdate, as a changed Active does; other edits
                    // leave it alone.
                    Update = KeyUpdate = true;
                }
            }
        }

        private string _answer = string.Empty;
        /// <summary>
        /// Response Data
        /// </summary>
        public string Answer { 
            get => _answer;
            set {
                if (SetProperty(ref _answer, value)) {
                    Update = true;
                }
            }
        }

        private string _command = string.Empty;
        /// <summary>
        /// Command Data
        /// </summary>
        public string Command {
            get => _command;
            set {
                if (SetProperty(ref _command, value)) {
                    // Outside edit mode (such as while loading) the saved icon path and index are
                    // kept; only a user edit resets them and rebuilds the icon from the new
                    // command.
                    if (EditMode) {
                        IconPath = "";
                        iconno = 0;
                        App.UpdateIcon(this);
                    }
                    Update = true;
                }
            }
        }

        private string _argment = string.Empty;
        /// <summary>
        /// Argments Data
        /// </summary>
        public string Argment {
            get => _argment;
            set {
                if (SetProperty(ref _argment, value)) {
                    Update = true;
                }
            }
        }

        /// <summary>
        /// Edit Mode
        /// </summary>
        public static bool EditMode { get; private set; } = false;

        /// <summary>
        /// Keyboard Update Flag
        /// </summary>
        public static bool KeyUpdate { get; set; } = false;

        /// <summary>
        /// Update Flag
        /// </summary>
        public static bool Update { get; set; } = false;

        /// <summary>
        /// EditMode
        /// </summary>
        /// <param name="edit"></param>
        public static void Edit(bool edit = true){
            // Entering or leaving edit mode clears both flags, so they only record changes made
            // since this call.
            Update = KeyUpdate = false;
            EditMode = edit;
        }

        /// <summary>
        /// Grid Colums
        /// </summary>
        public static int gridType { get => 3; }

        private System.Windows.Media.Brush _judge = System.Windows.Media.Brushes.Transparent;
        /// <summary>
        /// Item Color
        /// </summary>
        public System.Windows.Media.Brush Judge {
            get => _judge;
            set => SetProperty(ref _judge, value, "Judge");
        }

        /// <summary>
        /// Image Icon
        /// </summary>
        public System.Windows.Media.ImageSource image {
            get => _image;
            set => SetProperty(ref _image, value);
        }
        public System.Windows.Media.ImageSource _image = null!;
        /// <summary>
        /// Zero or above selects an icon index inside IconPath; a negative value makes App take the
        /// file's associated icon.
        /// </summary>
        public int iconno {
            get; set;
        }

        private bool _active = true;
        /// <summary>
        /// System Usage Flag
        /// </summary>
        public bool Active {
            get => _active;
            set {
                if (SetProperty(ref _active, value)) {
                    Update = KeyUpdate = true;
                }
            }
        }

        public override string ToString() {
            return $"Voice:{_voice},Answer:{_answer},Command:{_command},Argment:{_argment}";
        }
    }
}
