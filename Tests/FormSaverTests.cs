/*
 * Checks that a FormSaver keeps a form's layout, and with SaveContent its control values as well,
 * in the file name + ".formSaver", and puts them back when a form of the same name is built again.
 * Each test deletes that file through Fresh, runs a first form through Edit and Close in
 * EditedAndClosed, then builds a second form of the same name and compares what came back. The
 * last test also checks that Persistent.Load refuses a file saved under another CurrentVersion.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PersistentObjects;
using Xunit;

public class FormSaverTests
{
    /// <summary>A form as a program would build it, with a FormSaver on it.</summary>
    class SavedForm : Form
    {
        public TextBox Box = new TextBox { Text = "designed" };
        public CheckBox Check = new CheckBox();
        public ComboBox Combo = new ComboBox { Items = { "a", "b", "c" } };
        public SplitContainer Split = new SplitContainer { Dock = DockStyle.Fill };
        public ListView List = new ListView { View = View.Details, Dock = DockStyle.Fill };
        public FormSaver.FormSaver Saver;

        /// <summary>
        /// The Name is what ties a later form to the file saved by an earlier one; boxText is the
        /// designed text of the box. The saver is attached only after every control has been added,
        /// and the tests read restored values as soon as the constructor returns.
        /// </summary>
        public SavedForm(string name, bool saveContent, string boxText = "designed")
        {
            Name = name;
            Box.Text = boxText;
            List.Columns.Add("One", 60);
            List.Columns.Add("Two", 60);
            Split.Panel1.Controls.AddRange(new Control[] { Box, Check });
            Check.Top = Combo.Top = 30;
            Split.Panel2.Controls.AddRange(new Control[] { Combo, List });
            Controls.Add(Split);
            // SaveContent decides whether control values are kept along with the layout, which is
            // the difference between the first two tests.
            Saver = new FormSaver.FormSaver(new Container()) { SaveContent = saveContent };
            Saver.Form = this;
            Show();
            UI.Pump();
        }

        /// <summary>
        /// Changes layout values (bounds, splitter, column width and order) and content values
        /// (text, check, selection) that the tests look for after reloading.
        /// </summary>
        public void Edit()
        {
            Bounds = new Rectangle(40, 50, 620, 480);
            UI.Pump();
            Split.SplitterDistance = 150;
            List.Columns[0].Width = 90;
            List.Columns[1].DisplayIndex = 0;
            Box.Text = "typed";
            Check.Checked = true;
            Combo.SelectedIndex = 2;
        }

        /// <summary>
        /// For an untouched form this gives "designed False -1", where -1 is the combo box with
        /// nothing selected.
        /// </summary>
        public string Content()
        {
            return Box.Text + " " + Check.Checked + " " + Combo.SelectedIndex;
        }
    }

    /// <summary>
    /// Removes any earlier settings, so the next form of this name starts from its designer values;
    /// File.Delete does not throw when the file is absent.
    /// </summary>
    static string Fresh(string name)
    {
        File.Delete(name + ".formSaver");
        return name;
    }

    /// <summary>A first run of a form without a settings file: its values are edited, then it closes.</summary>
    static string EditedAndClosed(string name, bool saveContent)
    {
        using (SavedForm form = new SavedForm(Fresh(name), saveContent))
        {
            // The new form must not already be at the bounds Edit sets, or the later bounds check
            // could pass without anything being restored.
            Assert.NotEqual(new Point(40, 50), form.Location);
            form.Edit();
            form.Close();
        }
        return name;
    }

    [Fact]
    public void LayoutIsSavedOnCloseAndPutBackAtLoad()
    {
        string name = EditedAndClosed("LayoutForm", false);
        using (SavedForm form = new SavedForm(name, false))
        {
            // Without SaveContent, only the bounds and the splitter come back; the column width
            // and order stay at their designed 60 and 1, and the content is the designed content.
            Assert.Equal(new Rectangle(40, 50, 620, 480), form.Bounds);
            Assert.Equal(150, form.Split.SplitterDistance);
            Assert.Equal(60, form.List.Columns[0].Width);
            Assert.Equal(1, form.List.Columns[1].DisplayIndex);
            Assert.Equal("designed False -1", form.Content());
        }
    }

    [Fact]
    public void ContentIsSavedWithSaveContentAndResetGoesBackToLoad()
    {
        string name = EditedAndClosed("ContentForm", true);
        using (SavedForm form = new SavedForm(name, true))
        {
            Assert.Equal("typed True 2", form.Content());
            // With SaveContent, the column width and order come back together with the content.
            Assert.Equal(90, form.List.Columns[0].Width);
            Assert.Equal(0, form.List.Columns[1].DisplayIndex);
            // Reset goes back to the values the form had before the file was applied, which are
            // the designer values here; ApplyUserSettings then applies the file again.
            form.Saver.Reset();
            Assert.Equal("designed False -1", form.Content());
            form.Saver.ApplyUserSettings();
            Assert.Equal("typed True 2", form.Content());
            form.Box.Text = "saved without closing";
            // Writes the settings without closing the form; the next form reads the changed text.
            form.Saver.SaveSettings();
        }
        using (SavedForm form = new SavedForm(name, true))
            Assert.Equal("saved without closing True 2", form.Content());
    }

    [Fact]
    public void SavedValueIsLeftOutWhereTheDesignerValueChanged()
    {
        string name = EditedAndClosed("DesignForm", true);
        // The box's designed text now differs from the one it had when its value was saved, and
        // the test expects the new designed text to win while the check box and combo box values
        // still come back.
        using (SavedForm form = new SavedForm(name, true, "redesigned"))
            Assert.Equal("redesigned True 2", form.Content());
    }

    [Serializable]
    class Versioned : Persistent
    {
        public static int Version = 1;

        public override int CurrentVersion()
        {
            return Version;
        }
    }

    [Fact]
    public void UnreadableSettingsAreReportedAndTheFormKeepsItsValues()
    {
        string name = Fresh("BrokenForm");
        // Text that does not deserialize. The test expects a box reporting the failure, and the
        // form keeps its designer values.
        File.WriteAllText(name + ".formSaver", "not a saved form");
        bool reported = false;
        UI.WhenShown("Could not load settings", box => { reported = true; box.Close(); });
        using (SavedForm form = new SavedForm(name, true))
        {
            form.Saver.ApplyUserSettings();
            Assert.Equal("designed False -1", form.Content());
        }
        Assert.True(reported);

        // Save stamps Version 1 into the file. Once Version is 2, Load finds 1 saved against 2 and
        // throws. After Fresh deletes the file, File.OpenRead throws FileNotFoundException.
        new Versioned().Save(name + ".formSaver");
        Assert.IsType<Versioned>(Persistent.Load(name + ".formSaver"));
        Versioned.Version = 2;
        Assert.Throws<Exception>(() => Persistent.Load(name + ".formSaver"));
        Assert.Throws<FileNotFoundException>(() => Persistent.Load(Fresh(name) + ".formSaver"));
    }
}
