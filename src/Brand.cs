/*
 * Holds the setup's palette and builds its labels, check boxes and buttons in one typeface, and
 * loads the icon and banner from embedded resources. Primary and Ghost both start from Flat, which
 * sets the shared look and takes a size already scaled by Ui.Sz, then each sets its own colours.
 * Accent is read once, when the class is first used, from the hex text in AppInfo.Accent.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanviRio
{
    internal static class Brand
    {
        private const string Face = "Segoe UI";

        public static readonly Color Paper = Color.FromArgb(252, 250, 247);
        public static readonly Color Ink = Color.FromArgb(32, 28, 24);
        public static readonly Color Muted = Color.FromArgb(110, 104, 98);
        public static readonly Color Line = Color.FromArgb(226, 221, 214);
        /// <summary>
        /// The added '#' makes FromHtml read AppInfo.Accent as a hex colour, so that value is kept
        /// without its own '#'.
        /// </summary>
        public static readonly Color Accent = ColorTranslator.FromHtml("#" + AppInfo.Accent);

        public static Label Text(string text, float size, FontStyle style, Color colour)
        {
            Label label = new Label();
            label.Text = text;
            label.Font = new Font(Face, size, style);
            label.ForeColor = colour;
            // A transparent back colour lets the label show its parent's background.
            label.BackColor = Color.Transparent;
            return label;
        }

        public static CheckBox Check(string text, bool ticked)
        {
            CheckBox box = new CheckBox();
            box.Text = text;
            box.Checked = ticked;
            box.AutoSize = true;
            box.Font = new Font(Face, 9.75f);
            box.ForeColor = Ink;
            return box;
        }

        public static Button Primary(string text)
        {
            // Going through Ui.Sz, 148 by 36 becomes 185 by 45 on a 120-dpi screen, where the
            // scale is 1.25.
            Button button = Flat(text, Ui.Sz(148, 36));
            button.BackColor = Accent;
            button.ForeColor = Color.White;
            // With no border, the accent fill makes up the whole button.
            button.FlatAppearance.BorderSize = 0;
            return button;
        }

        public static Button Ghost(string text)
        {
            Button button = Flat(text, Ui.Sz(112, 36));
            button.BackColor = Paper;
            button.ForeColor = Ink;
            // Ghost keeps the flat border that Flat leaves and only tints it with Line.
            button.FlatAppearance.BorderColor = Line;
            return button;
        }

        private static Button Flat(string text, Size size)
        {
            Button button = new Button();
            button.Text = text;
            button.Size = size;
            button.FlatStyle = FlatStyle.Flat;
            button.Font = new Font(Face, 9.75f);
            button.Cursor = Cursors.Hand;
            return button;
        }

        public static Icon AppIcon()
        {
            // GetManifestResourceStream returns null when no resource has this exact name, so the
            // name must match the one given at build.
            return new Icon(typeof(Brand).Assembly.GetManifestResourceStream("app.ico"));
        }

        /// <summary>
        /// The shipped banner is a blank placeholder in the banner's own dark colour.
        /// </summary>
        public static Image Banner()
        {
            // GDI+ needs the stream to stay open for the image's lifetime, so it is not disposed
            // here.
            return Image.FromStream(typeof(Brand).Assembly.GetManifestResourceStream("banner.png"));
        }
    }
}
