/*
 * xUnit tests that drive Installer and SetupForm against the real user profile and the HKCU
 * registry. xUnit builds a new instance for each test, so the constructor first clears the install
 * folder, the desktop link, the uninstall key and the Run value. The tests check the payload, the
 * welcome wording, installing and then updating, starting the app, and the failure page. Helpers
 * build small zips, search the control tree by text, and pump messages until a condition holds.
 * ProcessRunning reads /proc, which is Linux-only.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace LanviRio
{
    /// <summary>
    /// Run with HOME pointed at a temporary folder: the tests install into that profile.
    /// </summary>
    public class SetupTests
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\LumaDusk";
        private readonly string desktopLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "LumaDusk.url");

        public SetupTests()
        {
            // Directory.Delete throws on a missing folder, hence the check. File.Delete, and
            // DeleteSubKeyTree with false, do nothing when nothing is there.
            if (Directory.Exists(Paths.Dest())) Directory.Delete(Paths.Dest(), true);
            File.Delete(desktopLink);
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            // CreateSubKey opens the Run key, making it if absent. With false, DeleteValue does
            // not throw when the value is missing.
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                run.DeleteValue("LumaDusk", false);
            }
        }

        [Fact]
        public void SetupCarriesTheApp()
        {
            using (ZipArchive zip = new ZipArchive(new MemoryStream(Program.Payload())))
            {
                // The exe must sit at the zip's root, since that is where Installer sets ExePath.
                Assert.NotNull(zip.GetEntry("LumaDusk.exe"));
            }
        }

        [Fact]
        public void WelcomeSaysInstallThenUpdate()
        {
            using (SetupForm form = new SetupForm(Program.Payload(), false))
            {
                Assert.NotNull(Find(form, "Install LumaDusk"));
                Assert.True(((CheckBox)Find(form, "Open LumaDusk when setup finishes")).Checked);
            }

            // The second form has both an existing exe and noStart set to true. The asserts expect
            // the update wording and an unticked open box.
            Directory.CreateDirectory(Paths.Dest());
            File.WriteAllText(Path.Combine(Paths.Dest(), "LumaDusk.exe"), "old");
            using (SetupForm form = new SetupForm(Program.Payload(), true))
            {
                Assert.NotNull(Find(form, "Update LumaDusk"));
                Assert.NotNull(Find(form, "Update"));
                Assert.False(((CheckBox)Find(form, "Open LumaDusk when setup finishes")).Checked);
            }
        }

        [Fact]
        public void RunInstallsThenUpdatesOverIt()
        {
            int last = -1;
            Installer first = new Installer(Zip("one"));
            // Only the last percentage is kept, and Run finishes by reporting 100.
            first.Run(delegate(int pct, string what) { last = pct; });

            string exe = Path.Combine(Paths.Dest(), "LumaDusk.exe");
            Assert.Equal(exe, first.ExePath);
            Assert.Equal("one", File.ReadAllText(exe));
            // This nested entry checks that Run creates the docs folder for an entry whose name
            // includes a path.
            Assert.Equal("notes", File.ReadAllText(Path.Combine(Paths.Dest(), "docs", "notes.txt")));
            Assert.Equal(100, last);
            // The path is rebuilt here by hand, so any change to where Installer puts the menu
            // shows up as a failure.
            string menuLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs", "LanviRio", "LumaDusk.url");
            Assert.Contains("URL=" + new Uri(exe).AbsoluteUri, File.ReadAllText(menuLink));
            // Desktop and Autostart start out false, so the first run makes no desktop link and no
            // Run value.
            Assert.False(File.Exists(desktopLink));
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("LumaDusk"));
            Assert.Equal("LumaDusk", Registry.CurrentUser.OpenSubKey(UninstallKey).GetValue("DisplayName"));

            // A second run into the same folder checks that files are overwritten and that newly
            // chosen options are added.
            Installer second = new Installer(Zip("two"));
            second.Desktop = true;
            second.Autostart = true;
            second.Run(delegate(int pct, string what) { });

            Assert.Equal("two", File.ReadAllText(exe));
            Assert.True(File.Exists(desktopLink));
            Assert.Equal("\"" + exe + "\"", Registry.CurrentUser.OpenSubKey(RunKey).GetValue("LumaDusk"));
        }

        [Fact]
        public void OpenStartsTheAppInItsFolder()
        {
            SetupForm form = new SetupForm(Program.Payload(), true);
            form.Show();
            ((Button)Find(form, "Install")).PerformClick();
            // Installing runs on a worker thread, so the test pumps messages until the Open button
            // appears.
            WaitFor(delegate() { return Find(form, "Open LumaDusk") != null; });
            ((Button)Find(form, "Open LumaDusk")).PerformClick();

            Assert.False(form.Visible);
            string exe = Path.Combine(Paths.Dest(), "LumaDusk.exe");
            string started = null;
            // started holds the /proc folder name, which is the process id as text.
            WaitFor(delegate() { started = ProcessRunning(exe); return started != null; });
            try
            {
                // /proc/<pid>/cwd links to the process's working directory, so finding the exe
                // through it shows the app started in the install folder.
                Assert.True(File.Exists("/proc/" + started + "/cwd/LumaDusk.exe"));
            }
            finally
            {
                // Killing the app in finally stops it from outliving a failed assert.
                System.Diagnostics.Process.GetProcessById(int.Parse(started)).Kill();
            }
        }

        [Fact]
        public void BadPayloadShowsTheFailurePage()
        {
            using (SetupForm form = new SetupForm(Encoding.ASCII.GetBytes("not a zip"), true))
            {
                form.Show();
                ((Button)Find(form, "Install")).PerformClick();
                // The test expects Enter and Esc to be unbound while the work runs.
                Assert.Null(form.AcceptButton);
                Assert.Null(form.CancelButton);
                // "not a zip" makes ZipArchive throw inside Installer.Run, and the form is
                // expected to set Failed.
                WaitFor(delegate() { return form.Failed; });
                Assert.NotNull(Find(form, "Setup could not finish"));
                Assert.NotNull(Find(form, "Close"));
            }
        }

        private static byte[] Zip(string exeText)
        {
            using (MemoryStream bytes = new MemoryStream())
            {
                // The archive must be disposed before ToArray, since disposing it writes the zip's
                // central directory.
                using (ZipArchive zip = new ZipArchive(bytes, ZipArchiveMode.Create))
                {
                    Write(zip, "LumaDusk.exe", exeText);
                    Write(zip, "docs/notes.txt", "notes");
                }
                return bytes.ToArray();
            }
        }

        private static void Write(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry's stream, because Create mode allows only one
            // open entry at a time.
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(text);
            }
        }

        private static Control Find(Control parent, string text)
        {
            foreach (Control child in parent.Controls)
            {
                // The search is depth-first and returns the first control whose whole text matches
                // exactly, so "Install" does not match "Install LumaDusk".
                if (child.Text == text) return child;
                Control found = Find(child, text);
                if (found != null) return found;
            }
            return null;
        }

        private static void WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            // The wait gives up after 20 seconds, sleeping 20 ms between message pumps.
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checking once more makes a timeout fail as an assert instead of returning quietly.
            Assert.True(done());
        }

        /// <summary>
        /// Mono starts the app as a mono process, so it is found by its command line in /proc.
        /// </summary>
        private static string ProcessRunning(string exe)
        {
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                string cmdline = Path.Combine(folder, "cmdline");
                try
                {
                    // cmdline holds the whole command line, so a mono process whose arguments
                    // include the exe path matches. An IOException, such as from a process that
                    // exits mid-scan, is skipped.
                    if (File.ReadAllText(cmdline).Contains(exe)) return Path.GetFileName(folder);
                }
                catch (IOException) { }
            }
            return null;
        }
    }
}
