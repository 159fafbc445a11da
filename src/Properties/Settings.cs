using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace COEdeKIDOU.Properties {
    /// <summary>
    /// Settings and the command list, kept in App.WorkPath
    /// </summary>
    public class Settings {
        /// <summary>
        /// The settings of the program
        /// </summary>
        public static Settings Default { get; } = new();

        /// <summary>
        /// Replies are spoken
        /// </summary>
        public bool Talk { get; set; } = true;

        /// <summary>
        /// Number of the voice
        /// </summary>
        public int Talker { get; set; } = 0;

        /// <summary>
        /// Listening at start
        /// </summary>
        public bool Listen { get; set; } = true;

        private static string SettingFile => Path.Combine(App.WorkPath, "Setting.json");
        private static string DataFile => Path.Combine(App.WorkPath, "CommandList.json");

        /// <summary>
        /// A saved command
        /// </summary>
        private record Item(string Voice, string Answer, string Command, string Argment, string IconPath, int iconno, bool Active);

        /// <summary>
        /// Reads the settings; the first run keeps the defaults
        /// </summary>
        public void LoadSetting() {
            if (File.Exists(SettingFile)) {
                var saved = JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingFile))!;
                Talk = saved.Talk;
                Talker = saved.Talker;
                Listen = saved.Listen;
            }
        }

        /// <summary>
        /// Writes the settings
        /// </summary>
        public void SaveSetting() {
            File.WriteAllText(SettingFile, JsonSerializer.Serialize(this));
        }

        /// <summary>
        /// Fills list with the saved commands; the first run leaves it empty
        /// </summary>
        public void LoadDataList(ICollection<CommandData> list) {
            if (!File.Exists(DataFile)) {
                return;
            }
            foreach (var item in JsonSerializer.Deserialize<List<Item>>(File.ReadAllText(DataFile))!) {
                var cmd = new CommandData(item.Command, item.Argment, null!) {
                    Voice = item.Voice, Answer = item.Answer, IconPath = item.IconPath, iconno = item.iconno, Active = item.Active
                };
                App.UpdateIcon(cmd);
                list.Add(cmd);
            }
        }

        /// <summary>
        /// Writes the commands of list
        /// </summary>
        public void SaveDataList(IEnumerable<CommandData> list) {
            var items = list.Select(c => new Item(c.Voice, c.Answer, c.Command, c.Argment, c.IconPath, c.iconno, c.Active));
            File.WriteAllText(DataFile, JsonSerializer.Serialize(items));
        }
    }
}
