using System;
using System.Windows.Forms;

namespace EvneRio
{
    /// <summary>
    /// EvneRio.exe start.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Runs the main form.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
