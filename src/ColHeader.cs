using System.Windows.Forms;

namespace mixiRaku
{
    /// <summary>
    /// A list column that keeps its own sort direction, flipped on every click of its header.
    /// </summary>
    public class ColHeader : ColumnHeader
    {
        public bool ascending;

        public ColHeader(string text, int width, HorizontalAlignment align, bool asc)
        {
            Text = text;
            Width = width;
            TextAlign = align;
            ascending = asc;
        }
    }
}
