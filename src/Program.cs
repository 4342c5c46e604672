/*
 * Starts the setup. It reads the /nostart switch, builds the setup window around the embedded
 * payload bytes and runs it. The exit code is 1 if the window reports a failure and 0 otherwise.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace LanviRio
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            bool noStart = false;
            foreach (string arg in args)
            {
                // The switch may appear in any position and in any case, for example "/NOSTART".
                if (string.Equals(arg, "/nostart", StringComparison.OrdinalIgnoreCase)) noStart = true;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SetupForm form = new SetupForm(Payload(), noStart);
            Application.Run(form);
            // Failed is read after Run returns, that is, once the window has closed.
            return form.Failed ? 1 : 0;
        }

        /// <summary>
        /// The app being installed travels inside the setup as the resource payload.zip, so the
        /// setup is one file.
        /// </summary>
        internal static byte[] Payload()
        {
            using (Stream zip = typeof(Program).Assembly.GetManifestResourceStream("payload.zip"))
            using (MemoryStream copy = new MemoryStream())
            {
                // The whole resource is copied into memory, so the zip can later be opened from a
                // byte array.
                zip.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
