// Stand-in for the DevAge.Drawing types that come with SourceGrid, which no package registry here
// serves. Only the members that the project calls: the border and background of header cells.
using System.Drawing;

namespace DevAge.Drawing
{
    /// <summary>
    /// Where a cell's text stands.
    /// </summary>
    public enum ContentAlignment
    {
        TopLeft, TopCenter, TopRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight
    }

    /// <summary>
    /// How a background is filled.
    /// </summary>
    public enum BackgroundColorStyle
    {
        None, Solid, Linear
    }

    /// <summary>
    /// One line of a border.
    /// </summary>
    public struct BorderLine
    {
        /// <summary>
        /// A line of that colour.
        /// </summary>
        public BorderLine(Color color)
        {
            Color = color;
        }

        /// <summary>
        /// The line's colour.
        /// </summary>
        public Color Color;
    }

    /// <summary>
    /// The border of a cell: its right and bottom lines.
    /// </summary>
    public struct RectangleBorder
    {
        /// <summary>
        /// A border of these lines.
        /// </summary>
        public RectangleBorder(BorderLine right, BorderLine bottom)
        {
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// The right line.
        /// </summary>
        public BorderLine Right;

        /// <summary>
        /// The bottom line.
        /// </summary>
        public BorderLine Bottom;
    }
}

namespace DevAge.Drawing.VisualElements
{
    /// <summary>
    /// The background of a column header cell.
    /// </summary>
    public class ColumnHeader
    {
        /// <summary>
        /// The fill colour.
        /// </summary>
        public Color BackColor { get; set; } = SystemColors.Control;

        /// <summary>
        /// The border lines.
        /// </summary>
        public RectangleBorder Border { get; set; }

        /// <summary>
        /// The fill style; kept only.
        /// </summary>
        public BackgroundColorStyle BackgroundColorStyle { get; set; }
    }
}
