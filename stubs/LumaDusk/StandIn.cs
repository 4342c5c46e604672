// Stand-in for LumaDusk, the app that the setup installs. The real app is another program and is
// not part of this project; this window only shows that the setup unpacked and started it.
using System;
using System.Windows.Forms;

namespace LanviRio
{
    internal static class StandIn
    {
        [STAThread]
        private static void Main()
        {
            Form window = new Form();
            window.Text = "LumaDusk (stand-in)";
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            label.Text = "Stand-in for LumaDusk, started by its setup.\nWorking folder: " + Environment.CurrentDirectory;
            window.Controls.Add(label);
            Application.Run(window);
        }
    }
}
