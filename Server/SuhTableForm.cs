/*
 * Opens a read-only 800 by 500 grid, centred on its parent, listing the rows that Legacy2API
 * returns for the query pSQLstr.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SdlBase;

namespace Server
{
    /// <summary>
    /// Shows the rows of a query in a grid.
    /// </summary>
    public class SuhTableForm : Form
    {
        private DataGridView TableGrid;

        public SuhTableForm(string pSQLstr)
        {
            Text = "Table";
            ClientSize = new Size(800, 500);
            StartPosition = FormStartPosition.CenterParent;
            TableGrid = new DataGridView() { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            Controls.Add(TableGrid);

            // Blocks on .Result, so the form is built only after the data arrives.
            TableGrid.DataSource = SdlDB.GetDataSetTable(Legacy2API.GetDataSet1(pSQLstr).Result);
        }
    }
}
