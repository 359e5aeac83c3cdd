/*
 * Draws a checkbox centred in a column header and toggles it when a header click lands on it.
 * Paint stores the glyph's offset and size inside the cell. The click handler, subscribed to the
 * owning grid's ColumnHeaderMouseClick, tests the click position against them. Setting Checked
 * only repaints, while a click that hits also raises OnCheckBoxClicked with the column index and
 * the new state.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace RALRITIA.UI.Window
{
    /// <summary>
    /// 列头中的"全选"复选框: 单击复选框切换状态并引发 OnCheckBoxClicked
    /// </summary>
    public class DatagridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        public event CheckBoxClickedHandler OnCheckBoxClicked;

        private bool _checked;

        // 复选框在单元格内的位置, 绘制时计算
        private Point _checkBoxLocation;
        /// <summary>
        /// Together with _checkBoxLocation this is the hit area; both hold the values from the last
        /// paint.
        /// </summary>
        private Size _checkBoxSize;

        /// <summary>
        /// The grid currently subscribed to, kept so the handler can be removed when the cell moves
        /// to another grid or leaves one.
        /// </summary>
        private DataGridView _grid;

        /// <summary>
        /// 设置时只重绘, 不引发事件
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                if (this.DataGridView != null)
                    this.DataGridView.InvalidateCell(this);
            }
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts);

            // 复选框居中
            var state = _checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;
            _checkBoxSize = CheckBoxRenderer.GetGlyphSize(graphics, state);
            // Integer-centred offset within the cell: a 100 by 24 cell with a 13 by 13 glyph gives
            // (43, 5).
            _checkBoxLocation = new Point((cellBounds.Width - _checkBoxSize.Width) / 2, (cellBounds.Height - _checkBoxSize.Height) / 2);
            CheckBoxRenderer.DrawCheckBox(graphics, new Point(cellBounds.X + _checkBoxLocation.X, cellBounds.Y + _checkBoxLocation.Y), state);
        }

        /// <summary>
        /// 列头的单击由表格的 ColumnHeaderMouseClick 事件转来 (Mono 的表格不调用列头单元格的 OnMouseClick)
        /// </summary>
        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();

            // Unsubscribing from the previous grid first stops clicks there from toggling this
            // cell.
            if (_grid != null)
                _grid.ColumnHeaderMouseClick -= Grid_ColumnHeaderMouseClick;
            _grid = this.DataGridView;
            if (_grid != null)
                _grid.ColumnHeaderMouseClick += Grid_ColumnHeaderMouseClick;
        }

        private void Grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // e.X / e.Y 是相对于单元格的坐标
            if (e.ColumnIndex == this.ColumnIndex
                && e.X >= _checkBoxLocation.X && e.X <= _checkBoxLocation.X + _checkBoxSize.Width
                && e.Y >= _checkBoxLocation.Y && e.Y <= _checkBoxLocation.Y + _checkBoxSize.Height)
            {
                // Goes through the property so the cell repaints; the event then gets the state
                // after the toggle. The bounds test above includes both edges.
                this.Checked = !_checked;
                OnCheckBoxClicked?.Invoke(e.ColumnIndex, _checked);
            }
        }
    }
}
