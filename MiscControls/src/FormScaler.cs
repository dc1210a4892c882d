/*
 * Scales every control under a parent control in proportion to the parent's client size. Setting
 * ParentControl hooks the form's Load event and the parent's Resize event. On Load, it records the
 * client size and, depth-first, each descendant's bounds and font size, skipping MenuStrip
 * controls and everything inside them. Each Resize rebuilds every recorded control's bounds and
 * font from those originals, so rounding from earlier resizes never accumulates. Resize events
 * before Load do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace MiscControls
{
    public class FormScaler : System.ComponentModel.Component
    {
        /// <summary>
        /// Snapshot of one control's bounds and font size, taken once at Load and used as the base
        /// for every later scale.
        /// </summary>
        private class OriginalSizeAndPosition
        {
            public int originalWidth;
            public int originalHeight;
            public int originalX;
            public int originalY;
            public float originalFontSize;
            public Control control;
        }

        Control parentControl;
        List<OriginalSizeAndPosition> originalSizesAndPositions;
        int originalWidth;
        int originalHeight;

        int previousWidth;
        int previousHeight;

        [Browsable(false)]
        [DefaultValue("")]
        public System.Windows.Forms.Control ParentControl
        {
            get
            {
                // In the designer, with no value set, the getter falls back to the designer host's
                // root component.
                if (parentControl == null && DesignMode)          // Only called if property is on a control that does not contain us
                {
                    System.ComponentModel.Design.IDesignerHost host = (System.ComponentModel.Design.IDesignerHost)
                        GetService(typeof(System.ComponentModel.Design.IDesignerHost));
                    if (host != null)
                        parentControl = host.RootComponent as System.Windows.Forms.Control;
                }
                return (parentControl);
            }
            set
            {
                if (parentControl != value)
                {
                    parentControl = value;

                    // The parent must already sit on a form when assigned, because the Load
                    // handler is attached to FindForm's result.
                    parentControl.FindForm().Load += new EventHandler(FormScaler_Load);
                    parentControl.Resize += new System.EventHandler(parentControl_Resize);
                }
            }
        }

        void FormScaler_Load(object sender, EventArgs e)
        {
            // The reference size that every scale factor divides by.
            originalWidth = parentControl.ClientRectangle.Width;
            originalHeight = parentControl.ClientRectangle.Height;

            originalSizesAndPositions = new List<OriginalSizeAndPosition>();
            RecordControlCollection(parentControl.Controls);
        }

        /// <summary>
        /// Parents are recorded before their children; MenuStrip controls and their contents get no
        /// record, so they are never resized.
        /// </summary>
        void RecordControlCollection(Control.ControlCollection collection)
        {
            foreach (Control control in collection)
            {
                if (control is MenuStrip)
                    continue;

                var info = new OriginalSizeAndPosition
                {
                    originalWidth = control.Size.Width,
                    originalHeight = control.Size.Height,
                    originalX = control.Location.X,
                    originalY = control.Location.Y,
                    originalFontSize = control.Font.Size,
                    control = control
                };

                originalSizesAndPositions.Add(info);
                RecordControlCollection(control.Controls);
            }
        }

        void parentControl_Resize(object sender, EventArgs e)
        {
            // Does nothing until Load has taken the snapshot.
            if (originalSizesAndPositions == null)
                return;

            // Skips Resize events where the client size has not changed since the last one
            // handled.
            if (previousWidth != parentControl.ClientRectangle.Width || previousHeight != parentControl.ClientRectangle.Height)
            {
                int newWidth = parentControl.ClientRectangle.Width;
                int newHeight = parentControl.ClientRectangle.Height;

                // A zero or negative size, for example while minimised, leaves controls alone, but
                // the previous size is still updated below.
                if (newWidth > 0 && newHeight > 0)
                {
                    // The main menu strip's height is excluded from vertical scaling, so top-level
                    // controls stay below the menu. For example, with an original height of 400, a
                    // menu of 24 and a new height of 600, scaleY = 576/376 ≈ 1.53, and a top-level
                    // control at y 124 moves to 24 + 1.53 × 100 = 177.
                    int topOffset = ((parentControl as Form) == null || (parentControl as Form).MainMenuStrip == null) ? 0 : (parentControl as Form).MainMenuStrip.Height;
                    float visibleHeight = newHeight - topOffset;
                    float visibleOriginalHeight = originalHeight - topOffset;

                    float scaleX = (float)newWidth / originalWidth;
                    float scaleY = visibleHeight / visibleOriginalHeight;

                    parentControl.SuspendLayout();

                    foreach (OriginalSizeAndPosition originalSizeAndPosition in originalSizesAndPositions)
                    {
                        // Nested controls sit below their container's top, not below the menu.
                        int offset = originalSizeAndPosition.control.Parent == parentControl ? topOffset : 0;
                        // The int casts truncate each scaled value toward zero.
                        originalSizeAndPosition.control.SetBounds(
                            (int)(scaleX * originalSizeAndPosition.originalX),
                            (int)(offset + scaleY * (originalSizeAndPosition.originalY - offset)),
                            (int)(scaleX * originalSizeAndPosition.originalWidth),
                            (int)(scaleY * originalSizeAndPosition.originalHeight)
                            );

                        // The font uses the smaller factor so text fits both ways; a width doubled
                        // with a height times 1.5 gives 1.5 times the original size.
                        originalSizeAndPosition.control.Font = new Font(
                            originalSizeAndPosition.control.Font.FontFamily,
                            Math.Min(scaleX, scaleY) * originalSizeAndPosition.originalFontSize,
                            originalSizeAndPosition.control.Font.Style,
                            originalSizeAndPosition.control.Font.Unit);
                    }

                    parentControl.ResumeLayout();
                }

                previousWidth = newWidth;
                previousHeight = newHeight;
            }
        }
    }
}
