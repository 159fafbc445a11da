/*
 * Tests CommandData's change flags and phrase trimming, its icon reset in edit mode, App.Command
 * returning failures as text, and a save-and-load round trip of the command list.
 */
using System.Collections.Generic;
using COEdeKIDOU.Properties;
using Xunit;

namespace COEdeKIDOU.Tests {
    /// <summary>
    /// CommandData's flags are static, so every test that touches them stays in this class.
    /// </summary>
    public class CommandDataTests {
        [Fact]
        public void PhraseIsTrimmedAndFlagsMarkWhatChanged() {
            var cmd = new CommandData { Voice = "hi" };
            // Edit() starts edit mode with both flags cleared.
            CommandData.Edit();
            Assert.False(CommandData.Update || CommandData.KeyUpdate);
            // " hi " trims to "hi", the same phrase, so KeyUpdate stays false while the Answer
            // change sets only Update.
            cmd.Voice = " hi ";
            Assert.Equal("hi", cmd.Voice);
            cmd.Answer = "hello";
            Assert.True(CommandData.Update);
            Assert.False(CommandData.KeyUpdate);
            cmd.Voice = "bye";
            Assert.True(CommandData.KeyUpdate);
            CommandData.Edit();
            // Changing Active alters what is listened for, so it raises both flags.
            cmd.Active = false;
            Assert.True(CommandData.Update && CommandData.KeyUpdate);
            // Leaving edit mode keeps the static state neutral for the other tests.
            CommandData.Edit(false);
        }

        [Fact]
        public void CommandChangeResetsTheIconOnlyInEditMode() {
            var cmd = new CommandData { IconPath = "app.ico", iconno = 2 };
            CommandData.Edit(false);
            cmd.Command = "first";
            Assert.Equal(("app.ico", 2), (cmd.IconPath, cmd.iconno));
            CommandData.Edit();
            cmd.Command = "second";
            // In edit mode a new command clears the icon to an empty path and number 0.
            Assert.Equal(("", 0), (cmd.IconPath, cmd.iconno));
            CommandData.Edit(false);
        }

        [Fact]
        public void CommandReturnsItsFailureInsteadOfThrowing() {
            // An empty command yields the E_Comd message.
            Assert.Equal(Resources.E_Comd, App.Command(null!, new CommandData()));
            var cmd = new CommandData("no-such-program.exe", "", null!) { IconPath = "app.ico" };
            Assert.False(string.IsNullOrEmpty(App.Command(null!, cmd)));
        }

        [Fact]
        public void SavedCommandsLoadBackWithEveryField() {
            var saved = new CommandData("https://example.invalid/", "-a", null!) {
                Voice = "open", Answer = "ok", IconPath = "app.ico", iconno = 3, Active = false
            };
            // This writes CommandList.json under App.WorkPath.
            Settings.Default.SaveDataList([saved]);
            var list = new List<CommandData>();
            Settings.Default.LoadDataList(list);
            var loaded = Assert.Single(list);
            Assert.Equal(saved.ToString(), loaded.ToString());
            // Icon fields and Active are checked on their own.
            Assert.Equal(("app.ico", 3, false), (loaded.IconPath, loaded.iconno, loaded.Active));
        }
    }
}
