using System;
using System.Windows.Forms;

namespace TortaVan
{
    static class Program
    {
        /// <summary>
        /// Opens the dialog on the port named by the first argument, in place of the larger
        /// program that opens it on the port it uses.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new IPSettingForm(args.Length > 0 ? args[0] : null));
        }
    }
}
