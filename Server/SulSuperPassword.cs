using System;
using System.Drawing;
using System.Windows.Forms;

namespace Server
{
    /// <summary>
    /// Asks for the super password before a destructive action. The password and its check are not
    /// part of this repository, so no entry is accepted and passwordAccepted stays false.
    /// </summary>
    public class SulSuperPassword : Form
    {
        private TextBox PasswordTextBox;
        private Button OKButton;
        private Button CancelBtn;

        /// <summary>
        /// True only once the super password was entered.
        /// </summary>
        public Boolean passwordAccepted { get; private set; }

        public SulSuperPassword()
        {
            Text = "Super Password";
            ClientSize = new Size(300, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            PasswordTextBox = new TextBox() { Location = new Point(10, 12), Size = new Size(280, 22), UseSystemPasswordChar = true };
            OKButton = new Button() { Location = new Point(130, 45), Size = new Size(75, 26), Text = "OK" };
            CancelBtn = new Button() { Location = new Point(215, 45), Size = new Size(75, 26), Text = "Cancel", DialogResult = DialogResult.Cancel };
            OKButton.Click += new EventHandler(OKButton_Click);
            Controls.AddRange(new Control[] { PasswordTextBox, OKButton, CancelBtn });
            AcceptButton = OKButton;
            CancelButton = CancelBtn;
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, "The password is incorrect.", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            PasswordTextBox.Clear();
        }
    }
}
