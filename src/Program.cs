/*
 * Applies the saved language before creating Form1, then runs the form as the message loop.
 */
using System;
using System.Windows.Forms;

namespace DorriRa
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Form1.ApplySavedLanguage();
            Application.Run(new Form1());
        }
    }
}
