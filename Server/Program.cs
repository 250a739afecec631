using System;
using System.Windows.Forms;

namespace Server
{
    /// <summary>
    /// Starts the support window. It talks to the property server at the address in its settings
    /// (SulLordaliaSupport.exe.config, key ServerURL).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SulLordaliaSupport());
        }
    }
}
