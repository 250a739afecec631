using System;
using System.Drawing;
using System.Windows.Forms;

namespace Server
{
    /// <summary>
    /// A small window that shows what is being done until kill() closes it.
    /// </summary>
    public class SulWaitDiag : Form
    {
        public SulWaitDiag(string pCaption, string pText)
        {
            Text = pCaption;
            ClientSize = new Size(300, 60);
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label() { Dock = DockStyle.Fill, Text = pCaption + "\n" + pText, TextAlign = ContentAlignment.MiddleCenter });
            Show();
            Refresh();
        }

        public void kill()
        {
            Close();
        }
    }
}
