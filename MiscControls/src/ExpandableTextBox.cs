using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MiscControls
{
    // This textbox will show a multiline content when you unselect it, and expand to show the full content when active.
    public class ExpandableTextBox : TextBox
    {
        /// <summary>
        /// The height at construction is the collapsed height. Any other height means the box is
        /// expanded.
        /// </summary>
        private int originalHeight;


        public ExpandableTextBox()
        {
            InitializeComponent();

            this.originalHeight = this.Height;
        }

        void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ExpandableTextBox
            // 
            this.Multiline = true;
            this.Enter += new System.EventHandler(this.ExpandableTextBox_Enter);
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(this.ExpandableTextBox_PreviewKeyDown);
            this.Leave += new System.EventHandler(this.ExpandableTextBox_Leave);
            this.TextChanged += new System.EventHandler(this.ExpandableTextBox_TextChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ExpandableTextBox_KeyDown);
            this.ResumeLayout(false);
        }

        void ExpandableTextBox_TextChanged(object sender, EventArgs e)
        {
            SetSize(false);
        }

        void ExpandableTextBox_Leave(object sender, EventArgs e)
        {
            // internalCall is nonzero while this box removes or refocuses itself. The Leave and
            // Enter events that raises are ignored, so re-parenting neither collapses nor
            // re-expands it.
            if (internalCall == 0)
            {
                Minimise();
            }
        }

        void ExpandableTextBox_Enter(object sender, EventArgs e)
        {
            if (internalCall == 0)
            {
                SetSize(true);
            }
        }

        /// <summary>
        /// Expands only when the text has a line break and the box has focus. The box is lifted
        /// into the nearest ancestor with a different layout engine, so it can overlap its
        /// siblings, and a placeholder TextBox keeps its slot.
        /// </summary>
        private void SetSize(bool justEntered)
        {
            if (this.Text.Contains(Environment.NewLine))
            {
                ScrollBars = ScrollBars.Vertical;

                // Height still at the collapsed value means not yet expanded, so this runs once
                // per expansion.
                if ((justEntered || this.Focused) && this.Height == originalHeight)
                {
                    originalParent = this.Parent;

                    // Add a TextBox with the same size as the placeholder
                    placeHolder = new TextBox();
                    placeHolder.Bounds = this.Bounds;

                    // Saved so the box returns to the same child index, which sets its order in
                    // the parent's layout.
                    originalChildIndex = originalParent.Controls.GetChildIndex(this);

                    // Make this TextBox into the next control, so that the TextBox is in the top most
                    originalParent.SuspendLayout();

                    // Removing the focused box raises Leave, and the counter stops that from
                    // collapsing it.
                    internalCall++;
                    originalParent.Controls.Remove(this);
                    internalCall--;
                    originalParent.Controls.Add(placeHolder);
                    originalParent.Controls.SetChildIndex(placeHolder, originalChildIndex);

                    // Traverse the hierarchie to find the location of this control in a non-layout control
                    addTo = originalParent;
                    Size locationOffset = new Size(0, 0);
                    // Sums the locations of the containers stepped over, giving the box's position
                    // in addTo's coordinates. Example: a box at (3,4) in a parent at (10,20) ends
                    // up at (13,24) when addTo is the grandparent.
                    while (addTo.Parent != null && (addTo.LayoutEngine != this.LayoutEngine))
                    {
                        locationOffset += new Size(addTo.Location);
                        addTo = addTo.Parent;
                    }

                    Point wantedLocation = this.Location + locationOffset;

                    // Move the TextBox to the top most right corner
                    this.Location = wantedLocation;

                    if (!this.Location.Equals(wantedLocation))
                    {
                        // Sometimes the location is corrupt, gets acumulated differently (weird SystemKind)
                        throw new Exception("Could not set location");
                    }

                    this.Size = new System.Drawing.Size(this.Width, ExpandedHeight);

                    addTo.SuspendLayout();
                    // Added last and brought to front so it draws over its siblings. Focus is set
                    // again because removal took it away.
                    addTo.Controls.Add(this);
                    this.BringToFront();
                    this.Select();
                    originalParent.ResumeLayout();
                    addTo.ResumeLayout();
                }
            }
            else
            {
                ScrollBars = ScrollBars.None;

                if (Minimise())
                {
                    this.Select();
                }
            }
        }

        bool Minimise()
        {
            // Returns true when the box was expanded and has now been collapsed.
            if (this.Height != originalHeight)
            {
                // Move back if we're bigger than one row
                if (addTo != null)
                {
                    addTo.SuspendLayout();
                    originalParent.SuspendLayout();
                    internalCall++;
                    addTo.Controls.Remove(this);
                    internalCall--;     // This will call an event which will try to focus us since the tab key removes focus

                    originalParent.Controls.Remove(placeHolder);
                    placeHolder.Dispose();
                    originalParent.Controls.Add(this);
                    originalParent.Controls.SetChildIndex(this, originalChildIndex);

                    this.Size = new System.Drawing.Size(this.Width, originalHeight);
                    originalParent.ResumeLayout();
                    addTo.ResumeLayout();
                    // Cleared so that only a new expansion sets a target to move back from.
                    addTo = null;
                }
                return true;
            }
            return false;
        }

        Control addTo;
        Control originalParent;
        int internalCall;
        int originalChildIndex;

        Control placeHolder;

        public int ExpandedHeight
        {
            get
            {
                return expandedHeight;
            }
            set
            {
                expandedHeight = value;
            }
        }
        int expandedHeight = 100;


        /// <summary>
        /// Tab collapses the box before focus moves on. Return without modifiers is kept as input
        /// so it inserts a line break instead of reaching the form.
        /// </summary>
        void ExpandableTextBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Tab)
            {
                if (Minimise())
                {
                    // Focus next control unless it will focus back after too
                    internalCall++;
                    // Refocused with the counter raised, so Enter does not expand the box again.
                    this.Select();
                    internalCall--;
                }
            }
            else
                if (e.KeyCode == Keys.Return && e.Modifiers == 0)
                {
                    e.IsInputKey = true;
                }
        }

        void ExpandableTextBox_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
