/*
 * Opens a small form that asks Legacy2API for its database name once, in the constructor, and
 * reports in one label whether the server at ServerURL answered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SdlBase;

namespace Server
{
    /// <summary>
    /// Checks that the property server answers, and shows its address and database or the error.
    /// </summary>
    public class SuhVerifyComms : Form
    {
        private Label ResultLabel;

        public SuhVerifyComms()
        {
            Text = "Check Comms";
            ClientSize = new Size(480, 120);
            StartPosition = FormStartPosition.CenterParent;
            ResultLabel = new Label() { Dock = DockStyle.Fill, Padding = new Padding(10) };
            Controls.Add(ResultLabel);

            // Any exception from the call counts as no answer, and its message replaces the
            // database name.
            try
            {
                ResultLabel.Text = "Server " + Legacy2API.ServerURL + " answers.\nDatabase : " + Legacy2API.GetDatabaseName();
            }
            catch (Exception Ex)
            {
                ResultLabel.Text = "Server " + Legacy2API.ServerURL + " does not answer.\n" + Ex.Message;
            }
        }
    }
}
