using System;
using System.Collections;
using System.Windows.Forms;

namespace mixiRaku
{
    /// <summary>
    /// Holds a list row with the column it is sorted by.
    /// </summary>
    public class SortWrapper
    {
        public ListViewItem sortItem;
        public int sortColumn;

        public SortWrapper(ListViewItem item, int column)
        {
            sortItem = item;
            sortColumn = column;
        }

        /// <summary>
        /// Orders rows by the text of the sorted column, reversed when not ascending.
        /// </summary>
        public class SortComparer : IComparer
        {
            private bool ascending;

            public SortComparer(bool asc)
            {
                ascending = asc;
            }

            public int Compare(object x, object y)
            {
                SortWrapper xItem = (SortWrapper)x;
                SortWrapper yItem = (SortWrapper)y;
                int result = String.Compare(xItem.sortItem.SubItems[xItem.sortColumn].Text,
                    yItem.sortItem.SubItems[yItem.sortColumn].Text);
                return ascending ? result : -result;
            }
        }
    }
}
