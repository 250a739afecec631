using System;
using System.Windows.Forms;

namespace Server
{
    /// <summary>
    /// Asks for the execute password as soon as it is created. The password and its check are not
    /// part of this repository, so no entry is accepted and Accepted stays false.
    /// </summary>
    public class SupportExecutePassword : SulSuperPassword
    {
        /// <summary>
        /// True only once the execute password was entered.
        /// </summary>
        public Boolean Accepted
        {
            get { return passwordAccepted; }
        }

        public SupportExecutePassword()
        {
            Text = "Execute Password";
            StartPosition = FormStartPosition.CenterScreen;

            ShowDialog();
        }
    }
}
