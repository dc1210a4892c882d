/*
 * Drives each MiscControls control on a shown form and checks its visible effect: queued and
 * visual background workers, tab pages broken out into windows and reordered by dragging, a text
 * box that grows while focused, scaling from the sizes at load, and fitting list view columns to
 * their text. Input goes through UI calls, and each assertion reads the controls after that input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MiscControls;
using Xunit;

public class MiscControlsTests
{
    [Fact]
    public void QueuedBackgroundWorkerRunsQueuedArgumentsInTurnAndCancelDropsThem()
    {
        // Cancellation is switched on so that the CancelAsync call further down is allowed.
        QueuedBackgroundWorker worker = new QueuedBackgroundWorker { WorkerSupportsCancellation = true };
        List<object> ran = new List<object>();
        int running = 0, overlaps = 0;
        // running counts the handlers in progress. A handler that starts while another one sleeps
        // counts as an overlap, and the test expects none.
        worker.DoWork += (s, e) =>
        {
            if (Interlocked.Increment(ref running) > 1)
                overlaps++;
            lock (ran) ran.Add(e.Argument);
            Thread.Sleep(50);
            Interlocked.Decrement(ref running);
        };
        // All three calls come while the first argument is still sleeping. A plain
        // BackgroundWorker would throw on the second call because it is busy; here the arguments
        // are expected to run one at a time, in the order they were given.
        worker.RunWorkerAsync(1);
        worker.RunWorkerAsync(2);
        worker.RunWorkerAsync(3);
        UI.Until(() => ran.Count == 3 && !worker.IsBusy);
        Assert.Equal(new object[] { 1, 2, 3 }, ran);
        Assert.Equal(0, overlaps);

        // The cancel comes right after 4 and 5 are queued: 4 has already started and finishes,
        // while 5 is dropped. The extra 300 ms gives 5 time to run if it were still waiting.
        worker.RunWorkerAsync(4);
        worker.RunWorkerAsync(5);
        worker.CancelAsync();
        UI.Until(() => !worker.IsBusy);
        UI.Pump(300);
        Assert.Equal(new object[] { 1, 2, 3, 4 }, ran);
    }

    [Fact]
    public void VisualBackgroundWorkerShowsProgressAndRaisesEventsAsItself()
    {
        VisualBackgroundWorker worker = new VisualBackgroundWorker();
        List<object> senders = new List<object>();
        // Progress is reported from inside DoWork, and every handler records its sender, which
        // must be the control itself each time.
        worker.DoWork += (s, e) => { senders.Add(s); worker.ReportProgress(40, "Halfway"); };
        worker.ProgressChanged += (s, e) => senders.Add(s);
        worker.RunWorkerCompleted += (s, e) => senders.Add(s);
        using (UI.Show(worker))
        {
            worker.RunWorkerAsync();
            UI.Until(() => senders.Count == 3);
            Assert.Equal(new object[] { worker, worker, worker }, senders);
            // The bar and the text keep the last reported percentage and message.
            Assert.Equal(40, worker.GetProgressBar().Value);
            Assert.Equal("Halfway", worker.Text);
        }
    }

    /// <summary>
    /// The text of each docked page, in tab order.
    /// </summary>
    static string[] Texts(TabControl tabs)
    {
        return tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
    }

    [Fact]
    public void BreakoutTabControlBreaksPagesOutAndPutsThemBack()
    {
        BreakoutTabControl tabs = new BreakoutTabControl { Dock = DockStyle.Fill };
        TabPage beta = new TabPage("Beta");
        Button button = new Button();
        beta.Controls.Add(button);
        tabs.TabPages.AddRange(new[] { new TabPage("Alpha"), beta, new TabPage("Gamma") });
        List<string> changes = new List<string>();
        // Records each change as page text and new state, e.g. "Beta IsBrokenOut".
        tabs.TabStatusChanged += (s, e) => changes.Add(e.TabPageChanged.Text + " " + e.NewPageState);
        using (Form form = UI.Show(tabs))
        {
            tabs.SelectedTab = beta;
            // Two clicks on Beta's tab move the page into a window of its own and take it off the
            // tabs.
            UI.Mouse(tabs, UI.Middle(tabs.GetTabRect(1)), "click --repeat 2 1");
            Form window = beta.FindForm();
            Assert.NotSame(form, window);
            Assert.Equal(PageState.IsBrokenOut, tabs.GetPageState(beta));
            Assert.Equal(new[] { "Alpha", "Gamma" }, Texts(tabs));
            // The window shows the page alone: its top at the window's, the header above it.
            Assert.InRange(beta.Parent.Top + beta.Top, -3, 0);
            // A point just inside the button lies within the window's client area, so the page's
            // controls are shown in the window.
            Assert.True(window.RectangleToScreen(window.ClientRectangle).Contains(button.PointToScreen(new Point(1, 1))));

            // Closing the window puts Beta back between the other two pages, recorded as an IsTab
            // change.
            window.Close();
            UI.Pump();
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Texts(tabs));
            Assert.Equal(new[] { "Beta IsBrokenOut", "Beta IsTab" }, changes);

            // The right-click menu blocks while shown: a timer clicks its item under the mouse.
            System.Windows.Forms.Timer pick = new System.Windows.Forms.Timer { Interval = 300 };
            // The timer disposes itself first, so it fires only once. The point 15 right and 8
            // down from the cursor is where the test expects the menu's first item to be.
            pick.Tick += delegate { pick.Dispose(); UI.Mouse(tabs, tabs.PointToClient(Control.MousePosition + new Size(15, 8)), "click 1"); };
            pick.Start();
            // A right click on Gamma's tab opens the menu, and the timer's pick breaks Gamma out.
            UI.Mouse(tabs, UI.Middle(tabs.GetTabRect(2)), "click 3");
            Assert.Equal(new[] { "Alpha", "Beta" }, Texts(tabs));
            Assert.Equal("Gamma IsBrokenOut", changes.Last());
            // Clear closes Gamma's window, so no window is left open after the test.
            tabs.Clear();
        }
    }

    [Fact]
    public void BreakoutTabControlRemoveAndClearCloseWindowsWithoutReturningPages()
    {
        BreakoutTabControl tabs = new BreakoutTabControl { Dock = DockStyle.Fill };
        TabPage alpha = new TabPage("Alpha"), beta = new TabPage("Beta"), gamma = new TabPage("Gamma");
        tabs.TabPages.AddRange(new[] { alpha, beta, gamma });
        using (UI.Show(tabs))
        {
            UI.Mouse(tabs, UI.Middle(tabs.GetTabRect(0)), "click --repeat 2 1");
            Form window = alpha.FindForm();
            // Remove on a broken-out page hides its window and forgets the page without putting it
            // back on the tabs, so a second Remove on the same page throws.
            tabs.Remove(alpha);
            UI.Pump();
            Assert.False(window.Visible);
            Assert.Equal(PageState.NotAMember, tabs.GetPageState(alpha));
            Assert.Throws<Exception>(() => tabs.Remove(alpha));
            // Remove on a docked page simply takes it off the tabs.
            tabs.Remove(beta);
            Assert.Equal(new[] { "Gamma" }, Texts(tabs));

            UI.Mouse(tabs, UI.Middle(tabs.GetTabRect(0)), "click --repeat 2 1");
            window = gamma.FindForm();
            // Clear hides the window of the broken-out page as well as emptying TabPages.
            tabs.Clear();
            UI.Pump();
            Assert.False(window.Visible);
            Assert.Empty(tabs.TabPages);
        }
    }

    [Fact]
    public void ReorderableTabControlSwapsTheDraggedTabWithTheTabsItPasses()
    {
        ReorderableTabControl tabs = new ReorderableTabControl { Dock = DockStyle.Fill };
        TabPage alpha = new TabPage("Alpha");
        tabs.TabPages.AddRange(new[] { alpha, new TabPage("Beta"), new TabPage("Gamma") });
        using (UI.Show(tabs))
        {
            // While the button is held, moving over Beta's tab swaps Alpha and Beta at once.
            // Releasing over the third tab swaps Alpha with Gamma, so Alpha ends up last and stays
            // selected.
            UI.Mouse(tabs, UI.Middle(tabs.GetTabRect(0)), "mousedown 1");
            UI.Mouse(tabs, UI.Middle(tabs.GetTabRect(1)));
            Assert.Equal(new[] { "Beta", "Alpha", "Gamma" }, Texts(tabs));
            UI.Mouse(tabs, UI.Middle(tabs.GetTabRect(2)), "mouseup 1");
            Assert.Equal(new[] { "Beta", "Gamma", "Alpha" }, Texts(tabs));
            Assert.Same(alpha, tabs.SelectedTab);
            // Once the button is up, moving over another tab moves nothing.
            UI.Mouse(tabs, UI.Middle(tabs.GetTabRect(0)));
            Assert.Equal(new[] { "Beta", "Gamma", "Alpha" }, Texts(tabs));
        }
    }

    [Fact]
    public void ExpandableTextBoxExpandsWhileFocusedByCodeMouseOrTab()
    {
        TextBox before = new TextBox(), after = new TextBox();
        // The text has two lines and ExpandedHeight is 80, so the expanded height differs from the
        // normal height.
        ExpandableTextBox box = new ExpandableTextBox { Text = "one" + Environment.NewLine + "two", ExpandedHeight = 80 };
        int height = box.Height;
        FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill };
        flow.Controls.AddRange(new Control[] { before, box, after });
        using (Form form = UI.Show(flow))
        {
            Rectangle slot = box.Bounds;
            // While expanded, the box sits on the form at the same place it had in the flow, and
            // another control with the same bounds holds its slot, so the neighbouring controls do
            // not move.
            Action expanded = () =>
            {
                Assert.Same(form, box.Parent);
                Assert.Equal(80, box.Height);
                Assert.True(box.Focused);
                Assert.Equal(slot, flow.Controls[1].Bounds);
                Assert.Equal(flow.Location + (Size)slot.Location, box.Location);
            };
            // Collapsed, the box is back at index 1 with its old height, and the control that held
            // its slot is gone, leaving three controls.
            Action collapsed = () =>
            {
                Assert.Same(box, flow.Controls[1]);
                Assert.Equal(height, box.Height);
                Assert.Equal(3, flow.Controls.Count);
            };

            box.Focus();
            UI.Pump();
            expanded();
            after.Focus();
            UI.Pump();
            collapsed();

            // Focus given by a mouse click expands the box just as focus given by code does, and
            // clicking elsewhere collapses it.
            UI.Mouse(box, new Point(5, 5), "click 1");
            expanded();
            UI.Mouse(before, new Point(5, 5), "click 1");
            collapsed();

            // The Tab key into the box expands it. The second Tab lands on the control after it,
            // so the tab order still follows the box's slot in the flow.
            UI.Tab(form);
            expanded();
            UI.Tab(form);
            collapsed();
            Assert.True(after.Focused);
        }
    }

    [Fact]
    public void FormScalerScalesBoundsAndFontsFromTheSizesAtLoad()
    {
        Button button = new Button { Bounds = new Rectangle(10, 40, 80, 30) };
        button.Font = new Font(button.Font, FontStyle.Bold);
        Panel panel = new Panel { Bounds = new Rectangle(100, 40, 80, 60) };
        Button nested = new Button { Bounds = new Rectangle(10, 10, 20, 20) };
        panel.Controls.Add(nested);
        MenuStrip menu = new MenuStrip();
        Form form = new Form { ClientSize = new Size(200, 120) };
        form.Controls.AddRange(new Control[] { button, panel, menu });
        form.MainMenuStrip = menu;
        // Scaling is measured from the sizes the form and its controls have when the form is first
        // shown, not from the previous size.
        new FormScaler().ParentControl = form;
        using (form)
        {
            form.Show();
            UI.Pump();
            // The menu keeps its height and stays at the top, so only the area below it is scaled.
            int top = menu.Height;
            float font = button.Font.Size;
            // Width goes from 200 to 400, and the height below the menu doubles too, so both
            // factors are 2.
            form.ClientSize = new Size(400, top + 2 * (120 - top));
            UI.Pump();
            // E.g. the button's x of 10 becomes 20, its width of 80 becomes 160 and its height of
            // 30 becomes 60; its distance below the menu, 40 - top, doubles as well. The nested
            // button scales within its panel.
            Assert.Equal(new Rectangle(20, top + 2 * (40 - top), 160, 60), button.Bounds);
            Assert.Equal(new Rectangle(20, 20, 40, 40), nested.Bounds);
            // The font size doubles and the bold style is kept.
            Assert.Equal(2 * font, button.Font.Size, 2);
            Assert.Equal(FontStyle.Bold, button.Font.Style);
            Assert.Equal(top, menu.Height);
            Assert.Equal(0, menu.Top);
        }

        // A zero size, as when minimised, is skipped.
        panel = new Panel { Size = new Size(100, 100) };
        panel.Controls.Add(button = new Button { Bounds = new Rectangle(10, 10, 50, 20) });
        form = new Form();
        form.Controls.Add(panel);
        new FormScaler().ParentControl = panel;
        using (form)
        {
            form.Show();
            UI.Pump();
            panel.Size = Size.Empty;
            UI.Pump();
            // Without the skip, a zero size would scale the button down to nothing; its bounds
            // stay as they were.
            Assert.Equal(new Rectangle(10, 10, 50, 20), button.Bounds);
        }
    }

    [Fact]
    public void ListViewColumnsAdjustToFitFollowsTheSizeMode()
    {
        ListView list = new ListView { View = View.Details };
        list.Columns.Add("A", 20);
        list.Columns.Add("B", 400);
        list.Items.Add(new ListViewItem(new[] { "a short one", "and its neighbour" }));
        list.Items.Add(new ListViewItem(new[] { "the widest first cell", "x" }));
        using (UI.Show(list))
        {
            // The width expected of a fitted column: the measured text width plus 10.
            Func<string, int> fit = text => list.CreateGraphics().MeasureString(text, list.Font).ToSize().Width + 10;
            Func<int[]> widths = () => list.Columns.Cast<ColumnHeader>().Select(c => c.Width).ToArray();
            // ShrinkOnly leaves column A at 20 even though its text is wider, and narrows B from
            // 400 to its widest cell.
            ListViewColumns.AdjustToFit(list, ListViewColumns.SizeMode.ShrinkOnly);
            Assert.Equal(new[] { 20, fit("and its neighbour") }, widths());
            list.Columns[1].Width = 400;
            // ExpandOnly widens A to its widest cell and leaves B at 400.
            ListViewColumns.AdjustToFit(list, ListViewColumns.SizeMode.ExpandOnly);
            Assert.Equal(new[] { fit("the widest first cell"), 400 }, widths());
            // In List view the widths are left as they are.
            list.View = View.List;
            ListViewColumns.AdjustToFit(list, ListViewColumns.SizeMode.ExpandAndShrink);
            Assert.Equal(new[] { fit("the widest first cell"), 400 }, widths());
            list.View = View.Details;
            // Back in Details view, ExpandAndShrink fits both columns to their widest cells.
            ListViewColumns.AdjustToFit(list, ListViewColumns.SizeMode.ExpandAndShrink);
            Assert.Equal(new[] { fit("the widest first cell"), fit("and its neighbour") }, widths());
        }
    }
}
