using System;
using System.Windows.Forms;

namespace BeOwner.Example
{
    // Does the BeOwner program's part: opens the registration dialog.
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // Must run before any control is created, or visual styles are not applied.
            Application.EnableVisualStyles();
            Application.Run(new BeOwnerRegister());
        }
    }
}
