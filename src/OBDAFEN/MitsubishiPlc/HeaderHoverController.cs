/*
 * Highlights a column's header cell in dark orange while the mouse is over a cell of that column,
 * and puts the header's original view back when the mouse leaves.
 */
using System;
using System.Drawing;
using SourceGrid;
using SourceGrid.Cells.Controllers;

namespace OBDAFEN.MitsubishiPlc
{
    /// <summary>
    /// 鼠标在数值单元格上时，高亮显示该列的表头
    /// </summary>
    public class HeaderHoverController : ControllerBase
    {
        /// <summary>
        /// Holds the header view saved while a highlight is shown; non-null means one header is
        /// highlighted, so only one is tracked at a time.
        /// </summary>
        private SourceGrid.Cells.Views.Cell _normalView;

        /// <summary>
        /// 高亮表头
        /// </summary>
        public override void OnMouseEnter(CellContext sender, EventArgs e)
        {
            base.OnMouseEnter(sender, e);
            SourceGrid.Cells.Cell header = sender.Grid[0, sender.Position.Column];
            SourceGrid.Cells.Views.ColumnHeader view = header.View as SourceGrid.Cells.Views.ColumnHeader;
            // Headers whose view is not a ColumnHeader are left alone, and a second enter before a
            // leave does nothing, so the saved view is never overwritten by the highlight.
            if (view == null || _normalView != null)
                return;
            _normalView = view;
            // A new view is built because changing the saved one in place would leave nothing to
            // restore; font, colour and alignment are copied so that only the background differs.
            SourceGrid.Cells.Views.ColumnHeader highlighted = new SourceGrid.Cells.Views.ColumnHeader();
            highlighted.Font = view.Font;
            highlighted.ForeColor = view.ForeColor;
            highlighted.TextAlignment = view.TextAlignment;
            highlighted.Background = new DevAge.Drawing.VisualElements.ColumnHeader();
            highlighted.Background.BackColor = Color.DarkOrange;
            header.View = highlighted;
        }

        /// <summary>
        /// 还原表头
        /// </summary>
        public override void OnMouseLeave(CellContext sender, EventArgs e)
        {
            base.OnMouseLeave(sender, e);
            if (_normalView == null)
                return;
            // This restores the column of the cell being left, which is the one that was entered.
            sender.Grid[0, sender.Position.Column].View = _normalView;
            _normalView = null;
        }
    }
}
