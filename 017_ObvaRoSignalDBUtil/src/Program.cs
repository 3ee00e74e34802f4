/*
 * Turns on visual styles and GDI text rendering, then runs SignalDbUtilForm on this STA thread
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace ObvaRo.SignalDbUtil
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SignalDbUtilForm());
        }
    }
}
