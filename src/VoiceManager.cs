using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Recognition;
using System.Windows.Threading;

namespace COEdeKIDOU {
    /// <summary>
    /// A phrase handed to the recognizer
    /// </summary>
    public class VoiceTable {
        /// <summary>
        /// Phrase
        /// </summary>
        public string Voice { get; set; } = string.Empty;

        /// <summary>
        /// Only active phrases are listened for
        /// </summary>
        public bool Active { get; set; }
    }

    /// <summary>
    /// Recognition Result
    /// </summary>
    /// <param name="text">Recognized phrase</param>
    public class ListenArgs(string text) : EventArgs {
        /// <summary>
        /// Recognized phrase
        /// </summary>
        public string Text { get; } = text;
    }

    /// <summary>
    /// Speech Recognition Process
    /// </summary>
    public class VoiceManager {
        private SpeechRecognitionEngine? _engine;

        /// <summary>
        /// Phrases of the grammar
        /// </summary>
        public List<VoiceTable> Commands { get; } = [];

        /// <summary>
        /// Listening
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        /// Recognition Result Notification, on the thread that called Initialize
        /// </summary>
        public event EventRecognitionHandler? EventRecognition;

        /// <summary>
        /// Recognition Result Notification Handler
        /// </summary>
        public delegate void EventRecognitionHandler(object sender, ListenArgs e);

        /// <summary>
        /// Makes a recognizer for the culture (LCID in hex) on the default microphone with the
        /// active phrases of Commands, replacing the one made before
        /// </summary>
        /// <returns>false when there is no recognizer for the culture or no microphone</returns>
        public bool Initialize(string language, bool active) {
            SetState(false);
            _engine?.Dispose();
            _engine = null;
            int lcid = int.Parse(language, NumberStyles.HexNumber);
            var info = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault(r => r.Culture.LCID == lcid);
            if (info == null) {
                return false;
            }
            var engine = new SpeechRecognitionEngine(info);
            try {
                engine.SetInputToDefaultAudioDevice();
            } catch (InvalidOperationException) {
                engine.Dispose();
                return false;
            }
            var phrases = Commands.Where(c => c.Active && c.Voice.Length > 0).Select(c => c.Voice).Distinct().ToArray();
            if (phrases.Length > 0) {
                engine.LoadGrammar(new Grammar(new GrammarBuilder(new Choices(phrases)) { Culture = info.Culture }));
            }
            var ui = Dispatcher.CurrentDispatcher;
            engine.SpeechRecognized += (s, e) => ui.InvokeAsync(() => EventRecognition?.Invoke(this, new ListenArgs(e.Result.Text)));
            _engine = engine;
            SetState(active);
            return true;
        }

        /// <summary>
        /// Starts or stops listening; nothing is listened for without a recognizer or phrases
        /// </summary>
        public void SetState(bool active) {
            bool was = Active;
            Active = active && _engine != null;
            if (was == Active || _engine == null || _engine.Grammars.Count == 0) {
                return;
            }
            if (Active) {
                _engine.RecognizeAsync(RecognizeMode.Multiple);
            } else {
                _engine.RecognizeAsyncCancel();
            }
        }
    }
}
