using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MiscControls
{
    /// <summary>
    /// A TabControl whose selected tab can be moved by dragging it over the other tabs with the
    /// left button held.
    /// </summary>
    public class ReorderableTabControl : System.Windows.Forms.TabControl
    {
        bool dragging = false;
        TabPage lastDraggedTabPage;
        
        public ReorderableTabControl()
        {
            InitializeComponent();
        }

        void ReorderableTabControl_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != 0)
            {
                dragging = true;
                // Cleared so that the first tab the mouse reaches can trigger a swap.
                lastDraggedTabPage = null;
            }
        }

        void ReorderableTabControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!dragging)
                return;

            TabPage targetPage = null;
            int targetIndex = -1;
            int selectedIndex = TabPages.IndexOf(this.SelectedTab);
            Rectangle selectedRectangle = GetTabRect(selectedIndex);

            int current = 0;
            foreach (TabPage tabPage in TabPages)
            {
                Rectangle newRectangle = GetTabRect(current);

                // Make this rectangle halfway bigger, 
                // so the drag still works when you are on the left edge of a bigger tab
                if (selectedRectangle.Width < newRectangle.Width)
                {
                    // Add or subtract the diffrence in width from the X
                    int makeNewWidthHalfway = (selectedRectangle.Width + newRectangle.Width) / 2;
                    // Shrinking the wider tab's hit box to the average width keeps the mouse
                    // outside it right after a swap, so the two tabs do not swap back and forth.
                    // Example: selected tab 60 wide, neighbour 100 wide: the box becomes 80,
                    // shifted 20 right when the neighbour lies to the right.
                    if (newRectangle.X > selectedRectangle.X)
                        newRectangle.X += newRectangle.Width - makeNewWidthHalfway;
                    newRectangle.Width = makeNewWidthHalfway;
                }

                // Check if the mouse is inside this
                if (newRectangle.Contains(
                    this.PointToClient(MousePosition)
                    )
                    )
                {
                    targetPage = tabPage;
                    targetIndex = current;
                    break;
                }
                current++;               
            }

            // If no page was found, or the selected page is the target
            if (targetPage == lastDraggedTabPage)
                return;

            if (targetPage == null)
                return;


            // Would we move the current page?
            if (this.SelectedTab == targetPage)
                return;

            this.SuspendLayout();
            // Swaps the two pages in place. Selecting targetIndex afterwards keeps the dragged
            // page selected under the mouse. Each page is removed and inserted, since Mono drops
            // a page when one already in the collection is assigned to another index.
            TabPage selectedPage = this.SelectedTab;
            this.TabPages.Remove(selectedPage);
            this.TabPages.Insert(targetIndex, selectedPage);
            this.TabPages.Remove(targetPage);
            this.TabPages.Insert(selectedIndex, targetPage);
            this.SelectedIndex = targetIndex;

            this.ResumeLayout();
        }

        /// <summary>
        /// Any button release ends the drag.
        /// </summary>
        void ReorderableTabControl_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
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
            // ReorderableTabControl
            // 
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ReorderableTabControl_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ReorderableTabControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ReorderableTabControl_MouseUp);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
