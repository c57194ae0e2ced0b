// L4: FileBox's common dialogs under Mono, answered as a user types a name and presses the button.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sysatro.Dialogs;
using Xunit;

namespace MwPharm.Tests
{
    /// <summary>
    /// Calls FileBox's open, multi-open, save and folder methods, answering each common dialog
    /// through a handler registered just before the call that fills its name box and clicks a
    /// button by caption. A fresh temporary folder holding a.txt is the start folder for the file
    /// calls. The results are checked after Ui.Run: each accepted call returns true and writes the
    /// chosen path back through its ref argument, while Cancel returns false and leaves its
    /// argument empty.
    /// </summary>
    public class FileBoxTests
    {
        /// <summary>
        /// Yields every descendant control depth first, so controls nested inside containers are
        /// found too.
        /// </summary>
        static IEnumerable<Control> All(Control c) { foreach (Control x in c.Controls) { yield return x; foreach (var y in All(x)) yield return y; } }

        static void Answer(string name, string button)
        {
            Ui.When<Form>(f =>
            {
                if (name != null)
                    All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = name;
                All(f).OfType<Button>().First(b => b.Text == button).PerformClick();
            });
        }

        [Fact]
        public void L4_FileBox_opens_saves_and_picks_a_folder()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var a = Path.Combine(dir, "a.txt");
            File.WriteAllText(a, "a");
            bool ok1 = false, ok2 = false, ok3 = false, ok4 = false, cancel = true;
            string file = "", saved = "x.txt", folder = "/", none = "";
            string[] many = null;
            Ui.Run(() =>
            {
                Answer(a, "Open");
                ok1 = FileBox.OpenFile(ref file, dir, "txt", "Text|*.txt");
                Answer(a, "Open");
                ok2 = FileBox.OpenFile(ref many, dir, "txt", "Text|*.txt");
                Answer(Path.Combine(dir, "b.txt"), "Save");
                ok3 = FileBox.SaveFile(ref saved, dir, "txt", "Text|*.txt");
                // A null name leaves the folder dialog's box untouched; only the OK button is
                // pressed.
                Answer(null, "OK");
                // folder is set inside Ui.Run just before the call, replacing the "/" it was
                // declared with.
                folder = dir;
                ok4 = FileBox.OpenFolder(ref folder);
                Answer(null, "Cancel");
                cancel = FileBox.OpenFile(ref none, dir, "txt", "Text|*.txt");
            });
            Assert.True(ok1 && ok2 && ok3 && ok4);
            Assert.Equal(a, file);
            Assert.Equal(new[] { a }, many);
            Assert.Equal(Path.Combine(dir, "b.txt"), saved);
            Assert.Equal(dir, folder);
            Assert.False(cancel);
            Assert.Equal("", none);
        }
    }
}
