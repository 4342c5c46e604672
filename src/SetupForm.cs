/*
 * Runs a three-page setup dialog: a welcome page with options, a progress page while an Installer
 * unpacks the zip payload on a worker thread, and a result page. A fixed banner sits at the top.
 * Each page is built by clearing and refilling the shared body panel below it. The worker never
 * touches controls directly: it reports through Progress and ends by scheduling Finish, both
 * through BeginInvoke, so all control updates run on the UI thread. Callers can read Failed once
 * the form has closed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace LanviRio
{
    internal class SetupForm : Form
    {
        /// <summary>
        /// The zip bytes are handed unchanged to the Installer when Start runs.
        /// </summary>
        private readonly byte[] payload;
        private readonly bool noStart;
        /// <summary>
        /// Set once in the constructor, true when the app's executable already exists in the
        /// destination. It switches the welcome heading and button wording between Update and
        /// Install.
        /// </summary>
        private readonly bool upgrade;

        private Panel body;
        private ProgressBar bar;
        private Label step;
        private Button go, cancel;
        private CheckBox deskBox, autoBox, openBox;
        private string exePath;
        /// <summary>
        /// Set to true only by Finish on an error. It stays false if the user cancels on the
        /// welcome page.
        /// </summary>
        public bool Failed;

        public SetupForm(byte[] zipBytes, bool noStartFlag)
        {
            payload = zipBytes;
            noStart = noStartFlag;
            upgrade = File.Exists(Path.Combine(Paths.Dest(), AppInfo.Name + ".exe"));

            Text = AppInfo.Name + " Setup";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = Ui.Sz(640, 452);
            BackColor = Brand.Paper;
            Icon = Brand.AppIcon();
            AutoScaleMode = AutoScaleMode.None;

            PictureBox banner = new PictureBox();
            banner.Bounds = Ui.R(0, 0, 640, 132);
            banner.SizeMode = PictureBoxSizeMode.StretchImage;
            banner.BackColor = Color.FromArgb(20, 16, 12);
            Image pic = Brand.Banner();
            if (pic != null) banner.Image = pic;
            Controls.Add(banner);

            // The body panel sits just below the 132-high banner. Page changes replace only the
            // body panel's controls, so the banner persists.
            body = new Panel();
            body.Bounds = Ui.R(0, 132, 640, 320);
            body.BackColor = Brand.Paper;
            Controls.Add(body);

            BuildWelcome();
        }

        /// <summary>
        /// Layout is suspended while the body's controls are removed, so the panel is laid out once
        /// rather than after each removal.
        /// </summary>
        private void Clear()
        {
            body.SuspendLayout();
            body.Controls.Clear();
            body.ResumeLayout();
        }

        private void BuildWelcome()
        {
            Clear();

            Label head = Brand.Text(upgrade ? "Update " + AppInfo.Name : "Install " + AppInfo.Name, 16f, FontStyle.Regular, Brand.Ink);
            head.Bounds = Ui.R(30, 18, 580, 34);
            body.Controls.Add(head);

            Label sub = Brand.Text(AppInfo.Desc, 10f, FontStyle.Regular, Brand.Muted);
            sub.Bounds = Ui.R(30, 54, 580, 26);
            body.Controls.Add(sub);

            Label where = Brand.Text("Installs for you only, no admin rights needed:\n" + Paths.Dest(), 8.75f, FontStyle.Regular, Brand.Muted);
            where.Bounds = Ui.R(30, 84, 580, 44);
            body.Controls.Add(where);

            // The checkboxes are stacked 30 units apart, at 140, 170 and 200.
            int y = 140;
            deskBox = Brand.Check("Create a desktop shortcut", true);
            deskBox.Location = Ui.Pt(28, y);
            body.Controls.Add(deskBox);
            y += 30;
            autoBox = Brand.Check("Start with Windows, quietly beside the clock", false);
            autoBox.Location = Ui.Pt(28, y);
            body.Controls.Add(autoBox);
            y += 30;
            // Unchecked by default when the noStart flag was passed, so setup then finishes
            // without launching the app.
            openBox = Brand.Check("Open " + AppInfo.Name + " when setup finishes", !noStart);
            openBox.Location = Ui.Pt(28, y);
            body.Controls.Add(openBox);

            Footer(upgrade ? "Update" : "Install", Start, "Cancel", delegate { Close(); });
        }

        /// <summary>
        /// Draws the divider, version line and buttons at offset 250 within the body panel, and
        /// binds the primary button as AcceptButton. Passing a null ghostText adds only the primary
        /// button and leaves CancelButton as it was.
        /// </summary>
        private void Footer(string primaryText, EventHandler primaryClick, string ghostText, EventHandler ghostClick)
        {
            int top = 250;
            Panel line = new Panel();
            line.Bounds = Ui.R(0, top, 640, 1);
            line.BackColor = Brand.Line;
            body.Controls.Add(line);

            Label foot = Brand.Text("LanviRio  ·  v" + AppInfo.Version + "  ·  apps.example", 8.25f, FontStyle.Regular, Brand.Muted);
            foot.Bounds = Ui.R(30, top + 26, 300, 22);
            body.Controls.Add(foot);

            go = Brand.Primary(primaryText);
            go.Location = Ui.Pt(462, top + 16);
            go.Click += primaryClick;
            body.Controls.Add(go);
            AcceptButton = go;

            if (ghostText != null)
            {
                cancel = Brand.Ghost(ghostText);
                cancel.Location = Ui.Pt(338, top + 16);
                cancel.Click += ghostClick;
                body.Controls.Add(cancel);
                CancelButton = cancel;
            }
        }

        private void Start(object sender, EventArgs e)
        {
            // The checkbox states are copied into plain bools before Clear removes the boxes, so
            // the worker thread never reads controls.
            bool desk = deskBox != null && deskBox.Checked;
            bool auto = autoBox != null && autoBox.Checked;
            bool open = openBox != null && openBox.Checked;
            Clear();

            Label head = Brand.Text("Installing " + AppInfo.Name, 16f, FontStyle.Regular, Brand.Ink);
            head.Bounds = Ui.R(30, 36, 580, 34);
            body.Controls.Add(head);

            step = Brand.Text("Preparing", 9.75f, FontStyle.Regular, Brand.Muted);
            step.Bounds = Ui.R(30, 76, 580, 26);
            body.Controls.Add(step);

            bar = new ProgressBar();
            bar.Bounds = Ui.R(30, 110, 580, 12);
            bar.Style = ProgressBarStyle.Continuous;
            bar.Maximum = 100;
            body.Controls.Add(bar);

            Label note = Brand.Text("Your antivirus may scan the files as they unpack. That is normal.", 8.75f, FontStyle.Regular, Brand.Muted);
            note.Bounds = Ui.R(30, 136, 580, 44);
            body.Controls.Add(note);

            // Hiding the control box removes the close button while files are unpacking, and Enter
            // and Escape must not reach the welcome page's buttons. Finish restores the box.
            ControlBox = false;
            AcceptButton = null;
            CancelButton = null;

            // Desktop and Autostart are set before the thread starts, so Run sees the final
            // choices.
            Installer job = new Installer(payload);
            job.Desktop = desk;
            job.Autostart = auto;

            // Any exception from Run becomes a message string. Finish is scheduled in both cases,
            // so the dialog always leaves the progress page.
            Thread work = new Thread(delegate()
            {
                string error = null;
                try
                {
                    job.Run(Progress);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                try
                {
                    // BeginInvoke throws if the form's handle no longer exists. The empty catch
                    // then drops the result instead of crashing the worker.
                    BeginInvoke(new MethodInvoker(delegate() { Finish(error, job.ExePath, open); }));
                }
                catch { }
            });
            // As a background thread, the worker does not keep the process alive once the form
            // closes. It runs in a single-threaded apartment.
            work.IsBackground = true;
            work.SetApartmentState(ApartmentState.STA);
            work.Start();
        }

        /// <summary>
        /// Called from the worker thread and marshalled to the UI thread. The percentage is clamped
        /// because ProgressBar.Value throws outside 0 to 100: for example, 130 shows as 100 and -5
        /// as 0.
        /// </summary>
        private void Progress(int pct, string what)
        {
            try
            {
                BeginInvoke(new MethodInvoker(delegate()
                {
                    if (bar != null) bar.Value = Math.Max(0, Math.Min(100, pct));
                    if (step != null) step.Text = what;
                }));
            }
            catch { }
        }

        /// <summary>
        /// Runs on the UI thread. It restores the title-bar controls and keeps the executable path
        /// for Launch. A non-null error shows a failure page with a single Close button and marks
        /// Failed.
        /// </summary>
        private void Finish(string error, string exe, bool open)
        {
            ControlBox = true;
            exePath = exe;
            Clear();

            if (error != null)
            {
                Failed = true;
                Label head = Brand.Text("Setup could not finish", 16f, FontStyle.Regular, Brand.Ink);
                head.Bounds = Ui.R(30, 36, 580, 34);
                body.Controls.Add(head);

                Label why = Brand.Text(error + "\n\nClose any open copy of " + AppInfo.Name + " and try again, or download a fresh copy from " + AppInfo.Url, 9.75f, FontStyle.Regular, Brand.Muted);
                why.Bounds = Ui.R(30, 76, 580, 138);
                body.Controls.Add(why);

                Footer("Close", delegate { Close(); }, null, null);
                return;
            }

            Label done = Brand.Text(AppInfo.Name + " is ready", 16f, FontStyle.Regular, Brand.Ink);
            done.Bounds = Ui.R(30, 32, 580, 34);
            body.Controls.Add(done);

            string how = "You will find it in the Start menu under LanviRio.";
            how += "\nIt keeps working beside the clock. Click the arrow there to see its icon.";
            how += "\n\nTo remove it later: Settings, Apps, Installed apps, " + AppInfo.Name + ".";
            Label note = Brand.Text(how, 9.75f, FontStyle.Regular, Brand.Muted);
            note.Bounds = Ui.R(30, 72, 580, 140);
            body.Controls.Add(note);

            // The Open button launches the app and then closes setup.
            Footer("Open " + AppInfo.Name, delegate { Launch(); Close(); }, "Close", delegate { Close(); });

            // When the open option was checked, the ready page is built but the form closes
            // straight after launching.
            if (open)
            {
                Launch();
                Close();
            }
        }

        /// <summary>
        /// Does nothing if the path is empty or the file is missing. The program starts through the
        /// shell, with its own folder as the working directory. Any exception is swallowed, so the
        /// callers' Close still runs.
        /// </summary>
        private void Launch()
        {
            try
            {
                if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath)) return;
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(exePath);
                info.WorkingDirectory = Path.GetDirectoryName(exePath);
                info.UseShellExecute = true;
                System.Diagnostics.Process.Start(info);
            }
            catch { }
        }
    }
}
