using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace Server
{
    /// <summary>
    /// Lists the serial ports of this computer that devices can be connected to.
    /// </summary>
    public class SulDevices : Form
    {
        private ListBox PortsListBox;

        public SulDevices()
        {
            Text = "Devices";
            ClientSize = new Size(300, 200);
            StartPosition = FormStartPosition.CenterScreen;
            PortsListBox = new ListBox() { Dock = DockStyle.Fill };
            PortsListBox.Items.AddRange(SerialPort.GetPortNames());
            Controls.Add(PortsListBox);
        }
    }
}
