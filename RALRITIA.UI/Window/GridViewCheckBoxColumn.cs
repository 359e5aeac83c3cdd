/*
 * A check box column whose header cell can set the whole column at once: the header cell raises
 * its click event with a column index and state, and the column copies that state into every
 * editable cell of that column. The file also holds an event-args type that carries a checked
 * flag.
 */
using RALRITIA.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALRITIA.UI.Window
{
    [ToolboxBitmapAttribute(typeof(DataGridViewCheckBoxColumn))]
    public class GridViewCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        public const int WIDTH = 40;

        public GridViewCheckBoxColumn()
        {
            DatagridViewCheckBoxHeaderCell headCell = new DatagridViewCheckBoxHeaderCell();
            HeaderCell = headCell;
            this.Width = WIDTH;
            headCell.OnCheckBoxClicked += datagridViewCheckBoxHeaderCell_OnCheckBoxClicked;
        }

        void datagridViewCheckBoxHeaderCell_OnCheckBoxClicked(int columnIndex, bool state)
        {
            // This discards any value still being edited in the current cell, so that the pending
            // edit cannot overwrite the bulk change.
            DataGridView.RefreshEdit();

            foreach (DataGridViewRow dataGridViewRow in DataGridView.Rows)
            {
                // Read-only cells keep their current value, so locked rows are not toggled by the
                // header.
                if (!dataGridViewRow.Cells[columnIndex].ReadOnly)
                    dataGridViewRow.Cells[columnIndex].Value = state;
            }

            // This makes a cell that is in edit mode show the value just written.
            DataGridView.RefreshEdit();
        }
    }

    public class DataGridViewCheckBoxHeaderCellEventArgs : EventArgs
    {
        private bool _bChecked;

        public DataGridViewCheckBoxHeaderCellEventArgs(int columnIndex, bool bChecked)
        {
            _bChecked = bChecked;
        }

        public bool Checked
        {
            get { return _bChecked; }
        }
    }
}
