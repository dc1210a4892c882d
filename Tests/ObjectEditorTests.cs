/*
 * Builds an ObjectEditor over Sample objects, which hold a property or field of each kind the
 * editor handles. The tests check the control chosen for each type, edits reaching the targets,
 * several targets at once, read-only rows, outside changes, setter errors, invalid input, tooltips
 * taken from the XML documentation, and the dialogs for child objects and lists. Each row holds
 * its label first and its input control second; Row finds the control by label. Text and number
 * inputs are committed when focus leaves them, which is why Edit moves focus away, while check
 * boxes and combo boxes apply at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using MiscControls;
using ObjectEditors;
using Xunit;

public class ObjectEditorTests
{
    public enum Kind { FirstKind, SecondKind }

    public class Inner
    {
        public int Number { get; set; } = 1;
        public string Text { get; set; } = "inner";

        /// <summary>
        /// A public method without parameters, so it becomes the only item of the Actions menu in
        /// Child's dialog.
        /// </summary>
        public void Bump()
        {
            Number += 10;
        }
    }

    /// <summary>
    /// Hidden and the indexer get no row, Fixed has no setter, and Even's setter throws on odd
    /// numbers, which the setter error test relies on.
    /// </summary>
    public class Sample
    {
        /// <summary>What the sample
        ///   is called.</summary>
        public string Name { get; set; } = "Ann";
        public string Password { get; set; } = "secret";
        public int Whole { get; set; } = 3;
        public uint Positive { get; set; } = 4;
        public long Large { get; set; } = 5;
        public float Single { get; set; } = 1.5f;
        public bool Flag { get; set; }
        public Kind Sort { get; set; } = Kind.SecondKind;
        public DateTime When { get; set; } = new DateTime(2020, 1, 2, 3, 4, 5);
        public TimeSpan Length { get; set; } = TimeSpan.FromMinutes(90);
        public Color BackColor { get; set; } = Color.FromArgb(250, 0, 0);
        public Font Face { get; set; } = SystemFonts.DefaultFont;
        public Inner Child { get; set; } = new Inner();
        public List<Inner> Children { get; set; } = new List<Inner> { new Inner(), new Inner { Number = 2 } };
        public IPAddress Address { get; set; }
        int even = 2;
        public int Even { get { return even; } set { if (value % 2 != 0) throw new ArgumentException("Only even numbers"); even = value; } }
        public string Fixed { get { return "fixed"; } }
        [ObjectEditorVisibility(ObjectEditorVisibility.ReadOnly)]
        public string Locked { get; set; } = "locked";
        [ObjectEditorVisibility(ObjectEditorVisibility.NotShown)]
        public string Hidden { get; set; } = "hidden";
        /// <summary>
        /// A public field, which gets a row and is edited like a property.
        /// </summary>
        public double Fraction = 2.5;
        public IPAddress Gateway;
        public int this[int index] { get { return index; } }
    }

    /// <summary>An editor over the targets on a shown form, with a text box above it to move focus to.</summary>
    static ObjectEditor Show(params object[] targets)
    {
        ObjectEditor editor = new ObjectEditor { Dock = DockStyle.Fill, Targets = targets };
        UI.Show(editor, new TextBox { Dock = DockStyle.Top }).Size = new Size(500, 800);
        UI.Pump();
        return editor;
    }

    static Control Row(ObjectEditor editor, string label)
    {
        // Single throws InvalidOperationException when no row has the label, which is how the
        // read-only test shows that a row is gone.
        return editor.Controls.Cast<Control>().Single(row => row.Controls[0].Text == label).Controls[1];
    }

    /// <summary>Focuses the control, changes it, then leaves it.</summary>
    static void Edit(Control control, Action change, Control elsewhere = null)
    {
        control.Focus();
        change();
        (elsewhere ?? control.FindForm().Controls[1]).Focus();
    }

    /// <summary>Puts text in a box as typing does, which marks it modified.</summary>
    static void TypeInto(Control box, string text)
    {
        // Setting Text leaves Modified false, so the box is marked modified here as typing would
        // mark it.
        box.Text = text;
        ((TextBox)box).Modified = true;
    }

    [Fact]
    public void EachMemberGetsTheEditorForItsTypeAndEditsReachTheTarget()
    {
        Sample sample = new Sample();
        ObjectEditor editor = Show(sample);
        int changes = 0;
        editor.TargetContentsChanged += delegate { changes++; };
        using (editor.FindForm())
        {
            // Labels are display texts, so BackColor is labelled "Back Color". Numbers of every
            // width and the double field get a NumericUpDown, a TimeSpan gets a DateTimePicker
            // like a DateTime does, and colours, fonts, objects and lists get a Button.
            Dictionary<string, Type> expected = new Dictionary<string, Type>
            {
                { "Name", typeof(ExpandableTextBox) }, { "Password", typeof(TextBox) }, { "Whole", typeof(NumericUpDown) },
                { "Positive", typeof(NumericUpDown) }, { "Large", typeof(NumericUpDown) }, { "Single", typeof(NumericUpDown) },
                { "Fraction", typeof(NumericUpDown) }, { "Even", typeof(NumericUpDown) }, { "Flag", typeof(CheckBox) },
                { "Sort", typeof(ComboBox) }, { "When", typeof(DateTimePicker) }, { "Length", typeof(DateTimePicker) },
                { "Back Color", typeof(Button) }, { "Face", typeof(Button) }, { "Child", typeof(Button) }, { "Children", typeof(Button) },
                { "Address", typeof(TextBox) }, { "Gateway", typeof(TextBox) }, { "Fixed", typeof(ExpandableTextBox) }, { "Locked", typeof(ExpandableTextBox) },
            };
            Assert.Equal(expected.Keys.OrderBy(k => k), editor.Controls.Cast<Control>().Select(row => row.Controls[0].Text).OrderBy(k => k));
            foreach (KeyValuePair<string, Type> row in expected)
                Assert.IsType(row.Value, Row(editor, row.Key));
            Assert.Equal('*', ((TextBox)Row(editor, "Password")).PasswordChar);
            // The colour 250,0,0 is shown by the name of the nearest named colour.
            Assert.Equal("Red", Row(editor, "Back Color").Text);
            Assert.Equal("Edit", Row(editor, "Child").Text);
            ComboBox sort = (ComboBox)Row(editor, "Sort");
            Assert.Equal(new object[] { "First Kind", "Second Kind" }, sort.Items.Cast<object>());
            Assert.Equal(1, sort.SelectedIndex);
            // Ninety minutes is shown as the time of day 1:30.
            Assert.Equal(new DateTime(2000, 1, 1, 1, 30, 0), ((DateTimePicker)Row(editor, "Length")).Value);

            Edit(Row(editor, "Name"), () => TypeInto(Row(editor, "Name"), "Bob"));
            Edit(Row(editor, "Whole"), () => ((NumericUpDown)Row(editor, "Whole")).Value = 8);
            Edit(Row(editor, "Fraction"), () => ((NumericUpDown)Row(editor, "Fraction")).Value = 0.25m);
            ((CheckBox)Row(editor, "Flag")).Checked = true;
            sort.SelectedIndex = 0;
            Assert.Equal("Bob 8 0.25 True FirstKind", sample.Name + " " + sample.Whole + " " + sample.Fraction + " " + sample.Flag + " " + sample.Sort);
            // The zeros typed after 8 give a number far beyond int.MaxValue, and the stored value
            // is clamped to int.MaxValue.
            Edit(Row(editor, "Whole"), () => UI.Mouse(Row(editor, "Whole"), new Point(5, 5), "click 1 key End type 000000000"));
            Assert.Equal(int.MaxValue, sample.Whole);
            // Six changes: name, whole, fraction, flag, sort and the clamped whole.
            Assert.Equal(6, changes);
        }
    }

    [Fact]
    public void ColorToNameNamesTheNearestColourOfTheSameAlpha()
    {
        // 240,248,254 matches no named colour exactly, and the nearest one of the same alpha gives
        // the name.
        Assert.Equal("Alice Blue", ObjectEditor.ColorToName(Color.FromArgb(240, 248, 254)));
        // With an alpha of 0, only colours of alpha 0 are compared.
        Assert.Equal("Transparent", ObjectEditor.ColorToName(Color.FromArgb(0, 10, 20, 30)));
    }

    [Fact]
    public void SeveralTargetsShowWhatTheyShareAndTakeEachEdit()
    {
        // The names differ, one being null, so the Name row shows empty, as does Address, which is
        // null in both.
        Sample first = new Sample { Name = null, Child = null }, second = new Sample { Name = "Bob" };
        ObjectEditor editor = Show(first, second);
        using (editor.FindForm())
        {
            Assert.Equal("", Row(editor, "Name").Text);
            Assert.Equal("", Row(editor, "Address").Text);
            // Leaving the unchanged empty box writes nothing, so each target keeps its own name.
            Edit(Row(editor, "Name"), () => { });
            Assert.Equal(new[] { null, "Bob" }, new[] { first.Name, second.Name });
            // Whole is the same in both targets, so the row shows it, and an edit goes to both.
            Assert.Equal(3, ((NumericUpDown)Row(editor, "Whole")).Value);
            Edit(Row(editor, "Whole"), () => ((NumericUpDown)Row(editor, "Whole")).Value = 6);
            Assert.Equal(new[] { 6, 6 }, new[] { first.Whole, second.Whole });

            UI.WhenShown("Child", dialog => ((Button)dialog.CancelButton).PerformClick());
            ((Button)Row(editor, "Child")).PerformClick();
            // The typed name reaches both targets at once, and Cancel puts back each target's own
            // earlier name.
            using (ObjectEditorForm form = new ObjectEditorForm(new List<object> { first, second }, "Both"))
            {
                form.Show();
                ObjectEditor both = form.Controls.OfType<ObjectEditor>().Single();
                Edit(Row(both, "Name"), () => TypeInto(Row(both, "Name"), "Cy"), (Control)form.CancelButton);
                Assert.Equal(new[] { "Cy", "Cy" }, new[] { first.Name, second.Name });
                ((Button)form.CancelButton).PerformClick();
            }
            Assert.Equal(new[] { null, "Bob" }, new[] { first.Name, second.Name });
            // An empty target list must be accepted.
            editor.Targets = new object[0];
        }
    }

    [Fact]
    public void ReadOnlyMembersCannotBeEditedAndCanBeLeftOut()
    {
        ObjectEditor editor = Show(new Sample());
        using (editor.FindForm())
        {
            // Locked by its attribute and Fixed by having no setter both show read-only. Setting
            // ReadOnly on the editor makes text boxes read-only, disables the other inputs and
            // labels the object buttons "View".
            Assert.True(((TextBoxBase)Row(editor, "Locked")).ReadOnly);
            Assert.True(((TextBoxBase)Row(editor, "Fixed")).ReadOnly);
            Assert.False(((TextBoxBase)Row(editor, "Name")).ReadOnly);
            editor.ReadOnly = true;
            Assert.True(((TextBoxBase)Row(editor, "Name")).ReadOnly);
            Assert.False(Row(editor, "Whole").Enabled);
            Assert.False(Row(editor, "Fraction").Enabled);
            Assert.False(Row(editor, "Flag").Enabled);
            Assert.Equal("View", Row(editor, "Child").Text);
            // With ShowReadOnlyMembers off, the read-only rows are not built at all.
            editor.ShowReadOnlyMembers = false;
            Assert.Throws<InvalidOperationException>(() => Row(editor, "Fixed"));
        }
    }

    [Fact]
    public void ChangesFromOutsideShowAtTheNextTick()
    {
        Sample sample = new Sample();
        ObjectEditor editor = Show(sample);
        using (editor.FindForm())
        {
            // Set on the target directly rather than through the editor, so the row can only show
            // it once the editor reads the targets again on its timer.
            sample.Whole = 42;
            UI.Pump(300);
            Assert.Equal(42, ((NumericUpDown)Row(editor, "Whole")).Value);
        }
    }

    [Fact]
    public void SetterErrorIsShownAndTheRealValueComesBack()
    {
        Sample sample = new Sample();
        ObjectEditor editor = Show(sample);
        using (editor.FindForm())
        {
            bool shown = false;
            UI.WhenShown("", box => { shown = true; box.Close(); });
            // 3 is odd, so Even's setter throws. A message is shown, and the row returns to the
            // target's real value of 2.
            Edit(Row(editor, "Even"), () => ((NumericUpDown)Row(editor, "Even")).Value = 3);
            UI.Pump();
            Assert.True(shown);
            Assert.Equal(2, sample.Even);
            Assert.Equal(2, ((NumericUpDown)Row(editor, "Even")).Value);
        }
    }

    [Fact]
    public void ValueThatCannotBeShownChangesOnlyByValidInput()
    {
        // DateTime.MinValue is earlier than any date a DateTimePicker can show.
        Sample sample = new Sample { When = DateTime.MinValue };
        ObjectEditor editor = Show(sample);
        using (editor.FindForm())
        {
            // Leaving the empty address box unchanged keeps null instead of trying to parse empty
            // text.
            Edit(Row(editor, "Address"), () => { });
            Assert.Null(sample.Address);
            bool shown = false;
            UI.WhenShown("", box => { shown = true; box.Close(); });
            // Text that does not parse as an address brings a message and leaves the target alone.
            // Valid text then sets both a property and a field to the loopback address.
            Edit(Row(editor, "Address"), () => Row(editor, "Address").Text = "no address");
            Assert.True(shown);
            Assert.Null(sample.Address);
            Edit(Row(editor, "Address"), () => Row(editor, "Address").Text = "127.0.0.1");
            Edit(Row(editor, "Gateway"), () => Row(editor, "Gateway").Text = "127.0.0.1");
            Assert.Equal(new[] { IPAddress.Loopback, IPAddress.Loopback }, new[] { sample.Address, sample.Gateway });

            // Leaving the picker untouched keeps MinValue, which the picker could not show; a real
            // edit does replace it.
            Edit(Row(editor, "When"), () => { });
            Assert.Equal(DateTime.MinValue, sample.When);
            Edit(Row(editor, "When"), () => ((DateTimePicker)Row(editor, "When")).Value = new DateTime(2021, 5, 6));
            Assert.Equal(new DateTime(2021, 5, 6), sample.When);
        }
    }

    [Fact]
    public void DocumentationSummaryIsTheRowsTooltip()
    {
        ObjectEditor editor = Show(new Sample());
        using (editor.FindForm())
        {
            // toolTip1 is private, so it is read through reflection.
            ToolTip toolTip = (ToolTip)typeof(ObjectEditor).GetField("toolTip1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
            // The summary's line break and indentation become single spaces. Whole has no summary,
            // so its tooltip is empty.
            Assert.Equal("What the sample is called.", toolTip.GetToolTip(Row(editor, "Name")));
            Assert.Equal("", toolTip.GetToolTip(Row(editor, "Whole")));
        }
    }

    [Fact]
    public void EditOpensDialogsOverObjectsAndCollections()
    {
        Sample sample = new Sample();
        ObjectEditor editor = Show(sample);
        using (editor.FindForm())
        {
            string edited = null;
            // The Actions item runs Bump and the text edit reaches the child at once. Cancel puts
            // the text back but leaves Number at 1 + 10 = 11, the value Bump set.
            UI.WhenShown("Child", dialog =>
            {
                ObjectEditor inner = dialog.Controls.OfType<ObjectEditor>().Single();
                ((ToolStripMenuItem)dialog.MainMenuStrip.Items[0]).DropDownItems[0].PerformClick();
                Edit(Row(inner, "Text"), () => TypeInto(Row(inner, "Text"), "changed"), (Control)dialog.CancelButton);
                edited = sample.Child.Text;
                ((Button)dialog.CancelButton).PerformClick();
            });
            ((Button)Row(editor, "Child")).PerformClick();
            Assert.Equal("changed", edited);
            Assert.Equal("inner", sample.Child.Text);
            Assert.Equal(11, sample.Child.Number);

            // Selects the second list item, sets its Number to 5 and keeps it with OK; the first
            // item is left at 1.
            UI.WhenShown("Children", dialog =>
            {
                dialog.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                ObjectEditor inner = dialog.Controls.OfType<ObjectEditor>().Single();
                Button ok = dialog.Controls.OfType<Button>().Single();
                Edit(Row(inner, "Number"), () => ((NumericUpDown)Row(inner, "Number")).Value = 5, ok);
                ok.PerformClick();
            });
            ((Button)Row(editor, "Children")).PerformClick();
            Assert.Equal(new[] { 1, 5 }, sample.Children.Select(c => c.Number));
        }
    }
}
