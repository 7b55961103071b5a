// Stand-in for IDTNGUI.exe, the suite's audio control panel: it only shows the device id that the
// launcher started it with.
using System;
using System.Windows.Forms;

namespace IDTNGUI
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            MessageBox.Show(args.Length > 0 ? "Device: " + args[0] : "No device given", "Audio control panel");
        }
    }
}
