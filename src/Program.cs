/*
 * Runs StartupForm's message loop, passing it the first command-line argument, or an empty string
 * without one.
 */
using System;
using System.Windows.Forms;

namespace Cleanerr
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new StartupForm(args.Length > 0 ? args[0] : ""));
        }
    }
}
