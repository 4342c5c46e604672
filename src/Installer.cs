using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;

namespace LanviRio
{
    /// <summary>
    /// Unpacks the payload into Paths.Dest() and makes the shortcuts and registry entries. It
    /// touches no control, since SetupForm runs it on a worker thread.
    /// </summary>
    internal class Installer
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + AppInfo.Name;

        private readonly byte[] payload;
        public bool Desktop;
        public bool Autostart;
        public string ExePath;

        public Installer(byte[] zipBytes)
        {
            payload = zipBytes;
        }

        public void Run(Action<int, string> progress)
        {
            string dest = Paths.Dest();
            progress(0, "Opening the package");
            ZipArchive zip;
            try
            {
                zip = new ZipArchive(new MemoryStream(payload), ZipArchiveMode.Read);
            }
            catch (InvalidDataException ex)
            {
                throw new InvalidDataException("The package inside this setup is damaged (" + ex.Message + ")", ex);
            }
            using (zip)
            {
                int done = 0;
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    progress(done * 90 / zip.Entries.Count, "Unpacking " + entry.FullName);
                    string target = Path.Combine(dest, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Folder entries end in a slash and have no name; files overwrite an earlier
                    // install's.
                    if (entry.Name.Length > 0)
                    {
                        using (Stream input = entry.Open())
                        using (FileStream output = File.Create(target))
                        {
                            input.CopyTo(output);
                        }
                    }
                    done++;
                }
            }
            ExePath = Path.Combine(dest, AppInfo.Name + ".exe");

            progress(92, "Creating shortcuts");
            string menu = Path.Combine(StartMenu(), "LanviRio");
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Shortcut(menu);
            if (Desktop) Shortcut(desktop);
            if (Autostart)
            {
                using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    run.SetValue(AppInfo.Name, "\"" + ExePath + "\"");
                }
            }

            progress(96, "Registering " + AppInfo.Name);
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(UninstallKey))
            {
                app.SetValue("DisplayName", AppInfo.Name);
                app.SetValue("DisplayVersion", AppInfo.Version);
                app.SetValue("Publisher", "LanviRio");
                app.SetValue("InstallLocation", dest);
                app.SetValue("DisplayIcon", ExePath);
                app.SetValue("UninstallString", Uninstall(dest, menu, desktop));
            }
            progress(100, "Done");
        }

        /// <summary>
        /// Environment.SpecialFolder.Programs is empty under Mono; this is the same folder on
        /// Windows.
        /// </summary>
        private static string StartMenu()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs");
        }

        /// <summary>
        /// An Internet shortcut to the file, since the shell's COM shortcut objects do not exist
        /// under Mono.
        /// </summary>
        private void Shortcut(string folder)
        {
            Directory.CreateDirectory(folder);
            string text = "[InternetShortcut]\r\nURL=" + new Uri(ExePath).AbsoluteUri + "\r\nIconFile=" + ExePath + "\r\nIconIndex=0\r\n";
            File.WriteAllText(Path.Combine(folder, AppInfo.Name + ".url"), text);
        }

        /// <summary>
        /// There is no uninstaller program: Installed apps runs this command line, which removes
        /// what Run made.
        /// </summary>
        private static string Uninstall(string dest, string menu, string desktop)
        {
            string link = AppInfo.Name + ".url";
            return "cmd.exe /c rmdir /s /q \"" + dest + "\""
                + " & del /q \"" + Path.Combine(menu, link) + "\" & rmdir \"" + menu + "\""
                + " & del /q \"" + Path.Combine(desktop, link) + "\""
                + " & reg delete \"HKCU\\" + RunKey + "\" /v " + AppInfo.Name + " /f"
                + " & reg delete \"HKCU\\" + UninstallKey + "\" /f";
        }
    }
}
