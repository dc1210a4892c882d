using System.Windows.Forms;

namespace MiscControls
{
    // Support functions for ListViews
    public class ListViewColumns
    {
        public enum SizeMode
        {
            ExpandAndShrink = 0,
            ShrinkOnly,
            ExpandOnly
        }

        /// <summary>
        /// Sets each column to its widest cell text plus 10 pixels, and does so only in Details
        /// view. ExpandOnly only widens columns and ShrinkOnly only narrows them. Header text is
        /// not measured.
        /// </summary>
        public static void AdjustToFit(ListView listView, SizeMode sizeMode)
        {
            // Accept only lists in details mode
            if (listView.View != View.Details)
            {
                return;
            }

            int columnPadding = 10;

            // Initialize the graphics object
            // To get the maximum size, we go through all rows in all columns
            // The font of the cell objects is sometimes different from the default font, so we include these too in the calculation
            System.Drawing.Graphics graphics = listView.CreateGraphics();
            // With no items every entry stays 0, so ExpandAndShrink and ShrinkOnly set every
            // column to width 0.
            int[] maxWidth = new int[listView.Columns.Count];
            foreach (ListViewItem lvr in listView.Items)
            {
                int i = 0;
                foreach (ListViewItem.ListViewSubItem lvs in lvr.SubItems)
                {
                    // Subitems beyond the column count are ignored.
                    if (i >= maxWidth.Length)
                        break;

                    // ToSize truncates: text measuring 73.6 wide gives 73, plus padding 83.
                    int contentSize = graphics.MeasureString(lvs.Text, lvs.Font).ToSize().Width + columnPadding;
                    if (maxWidth[i] < contentSize)
                    {
                        maxWidth[i] = contentSize;
                    }
                    i++;
                }
            }
            graphics.Dispose();

            // Set the sizes of the columns depending on the max size of content inside
            // Maybe we want to shrink or expand depending on the mode...
            int columnIndex = 0;
            foreach (int newWidth in maxWidth)
            {
                if (sizeMode == SizeMode.ExpandOnly && listView.Columns[columnIndex].Width >= newWidth)
                {
                    columnIndex++;
                    continue;
                }

                if (sizeMode == SizeMode.ShrinkOnly && listView.Columns[columnIndex].Width <= newWidth)
                {
                    columnIndex++;
                    continue;
                }
                listView.Columns[columnIndex].Width = newWidth;
                columnIndex++;
            }
        }
    }
}
