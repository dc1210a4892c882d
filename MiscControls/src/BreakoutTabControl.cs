/*
 * Lets a tab page move out of the tab strip into its own window and back again. A right click on a
 * tab offers a menu item, and a double click acts on the selected tab; both go through
 * BreakOutTab. BreakOutTab records the page, its new window and its index in
 * brokenOutTabInfoTable, moves the page into a one-page TabControl on a new Form, and raises
 * TabStatusChanged. Closing that window runs form_FormClosed, which drops the record, reinserts
 * the page at its saved index (or at the end when that index no longer fits) and raises the event
 * again. GetPageState, Remove and Clear read the same table, so pages that are out in windows
 * still count as members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MiscControls
{
    public delegate void TabChangedEventHandler(object sender, TabChangedEventArgs e);

    /// <summary>
    /// Where a page stands relative to a BreakoutTabControl; GetPageState returns it, and
    /// TabStatusChanged reports the new value after each move.
    /// </summary>
    public enum PageState
    {
        NotAMember = 0,
        IsTab = 1,
        IsBrokenOut = 2
    }

    /// <summary>
    /// Payload for TabStatusChanged: the page that moved and the state it moved into, IsBrokenOut
    /// after BreakOutTab and IsTab after its window closes.
    /// </summary>
    public class TabChangedEventArgs : System.EventArgs
    {
        TabPage tabPageChanged;
        PageState newPageState;

        public System.Windows.Forms.TabPage TabPageChanged
        {
            get
            {
                return tabPageChanged;
            }
            set
            {
                tabPageChanged = value;
            }
        }

        public PageState NewPageState
        {
            get
            {
                return newPageState;
            }
            set
            {
                newPageState = value;
            }
        }
    }

    // A tabcontrol that can have tabs "broken out" to separate windows and then returned again at the exact position they came from
    // Double click to break out a tab
    public class BreakoutTabControl : ReorderableTabControl
    {
        /// <summary>
        /// The explicit accessors forward to the tabChanged field, so the class can test it for
        /// null and invoke it directly when a page moves.
        /// </summary>
        public event TabChangedEventHandler TabStatusChanged
        {
            add { tabChanged += value; }
            remove { tabChanged -= value; }
        }

        TabChangedEventHandler tabChanged;

        /// <summary>
        /// Holds one record per page currently shown in its own window. A record is added when the
        /// window is created and removed when the window closes or when Remove or Clear closes it.
        /// </summary>
        List<BrokenOutTabInfo> brokenOutTabInfoTable = new List<BrokenOutTabInfo>();

        public BreakoutTabControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the right button opens the menu. The page starts as the selected tab and is
        /// replaced by whichever tab rectangle contains the cursor; with no hit, the menu names the
        /// selected tab.
        /// </summary>
        void BreakoutTabControl_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Right) != 0)
            {
                TabPage tabPage = SelectedTab;
                
                // Find the tab under the mouse
                int index = 0;
                // GetTabRect takes a position, so index must advance in step with the enumeration
                // of TabPages.
                foreach (TabPage tabPageIt in TabPages)
                {
                    Rectangle newRectangle = GetTabRect(index);

                    // For finding the tab under the mouse
                    if (newRectangle.Contains(
                        this.PointToClient(MousePosition)
                        )
                        )
                    {
                        tabPage = tabPageIt;
                    }
                    index++;
                }
                
                // Build a context menu offering to open the tab in a separate window
                ContextMenu menu = new ContextMenu();
                MenuItem breakOut = menu.MenuItems.Add("Open " + tabPage.Text + " in separate window");
                // The page rides on the item's Tag, so breakOutMenuItem_Click knows which page to
                // move without hit-testing again.
                breakOut.Tag = tabPage;
                breakOut.Click += new EventHandler(breakOutMenuItem_Click);
                menu.Show(this, PointToClient(MousePosition));
            }
        }
        
        void breakOutMenuItem_Click(object sender, EventArgs e)
        {
            TabPage tabPage = (TabPage)((MenuItem)sender).Tag;
            
            BreakOutTab(tabPage);
        }

        // Breaks out a specific tab
        private void BreakOutTab(TabPage tabPage)
        {
            // The window takes its title from the page, and its icon and font from the page's
            // current form; FindForm is called while the page is still in this control.
            Form form = new Form();
            form.Text = tabPage.Text;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.Icon = tabPage.FindForm().Icon;
            form.Font = tabPage.FindForm().Font;

            // Save the info to restore when closed
            BrokenOutTabInfo brokenOutTabInfo = new BrokenOutTabInfo();
            brokenOutTabInfo.tabPage = tabPage;
            brokenOutTabInfo.form = form;
            // The index is read before TabPages.Remove so the close handler can put the page back
            // in the same slot; for example, the third page saves 2.
            brokenOutTabInfo.originalPosition = TabPages.IndexOf(tabPage);
            
            // Create a single tabpage tabcontrol in the form so it will behave just like the last did
            TabControl tempTabControl = new TabControl();
            tempTabControl.Font = this.Font;
            tempTabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            form.Controls.Add(tempTabControl);
            
            // Mono lays out the tab header, and takes in a page that already has its window, only
            // once the handle exists, and reading Handle creates it.
            IntPtr handle = tempTabControl.Handle;

            // Move the tabpage and add it into the form
            TabPages.Remove(tabPage);
            tempTabControl.TabPages.Add(tabPage);

            // The current tabheaderArea
            int tabHeaderArea = tempTabControl.DisplayRectangle.Y;
            
            // Transform the tabcontrol into the form like in the original tab
            tempTabControl.Location = new Point(0, -tabHeaderArea - 1);
            // DisplayRectangle.Y is the header height of the temporary control. The control is
            // shifted up by that height plus one so its header sits above the client area. For a
            // 300-pixel-high control with a 22-pixel header, the window's client area is 278
            // pixels high, and the temporary control is 301 pixels tall at y = -23.
            form.ClientSize = new Size(
                Size.Width,
                Size.Height - tabHeaderArea
                );

            // Cut all that's outside the form
            tempTabControl.Size = new Size(
                form.ClientSize.Width,
                form.ClientSize.Height + tabHeaderArea + 1
                );

            // The record is added before the event fires, so handlers calling GetPageState already
            // see IsBrokenOut.
            brokenOutTabInfoTable.Add(brokenOutTabInfo);

            // The close handler finds its record through form.Tag rather than searching the table.
            form.FormClosed += new FormClosedEventHandler(form_FormClosed);
            form.Tag = brokenOutTabInfo;

            // Fire event
            if (tabChanged != null)
            {
                TabChangedEventArgs eventArgs = new TabChangedEventArgs();
                eventArgs.TabPageChanged = tabPage;
                eventArgs.NewPageState = PageState.IsBrokenOut;
                tabChanged(this, eventArgs);
            }

            form.Show();
        }

        /// <summary>
        /// Runs when a broken-out window closes by any path except Remove and Clear, which unhook
        /// this handler first so the page is not put back.
        /// </summary>
        void form_FormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = (Form)sender;
            BrokenOutTabInfo brokenOutTabInfo = (BrokenOutTabInfo)form.Tag;
            
            // Restore things to our end
            brokenOutTabInfoTable.Remove(brokenOutTabInfo);
            // If pages were removed meanwhile, the saved index can be past the end; then the page
            // is appended. For example, a saved index of 4 with 3 pages left puts the page at
            // position 3.
            if (brokenOutTabInfo.originalPosition < 0 || brokenOutTabInfo.originalPosition >= TabPages.Count)
            {
                TabPages.Add(brokenOutTabInfo.tabPage);
            }
            else
            {
                TabPages.Insert(brokenOutTabInfo.originalPosition, brokenOutTabInfo.tabPage);
            }

            // Fire event
            if (tabChanged != null)
            {
                TabChangedEventArgs eventArgs = new TabChangedEventArgs();
                eventArgs.TabPageChanged = brokenOutTabInfo.tabPage;
                eventArgs.NewPageState = PageState.IsTab;
                tabChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Checks the live tab collection first, then the broken-out records; a page found in
        /// neither is NotAMember.
        /// </summary>
        public PageState GetPageState(TabPage tabPage)
        {
            if (TabPages.Contains(tabPage))
            {
                return PageState.IsTab;
            }

            foreach (BrokenOutTabInfo bti in brokenOutTabInfoTable)
            {
                if (bti.tabPage == tabPage)
                {
                    return PageState.IsBrokenOut;
                }
            }

            return PageState.NotAMember;
        }

        // Either removes the tabpage or form
        public new void Remove(TabPage tabPage)
        {
            // A tab page is taken off the strip. A broken-out page has its record dropped,
            // form_FormClosed unhooked and its window closed, so it returns to neither place. A
            // non-member throws. No TabStatusChanged is raised.
            PageState pageState = GetPageState(tabPage);
            switch (pageState)
            {
                case PageState.NotAMember:
                    throw new Exception("Tried to remove a page that was not a member");
                case PageState.IsTab:
                    TabPages.Remove(tabPage);
                    return;
                
                case PageState.IsBrokenOut:
                    break;
            }

            // The loop breaks right after removing, so the list is not enumerated again after it
            // changes.
            foreach (BrokenOutTabInfo bti in brokenOutTabInfoTable)
            {
                if (bti.tabPage == tabPage)
                {
                    brokenOutTabInfoTable.Remove(bti);
                    bti.form.FormClosed -= this.form_FormClosed;
                    bti.form.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// The page goes straight into TabPages, so it starts as IsTab, and no TabStatusChanged is
        /// raised.
        /// </summary>
        public new void Add(TabPage tabPage)
        {
            TabPages.Add(tabPage);
        }

        public new void Clear()
        {
            // Records are taken from the front until none remain. Each window is unhooked before
            // it closes, so no page is reinserted. TabPages.Clear then removes the pages still in
            // the strip, and no events fire.
            while (brokenOutTabInfoTable.Count > 0)
            {
                BrokenOutTabInfo bti = brokenOutTabInfoTable[0];
                bti.form.FormClosed -= this.form_FormClosed;
                bti.form.Close();
                brokenOutTabInfoTable.RemoveAt(0);
            }

            TabPages.Clear();
        }

        void BreakoutTabControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Acts on SelectedTab rather than hit-testing the cursor as the right-click menu does.
            BreakOutTab(SelectedTab);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BreakoutTabControl
            // 
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BreakoutTabControl_MouseClick);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.BreakoutTabControl_MouseDoubleClick);
            this.ResumeLayout(false);
        }

        #endregion
    }
        
    /// <summary>
    /// Links a broken-out page to its window and to the index it held in TabPages when it left.
    /// </summary>
    class BrokenOutTabInfo
    {
        internal TabPage tabPage;
        internal Form form;
        internal int originalPosition;
    }
}
