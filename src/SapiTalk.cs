using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;

namespace COEdeKIDOU {
    /// <summary>
    /// Response Utterance
    /// </summary>
    public class SapiTalk {
        private readonly SpeechSynthesizer? _synth;
        private Dictionary<int, TalkInfo> _talkers = [];
        private int _avatorNo = 0;

        /// <summary>
        /// A voice of the list
        /// </summary>
        /// <param name="Name">Voice name used to select it</param>
        /// <param name="Label">What the option screen shows</param>
        public record TalkInfo(string Name, string Label);

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SapiTalk() {
            try {
                _synth = new SpeechSynthesizer();
            } catch (Exception) {
                // No speech output on this machine: Enable stays false.
            }
        }

        /// <summary>
        /// A speech synthesizer could be made
        /// </summary>
        public bool Enable => _synth != null;

        /// <summary>
        /// Replies are spoken
        /// </summary>
        public bool Talk { get; set; }

        /// <summary>
        /// Word that labels each voice
        /// </summary>
        public string Tag { get; set; } = "音声";

        /// <summary>
        /// Number of the selected voice; setting it selects that voice
        /// </summary>
        public int AvatorNo {
            get => _avatorNo;
            set {
                if (_talkers.TryGetValue(value, out var info)) {
                    _synth!.SelectVoice(info.Name);
                    _avatorNo = value;
                }
            }
        }

        /// <summary>
        /// The installed voices of the culture (LCID in hex), numbered from 0; selects voice
        /// number talker, or the first where there is none of that number
        /// </summary>
        public Dictionary<int, TalkInfo> Talkers(string language, int talker) {
            int lcid = int.Parse(language, NumberStyles.HexNumber);
            var names = _synth!.GetInstalledVoices().Where(v => v.Enabled && v.VoiceInfo.Culture.LCID == lcid).Select(v => v.VoiceInfo.Name).ToList();
            _talkers = Enumerable.Range(0, names.Count).ToDictionary(i => i, i => new TalkInfo(names[i], $"{Tag} {i}: {names[i]}"));
            AvatorNo = _talkers.ContainsKey(talker) ? talker : 0;
            return _talkers;
        }

        /// <summary>
        /// Stops what is being spoken
        /// </summary>
        public void SpeakAsyncCancelAll() {
            _synth?.SpeakAsyncCancelAll();
        }

        /// <summary>
        /// Speaks msg with the selected voice, without waiting when async is true
        /// </summary>
        public void Readaloud(string msg, bool async) {
            if (async) {
                _synth?.SpeakAsync(msg);
            } else {
                _synth?.Speak(msg);
            }
        }
    }
}
