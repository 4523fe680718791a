/*
 * A grid controller for the test page's variable table. When a row gets focus, it copies that
 * row's name (column 1) and address (column 0) into fields of the owning vmMelsecClient, which
 * later uses them as the write target.
 */
using System;
using SourceGrid;
using SourceGrid.Cells.Controllers;

namespace OBDAFEN.MitsubishiPlc
{
    /// <summary>
    /// 测试页变量表的单元格控制器：选中某行时，记下该行的变量名和地址，作为写入的目标
    /// </summary>
    public class GridCellController : ControllerBase
    {
        private readonly vmMelsecClient _client;

        /// <summary>
        /// 创建控制器
        /// </summary>
        /// <param name="client">所属控件</param>
        public GridCellController(vmMelsecClient client)
        {
            _client = client;
        }

        /// <summary>
        /// 行成为当前行时，记下第1列的变量名和第0列的地址
        /// </summary>
        public override void OnFocusEntered(CellContext sender, EventArgs e)
        {
            base.OnFocusEntered(sender, e);
            int row = sender.Position.Row;
            // Only the row of the focused cell is used, so a click in any column selects the same
            // pair; Convert.ToString turns a null cell value into an empty string.
            _client._strSelectedVariableName = Convert.ToString(sender.Grid[row, 1].Value);
            _client._strAddr = Convert.ToString(sender.Grid[row, 0].Value);
        }
    }
}
